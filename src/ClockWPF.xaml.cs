/*
 * A WPF clock control that only shows values pushed into it through mostly write-only properties
 * and forwards its clicks and checkbox changes to public EventHandler fields that its owner
 * assigns or subscribes to. Three flags decide whether the settings panels, the configuration
 * label and the up-arrow label show. Each flag's setter stores the value and reapplies it to the
 * controls at once, and the constructor applies the starting values after the XAML controls exist.
 * Clicking the configuration label toggles the settings panels and raises OnConfig only when they
 * open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace melriza
{
    /// <summary>
    /// Interaction logic for ClockWPF.xaml
    /// </summary>
    public partial class ClockWPF : UserControl
    {
        /// <summary>
        /// These are plain delegate fields rather than events, so any holder can assign, combine or
        /// invoke them. Every raiser below checks for null first, so a handler nobody set is simply
        /// skipped.
        /// </summary>
        public EventHandler OnMoveUp;
        public EventHandler OnConfig;
        public EventHandler OnApply;
        public EventHandler OnFlyOutWPF;
        public EventHandler OnShow24Checked;
        public EventHandler OnShow24UnChecked;
        public EventHandler OnShowSecondsChecked;
        public EventHandler OnShowSecondsUnChecked;
        public EventHandler OnFrequencyChanged;

        private int frequency;
        private bool showuparrow = true;
        private bool showsettings = false;
        private bool showconfig = true;

        public ClockWPF()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to named controls that the XAML
            // creates. It pushes the starting values of the three flags to those controls.
            InitializeDisplay();
            UpdateDisplay();
        }

        public string Title { set { Label_Name.Content=value; } } 
        public int Frequency { set { frequency = value; } get { return frequency; } }
        public string TimeZone { set { Label_TZ.Content = value; } } 
        public string Time { set { Label_Time.Content = value; } } 
        public string AMPM { set { Label_AMPM.Content = value; } } 
        public string UpdateTick { set { Label_ShowUpdateTick.Content = value; } } 
        /// <summary>
        /// Setting any of these three reapplies visibility at once, even when the value has not
        /// changed.
        /// </summary>
        public bool ShowSettings { set { showsettings = value; UpdateShowSettingsChanged(); } } 
        public bool ShowUpArrow { set { showuparrow = value; UpdateShowUpArrowChanged(); } } 
        public bool ShowConfig { set { showconfig = value; UpdateShowConfigChanged(); } } 
        /// <summary>
        /// Assigning IsChecked from code raises the checkbox's Checked or Unchecked event when the
        /// value changes, so these setters also fire the matching OnShow24 or OnShowSeconds
        /// handlers.
        /// </summary>
        public bool Show24 { set { CheckBox_Show24.IsChecked = value; } } 
        public bool ShowSeconds { set { CheckBox_ShowSeconds.IsChecked = value; } } 

        private void InitializeDisplay()
        {
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
        }

        private void UpdateDisplay()
        {
        }

        // Update Parameter Visibility Changes

        private void UpdateShowSettingsChanged()
        {
            // Both settings panels share one state. Collapsed frees their layout space, unlike the
            // Hidden used for the two labels below, which keep their slots.
            StackPanel_2.Visibility=StackPanel_3.Visibility=Utilities.SetVisibility(Visibility.Visible,Visibility.Collapsed, showsettings);
        }
                
        private void UpdateShowConfigChanged()
        {
            Label_Config.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }

        private void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility=Utilities.SetVisibility(Visibility.Visible,Visibility.Hidden,showuparrow);
        }

        // event handlers
        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveUp != null)
            {
                OnMoveUp(sender,e);
            }
        }

        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The toggle reads the panel's actual visibility rather than the showsettings field.
            // The two stay in step because only UpdateShowSettingsChanged changes the panels here.
            if (StackPanel_2.Visibility == Visibility.Collapsed)
            {
                // The panels open before OnConfig runs, so a handler already sees the settings
                // visible.
                ShowSettings = true;

                if (OnConfig != null)
                {
                    OnConfig(sender,e);
                }
            }
            else
            {
                // Closing the panels raises no event.
                ShowSettings=false;
            }
        }

        private void CheckBox_Show24_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShow24Checked != null)
            {
                OnShow24Checked(sender, e);
            }
        }

        private void CheckBox_Show24_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShow24UnChecked != null)
            {
                OnShow24UnChecked(sender, e);
            }
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (OnApply != null)
            {
                OnApply(sender, e);
            }
        }

        private void CheckBox_ShowSeconds_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowSecondsChecked != null)
            {
                OnShowSecondsChecked(sender, e);
            }
        }

        private void CheckBox_ShowSeconds_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowSecondsUnChecked != null)
            {
                OnShowSecondsUnChecked(sender, e);
            }
        }

        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OnFlyOutWPF != null)
            {
                OnFlyOutWPF(sender, e);
            }
        }


    }
}
