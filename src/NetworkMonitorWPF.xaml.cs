/*
 * A WPF user control that shows one monitored network entry as a name label with up-arrow and
 * config labels, plus a settings area that can be shown or collapsed. The owner subscribes to the
 * public EventHandler fields, and label clicks, the double-click on the name and the update button
 * raise them. The settings area's text boxes and combo boxes are read and written through the
 * Update* properties. Visibility comes from three bool fields, which the property setters and the
 * constructor apply to the named elements. The update button first runs validations that overwrite
 * unparseable numbers with defaults, so the int getters can parse the text once OnUpdate fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace melriza
{
    public partial class NetworkMonitorWPF : UserControl
    {
        #region Event Handler
        /// <summary>
        /// Plain delegate fields rather than events, so the owner assigns or combines handlers
        /// directly. Each is invoked only when it is non-null.
        /// </summary>
        public EventHandler OnMoveUp;
        public EventHandler OnConfig;
        public EventHandler OnUpdate;
        public EventHandler OnFlyOutWPF;
        public EventHandler OnFrequencyChanged;
        #endregion

        #region Variables
        /// <summary>
        /// False by default, so the settings panels start collapsed while the up arrow and config
        /// label start visible.
        /// </summary>
        private bool showsettings;

        private bool showuparrow = true;

        private bool showconfig = true;

        private bool newitem;
        #endregion

        public NetworkMonitorWPF()
        {
            InitializeComponent();
            // This must follow InitializeComponent because it touches the named XAML elements. It
            // pushes the three field defaults onto them.
            this.InitializeDisplay();

        }

        #region Public Accessors
        /// <summary>
        /// Write-only: it sets Label_Name.Content, and nothing in this file reads the title back
        /// from the label.
        /// </summary>
        public String Title
        {
            set
            {
              this.Label_Name.Content = value;
            }
        }

        /// <summary>
        /// The setter stores the flag and reapplies visibility at once, so reading
        /// StackPanel_2.Visibility afterwards reflects the new value.
        /// </summary>
        public bool ShowSettings
        {
            set
            {
                this.showsettings = value;

                this.UpdateShowSettingsChanged();
            }
        }

        public bool ShowUpArrow
        {
            set
            {
                this.showuparrow = value;
                this.UpdateShowUpArrowChanged();
            }
        }


        public bool ShowConfig
        {
            set
            {
                this.showconfig = value;
                this.UpdateShowConfigChanged();
            }
        }
        #endregion


        public String UpdateTitle
        {
            get
            {
                return this.TextBox_Title.Text;
            }

            set
            {
                this.TextBox_Title.Text = value;
            }
        }

        public String UpdateHost
        {
            get
            {
                return this.TextBox_Host.Text;
            }
            set
            {
                this.TextBox_Host.Text = value;
            }
        }

        public String UpdateIPv4
        {
            get
            {
                return this.TextBox_IPv4.Text;
            }
            set
            {
                this.TextBox_IPv4.Text = value;
            }
        }

        public String UpdatePage
        {
            get
            {
                return this.TextBox_Page.Text;
            }
            set
            {
                this.TextBox_Page.Text = value;
            }
        }

        /// <summary>
        /// int.Parse throws on empty, non-numeric or out-of-range text. Reading this is only sure
        /// to succeed after ValidateFrequency has run, as it does in the update click. UpdatePort,
        /// UpdateTTL and UpdateTimeout follow the same rule.
        /// </summary>
        public int UpdateFrequency
        {
            get
            {
                return int.Parse(this.TextBox_Frequency.Text);
            }
            set
            {
                this.TextBox_Frequency.Text = value.ToString();
            }
        }

        /// <summary>
        /// ClearInput sets this to true. Nothing in this file sets it back to false, so that is up
        /// to the owner.
        /// </summary>
        public bool IsNewItem
        {
            get
            {
                return newitem;
            }
            set
            {
                newitem = value;
            }
        }

        /// <summary>
        /// This is the raw SelectedIndex, so it is -1 when nothing is selected. UpdateLookup works
        /// the same way.
        /// </summary>
        public int UpdateMethod
        {
            get
            {
                return this.ComboBox_Method.SelectedIndex;
            }
            set
            {
                this.ComboBox_Method.SelectedIndex = value;
            }
        }
        public int UpdateLookup
        {
            get
            {
                return this.ComboBox_Lookup.SelectedIndex;
            }
            set
            {
                this.ComboBox_Lookup.SelectedIndex = value;
            }
        }
        public int UpdatePort
        {
            get
            {
                return int.Parse(this.TextBox_Port.Text);
            }
            set
            {
                this.TextBox_Port.Text = value.ToString();
            }
        }
        public int UpdateTTL
        {
            get
            {
                return int.Parse(this.TextBox_TTL.Text);
            }
            set
            {
                this.TextBox_TTL.Text = value.ToString();
            }
        }
        public int UpdateTimeout
        {
            get
            {
                return int.Parse(this.TextBox_Timeout.Text);
            }
            set
            {
                this.TextBox_Timeout.Text = value.ToString();
            }
        }

        #region Display Functions

        private void InitializeDisplay()
        {
            this.UpdateShowSettingsChanged();
            this.UpdateShowUpArrowChanged();
            this.UpdateShowConfigChanged();
        }

        private void UpdateShowSettingsChanged ()
        {
            // Both settings panels get one shared value. Collapsed frees their layout space, while
            // the labels below use Hidden, which keeps their space so the row does not shift.
            this.StackPanel_2.Visibility =  this.StackPanel_3.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, this.showsettings);
        }

        private void UpdateShowConfigChanged()
        {
            this.Label_Config.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, this.showconfig);
        }

        private void UpdateShowUpArrowChanged()
        {
            this.Label_Up.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, this.showuparrow);
        }

        private void UpdateDisplay()
        {
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// In WPF a Hidden label gets no mouse input, so ShowUpArrow = false also stops OnMoveUp
        /// from firing.
        /// </summary>
        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OnMoveUp != null)
            {
                this.OnMoveUp(sender, e);
            }
        }

        /// <summary>
        /// The toggle state is read from the panel's actual visibility rather than the showsettings
        /// field. Opening clears the inputs before raising OnConfig, so values the owner writes in
        /// its handler survive. Closing raises nothing.
        /// </summary>
        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           if (this.StackPanel_2.Visibility == Visibility.Collapsed)
           {
               ShowSettings = true;
               ClearInput();

               if (this.OnConfig != null)
               {
                   this.OnConfig(sender, e);
               }

           }
           else
           {
               ShowSettings = false;
           }
        
        }
        #endregion

        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that ValidateFrequency puts back raises this handler again, so only the call
            // whose text was kept notifies the owner.
            string text = this.TextBox_Frequency.Text;
            ValidateFrequency();
            // Example: the user types "1a", so ValidateFrequency writes "10". The nested call sees
            // "10" kept and notifies. The outer call then compares "10" with "1a" and stays
            // silent, so the owner is told only once.
            if (this.TextBox_Frequency.Text == text && this.OnFrequencyChanged != null)
            {
                this.OnFrequencyChanged(sender, e);
            }
        }

        /// <summary>
        /// This resets title, host, IPv4, page, frequency and both combo boxes and makes the title
        /// editable. Port, TTL and timeout keep their current text.
        /// </summary>
        public void ClearInput()
        {
            this.TextBox_Title.Text= "Enter New Title";
            this.TextBox_Title.IsReadOnly = false;
            this.TextBox_Host.Text = "not set";
            this.TextBox_IPv4.Text = "not set";
            this.TextBox_Page.Text = "not set";
            this.TextBox_Frequency.Text = "10";
            this.ComboBox_Method.SelectedIndex = 0;
            this.ComboBox_Lookup.SelectedIndex = 0;
            newitem = true;
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            ClearInput();
        }

        /// <summary>
        /// With lookup index 0, ValidateHost sets the IPv4 text to "not set". With index 1,
        /// ValidateIPv4 may replace it with an address resolved from the host. OnUpdate is raised
        /// with this control as sender whatever the validations changed.
        /// </summary>
        private void Button_Update_Click(object sender, RoutedEventArgs e)
        {
            ValidateFrequency();
            ValidateHost();
            ValidatePage();
            ValidateIPv4();
            ValidatePort();
            ValidateTTL();
            ValidateTimeout();

            if (this.OnUpdate != null)
            {
                this.OnUpdate(this, e);
            }
        
        }

        /// <summary>
        /// Cancel hides the panels but keeps any edited text in the boxes and raises no event.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.ShowSettings = false;
        }

        #region Validation functions
        /// <summary>
        /// The text box is written only on the lookup index 1 path. That path runs when the text
        /// fails ValidIP or is literally "not set". The host name is then resolved, and a null
        /// result leaves "not set".
        /// </summary>
        public void ValidateIPv4()
        {
            String ip = this.TextBox_IPv4.Text;

            if (ip == null)
            {
                this.TextBox_IPv4.Text = "not set";
                return;
            }
           
            if (!Utilities.networkinfo.ValidIP(ip))
            {
                ip = "not set";
            }

            //this will convert host name to IP address
            if (this.ComboBox_Lookup.SelectedIndex == 1 && ip == "not set")
            {
                ip = Utilities.networkinfo.HostnameToAddressString(this.TextBox_Host.Text);

                if (ip == null)
                {
                    this.TextBox_IPv4.Text = "not set";
                    return;
                }

                this.TextBox_IPv4.Text = ip;
                
            }

      }

        /// <summary>
        /// Text longer than 25 characters is cut to its first 25. For example, a 30-character title
        /// loses its last 5.
        /// </summary>
        public void ValidateTitle()
        {
            if (this.TextBox_Title.Text.Length > 25)
            {
                this.TextBox_Title.Text = this.TextBox_Title.Text.Substring(0, 25);
           }
        }

        public void ValidateHost()
        {
            if (this.ComboBox_Lookup.SelectedIndex == 0)
            {
                this.TextBox_IPv4.Text = "not set";
            }
        }


        public void ValidatePage()
        {
        }
        /// <summary>
        /// Any text int.Parse rejects, such as empty text, letters or values beyond Int32, becomes
        /// "10", the same default ClearInput uses. Negative numbers such as "-5" parse and are
        /// kept.
        /// </summary>
        private void ValidateFrequency()
        {
            try
            {
                int.Parse(this.TextBox_Frequency.Text);
            }
            catch
            {
                this.TextBox_Frequency.Text = "10";
            }
        }
        /// <summary>
        /// Unparseable port text becomes "0". Negative or over-65535 numbers still pass, since only
        /// parsing is checked.
        /// </summary>
        private void ValidatePort()
        {
            try
            {
                int.Parse(this.TextBox_Port.Text);
            }
            catch
            {
                this.TextBox_Port.Text = "0";
            }
        }

        /// <summary>
        /// Unparseable TTL text becomes "128".
        /// </summary>
        private void ValidateTTL()
        {
            try
            {
               int.Parse(this.TextBox_TTL.Text);
            }
            catch
            {
                this.TextBox_TTL.Text = "128";
            }
        }

        /// <summary>
        /// Unparseable timeout text becomes "1500".
        /// </summary>
        private void ValidateTimeout()
        {
            try
            {
                int.Parse(this.TextBox_Timeout.Text);
            }
            catch
            {
                this.TextBox_Timeout.Text = "1500";
            }
        }
        #endregion

        private void TextBox_Host_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }

        private void TextBox_IPv4_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void TextBox_Page_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void TextBox_Name_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Double-clicking the name label raises OnFlyOutWPF with the label as sender.
        /// </summary>
        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.OnFlyOutWPF != null)
            {
                this.OnFlyOutWPF(sender, e);
            }
        }
   }
}
