/*
 * A WPF panel that shows system values (OS version, machine name, date, power, memory, uptime) and
 * has a collapsible settings area with a frequency box and two checkboxes. The host pushes values
 * in through write-only properties, and the panel passes clicks, checkbox changes and frequency
 * edits back through public EventHandler fields. Each Show* setter stores a private flag and then
 * reapplies it to the matching controls. The constructor replays every flag once, so the first
 * layout matches the field defaults.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace melriza
{
    /// <summary>
    /// Interaction logic for SysInfoWPF.xaml
    /// </summary>
    public partial class SysInfoWPF : UserControl
    {
        /// <summary>
        /// These are public delegate fields, not events. Every handler checks for null before
        /// invoking, so the host may leave any of them unset.
        /// </summary>
        public EventHandler OnMoveUp;
        public EventHandler OnConfig;
        public EventHandler OnApply;
        public EventHandler OnFlyOutWPF;

        public EventHandler OnFrequencyChanged;
        public EventHandler OnShowOSVersionChecked;
        public EventHandler OnShowOSVersionUnChecked;
        public EventHandler OnShowUpTimeChecked;
        public EventHandler OnShowUpTimeUnChecked;

        /// <summary>
        /// Holds the last frequency that parsed. Bad text in the box is replaced with this value.
        /// </summary>
        private int frequency;

        private bool showsettings;
        /// <summary>
        /// The up arrow and config label start shown. Settings, OS version and uptime start hidden
        /// because a bool defaults to false.
        /// </summary>
        private bool showuparrow = true;
        private bool showconfig = true;
        private bool showosversion;
        private bool showuptime;

        public SysInfoWPF()
        {
            // InitializeComponent must run first so the named controls exist before
            // InitializeDisplay touches them.
            InitializeComponent();

            InitializeDisplay();
        }

        public string Title
        {
            set { Label_Name.Content = value; }
        }

        public int Frequency
        {
            get { return frequency; }
            // Writes both the field and the text box so the two start out equal.
            set { frequency = value; TextBox_Frequency.Text = frequency.ToString(); }
        }

        public string OSVersion
        {
            set { Label_OSVersion.Content = value; }
        }
        public string MacineName
        {
            set { Label_SystemName.Content = value; }
        }
        public string Date
        {
            set { Label_Date.Content = value; }
        }
        public string Power
        {
            set { Label_Power.Content = value; }
        }
        public string Memory
        {
            set { Label_Memory.Content = value; }
        }
        public string UpTime
        {
            set { Label_UpTime.Content = value; }
        }

        public bool ShowSettings
        {
            set { showsettings = value; UpdateShowSettingsChanged(); }
        }
        public bool ShowUpArrow
        {
            set { showuparrow = value; UpdateShowUpArrowChanged(); }
        }
        public bool ShowConfig
        {
            set { showconfig = value; UpdateShowConfigChanged(); }
        }
        public bool ShowOSVersion
        {
            set { showosversion = value; UpdateShowOSVersion(); }
        }
        public bool ShowUpTime
        {
            set { showuptime = value; UpdateShowUpTime(); }
        }

        /// <summary>
        /// Pushes every flag to its controls. The labels stay at their markup content until the
        /// host sets the string properties.
        /// </summary>
        private void InitializeDisplay()
        {
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
            UpdateShowOSVersion();
            UpdateShowUpTime();
        }
        private void UpdateDisplay()
        {
        }

        private void UpdateShowSettingsChanged()
        {
            // Both settings panels follow one flag. Collapsed takes them out of layout, so the
            // panel shrinks when settings close.
            StackPanel_2.Visibility =
            StackPanel_3.Visibility =
                Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showsettings);
        }
        private void UpdateShowConfigChanged()
        {
            // Hidden rather than Collapsed keeps the label's space, so the header does not shift
            // when it toggles.
            Label_Config.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }
        private void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showuparrow);
        }
        private void UpdateShowOSVersion()
        {
            // The divider is shared by the OS version and uptime rows and shows if either is on.
            // For example, showosversion false and showuptime true gives true, so the divider
            // stays visible. UpdateShowUpTime computes the same value, so the two updates can run
            // in any order.
            bool showmachine = showosversion || showuptime;

            StackPanel_OSVersion.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showosversion);
            StackPanel_Divider_1.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showmachine);
            // Keeps the checkbox in step with the flag when the host sets ShowOSVersion.
            CheckBox_ShowOSVersion.IsChecked = showosversion;
        }
        private void UpdateShowUpTime()
        {
            bool showmachine = showosversion || showuptime;

            StackPanel_UpTime.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showuptime);
            StackPanel_Divider_1.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showmachine);
            // Keeps the checkbox in step with the flag when the host sets ShowUpTime.
            CheckBox_ShowUpTime.IsChecked = showuptime;
        }

        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveUp != null)
                OnMoveUp(sender, e);
        }

        /// <summary>
        /// Decides whether to open or close from StackPanel_2's current visibility, not from the
        /// flag. OnConfig is raised only on opening.
        /// </summary>
        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (StackPanel_2.Visibility == Visibility.Collapsed)
            {
                ShowSettings = true;
                if (OnConfig != null)
                    OnConfig(sender, e);
            }
            else
            {
                ShowSettings = false;
            }
        }

        /// <summary>
        /// Parses every edit. Text such as "12a" or an empty box makes int.Parse throw, and the box
        /// is reset to the last good value. OnFrequencyChanged is raised either way, so a listener
        /// should read Frequency rather than assume the edit was accepted.
        /// </summary>
        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                frequency = int.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = frequency.ToString();
            }

            if (OnFrequencyChanged != null)
                OnFrequencyChanged(sender, e);
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Snapshot taken before parsing. It is the value the text box is restored to.
            int f = frequency;
            try
            {
                // If parsing fails, the assignment never happens, so frequency keeps its earlier
                // value. OnApply is still raised below.
                frequency = int.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = f.ToString();
            }

            if (OnApply != null)
                OnApply(sender, e);
        }

        private void CheckBox_ShowOSVersion_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowOSVersionChecked != null)
                OnShowOSVersionChecked(sender, e);
        }

        private void CheckBox_ShowOSVersion_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowOSVersionUnChecked != null)
                OnShowOSVersionUnChecked(sender, e);
        }

        private void CheckBox_ShowUpTime_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowUpTimeChecked != null)
                OnShowUpTimeChecked(sender, e);
        }

        private void CheckBox_ShowUpTime_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowUpTimeUnChecked != null)
                OnShowUpTimeUnChecked(sender, e);
        }

        /// <summary>
        /// A double-click on the title is forwarded as OnFlyOutWPF.
        /// </summary>
        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OnFlyOutWPF != null)
                OnFlyOutWPF(sender, e);
        }
    }
}
