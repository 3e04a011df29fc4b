/*
 * Counts down to a scheduled pressure switch for display. StartCountdown sets DueTime and, if the
 * switch still lies ahead, starts a dispatcher timer. Each tick comes when the remaining time
 * crosses a whole second; the tick refreshes DueTime and adjusts the interval. Once the switch
 * time has passed, the timer stops itself. StopCountdown may be called at any time and clears
 * DueTime.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace Lanlefen.PressureItems
{
    public class PressureSwitch : INotifyPropertyChanged
    {
        private string dueTime;
        private DispatcherTimer timer;

        public event PropertyChangedEventHandler PropertyChanged;

        public Pressure Pressure { get; }
        public DateTime SwitchDate { get; }

        public string DueTime
        {
            get => dueTime;
            set
            {
                if (Equals(dueTime, value)) return;
                dueTime = value;
                NotifyPropertyChanged(nameof(DueTime));
            }
        }

        public PressureSwitch(Pressure pressure, DateTime switchDate)
        {
            Pressure = pressure;
            SwitchDate = switchDate;
        }


        public void StartCountdown(Dispatcher dispatcher)
        {
            var interval = UpdateDueTime();
            // If the switch date has already passed, no timer starts and DueTime keeps its last
            // value.
            if (interval == TimeSpan.Zero) return;

            timer = new DispatcherTimer(interval, DispatcherPriority.Normal, Update, dispatcher);
            timer.Start();
        }

        public void StopCountdown()
        {
            // No timer runs once the countdown has ended or when it never started.
            if (timer != null)
            {
                timer.Stop();
                // Removing the handler drops the timer's reference to this object.
                timer.Tick -= Update;
            }
            timer = null;
            DueTime = null;
        }


        private void Update(object sender, EventArgs e)
        {
            var interval = UpdateDueTime();
            if (interval == TimeSpan.Zero)
            {
                StopCountdown();
            }
            else if (timer.Interval != interval)
            {
                timer.Interval = interval; // usually switches to poll-interval=1s
            }
        }

        private TimeSpan UpdateDueTime()
        {
            var now = DateTime.Now;
            if (SwitchDate <= now) return TimeSpan.Zero;

            var diff = SwitchDate - now;
            // The display rounds up to whole seconds and counts whole days in the hours. Example:
            // 2.3 s left shows 0:00:03, 25 h left shows 25:00:00.
            var due = TimeSpan.FromSeconds(Math.Ceiling(diff.TotalSeconds));
            DueTime = (int)due.TotalHours + due.ToString(@"\:mm\:ss");
            // Waiting only the fraction makes the next tick land just as the rounded-up display
            // drops by one second. Example: 2.3 s left waits 300 ms, while an exact whole second
            // waits a full 1000 ms.
            var remainder = diff.Milliseconds;
            return TimeSpan.FromMilliseconds(remainder > 0 ? remainder : 1000);
        }

        private void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
