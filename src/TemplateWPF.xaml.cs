/*
 * A skeleton of the same header-plus-settings panel: a title, an up arrow, a config label, and a
 * collapsible settings area with a frequency box and two checkboxes. Every user action is passed
 * to the host through public EventHandler fields. The Show* setters store a flag and reapply it to
 * their controls, and the constructor replays all three flags after InitializeComponent. The
 * frequency is read from the box only when Apply is clicked, because the text-changed handler does
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace melriza
{
    /// <summary>
    /// Interaction logic for TemplateWPF.xaml
    /// </summary>
    public partial class TemplateWPF : UserControl
    {
        public EventHandler OnMoveUp;
        public EventHandler OnConfig;
        public EventHandler OnApply;

        public EventHandler OnFrequencyChanged;
        public EventHandler OnShowAAAChecked;
        public EventHandler OnShowAAAUnchecked;
        public EventHandler OnShowBBBChecked;
        public EventHandler OnShowBBBUnchecked;

        private int frequency;

        private bool showsettings;
        /// <summary>
        /// The up arrow and config label start visible. The settings area starts collapsed.
        /// </summary>
        private bool showuparrow = true;
        private bool showconfig = true;

        public TemplateWPF()
        {
            InitializeComponent();

            InitializeDisplay();
            UpdateDisplay();
        }

        public string Title
        {
            set  { Label_Name.Content = value;        }
        }

        public int Frequency
        {
            get { return frequency; }
            // Sets the field and the box together. Typing into the box does not change the field
            // until Apply.
            set { frequency = value; TextBox_Frequency.Text = value.ToString();    }
        }
      
        public bool ShowSettings { set { showsettings = value; UpdateShowSettingsChanged(); } }
        public bool ShowUpArrow { set { showuparrow = value; UpdateShowUpArrowChanged(); } }
        public bool ShowConfig  { set {showconfig = value; UpdateShowConfigChanged(); } }

        private void InitializeDisplay()
        {
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
        }
        private void UpdateDisplay()
        {

        }

        private void UpdateShowSettingsChanged()
        {
            // One flag drives both settings panels. Collapsed removes them from layout.
            StackPanel_2.Visibility = 
            StackPanel_3.Visibility = 
                Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showsettings);
        }
        private void UpdateShowConfigChanged()
        {
            // Hidden, unlike the settings panels, keeps the label's space so the header layout
            // stays put.
            Label_Config.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }
        private void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showuparrow);
        }

        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveUp!=null)
                OnMoveUp(sender, e);
        }

        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles on StackPanel_2's actual visibility. OnConfig fires only when the settings
            // open.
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

        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// The checkbox handlers only forward to the host. No flag or row in this control changes.
        /// </summary>
        private void CheckBox_ShowAAA_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowAAAChecked != null)
                OnShowAAAChecked(sender, e);
        }

        private void CheckBox_ShowAAA_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowAAAUnchecked != null)
                OnShowAAAUnchecked(sender, e);
        }

        private void CheckBox_ShowBBB_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowBBBChecked != null)
                OnShowBBBChecked(sender, e);
        }

        private void CheckBox_ShowBBB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowBBBUnchecked != null)
                OnShowBBBUnchecked(sender, e);
        }

        /// <summary>
        /// For text like "abc", int.Parse throws before the assignment, so frequency stays at f and
        /// the box is restored to f. OnApply is raised in both cases.
        /// </summary>
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            int f = frequency;
            try
            {
                frequency = int.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = f.ToString();
            }

            if (OnApply != null)
                OnApply(sender, e);
        }
    }
}
