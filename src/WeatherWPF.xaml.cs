/*
 * A WPF user control shows weather readings and a settings panel, and it reports user actions to
 * its host through public EventHandler fields. The host fills in the labels through write-only
 * string properties and through SetHigh and SetLow. It switches sections on and off through bool
 * properties, each of which sets the visibility of its panels and then syncs the matching
 * checkbox. The constructor must run InitializeComponent before InitializeDisplay, because the
 * named controls exist only after the markup is loaded. Apply checks the typed frequency and zip,
 * keeps the previous values when the input is bad, and then raises OnApply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace melriza
{
    public partial class WeatherWPF : UserControl    {
        /// <summary>
        /// These are plain delegate fields, not events, so each stays null until the host assigns
        /// it, which is why every call site checks for null first. Assigning with = replaces any
        /// handler set earlier.
        /// </summary>
        public EventHandler OnMoveUp;
        public EventHandler OnConfig;
        public EventHandler OnApply;
        public EventHandler OnFlyOutWPF;
        public EventHandler OnFrequencyChanged;
        public EventHandler OnZipCodeChanged;
        public EventHandler OnShowCityChecked;
        public EventHandler OnShowCityUnchecked;
        public EventHandler OnShowZipChecked;
        public EventHandler OnShowZipUnchecked;
        public EventHandler OnShowLargeChecked;
        public EventHandler OnShowLargeUnchecked;
        public EventHandler OnShowLatLonChecked;
        public EventHandler OnShowLatLonUnchecked;
        public EventHandler OnShowForecastChecked;
        public EventHandler OnShowForecastUnchecked;
        public EventHandler OnShowStatusChecked;
        public EventHandler OnShowStatusUnchecked;

        /// <summary>
        /// Holds the current zip. It starts empty, and Apply replaces it only with five-character
        /// input that int.Parse accepts.
        /// </summary>
        private string zip = "";
        /// <summary>
        /// Holds the current frequency. It stays 0 until the Frequency setter or a successful Apply
        /// changes it.
        /// </summary>
        private int frequency = 0;

        /// <summary>
        /// These three flags are read by the matching Update methods. Field initializers run before
        /// the constructor body, so InitializeDisplay already sees these values.
        /// </summary>
        private bool showsettings = false;
        private bool showuparrow = true;
        private bool showconfig = true;

        /// <summary>
        /// The order matters: InitializeComponent creates the labels, panels and checkboxes, and
        /// both later calls reach into them.
        /// </summary>
        public WeatherWPF()
        {
            InitializeComponent();
            InitializeDisplay();
            UpdateDisplay();
        }

        /// <summary>
        /// These properties have no getters, so the host can push text in but cannot read it back.
        /// </summary>
        public String Title  { set{Label_Name.Content = value;} }
        public String City   { set{Label_City.Content = value;} }
        public String Lat    { set{Label_Lat.Content = value;} }
        public String Lon    { set{Label_Lon.Content = value;} }
        public String STemp     { set { Label_Small_Temp.Content = value; } }
        public String LTemp     { set { Label_Large_Temp.Content = value; } }
        public String Humidity { set{Label_Small_Humidity.Content = value;} }
        /// <summary>
        /// One value feeds both labels, and the large one wraps it in parentheses, so "98" shows as
        /// "(98)".
        /// </summary>
        public String HeatIndex { set { Label_Small_HeatIndex.Content = value; Label_Large_HeatIndex.Content = "(" + value + ")"; } }
        public String DewPoint { set{Label_Small_DewPoint.Content = value;} }
        public String Status { set{Label_Status.Content = value;} }
        public String Time   { set{Label_Time.Content = value;} }
        public String NextTime { set { Label_NextTime.Content = value; } }

        /// <summary>
        /// The setter keeps the field, the zip label and the text box in step. It does no checking
        /// of its own; only Apply checks what the user types.
        /// </summary>
        public string Zip
        {
            get { return zip; }
            set
            {
                zip = value;
                Label_Zip.Content = zip;
                TextBox_ZipCode.Text = zip;
            }
        }

        /// <summary>
        /// The setter writes the number into the text box, so the next Apply starts from this
        /// value.
        /// </summary>
        public int Frequency
        {
            get { return frequency; }
            set
            {
                frequency = value;
                TextBox_Frequency.Text = frequency.ToString();
            }
        }

        /// <summary>
        /// The five values are placed by position into the five high-temperature labels, in order.
        /// </summary>
        public void SetHigh(string h1,string h2,string h3,string h4,string h5)
        {
            Label_High1.Content = h1;Label_High2.Content = h2;Label_High3.Content = h3;Label_High4.Content = h4;Label_High5.Content = h5;
        }

        public void SetLow(string l1, string l2, string l3, string l4, string l5)
        {
            Label_Low1.Content = l1; Label_Low2.Content = l2; Label_Low3.Content = l3; Label_Low4.Content = l4; Label_Low5.Content = l5;
        }
        public bool ShowSettings
        {
            set
            {
                showsettings = value;
                UpdateShowSettingsChanged();
            }
        }
        public bool ShowUpArrow 
        {
            set
            {
                showuparrow = value;
                UpdateShowUpArrowChanged();
            }
        }
        public bool ShowConfig
        {
            set
            {
                showconfig = value;
                UpdateShowConfigChanged();
            }
        }
        /// <summary>
        /// These setters store no flag of their own. The matching checkbox's IsChecked is the only
        /// record of the chosen state.
        /// </summary>
        public bool ShowCity { set { UpdateShowCityChanged(value); } }
        public bool ShowZip { set { UpdateShowZipChanged(value); } }
        public bool ShowLatLon { set { UpdateShowLatLonChanged(value); } }
        public bool ShowLarge { set { UpdateShowLargeChanged(value); } }
        public bool ShowForecast { set { UpdateShowForecastChanged(value); } }
        public bool ShowStatus { set { UpdateShowStatusChanged(value); } }
        

        /// <summary>
        /// The last six calls pass true, so every optional section starts in its shown state, with
        /// its checkbox ticked.
        /// </summary>
        private void InitializeDisplay()
        {
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
            UpdateShowCityChanged(true);
            UpdateShowLargeChanged(true);
            UpdateShowZipChanged(true);
            UpdateShowLatLonChanged(true);
            UpdateShowForecastChanged(true);
            UpdateShowStatusChanged(true);
        }

        private void UpdateDisplay()
        {
        }

        private void UpdateShowSettingsChanged()
        {
            // A single computed value is assigned to both panels, so the two settings panels
            // always appear and disappear together.
            StackPanel_2.Visibility = StackPanel_3.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showsettings);
        }
        private void UpdateShowConfigChanged()
        {
            Label_Config.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }
        private void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showuparrow);
        }

        private void UpdateShowCityChanged(bool state)
        {
            StackPanel_City.Visibility = StackPanel_Divider_1.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            // In WPF, changing IsChecked raises Checked or Unchecked. If the checkbox handlers
            // below are wired to it, a change made by the host is reported back through the On...
            // delegates.
            CheckBox_ShowCity.IsChecked = state;
        }
        private void UpdateShowLargeChanged(bool state)
        {
            StackPanel_Large_Temp.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            // The small panel gets the negated flag, so for either value exactly one temperature
            // panel is given the visible choice.
            StackPanel_Small_Temp.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, !state);
            CheckBox_ShowLarge.IsChecked = state;
        }
        private void UpdateShowZipChanged(bool state)
        {
            StackPanel_Zip.Visibility = StackPanel_Divider_2.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowZip.IsChecked = state;
        }
        private void UpdateShowLatLonChanged(bool state)
        {
            StackPanel_Divider_3.Visibility = StackPanel_LatLon.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowLatLon.IsChecked = state;
        }
        private void UpdateShowForecastChanged(bool state)
        {
            StackPanel_Forecast.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowForecast.IsChecked = state;
        }
        private void UpdateShowStatusChanged(bool state)
        {
            StackPanel_Divider_4.Visibility = StackPanel_Status.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, state);
            CheckBox_ShowStatus.IsChecked = state;
        }

        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The original sender and mouse arguments are passed on unchanged to the host.
            if (OnMoveUp != null) OnMoveUp(sender, e);
        }

        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The toggle reads the panel's actual visibility rather than the showsettings field.
            // OnConfig is raised only when the panel opens; closing it raises nothing.
            if(StackPanel_2.Visibility==Visibility.Collapsed)
            {
                ShowSettings = true;
                if (OnConfig != null) OnConfig(sender, e);
                return;
            }
            ShowSettings = false;
        }

        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Each checkbox handler below simply passes its sender and routed arguments on to the
        /// matching On... delegate, if one is set.
        /// </summary>
        private void CheckBox_ShowLarge_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowLargeChecked != null) OnShowLargeChecked(sender, e);
        }

        private void CheckBox_ShowLarge_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowLargeUnchecked != null) OnShowLargeUnchecked(sender, e);
        }

        private void CheckBox_ShowCity_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowCityChecked != null) OnShowCityChecked(sender, e);
        }

        private void CheckBox_ShowCity_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowCityUnchecked != null) OnShowCityUnchecked(sender, e);
        }

        private void CheckBox_ShowZip_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowZipChecked != null) OnShowZipChecked(sender, e);
        }

        private void CheckBox_ShowZip_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowZipUnchecked != null) OnShowZipUnchecked(sender, e);        
        }

        private void CheckBox_ShowLatLon_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowLatLonChecked != null) OnShowLatLonChecked(sender, e);

        }

        private void CheckBox_ShowLatLon_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowLatLonUnchecked != null) OnShowLatLonUnchecked(sender, e);
        }

        private void TextBox_ZipCode_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CheckBox_ShowStatus_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowStatusChecked != null) OnShowStatusChecked(sender, e);

        }

        private void CheckBox_ShowStatus_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowStatusUnchecked != null) OnShowStatusUnchecked(sender, e);

        }

        private void CheckBox_ShowForecast_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowForecastChecked != null) OnShowForecastChecked(sender, e);

        }

        private void CheckBox_ShowForecast_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowForecastUnchecked != null) OnShowForecastUnchecked(sender, e);
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // This copy lets a failed parse restore the text box to the last good frequency.
            int saveFrequency = frequency;
            try
            {
                // int.Parse rejects text such as "abc" or an empty box, which sends control to the
                // catch. It accepts zero and negative numbers. The field is written directly, so
                // the text box keeps exactly what the user typed.
                frequency = int.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = saveFrequency.ToString();
            }
            string tmpzip = TextBox_ZipCode.Text;
            // A zip is taken only if it is five characters long and parses as an int. For example,
            // "12345" is accepted, while "1234a" and "123" leave zip unchanged.
            if (tmpzip.Length == 5)
            {
                try
                {
                    int.Parse(tmpzip);
                    zip = tmpzip;
                }
                catch {}
            }
            // Writing the field back makes the box show the accepted zip, so rejected input
            // reverts to the previous value.
            TextBox_ZipCode.Text = zip;
            // OnApply fires even when both inputs were rejected. The host can then read Frequency
            // and Zip, which hold the settled values.
            if (OnApply != null) OnApply(sender, e);
        }

        /// <summary>
        /// A double-click on the name label is passed on through OnFlyOutWPF, with its sender and
        /// arguments.
        /// </summary>
        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OnFlyOutWPF != null) OnFlyOutWPF(sender, e);
        }
    }
}
