/*
 * A WPF user control that shows one network's details in labels and lets the user choose which
 * groups are visible, edit a frequency, and open or close a settings area. Values arrive through
 * write-only properties that push straight into named controls. Visibility flags are either stored
 * in fields and reapplied by their UpdateShow methods, or passed straight through with the
 * matching check box kept in step. Clicks on labels, check boxes, the frequency box and the Apply
 * button first update the control's own state and then call the matching public delegate fields,
 * so the owner reacts after the view has changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace melriza
{
    /// <summary>
    /// Interaction logic for NetworkWPF.xaml
    /// </summary>
    public partial class NetworkWPF : UserControl
    {
        #region Properties
        /// <summary>
        /// Write-only display properties: each setter writes straight to its label's Content and
        /// keeps no copy, so the control cannot report these values back.
        /// </summary>
        public String Title
        {
            set
            {
                Label_Name.Content = value;
            }
        }

        public String NetworkName
        {
            set
            {
                Label_NetworkName.Content = value;
            }
        }


        /// <summary>
        /// Last value parsed from TextBox_Frequency. The getter returns this field, while the
        /// setter only writes the text box and leaves the update to TextBox_Frequency_TextChanged.
        /// </summary>
        int frequency;
        public int Frequency
        {
            get { return frequency; }
            set
            {
                // Assigning Text raises TextChanged when the text differs, so a programmatic set
                // also parses into frequency and calls OnFrequencyChanged. Setting the value
                // already shown changes nothing.
                TextBox_Frequency.Text = value.ToString();
            }
        }

        public String Status
        {
            set
            {
                Label_Status.Content = value;
            }
        }

        public String Time
        {
            set
            {
                Label_Time.Content = value;
            }
        }

        public String IPv4
        {
            set
            {
                Label_IPv4.Content = value;
            }
        }

        public String DHCPServers
        {
            set
            {
                Label_DHCP.Content = value;
            }
        }

        public String DNSServers
        {
            set
            {
                Label_DNS.Content = value;
            }
        }

        public String WINSServers
        {
            set
            {
                Label_WINS.Content = value;
            }
        }

        public String MAC
        {
            set
            {
                Label_MAC.Content = value;
            }
        }

        public String SSID
        {
            set
            {
                Label_SSID.Content = value;
            }
        }

        public String SIG
        {
            set
            {
                Label_SIG.Content = value;
            }
        }

        /// <summary>
        /// Not stored; it only toggles Image_Secure, which InitializeDisplay starts with false.
        /// </summary>
        public bool IsSecure
        {
            set
            {
                UpdateSecurity(value);
            }
        }

        /// <summary>
        /// The flag fields below keep their value so the matching Update method can reapply it. The
        /// pass-through properties after ShowConfig have no backing field and rely on control state
        /// instead.
        /// </summary>
        bool showsettings;
        public bool ShowSettings
        {
            set
            {
                showsettings = value;
                UpdateShowSettingsChanged();
            }
        }

        bool showuparrow = true;
        public bool ShowUpArrow
        {
            set
            {
                showuparrow = value;
                UpdateShowUpArrowChanged();
            }
        }

        bool showconfig = true;
        public bool ShowConfig
        {
            set
            {
                showconfig = value;
                UpdateShowConfigChanged();
            }
        }

        /// <summary>
        /// Also writes CheckBox_ShowMAC.IsChecked, so setting this from code keeps the check box in
        /// step. The same holds for ShowNetworkName, ShowStatus and ShowServers, but ShowWireless
        /// has no check box.
        /// </summary>
        public bool ShowMAC
        {
            set
            {
                UpdateShowMacChanged(value);
            }
        }

        public bool ShowNetworkName
        {
            set
            {
                UpdateShowNetworkNameChanged(value);
            }
        }

        public bool ShowWireless
        {
            set
            {
                UpdateShowWirelessChanged(value);
            }
        }

        public bool ShowStatus
        {
            set
            {
                UpdateShowStatusChanged(value);
            }
        }

        public bool ShowServers
        {
            set
            {
                UpdateShowServersChanged(value);
            }
        }
        #endregion

        #region Constructors
        public NetworkWPF()
        {
            InitializeComponent();
            // InitializeDisplay touches named controls, so it has to follow InitializeComponent.
            InitializeDisplay();

            UpdateDisplay();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pushes the starting state into the controls: settings flag false, up arrow and config
        /// flags true, MAC, network name and wireless off, status and servers on, secure icon off.
        /// Setting a check box's IsChecked to true here raises its Checked event if it was
        /// unchecked. No owner can have assigned the On delegate fields yet, so those callbacks are
        /// still null during construction.
        /// </summary>
        void InitializeDisplay()
        {
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
            UpdateShowMacChanged(false);
            UpdateShowNetworkNameChanged(false);
            UpdateShowWirelessChanged(false);
            UpdateShowStatusChanged(true);
            UpdateShowServersChanged(true);
            UpdateSecurity(false);
        }

        void UpdateDisplay()
        {
        }

        void UpdateShowWirelessChanged(bool state)
        {
            // One chained assignment gives the SSID, signal and divider panels the same
            // visibility, which SetVisibility picks between Visible and Collapsed from state.
            StackPanel_SSID.Visibility = StackPanel_SIG.Visibility = StackPanel_Divider_2.Visibility =
                Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
        }

        void UpdateShowMacChanged(bool state)
        {
            StackPanel_MAC.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            // When called from a check box handler, this value equals the box's current state, so
            // WPF raises no second Checked or Unchecked event and the call does not loop.
            CheckBox_ShowMAC.IsChecked = state;
        }

        void UpdateShowNetworkNameChanged(bool state)
        {
            StackPanel_NetworkName.Visibility = StackPanel_Divider_1.Visibility =
                Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowName.IsChecked = state;
        }

        void UpdateShowStatusChanged(bool state)
        {
            StackPanel_Divider_4.Visibility = StackPanel_Status.Visibility =
                Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowStatus.IsChecked = state;
        }

        void UpdateShowServersChanged(bool state)
        {
            StackPanel_Divider_3.Visibility = StackPanel_Servers.Visibility =
                Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowServers.IsChecked = state;
        }

        void UpdateSecurity(bool issecure)
        {
            Image_Secure.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, issecure);
        }

        void UpdateShowSettingsChanged()
        {
            StackPanel_2.Visibility = StackPanel_3.Visibility =
               Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showsettings);
        }

        void UpdateShowConfigChanged()
        {
            // Hidden rather than Collapsed is the alternative here, so the label keeps its layout
            // space when not shown; UpdateShowUpArrowChanged does the same.
            Label_Config.Visibility =
               Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }

        void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility =
               Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showuparrow);
        }
        #region Event Handlers
        /// <summary>
        /// A public delegate field rather than an event: owners attach with +=, while = replaces
        /// any earlier handler. Every call site checks for null first.
        /// </summary>
        public EventHandler OnMoveUp;
        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveUp != null) OnMoveUp(sender, e);
        }

        public EventHandler OnConfig;
        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Reads the panel's visibility instead of showsettings; in this class both change
            // together through UpdateShowSettingsChanged. OnConfig is called only when the
            // settings area opens, not when it closes.
            if (StackPanel_2.Visibility == Visibility.Collapsed)
            {
                ShowSettings = true;
                if (OnConfig != null) OnConfig(sender, e);
            }
            else
            {
                ShowSettings = false;
            }
        }

        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {
            // int.Parse throws on empty text, non-digits or values beyond int range. For example,
            // with frequency 12, typing "12a" fails and the text goes back to "12".
            try
            {
                frequency = int.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                // Restoring the text raises this handler again, and that call notifies the owner.
                TextBox_Frequency.Text = frequency.ToString();
                return;
            }
            // Reached only after a successful parse, so the owner reads a frequency that matches
            // the text.
            if (OnFrequencyChanged != null) OnFrequencyChanged(sender, e);
        }

        public EventHandler OnFrequencyChanged;

        /// <summary>
        /// Each of these is called after the control has applied the new visibility, so a handler
        /// that reads the layout sees the updated state.
        /// </summary>
        public EventHandler OnShowMACChecked;
        public EventHandler OnShowMACUnchecked;
        public EventHandler OnShowNetworkNameChecked;
        public EventHandler OnShowNetworkNameUnchecked;
        public EventHandler OnShowStatusChecked;
        public EventHandler OnShowStatusUnchecked;
        public EventHandler OnShowServersChecked;
        public EventHandler OnShowServersUnchecked;

        private void CheckBox_ShowMAC_Checked(object sender, RoutedEventArgs e)
        {
            ShowMAC = true;
            if (OnShowMACChecked != null) OnShowMACChecked(sender, e);
        }

        private void CheckBox_ShowMAC_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowMAC = false;
            if (OnShowMACUnchecked != null) OnShowMACUnchecked(sender, e);
        }

        private void CheckBox_ShowNetworkName_Checked(object sender, RoutedEventArgs e)
        {
            ShowNetworkName = true;
            if (OnShowNetworkNameChecked != null) OnShowNetworkNameChecked(sender, e);
        }

        private void CheckBox_ShowNetworkName_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowNetworkName = false;
            if (OnShowNetworkNameUnchecked != null) OnShowNetworkNameUnchecked(sender, e);
        }

        private void CheckBox_ShowServers_Checked(object sender, RoutedEventArgs e)
        {
            ShowServers = true;
            if (OnShowServersChecked != null) OnShowServersChecked(sender, e);
        }

        private void CheckBox_ShowServers_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowServers = false;
            if (OnShowServersUnchecked != null) OnShowServersUnchecked(sender, e);
        }

        private void CheckBox_ShowStatus_Checked(object sender, RoutedEventArgs e)
        {
            ShowStatus = true;
            if (OnShowStatusChecked != null) OnShowStatusChecked(sender, e);
        }

        private void CheckBox_ShowStatus_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowStatus = false;
            if (OnShowStatusUnchecked != null) OnShowStatusUnchecked(sender, e);
        }
        public EventHandler OnApply;
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            int prev = frequency;
            // If the parse fails, frequency keeps its old value and the text is reset to it. That
            // reset raises TextChanged, which parses the text again and calls OnFrequencyChanged.
            try
            {
                frequency = int.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = prev.ToString();
            }
            // Apply always closes the settings area and calls OnApply, even when the text could
            // not be parsed.
            ShowSettings = false;
            if (OnApply != null) OnApply(sender, e);
        }

        public EventHandler OnFlyOutWPF;
        /// <summary>
        /// Double-clicking the title label only forwards to OnFlyOutWPF.
        /// </summary>
        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OnFlyOutWPF != null) OnFlyOutWPF(sender, e);
        }
        #endregion
        #endregion
    }
}
