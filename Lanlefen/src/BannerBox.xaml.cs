using System;
using System.Windows;
using System.Windows.Controls;


namespace Lanlefen
{
    public partial class BannerBox : UserControl
    {
        public event EventHandler Disappeared;

        public BannerBox(BannerBoxVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // all controls in the banner box are loaded -> assign the image source in the viewmodel (to display images)
            ((BannerBoxVM) DataContext).InitializeImageSource();
        }

        /// <summary>
        /// Raising this event starts the fade storyboard through the XAML EventTrigger; the event
        /// bubbles. A routed event is registered once for the class, hence static.
        /// </summary>
        public static readonly RoutedEvent TimerElapsedEvent = EventManager.RegisterRoutedEvent("TimerElapsed",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BannerBox));

        /// <summary>
        /// The storyboard fades opacity from 1 to 0 over one second before Disappeared is raised.
        /// </summary>
        private void FadeOut_Completed(object sender, EventArgs e)
        {
            Disappear();
        }

        public void Disappear()
        {
            // The event args are null, so handlers must not use e.
            Disappeared?.Invoke(this, null);
        }

        public event RoutedEventHandler TimerElapsed
        {
            add { AddHandler(TimerElapsedEvent, value); }
            remove { RemoveHandler(TimerElapsedEvent, value); }
        }

        /// <summary>
        /// Disappeared follows about one second after this call, once the fade ends.
        /// </summary>
        public void OnTimerElapsed()
        {
            RaiseEvent(new RoutedEventArgs(TimerElapsedEvent));
        }
    }
}
