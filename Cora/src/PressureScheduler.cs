/*
 * Plays pressure items against an IPressureControl. Apply(item) starts a visitor on a background
 * task; the visitor walks the item, applies each single step, and then blocks until a
 * DispatcherTimer tick, a skip or a cancel releases it. The visitorSync lock guards the active
 * visitor, the timer and the NextPressure countdown, and calls from a visitor that is no longer
 * active are ignored. Starting another item, applying a fixed pressure, or Stop cancels the
 * running visitor first. SequenceFinished is raised when time runs out for, or a skip ends, a step
 * with nothing left waiting.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Lanlefen.PressureItems;

namespace Lanlefen
{
  public class PressureScheduler : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler SequenceFinished;
    private readonly IPressureControl pressureTool;
    private readonly object visitorSync = new object();
    private ApplyPressureVisitor activeVisitor;
    private DateTime? timerStart;
    private PressureSwitch nextPressure;
    private DispatcherTimer pressureTimer;
    private Dispatcher dispatcher;

    internal PressureScheduler(IPressureControl pressureTool, Dispatcher dispatcher)
    {
      this.pressureTool = pressureTool;
      this.ApplyNextPressureCmd = new DelegateCmdNoParam(SkipToNextPressure);
      this.SuspendCmd = new DelegateCmdNoParam(Suspend);
      this.dispatcher = dispatcher;
      // The timer is bound to the given dispatcher, so Tick is handled on that dispatcher's thread
      // while visitors run on pool threads.
      this.pressureTimer = new DispatcherTimer(DispatcherPriority.Normal, this.dispatcher);
      this.pressureTimer.Tick += PressureTimer_Tick;
    }

    public PressureSwitch NextPressure
    {
      get { return nextPressure; }
      private set
      {
        if (Equals(nextPressure, value))
          return;
        nextPressure = value;
        NotifyPropertyChanged("NextPressure");
      }
    }

    public DelegateCmdNoParam ApplyNextPressureCmd { get; private set; }
    public DelegateCmdNoParam SuspendCmd { get; private set; }

    /// <summary>
    /// True while a step's timer is running; StopTimer and each timer start announce its change
    /// through TimerStart.
    /// </summary>
    public bool CanSuspend => TimerStart != null;

    private DateTime? TimerStart
    {
      get { return timerStart; }
      set
      {
        timerStart = value;
        NotifyPropertyChanged("CanSuspend");
      }
    }

    public void Apply(PressureItem item)
    {
      // The visitor walks the item on a pool thread because it blocks between steps; registering
      // it under the lock cancels the previous one.
      Task.Run(() =>
      {
        var visitor = new ApplyPressureVisitor(this);
        lock (visitorSync)
        {
          SetVisitor(visitor);
          activeVisitor = visitor;
        }
        visitor.Start(item);
      });
    }

    public void Apply(Pressure pressure)
    {
      lock (visitorSync)
      {
        // A fixed target replaces any running sequence and is held with no timer.
        SetVisitor(null);
        pressureTool.ApplyPressureTarget(pressure);
      }
    }

    public void Stop()
    {
      lock (visitorSync)
      {
        SetVisitor(null);
      }
    }

    /// <remarks>
    /// To be called with <see cref="visitorSync" /> locked!
    /// </remarks>
    private void SetVisitor(ApplyPressureVisitor visitor)
    {
      if (activeVisitor != null)
      {
        // Cancelling releases a visitor blocked between steps, so its thread sees the cancel flag
        // and returns.
        activeVisitor.Cancel();
        StopTimer();
        NextPressure = null;
      }
      activeVisitor = visitor;
    }

    private void SkipToNextPressure()
    {
      lock (visitorSync)
      {
        // A waiting item without a countdown (a switch under 1 s or after a held item) is skipped
        // to as well; the pressure will be applied automatically, dont call apply again
        if (NextPressure != null && DateTime.Now >= NextPressure.SwitchDate && pressureTimer.IsEnabled)
          return;
        // Releases the waiting visitor now; with nothing waiting, this counts as the end of the
        // sequence and raises SequenceFinished.
        activeVisitor?.TimerElapsed();
        StopTimer();
        NextPressure = null;
      }
    }

    private void Suspend()
    {
      lock (visitorSync)
      {
        // The countdown stops, but the visitor stays blocked, so the current step holds until a
        // skip or a cancel.
        StopTimer();
        NextPressure?.StopCountdown();
      }
    }

    /// <remarks>
    /// Called by <see cref="ApplyPressureVisitor" /> in the task thread
    /// </remarks>
    private void ApplyPressure(ApplyPressureVisitor requestor, SinglePressure item)
    {
      lock (visitorSync)
      {
        // A visitor replaced in the meantime must not touch the tool or the timer.
        if (!ReferenceEquals(activeVisitor, requestor))
          return;
        // The duration is rounded to whole milliseconds away from zero, so 1.5 ms waits 2 ms; a
        // result of 0 or less starts no timer, and the step holds until skipped or cancelled.
        var roundedMilliseconds = Math.Round(item.Duration.ToMilliseconds(), MidpointRounding.AwayFromZero);
        pressureTool.ApplyPressureTarget(item.Pressure);
        item.IsActive = true;
        if (roundedMilliseconds <= 0)
          return;
        pressureTimer.Interval = TimeSpan.FromMilliseconds(roundedMilliseconds);
        TimerStart = DateTime.Now;
        pressureTimer.Start();
      }
    }

    private void PressureTimer_Tick(object sender, EventArgs e)
    {
      lock (visitorSync)
      {
        // A DispatcherTimer repeats, so it is stopped first to get one tick per step.
        StopTimer();
        activeVisitor.TimerElapsed();
        NextPressure = null;
      }
    }

    private void StopTimer()
    {
      pressureTimer.Stop();
      TimerStart = null;
    }

    private void SetNextPressure(ApplyPressureVisitor requestor, SinglePressure item)
    {
      lock (visitorSync)
      {
        if (!ReferenceEquals(activeVisitor, requestor))
          return;
        // A countdown is offered only for a running timer of at least one second; shorter or
        // untimed steps show none.
        if (!TimerStart.HasValue)
          return;
        if (pressureTimer.Interval.TotalMilliseconds < 1000)
          return;
        // The switch date is the timer start plus its interval, so a 5000 ms step started at T
        // switches at T + 5 s.
        var switchDate = TimerStart.Value + pressureTimer.Interval;
        PressureSwitch pressure = null;
        if (item != null)
        {
          pressure = new PressureSwitch(item.Pressure, switchDate);
          pressure.StartCountdown(dispatcher);
        }
        NextPressure = pressure;
      }
    }

    private void NotifyPropertyChanged([CallerMemberName] string name = "")
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Walks a pressure item on the task thread one step at a time, and hands over between steps
    /// through TimerElapsed.
    /// </summary>
    private class ApplyPressureVisitor : IPressureItemVisitor
    {
      private readonly object syncObj = new object();
      private PressureScheduler scheduler;
      private bool isCancelled;
      private SinglePressure activeItem;
      private SinglePressure nextItem;
      private SinglePressure lastActiveItem;
      private AutoResetEvent waitHandle;

      public ApplyPressureVisitor(PressureScheduler scheduler)
      {
        this.scheduler = scheduler;
      }

      public void Start(PressureItem item)
      {
        try
        {
          item.Accept(this);
        }
        finally
        {
          // Clears any countdown left from this walk and disposes the wait handle, whether the
          // walk ended normally, was cancelled or threw.
          scheduler.SetNextPressure(this, null);
          if (waitHandle != null)
          {
            waitHandle.Dispose();
            waitHandle = null;
          }
        }
      }

      public void Visit(PressureSequence item)
      {
        // Passes are counted from 1. With uint.MaxValue the condition i <= item.Repetitions can
        // never fail, so the loop ends only through cancellation; with 0 nothing runs.
        for (var i = 1u; i <= item.Repetitions; i++)
        {
          foreach (var itemInSequence in item.Sequence)
          {
            if (isCancelled)
              return;
            itemInSequence.Accept(this);
            // Iteration records the current pass after each step.
            item.Iteration = i;
          }
        }
      }

      public void Visit(SinglePressure item)
      {
        var mustWait = false;
        lock (syncObj)
        {
          // The first step applies at once; every later one records itself as next and blocks
          // until TimerElapsed sets the handle.
          if (activeItem != null)
          {
            mustWait = true;
            nextItem = item;
            // The handle is created once and reused; as an AutoResetEvent it lets one wait through
            // per Set.
            if (waitHandle == null)
              waitHandle = new AutoResetEvent(false);
          }
        }
        if (mustWait)
        {
          scheduler.SetNextPressure(this, item);
          waitHandle.WaitOne();
          // After waking, the announced countdown is withdrawn before the step is applied.
          scheduler.SetNextPressure(this, null);
        }
        // A wake-up caused by a cancel must not apply the step.
        if (isCancelled)
          return;
          
        activeItem = item;
        lastActiveItem = item;
        scheduler.ApplyPressure(this, item);
      }

      public void Cancel()
      {
        isCancelled = true;
        if (activeItem != null)
          activeItem.IsActive = false;
        // Expectation is applied pressure might still 
        // be deactivated/reset if app is closed too fast.
        if (lastActiveItem != null)
          lastActiveItem.IsActive = false;
        // Releases a waiting Visit; because the flag is already set, no SequenceFinished is
        // raised.
        TimerElapsed();
      }

      public void TimerElapsed()
      {
        lock (syncObj)
        {
          if (nextItem != null)
          {
            if (activeItem != null)
              activeItem.IsActive = false;
            // this will unblock the waitHandle in 'Visit(..)'
            waitHandle.Set();
            nextItem = null;
          }
          else if (!isCancelled)
          {
            scheduler.SequenceFinished?.Invoke(this, new EventArgs());
          }
          activeItem = null;
        }
      }
    }
  }
}
