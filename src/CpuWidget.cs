/*
 * Shows processor load in a CpuWPF control as an overall bar, a per-core view, or both, with an
 * optional status line and last-update time. InitializeWidget reads the core count and the stored
 * settings. InitializeWPF builds the control for that many cores and wires its events, and
 * PopulateWPF pushes the settings into it. Each UpdateWidget call then copies the current loads
 * into whichever parts are shown. When unchecking the bar or the core view would leave both off,
 * the handler turns the other one back on, and every change is saved to the registry.
 */
using System;
using System.Windows.Controls;

namespace melriza
{
    public class CpuWidget : BaseWidget
    {
        private CpuWPF wpf;
        /// <summary>
        /// Read from cpuinfo in InitializeWidget; it sizes the control and bounds the per-core loop
        /// in UpdateWidget.
        /// </summary>
        private int numcores = 1;
        private bool showcpu = true;
        private bool showcores = true;
        private bool showstatus = true;

        public CpuWidget(string n, string t, string r) : base(n, t, r)
        { }

        /// <summary>
        /// Called to dispose object
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            wpf = null;
        }

        /// <summary>
        /// Called After constructor... put all default settings here
        /// </summary>
        protected override void InitializeWidget()
        {
            type = WidgetType.Cpu;
            // These defaults override the field initializers for showstatus and showcpu, leaving
            // only showcores on unless the registry says otherwise.
            frequency = 3;
            showstatus = false;
            showcpu= false;
            // Read before ReadRegistry and never stored, so the core count always comes from the
            // current machine.
            numcores = Utilities.cpuinfo.NumCores;
            registry = new Registry(registryname, name);
            registry.CreateGroup();
            ReadRegistry();
        }

        /// <summary>
        /// Write all settings to the registry
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("frequency", frequency);
            registry.WriteRegistry("showcpu", showcpu);
            registry.WriteRegistry("showcores", showcores);
            registry.WriteRegistry("showstatus", showstatus);
            registry.WriteRegistry("position", position);
            registry.WriteRegistry("state", active);
        }

        /// <summary>
        /// Read all Stored settings and update wpf
        /// </summary>
        protected override void ReadRegistry()
        {
            showcpu = registry.ReadRegistryBoolean("showcpu", showcpu);
            showcores = registry.ReadRegistryBoolean("showcores", showcores);
            showstatus = registry.ReadRegistryBoolean("showstatus", showstatus);
            frequency = registry.ReadRegistryInteger("frequency", frequency);
            position = registry.ReadRegistryInteger("position", position);
            active = registry.ReadRegistryString("state", active);
        }

        /// <summary>
        /// Called 0..* times to create new wpf control
        /// </summary>
        protected override void InitializeWPF()
        {
            // The core count is passed to the control's constructor, so the per-core view is built
            // for this machine's cores.
            wpf = new CpuWPF(numcores);
            wpfcontrol = wpf;
            statuswpf.WidgetUserControl = wpfcontrol;
            statuswpf.Header = name + " Log";
            statuswpf.OnFlyOutCompleted += new EventHandler(OnFlyOutCompleted);

            if (wpf != null)
            {
                wpf.OnApply += new EventHandler(OnApply);
                wpf.OnFlyOutWPF += new EventHandler(OnFlyOut);
                wpf.OnShowCPUChecked += new EventHandler(OnShowCPUChecked);
                wpf.OnShowCPUUnchecked += new EventHandler(OnShowCPUUnchecked);
                wpf.OnShowCoresChecked += new EventHandler(OnShowCoresChecked);
                wpf.OnShowCoresUnchecked += new EventHandler(OnShowCoresUnchecked);
                wpf.OnShowStatusChecked += new EventHandler(OnShowStatusChecked);
                wpf.OnShowStatusUnchecked += new EventHandler(OnShowStatusUnchecked);
             
                wpf.OnMoveUp += new EventHandler(MoveUp);
            }
            PopulateWPF();
            AppendLineToLog("WPF Initialized...");
        }

        /// <summary>
        /// Read all Stored setting and update internal data
        /// </summary>
        private void PopulateWPF()
        {
            // On a single-core machine the overall bar is forced on and the core view off,
            // overriding the stored values; these forced values are saved only when a later
            // handler writes the registry.
            if (numcores == 1)
            {
                showcores = false;
                showcpu = true;
            }
            wpf.Title = title;
            wpf.Frequency = frequency;
            wpf.ShowCores = showcores;
            wpf.ShowCPUBar = showcpu;
            wpf.ShowStatus = showstatus;
            // Placeholder status and time, shown until an update with the status line enabled
            // replaces them.
            wpf.Status = "Initializing...";
            wpf.Time = "Last Update: " + DateTime.Now.ToLongTimeString();
        }

        /// <summary>
        /// Called by the update function of SystemMonitor
        /// </summary>
        protected override void UpdateWidget()
        {
            // CoreUsage is indexed from 0 to numcores - 1 below, so it must hold at least numcores
            // entries or the indexing throws.
            System.Collections.Generic.List<double> loads = Utilities.cpuinfo.CoreUsage;

            if (showcores)
            {
                for (int i = 0; i < numcores; i++)
                {
                    wpf.UpdateCores(i, loads[i]);
                }
            }

            if (showcpu)
            {
                wpf.CPU = Utilities.cpuinfo.CpuUsage;
            }

            
            // When the status line is hidden, the status and time text are left unchanged.
            if(showstatus)
            {
                wpf.Status = "Updated";
                wpf.Time = "Last Update: " + DateTime.Now.ToLongTimeString();
            }
        }

        private void OnApply(object sender, EventArgs e)
        {
            // Takes the frequency from the settings panel, hides the settings and saves.
            ResetFrequency(wpf.Frequency);
            wpf.ShowSettings = false;
            WriteRegistry();
        }

        public void OnShowCPUChecked(object sender, EventArgs e)
        {
            showcpu = true;
            wpf.ShowCPUBar = showcpu;
            WriteRegistry();
        }

        public void OnShowCPUUnchecked(object sender, EventArgs e)
        {
            showcpu = false;
            wpf.ShowCPUBar = showcpu;
            // Keeps one view visible: if the core view is already off, hiding the bar turns the
            // core view back on, e.g. cores off then CPU unchecked leaves cores on and the bar
            // off.
            if (!showcores)
            {
                showcores = true;
                wpf.ShowCores = showcores;
            }
            WriteRegistry();
        }

        public void OnShowCoresChecked(object sender, EventArgs e)
        {
            showcores = true;
            wpf.ShowCores = showcores;
            WriteRegistry();
        }

        public void OnShowCoresUnchecked(object sender, EventArgs e)
        {
            showcores = false;
            wpf.ShowCores = showcores;
            // Mirror of OnShowCPUUnchecked: hiding the cores while the bar is off turns the bar
            // back on.
            if (!showcpu)
            {
                showcpu = true;
                wpf.ShowCPUBar = showcpu;
            }
            WriteRegistry();
        }

        public void OnShowStatusChecked(object sender, EventArgs e)
        {
            showstatus = true;
            wpf.ShowStatus = true;
            WriteRegistry();
        }

        public void OnShowStatusUnchecked(object sender, EventArgs e)
        {
            showstatus = false;
            wpf.ShowStatus = false;
            WriteRegistry();
        }

        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            // The arrow state is applied only when it changed, and the flag is then reset.
            if (showarrowchanged)
            {
                wpf.ShowUpArrow = showarrow;
            }
            showarrowchanged = false;
        }
    }
}
