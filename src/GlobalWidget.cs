/*
 * Holds app-wide appearance settings, six color names and a taskbar flag, which are stored in the
 * registry and edited through a GlobalWPF control. InitializeWPF pushes the stored values into the
 * control. On apply, the control's values are copied back, turned into brushes in the
 * application's resource dictionary and saved, and OnTaskBarChanged is raised for listeners. The
 * widget runs no timed work: its timer is not started and UpdateWidget is empty.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;

namespace melriza
{
    class GlobalWidget : BaseWidget
    {
        /// <summary>
        /// Raised with null event data after the taskbar flag is read from the control and saved,
        /// including once when the control is first built.
        /// </summary>
        public EventHandler OnTaskBarChanged;

        /// <summary>
        /// Color values are strings that are later parsed by BrushConverter, so names such as
        /// "Orange" work as defaults; these fields are shared between the registry, the control and
        /// the application resources.
        /// </summary>
        private string cbody = "Orange";
        private string ctext = "Black";
        private string tbody = "Black";
        private string ttext = "White";
        private string sbody = "Gray";
        private string stext = "White";
        private bool taskbar;
        private GlobalWPF wpf;

        /// <summary>
        /// Read-only access for other code; the values change only through the control, via
        /// UpdateGlobalColors and UpdateTaskBarChanged.
        /// </summary>
        public string CText { get { return ctext; } }
        public string CBody { get { return cbody; } }
        public string TText { get { return ttext; } }
        public string TBody { get { return tbody; } }
        public string SText { get { return stext; } }
        public string SBody { get { return sbody; } }
        public bool TaskBar { get { return taskbar; } }
        

        public GlobalWidget(string n, string t, string r) : base(n, t, r)
        { }

        /// <summary>
        /// Called After constructor...put all default settings here
        /// </summary>
        protected override void InitializeWidget()
        {
            type = WidgetType.Global;
            frequency = 43200;
            // No timer is started for this widget, so the frequency set above does not drive any
            // updates.
            donotstarttimer = true;

            registry = new Registry(registryname, name);
            registry.CreateGroup();
            ReadRegistry();
        }

        /// <summary>
        /// Write all settings to the registry
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("cbody", cbody);
            registry.WriteRegistry("ctext", ctext);
            registry.WriteRegistry("tbody", tbody);
            registry.WriteRegistry("ttext", ttext);
            registry.WriteRegistry("sbody", sbody);
            registry.WriteRegistry("stext", stext);
            registry.WriteRegistry("taskbar", taskbar);
        }

        /// <summary>
        /// Read all Stored settings and update wpf
        /// </summary>
        protected override void ReadRegistry()
        {
            cbody = registry.ReadRegistryString("cbody", cbody);
            ctext = registry.ReadRegistryString("ctext", ctext);
            tbody = registry.ReadRegistryString("tbody", tbody);
            ttext = registry.ReadRegistryString("ttext", ttext);
            sbody = registry.ReadRegistryString("sbody", sbody);
            stext = registry.ReadRegistryString("stext", stext);
            taskbar = registry.ReadRegistryBoolean("taskbar", taskbar);
        }

        /// <summary>
        /// Called 0..* times to create new wpf control
        /// </summary>
        protected override void InitializeWPF()
        {
            wpf = new GlobalWPF();
            wpfcontrol = wpf;

            if (wpf != null)
            {
                wpf.OnApply += new EventHandler(OnApply);
                wpf.Title = title;
                wpf.TaskBar = taskbar;
                
                // Fills the control's colors from the stored values, then raises the taskbar event
                // so listeners receive the stored flag.
                UpdateWPFColors();
                UpdateTaskBarChanged();
            }
        }

        /// <summary>
        /// Called by the update function of SystemMonitor
        /// </summary>
        protected override void UpdateWidget()
        { }

        /// <summary>
        /// Copies the fields into the control; UpdateGlobalColors copies in the other direction.
        /// </summary>
        public void UpdateWPFColors()
        {
            wpf.CBody = cbody;
            wpf.CText = ctext;
            wpf.TBody = tbody;
            wpf.TText = ttext;
            wpf.SBody = sbody;
            wpf.SText = stext;

            wpf.UpdateDisplay();
        }

        public void UpdateGlobalColors()
        {
            Brush brush = null;

            cbody = wpf.CBody;
            ctext = wpf.CText;
            tbody = wpf.TBody;
            ttext = wpf.TText;
            sbody = wpf.SBody;
            stext = wpf.SText;

            // Each key in Application.Current.Resources is replaced with a new brush, so elements
            // that use these keys as dynamic resources pick up the new colors. A string
            // BrushConverter cannot parse throws here, before WriteRegistry runs, and any keys set
            // before it stay replaced.
            brush = (Brush)new BrushConverter().ConvertFromString(cbody);
            System.Windows.Application.Current.Resources["cbodyColor"] = brush;
            brush = (Brush)new BrushConverter().ConvertFromString(ctext);
            System.Windows.Application.Current.Resources["ctextColor"] = brush;
            brush = (Brush)new BrushConverter().ConvertFromString(tbody);
            System.Windows.Application.Current.Resources["tbodyColor"] = brush;
            brush = (Brush)new BrushConverter().ConvertFromString(ttext);
            System.Windows.Application.Current.Resources["ttextColor"] = brush;
            brush = (Brush)new BrushConverter().ConvertFromString(sbody);
            System.Windows.Application.Current.Resources["sbodyColor"] = brush;
            brush = (Brush)new BrushConverter().ConvertFromString(stext);
            System.Windows.Application.Current.Resources["stextColor"] = brush;
            WriteRegistry();
        }

        public void UpdateTaskBarChanged()
        {
            taskbar = wpf.TaskBar;
            WriteRegistry();
            if (OnTaskBarChanged != null)
            {
                OnTaskBarChanged(this, null);
            }
        }

        public void OnApply(object sender, EventArgs e)
        {
            // The panel is hidden through the base event first, whether or not anything changed.
            if (OnHideGlobalWidget != null)
            {
                OnHideGlobalWidget(this, e);
            }
            // Colors and the taskbar flag are applied only when the control reports pending
            // changes, and the flag is then cleared so a later apply without edits does nothing.
            if (wpf.ApplyChanges)
            {
                UpdateGlobalColors();
                UpdateTaskBarChanged();
                wpf.ApplyChanges = false;
            }
        }
    }
}
