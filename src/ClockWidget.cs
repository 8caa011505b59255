/*
 * Shows the current time in a ClockWPF control, as 24-hour or AM/PM text, with or without seconds.
 * Those choices, plus position, frequency and state, are kept in the widget's registry group.
 * InitializeWidget loads the settings and subscribes to the system TimeChanged event, and
 * InitializeWPF builds the control and wires its checkbox and apply events. Each UpdateWidget call
 * then refreshes the time zone, the time and the AM/PM text in that order. The isupdating and
 * systemtimechanged flags are shared between the update path and the event handlers, and Dispose
 * removes the TimeChanged subscription.
 */
using System;


namespace melriza
{
    public class ClockWidget : BaseWidget
    {
        private ClockWPF wpf;
        private bool showseconds;
        /// <summary>
        /// True only while UpdateWidget runs; the checkbox handlers test it so that a handler fired
        /// during an update does not start a nested update.
        /// </summary>
        private bool isupdating;
        /// <summary>
        /// Set by the system TimeChanged event and cleared once UpdateTimeZone has read the time
        /// zone again.
        /// </summary>
        private bool systemtimechanged;
        private int updates;
        private bool show24 = true;
        /// <summary>
        /// Makes the first UpdateTimeZone call read the time zone even if no time change has been
        /// reported.
        /// </summary>
        private bool isfirstrun = true;

        public ClockWidget(string n, string t, string r) : base(n, t, r)
        { }


        public override void Dispose()
        {
            // SystemEvents.TimeChanged is a static event, so without this removal it would keep a
            // reference to the disposed widget and keep calling its handler.
            Microsoft.Win32.SystemEvents.TimeChanged -= new EventHandler(OnSystemTimeChanged);
            base.Dispose();
            wpf = null;
        }

        /// <summary>
        /// Called After constructor... put all default settings here
        /// </summary>
        protected override void InitializeWidget()
        {
            // These defaults are set before ReadRegistry, so stored values override them and they
            // apply only when nothing is stored.
            frequency = 1;
            systemtimechanged = false;
            type = WidgetType.Clock;
            registry = new Registry(registryname, name);
            registry.CreateGroup();
            ReadRegistry();
            Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(OnSystemTimeChanged);
        }

        /// <summary>
        /// Write all settings to the registry
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("show24hour", show24);
            registry.WriteRegistry("showseconds", showseconds);
            registry.WriteRegistry("position", position);
            registry.WriteRegistry("frequency", frequency);
            registry.WriteRegistry("state", active);
        }

        /// <summary>
        /// Read all Stored settings and update wpf
        /// </summary>
        protected override void ReadRegistry()
        {
            show24 = registry.ReadRegistryBoolean("show24hour", show24);
            showseconds = registry.ReadRegistryBoolean("showseconds", showseconds);
            position = registry.ReadRegistryInteger("position", position);
            frequency = registry.ReadRegistryInteger("frequency", frequency);
            // Each read passes the current field as the fallback, so a missing value keeps the
            // default from the field initializer or InitializeWidget.
            active = registry.ReadRegistryString("state", active);
        }

        protected override void InitializeWPF()
        {
            wpf = new ClockWPF();
            wpfcontrol = wpf;
            statuswpf.WidgetUserControl = wpfcontrol;
            statuswpf.Header = name + " Log";
            statuswpf.OnFlyOutCompleted += new EventHandler(OnFlyOutCompleted);

            if (wpf != null)
            {
                wpf.OnApply += new EventHandler(OnApply);
                wpf.OnFlyOutWPF += new EventHandler(OnFlyOut);
                wpf.OnShow24Checked += new EventHandler(OnShow24Checked);
                wpf.OnShow24UnChecked += new EventHandler(OnShow24UnChecked);
                wpf.OnShowSecondsChecked += new EventHandler(OnShowSecondsChecked);
                wpf.OnShowSecondsUnChecked += new EventHandler(OnShowSecondsUnChecked);

                wpf.OnApply += new EventHandler(OnApply);

                wpf.OnMoveUp += new EventHandler(MoveUp);

                // The control is seeded from the fields loaded by ReadRegistry, so it opens
                // showing the stored settings.
                wpf.Title = title;
                wpf.Frequency = frequency;
                wpf.Show24 = show24;
                wpf.ShowSeconds = showseconds;
            }
            // Fills the new control with the time at once instead of leaving it blank until the
            // first timed update.
            PopulateWPF();
            AppendLineToLog("WPF Initialized...");
        }

