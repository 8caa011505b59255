/*
 * Wraps a WPF DispatcherTimer so callers set intervals in whole seconds and receive an OnUpdate
 * callback. Initialize must run once before Start to hook the tick and apply the current interval,
 * and OnUpdate needs a handler before the first tick because the tick invokes it directly.
 * TickEnabled records whether the timer is running, so Set changes the interval without starting a
 * stopped timer.
 */
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace melriza
{
    public class Timer : IDisposable
    {
        #region properties
        public void Initialize()
        {
            TickDispatcher.Tick += TickDispatcher_Tick;
            TickDispatcher.Interval = TickInterval;
        }
        #endregion
      
        #region variables
        DispatcherTimer TickDispatcher = new DispatcherTimer();
        TimeSpan TickInterval = new TimeSpan(0, 0, 1);
        #endregion
        
        #region delegates        
        public EventHandler OnUpdate;
        #endregion delegates
 
        #region ctor
        public Timer()
        {
        }
        #endregion ctor

        #region methods
        private bool TickEnabled = false;

        public void Dispose()
        {
            Stop();
            TickDispatcher = null;
            OnUpdate = null; 
        }

        public void TickDispatcher_Tick(object sender, EventArgs e)
        {
            OnUpdate(sender, e);
        }

        public void Start()
        {
            TickDispatcher.Start();
            TickEnabled = true;
        }

        public void Stop()
        {
            TickEnabled = false;
            TickDispatcher.Stop();
        }

        public void Set(int hours, int minutes, int seconds)
        {
            // A running timer is stopped and restarted so the new interval counts from now.
            if (TickEnabled) { TickDispatcher.Stop(); }
            TickInterval = new TimeSpan(hours, minutes, seconds);
            TickDispatcher.Interval = TickInterval;
            if (TickEnabled) { TickDispatcher.Start(); }
        }

        public void SetMilliseconds(int milliseconds)
        {
            if (TickEnabled) { TickDispatcher.Stop(); }
            TickInterval = new TimeSpan(0, 0, 0, 0, milliseconds);
            TickDispatcher.Interval = TickInterval;
            if (TickEnabled) { TickDispatcher.Start(); }
        }

        public void Set(int seconds)
        {
            // Example: 3725 seconds gives 1 hour with 125 left, then 2 minutes with 5 left, so
            // 1:02:05.
            int hours = seconds / 3600; seconds -= (hours * 3600);
            int minutes = seconds / 60; seconds -= (minutes * 60);
            Set(hours, minutes, seconds); 
        }
        #endregion methods
    }
}
