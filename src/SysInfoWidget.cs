using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;

namespace melriza
{
    /// <summary>
    /// SysInfoWidget displays system information such as machine name, OS version, power, memory and uptime.
    /// </summary>
    public class SysInfoWidget : BaseWidget
    {
        // WPF
        private SysInfoWPF wpf;

        // Options and settings
        private bool showosversion;
        private bool showuptime;

        /// <summary>
        /// Constructor
        /// </summary>
        public SysInfoWidget(string n, string t, string r)
            : base(n, t, r)
        {
        }

        /// <summary>
        /// Cleanup before destroying the widget.
        /// </summary>
        public override void Dispose()
        {
            // Call the base class dispose
            base.Dispose();

            // Class specific cleanup
            wpf = null;
        }

        /// <summary>
        /// Called before initializing WPF definitions.
        /// </summary>
        protected override void InitializeWidget()
        {
            // These defaults must be set before ReadRegistry, because each read passes the current
            // field as its fallback, so a missing key keeps the value set here.
            type = WidgetType.SysInfo;
            frequency = 15;
            showosversion = false;
            showuptime = false;

            // Registry within the Widget branch
            registry = new Registry(registryname, name);
            // The group is created before reading so the reads below have a branch to look in on
            // first run.
            registry.CreateGroup();

            // Read registry
            ReadRegistry();
        }

        /// <summary>
        /// Write values to the registry.
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("frequency", frequency);
            registry.WriteRegistry("position", position);
            registry.WriteRegistry("state", active);
            registry.WriteRegistry("showosversion", showosversion);
            registry.WriteRegistry("showuptime", showuptime);
        }

        /// <summary>
        /// Read values from the registry.
        /// </summary>
        protected override void ReadRegistry()
        {
            // A key that is absent leaves the field at its default; the stored state is read as a
            // string, unlike the options, which are booleans.
            frequency = registry.ReadRegistryInteger("frequency", frequency);
            position = registry.ReadRegistryInteger("position", position);
            active = registry.ReadRegistryString("state", active);
            showosversion = registry.ReadRegistryBoolean("showosversion", showosversion);
            showuptime = registry.ReadRegistryBoolean("showuptime", showuptime);
        }

        /// <summary>
        /// Setup the widgets WPF control and add it to the WidgetBarWindow
        /// </summary>
        protected override void InitializeWPF()
        {
            // Create the WPF control
            wpf = new SysInfoWPF();
            wpfcontrol = wpf;

            // Set the WPF as content for the main window
            statuswpf.WidgetUserControl = wpfcontrol;

            // Events
            statuswpf.Header = name + " Log";
            statuswpf.OnFlyOutCompleted += new EventHandler(OnFlyOutCompleted);
            // With MaxLines at 10 the fly-out keeps only the most recent log lines.
            statuswpf.FlyOutHeight = 110;
            statuswpf.FlyOutWidth = 250;
            statuswpf.MaxLines = 10;

            if (wpf != null)
            {
                wpf.OnApply += new EventHandler(OnApply);
                wpf.OnMoveUp += new EventHandler(MoveUp);
                wpf.OnFlyOutWPF += new EventHandler(OnFlyOut);
                wpf.OnShowOSVersionChecked += new EventHandler(OnShowOSVersionChecked);
                wpf.OnShowOSVersionUnChecked += new EventHandler(OnShowOSVersionUnchecked);
                wpf.OnShowUpTimeChecked += new EventHandler(OnShowUpTimeChecked);
                wpf.OnShowUpTimeUnChecked += new EventHandler(OnShowUpTimeUnchecked);

                // Set values
                wpf.ShowOSVersion = showosversion;
                wpf.ShowUpTime = showuptime;
            }

            // The log line comes before PopulateWPF so the machine name and OS version lines
            // follow it in the fly-out.
            AppendLineToLog("WPF Initialized...");

            PopulateWPF();
        }

        /// <summary>
        /// Fill in the WPF with relevant information.
        /// </summary>
        private void PopulateWPF()
        {
            wpf.Title = title;
            wpf.Frequency = frequency;
            wpf.ShowOSVersion = showosversion;
            wpf.ShowUpTime = showuptime;

            // The assignment both fills the WPF field and yields the logged text; machine name and
            // OS version are set only here, never on a timer tick.
            AppendLineToLog("-- " + (wpf.MacineName = Utilities.systeminfo.MachineName));
            AppendLineToLog("-- " + (wpf.OSVersion = Utilities.systeminfo.OSFriendlyName));
        }

        /// <summary>
        /// Update the current widget.
        /// </summary>
        protected override void UpdateWidget()
        {
            wpf.Date = Utilities.systeminfo.MediumDateTime;
            wpf.Power = Utilities.systeminfo.BatteryStatus;
            wpf.Memory = Utilities.memoryinfo.MemoryStatus;
			// Uptime is refreshed only while the option is on; when off, UpTime keeps its last
			// text.
			if (showuptime) { wpf.UpTime = "Up: " + Utilities.systeminfo.UpTimeString; }
        }

        /// <summary>
        /// Workflow when the Apply button is clicked
        /// </summary>
        private void OnApply(object sender, EventArgs e)
        {
            // Restart the timer
            ResetFrequency(wpf.Frequency);

            // Close the settings
            wpf.ShowSettings = false;

            // Save the values
            WriteRegistry();
        }

        /// <summary>
        /// Update the visual display of the widget.
        /// </summary>
        public override void UpdateDisplay()
        {
            // Call the base
            base.UpdateDisplay();

            // Update values based upon whether the current event happened
            if (showarrowchanged) wpf.ShowUpArrow = showarrow;

            // Clearing the flag means the arrow is pushed to the WPF only on the first update
            // after it changes.
            showarrowchanged = false;
        }

        /// <summary>
        /// Show the OS Version in the widget 
        /// </summary>
        public void OnShowOSVersionChecked(object sender, EventArgs e)
        {
            // Option toggles save at once rather than waiting for Apply; WriteRegistry writes all
            // five values, not just this one.
            showosversion = true;

            // Update the WPF
            wpf.ShowOSVersion = true;
            WriteRegistry();
        }

        /// <summary>
        /// Don't Show the OS Version in the widget 
        /// </summary>
        public void OnShowOSVersionUnchecked(object sender, EventArgs e)
        {
            showosversion = false;

            // Update the WPF
            wpf.ShowOSVersion = false;
            WriteRegistry();
        }

        /// <summary>
        /// Show the UpTime in the widget 
        /// </summary>
        public void OnShowUpTimeChecked(object sender, EventArgs e)
        {
            showuptime = true;

            // Update the WPF
            wpf.ShowUpTime = true;
            WriteRegistry();
        }

        /// <summary>
        /// Don't Show the UpTime in the widget 
        /// </summary>
        public void OnShowUpTimeUnchecked(object sender, EventArgs e)
        {
            showuptime = false;

            // Update the WPF
            wpf.ShowUpTime = false;
            WriteRegistry();
        }
    }
}
