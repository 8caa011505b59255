/*
 * Provides a note widget that keeps a block of text and the height of its text box in the
 * registry. InitializeWidget loads saved values, InitializeWPF passes them to the control and
 * wires its events, and the text is saved each time the text box loses focus. Apply stores the
 * frequency and height and hides the settings. InitializeWidget sets donotstarttimer, and
 * UpdateWidget is empty, so a refresh does nothing.
 */
using System;
using System.Net.NetworkInformation;
using NativeWifi;
using Microsoft.Win32;
 
namespace melriza
{
    class PostItWidget : BaseWidget
    {
        // MainWindow User Control 
        private PostItWPF wpf;

        // Widget Variables
        private string notes = "Enter Text";
        /// <summary>
        /// Default height of the text box, used until a saved value is read.
        /// </summary>
        private int height = 150;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="n">name of widget</param>
        /// <param name="t">title of widget</param>
        public PostItWidget(string n, string t, string r) : base(n, t, r)
        {
        }

        public override void Dispose()
        {
            base.Dispose();
            wpf = null;
        }
        #region Abstract Methods

        protected override void InitializeWidget()
        {
            type = WidgetType.Weather;
            frequency = 12* 3600; //12 hours
            donotstarttimer = true;
            registry = new Registry(registryname, this.name);
            registry.CreateGroup();
            ReadRegistry();
        }

        /// <summary>
        /// Every call stores all four values, so saving the notes also saves the height again.
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("height", height);
            registry.WriteRegistry("notes", notes);

            // static 
            registry.WriteRegistry("position", position);
            registry.WriteRegistry("state", active);
        }

        /// <summary>
        /// When no value has been saved, the defaults "Enter Text" and 150 are kept.
        /// </summary>
        protected override void ReadRegistry()
        {
            height = registry.ReadRegistryInteger("height", height);
            notes = registry.ReadRegistryString("notes", notes);
            
            // static
            position = registry.ReadRegistryInteger("position", position);
            active = registry.ReadRegistryString("state", active);
        }

        protected override void InitializeWPF()
        {
            wpf = new PostItWPF();
            wpfcontrol = wpf;
            statuswpf.WidgetUserControl = wpfcontrol;
            statuswpf.Header = name + " Log";
            statuswpf.OnFlyOutCompleted += new EventHandler(OnFlyOutCompleted);

            if (this.wpf != null)
            {
                wpf.OnApply += new EventHandler(OnApply);
                wpf.OnTextBoxLostFocus += new EventHandler(this.OnTextBoxLostFocus);
                wpf.OnMoveUp += new EventHandler(MoveUp);
                wpf.OnFlyOutWPF += new EventHandler(this.OnFlyOut);
            }

            PopulateWPF();
            AppendLineToLog("WPF Initialized...");
        }

        private void PopulateWPF()
        {
            wpf.Title = title;
            wpf.Frequency = frequency;
            wpf.Notes = notes;
            wpf.TextHeight = height;
        }

        protected override void UpdateWidget()
        {
        }

        /// <summary>
        /// The notes field is updated only here, so text typed since the last loss of focus is not
        /// saved.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            notes = wpf.Notes;
            this.WriteRegistry();
        }

        /// <summary>
        /// Frequency and height are applied before the settings panel closes, and then everything
        /// is saved; ResetHeight may already have saved once.
        /// </summary>
        private void OnApply(object sender, EventArgs e)
        {
            ResetFrequency(wpf.Frequency);
            ResetHeight();
            wpf.ShowSettings = false;
            WriteRegistry();
        }

        /// <summary>
        /// When the control's Height differs from the stored height, the stored height takes the
        /// control's TextHeight and is saved; when Height is 150 and the stored height is 150,
        /// nothing changes.
        /// </summary>
        private void ResetHeight()
        {
            if (wpf.Height != height)
            {
                height = wpf.TextHeight;
                WriteRegistry();
            }
        }

        /// <summary>
        /// Forwards the up-arrow visibility only after the base flags a change, then clears the
        /// flag.
        /// </summary>
        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            if (showarrowchanged)
            {
                this.wpf.ShowUpArrow = showarrow;
            }
            showarrowchanged = false;
        }
        #endregion
    }
}
