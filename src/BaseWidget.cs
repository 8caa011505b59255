/*
 * Provides the common base for desktop widgets: a subclass supplies InitializeWidget,
 * InitializeWPF and UpdateWidget, and this class drives them. The constructor stores name, title
 * and registry name, calls both initializers, hooks the status fly-out and only then creates the
 * timer, which ticks every second until the first Update resets it. Each tick goes OnUpdate,
 * Update, UpdateWidget with the timer stopped around the work. Position, arrow and config flags
 * feed UpdateDisplay, and a log string is kept in step with the fly-out panel while it is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace melriza
{
    public class BaseWidget : IDisposable
    {
        #region properties
        /// <summary>
        /// The null check lets a subclass set Frequency from InitializeWidget or InitializeWPF,
        /// which run before InitializeTimer creates the timer; the value then takes effect at the
        /// first Update. Units are seconds, so 90 becomes a 1 min 30 s interval.
        /// </summary>
        public int Frequency { get { return frequency; } set { frequency = value; if (timer != null) { timer.Set(frequency);} } }
        public string WidgetName { get { return name; } set { name = value; } }
        public string WidgetTitle { get { return title; } set { title = value; } }
        public string Active { get { return active; } set { active = value; } }
        public bool IsLoaded { get { return isloaded; } set { isloaded = value; } }

        public WidgetType Type { get { return type; } }

        public UserControl WPFControl { get { return wpfcontrol; } }

        public int WidgetPosition
        {
            get { return position; }
            set 
            {
                // The value is stored under the "position" key before the arrow changes, so
                // registry must be assigned by the time this setter runs. Position 0 hides the
                // arrow and any other value shows it.
                position = value;
                WritePositionRegistry(position); 
            if (position == 0)
            {
                HideArrow(); 
            }
            else
            {
                ShowArrow(); 
            }
            }
        }
        #endregion properties

        #region variables
        public enum UpdateInterval { Immediate, Delayed, Frequency };
        public enum WidgetType { Base, Clock, Cpu, Global, Network, PostIt, SysControl, SysInfo, Weather, NetworkMonitor }
        protected Registry registry;
        protected string name = "basewidget";
        protected string title = "basewidget";
        protected string registryname = "melriza";
        protected UserControl wpfcontrol;
        protected bool showconfig = true;
        protected int position = 0;
        protected bool showarrow = true;
        protected bool showconfigchanged = false;
        protected bool showarrowchanged = false;
        protected string active = "active";

        protected bool donotstarttimer = false;        

        //timer to update widget either every X minutes or at the frequency update
        protected Timer timer;
        /// <summary>
        /// Selects which of frequency, frequency_immediate (5 s) or frequency_delayed (30 s)
        /// AdjustTimerBasedOnUpdateInterval applies.
        /// </summary>
        protected UpdateInterval updateinterval = BaseWidget.UpdateInterval.Frequency;
        protected int frequency = 1;  
        protected int frequency_immediate = 5;
        protected int frequency_delayed = 30; 

        protected bool isfirstupdate = true;

        protected bool isloaded = false;  
        protected bool wpfcreated = false; 

        //store previous log info
        protected string log = "";
        protected FlyOutStatusWPF statuswpf = new FlyOutStatusWPF();
        protected bool flyoutwpfvissible = false;
        protected WidgetType type;
        #endregion variables


        #region events
        public System.EventHandler OnMoveUp;
        public System.EventHandler OnHideGlobalWidget;
        #endregion

     
        #region ctor
        public BaseWidget(string n, string t, string r)
        {
            name = n;
            title = t;
            registryname = r; 

            // Both initializers are virtual and run before the derived constructor body and before
            // the timer exists, so overrides cannot rely on fields set in that body or on timer.
            InitializeWidget();
            InitializeWPF();
            // The fly-in completes the toggle that OnFlyOutCompleted starts on the way out.
            statuswpf.OnFlyInCompleted += new EventHandler(OnFlyOutCompleted);
            InitializeTimer();
        }
        #endregion ctor


        #region timer
        private void InitializeTimer()
        {
            timer = new Timer();
            if (timer != null)
            { 
                timer.OnUpdate += new EventHandler(OnUpdate);
                timer.Initialize();
            }
            // The first interval is one second whatever frequency holds, and nothing ticks until
            // Start is called.
            timer.Set(1); 
        }

        public virtual void Start()
        {
            // A widget that sets donotstarttimer never ticks, and Update leaves it stopped too
            // because it restarts through this method.
            if (donotstarttimer) return; 

            if (timer != null) { timer.Start(); }
        }

        public virtual void Stop()
        {
            if (timer != null) { timer.Stop(); }
        }

        public virtual void CheckMissedEvent()
        {
        }

        public virtual void AdjustTimerBasedOnUpdateInterval()
        {
            // Example: Delayed calls timer.Set(30), which Timer splits into 0 h 0 min 30 s.
            switch(updateinterval)
            {
                case BaseWidget.UpdateInterval.Delayed: if(timer != null) { timer.Set(frequency_delayed);} break;
                case BaseWidget.UpdateInterval.Frequency: if (timer != null) { timer.Set(frequency); } break;
                case BaseWidget.UpdateInterval.Immediate: if (timer != null) { timer.Set(frequency_immediate); } break;
            }
           
        }

        public void OnUpdate(object sender, EventArgs e)
        {
            Update();
        }

        public void Update()
        {
            // Stopping first keeps a tick from arriving during UpdateWidget, and the restart at
            // the end measures the next interval from the moment the work finished.
            if (timer != null) { Stop(); }
            
            UpdateWidget();
            
            // While this flag holds, any interval set during UpdateWidget, such as by
            // AdjustTimerBasedOnUpdateInterval, is replaced with frequency.
            if (isfirstupdate) {
                ResetFrequency(frequency); }

            if (timer != null) { Start(); }
        }

        protected void ResetFrequency(int newfrequency)
        {
            Frequency = newfrequency;
        }

        #endregion timer

        #region registry
        private void WritePositionRegistry(int value)
        {
            registry.WriteRegistry("position", value.ToString());
        }

        void WriteToRegistry(string key, string value)
        {
            registry.WriteRegistry(key, value);
        }
        #endregion registry


         #region virtuals
        protected virtual void InitializeWPF() { }
        protected virtual void InitializeWidget() { }
        protected virtual void UpdateWidget() { }
        protected virtual void ReadRegistry() { }
        public virtual void WriteRegistry() { }

        public virtual void UpdateDisplay()
        {
            // The base version only adjusts flags: position 0 forces the arrow off even right
            // after ShowArrow, and showarrowchanged is set on every call; this class never clears
            // the changed flags.
            if (position == 0) { showarrow = false; }
            showarrowchanged = true;
        }
        #endregion virtuals


        #region methods
        public void ShowConfig()
        {
            showconfig = true;
            showconfigchanged = true;
            UpdateDisplay(); 
        }

        public void HideConfig()
        {
            showconfig = false;
            showconfigchanged = true;
            UpdateDisplay(); 
        }

        public void ShowArrow()
        {
            showarrow = true;
            showarrowchanged = true;
            UpdateDisplay(); 
        }

        public void HideArrow()
        {
            showarrow = false;
            showarrowchanged = true;
            UpdateDisplay(); 
        }

        #endregion methods

        #region delegates
        protected virtual void OnFlyOut(object sender, EventArgs e) { statuswpf.Fly(); }

        protected virtual void OnFlyOutCompleted(object sender, EventArgs e) 
        {
            // Each completed fly animation flips visibility; on becoming visible the whole
            // accumulated log is handed to the panel, after which the Append methods mirror each
            // addition.
            flyoutwpfvissible = !flyoutwpfvissible;
            if (flyoutwpfvissible) { statuswpf.Log = log; }
        }

        protected virtual void MoveUp(object sender, EventArgs e)
        { if (OnMoveUp != null) { OnMoveUp(this, e); } }
       
        public virtual void Dispose()
        {
            // Afterwards timer is null, and Start, Stop, the Frequency setter and Update skip it
            // through their null checks.
            timer.Dispose();
            timer = null; 
            statuswpf.Stop();
            statuswpf = null;
        }

        protected void ClearLog()
        {
            log = "";
            if (flyoutwpfvissible)
            {
                statuswpf.Log = "";
            }
        }

        protected void AppendToLog(string text)
        {
            // log always grows; the panel gets the same text only while visible, so it keeps pace
            // with log after the handover made when it opened.
            log += text;
            if (flyoutwpfvissible)
            {
                statuswpf.Log += text;
            }
        }
        protected void AppendLineToLog(string text)
        {
            log += text + System.Environment.NewLine; 
            if (flyoutwpfvissible)
            {
                statuswpf.Log += text + System.Environment.NewLine;
            }
        }
        #endregion delegates
    }
}