        private void PopulateWPF()
        {
            UpdateWidget();
        }

        /// <summary>
        /// Called by the update function of SystemMonitor
        /// </summary>
        protected override void UpdateWidget()
        {
            isupdating = true;
            UpdateTimeZone();
            UpdateTime();
            UpdateAMPM();
            isupdating = false;
        }

        private void UpdateTimeZone()
        {
            // The time zone is read only on the first update and after a system time change, and
            // both flags are cleared together so the next update skips this step.
            if (isfirstrun || systemtimechanged)
            {
                wpf.TimeZone = Utilities.systeminfo.CurrentTimeZone;
                isfirstrun = false;
                systemtimechanged = false;
            }
        }

        private void UpdateTime()
        {
            string time = null;

            if (show24)
            {
                time = Utilities.systeminfo.MilitaryTime;
            }
            else
            {
                time = Utilities.systeminfo.CivilianTime;
            }

            // Dropping the last three characters removes the seconds part, e.g. "14:05:09" becomes
            // "14:05"; a time string shorter than three characters makes Substring throw.
            if (!showseconds)
            {
                time = time.Substring(0, time.Length - 3);
            }
            wpf.Time = time;
        }

        private void UpdateAMPM()
        {
            // 24-hour text has no suffix, so the AM/PM field is blanked rather than left holding
            // an earlier value.
            if (show24)
            {
                wpf.AMPM = "";
            }
            else
            {
                if (Utilities.systeminfo.IsAM)
                {
                    wpf.AMPM = "AM";
                }
                else
                {
                    wpf.AMPM = "PM";
                }
            }
        }

        private void OnSystemTimeChanged(object sender, EventArgs e)
        {
            systemtimechanged = true;
        }

        private void OnApply(object sender, EventArgs e)
        {
            // The frequency entered in the settings panel becomes the update frequency, then the
            // settings are hidden and saved.
            ResetFrequency(wpf.Frequency);
            wpf.ShowSettings = false;
            WriteRegistry();
        }

        public void OnShow24Checked(object sender, EventArgs e)
        {
            show24 = true;
            wpf.Show24 = true;
            WriteRegistry();
            if (!isupdating)
            {
                UpdateWidget();
            }
        }

        public void OnShow24UnChecked(object sender, EventArgs e)
        {
            show24 = false;
            wpf.Show24 = false;
            WriteRegistry();
            if (!isupdating)
            {
                UpdateWidget();
            }
        }

        /// <summary>
        /// Turning seconds on also forces the update frequency to 1 and shows that value in the
        /// control, so the displayed seconds follow each update; the new choice is saved.
        /// </summary>
        public void OnShowSecondsChecked(object sender, EventArgs e)
        {
            showseconds = true;
            if (!isupdating)
            {
                UpdateWidget();
            }
            ResetFrequency(1);
            wpf.Frequency = 1;
            wpf.ShowSeconds = showseconds;
            WriteRegistry();
            if (!isupdating)
            {
                UpdateWidget();
            }
        }

        public void OnShowSecondsUnChecked(object sender, EventArgs e)
        {
            // Turning seconds off sets the frequency to 15 and saves it, and the time is redrawn
            // at once so the seconds disappear without waiting for the next timed update.
            ResetFrequency(15);
            showseconds = false;
            UpdateWidget();
            wpf.Frequency = 15;
            wpf.ShowSeconds = showseconds;
            WriteRegistry();
            if (!isupdating)
            {
                UpdateWidget();
            }
        }

        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            // The up arrow is pushed to the control only when the flag says it changed, and the
            // flag is then cleared so each change is applied once.
            if (showarrowchanged)
            {
                wpf.ShowUpArrow = showarrow;
            }
            showarrowchanged = false;
        }
    }
}
