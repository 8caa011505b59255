/*
 * Displays CPU load as one overall bar plus one bar per core, with the cores split between an
 * even-index panel and an odd-index panel. The host sends values through the setter-only
 * properties and UpdateCores. It receives user actions through the public EventHandler fields. The
 * check box handlers only raise those events, so changing ShowCPUBar, ShowCores or ShowStatus is
 * left to the host. Each Show property stores its flag and runs a matching Update method, and
 * InitializeDisplay runs them all once after the bars are built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


namespace melriza
{
    /// <summary>
    /// Interaction logic for cpuwpf.xaml
    /// </summary>
    public partial class CpuWPF : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Each handler below checks its field for null before raising it and passes on the
        /// original sender and args, so an unassigned field just drops that action.
        /// </summary>
        public EventHandler OnMoveUp;
        public EventHandler OnConfig;
        public EventHandler OnApply;
        public EventHandler OnFlyOutWPF;
        public EventHandler OnShowCPUChecked;
        public EventHandler OnShowCPUUnchecked;
        public EventHandler OnShowCoresChecked;
        public EventHandler OnShowCoresUnchecked;
        public EventHandler OnFrequencyChanged;
        public EventHandler OnShowStatusChecked;
        public EventHandler OnShowStatusUnchecked;

        bool showuparrow = true;
        bool showconfig = true;

        /// <summary>
        /// The Update methods keep showcpu and showcores from both being false by forcing the other
        /// one back on.
        /// </summary>
        bool showcpu = true;
        bool showcores = true;

        bool showsettings = false;

        bool showstatus = true;

        /// <summary>
        /// Last value parsed from TextBox_Frequency; starts at 0 and changes only when the change
        /// or apply handler parses successfully.
        /// </summary>
        int frequency = 0;

        ProgressBarWPF cpupbw = new ProgressBarWPF();
        /// <summary>
        /// Index 0 holds cpupbw and index n + 1 holds core n, the layout UpdateCores depends on.
        /// </summary>
        List<ProgressBarWPF> progressBars = new List<ProgressBarWPF>();
        /// <summary>
        /// Order matters: the bars must exist before InitializeDisplay applies the flags and colors
        /// to them.
        /// </summary>
        public CpuWPF(int numcores)
        {
            InitializeComponent();

            InitializeCPU();
            InitializeCores(numcores);
            InitializeDisplay();
        }
        public string Title
        {
            set
            {
                Label_Name.Content = value;
            }
        }

        /// <summary>
        /// The setter writes only the text box, and the field follows through
        /// TextBox_Frequency_TextChanged, so the getter returns the last text that parsed as an
        /// integer.
        /// </summary>
        public int Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                TextBox_Frequency.Text = value.ToString();
            }
        }

        public string Status
        {
            set
            {
                Label_Status.Content = value;
            }
        }

        public string Time
        {
            set
            {
                Label_Time.Content = value;
            }
        }

        public double CPU
        {
            set
            {
                cpupbw.Value = value;
            }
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
        
        public bool ShowCores
        {
            set
            {
                showcores = value;
                UpdateShowCoresChanged();
            }
        }

        public bool ShowCPUBar
        {
            set
            {
                showcpu = value;
                UpdateShowCPUChanged();
            }
        }

        public bool ShowStatus
        {
            set
            {
                showstatus = value;
                UpdateShowStatusChanged();
            }
        }

        public void InitializeCPU()
        {
            cpupbw.BarBackground = Brushes.Gray;
            cpupbw.BarForeground = Brushes.Green;
            cpupbw.OverlayFontColor = Brushes.White;
            cpupbw.Value = 0.0;

            cpupbw.Text = "CPU - 0.00%";

            StackPanel_CPU.Children.Add(cpupbw);
            cpupbw.OverlayFontSize = 10;
            progressBars.Add(cpupbw);
        }
        public void InitializeCores(int numcores)
        {
            for (int i = 0; i < numcores; i++)
            {
                ProgressBarWPF pb = new ProgressBarWPF();
                pb.Value = 0.0;
                pb.Text = "'C" + i.ToString() + " - '0%";
                // With 4 cores, C0 and C2 go to the even panel and C1 and C3 go to the odd one.
                if (i % 2 == 0)
                {
                    StackPanel_Cores_Even.Children.Add(pb);
                }
                else
                {
                    StackPanel_Cores_Odd.Children.Add(pb);
                }
                pb.BarForeground = Brushes.Green;
                pb.OverlayFontSize = 9;
                progressBars.Add(pb);
            }
            // A single core hides the core panels through ShowCores, which also switches the CPU
            // bar to its CPU-only colors; with zero cores the loop adds nothing and the panels
            // stay shown.
            if (numcores == 1)
            {
                ShowCores = false;
            }
        }
        void InitializeDisplay()
        {
            // Applies every stored flag to the panels and check boxes once, since the field
            // initializers alone never touch the UI.
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
            UpdateShowStatusChanged();
            UpdateShowCPUChanged();
            UpdateShowCoresChanged();
        }
        void UpdateDisplay()
        {
        }
        /// <summary>
        /// When both flags are false, showcores is turned back on and its update runs first; that
        /// nested call sees showcores true and does not come back here. Example: with cores hidden,
        /// ShowCPUBar = false collapses the CPU panel and shows the core panels again.
        /// </summary>
        void UpdateShowCPUChanged()
        {
            if (showcores == false && showcpu == false)
            {
                showcores = true;
                UpdateShowCoresChanged();
            }
            StackPanel_CPU.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showcpu);
            CheckBox_ShowCPU.IsChecked = showcpu;
            // The divider sits between the CPU and core panels and is shown only when both are.
            StackPanel_Divider.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showcpu && showcores);
            UpdateProgressBarColors();
        }
        /// <summary>
        /// Mirror of UpdateShowCPUChanged: if both flags are false, the CPU bar is forced back on.
        /// </summary>
        void UpdateShowCoresChanged()
        {
            if (showcores == false && showcpu == false)
            {
                showcpu = true;
                UpdateShowCPUChanged();
            }
            StackPanel_Cores_Even.Visibility = StackPanel_Cores_Odd.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showcores);
            CheckBox_ShowCores.IsChecked = showcores;
            StackPanel_Divider.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showcpu && showcores);
            UpdateProgressBarColors();
        }

        /// <summary>
        /// CPU bar alone: no background, green bar, black text. CPU bar with cores: gray
        /// background, blue bar, white text. With cores alone nothing changes, since the CPU bar is
        /// collapsed then.
        /// </summary>
        void UpdateProgressBarColors()
        {
            if (showcpu && !showcores)
            {
                cpupbw.BarBackground = null;
                cpupbw.BarForeground = Brushes.Green;
                cpupbw.OverlayFontColor = Brushes.Black;
            }
            else if (showcpu && showcores)
            {
                cpupbw.BarBackground = Brushes.Gray;
                cpupbw.BarForeground = Brushes.Blue;
                cpupbw.OverlayFontColor = Brushes.White;
            }
        }

        void UpdateShowStatusChanged()
        {
            StackPanel_Divider_2.Visibility = StackPanel_Status.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showstatus);
            CheckBox_ShowStatus.IsChecked = showstatus;
        }

        void UpdateShowSettingsChanged()
        {
            // Both settings panels open and close together, and Label_Config_MouseLeftButtonDown
            // reads StackPanel_2 to tell which state is current.
            StackPanel_2.Visibility = StackPanel_3.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showsettings);
        }
        void UpdateShowConfigChanged()
        {
            // Hidden is passed here where the panels pass Collapsed, so a hidden label keeps its
            // place in the layout.
            Label_Config.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }
        void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility = Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showuparrow);
        }

        /// <summary>
        /// core is zero-based, and the + 1 skips the CPU bar at index 0. A core number equal to or
        /// above the constructor's numcores throws ArgumentOutOfRangeException.
        /// </summary>
        public void UpdateCores(int core, double coreusage)
        {
            progressBars[core + 1].Value = coreusage;
            progressBars[core + 1].Text = "'C" + core.ToString() + " - '0.00%";
        }
        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveUp != null)
                OnMoveUp(sender, e);
        }

        /// <summary>
        /// Toggles the settings panels; OnConfig is raised only when they open.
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

        private void CheckBox_ShowCores_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowCoresChecked != null)
                OnShowCoresChecked(sender, e);
        }

        private void CheckBox_ShowCPU_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowCPUChecked != null)
                OnShowCPUChecked(sender, e);
        }

        private void CheckBox_ShowCPU_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowCPUUnchecked != null)
                OnShowCPUUnchecked(sender, e);
        }

        private void CheckBox_ShowCores_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowCoresUnchecked != null)
                OnShowCoresUnchecked(sender, e);
        }

        private void CheckBox_ShowStatus_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowStatusChecked != null)
                OnShowStatusChecked(sender, e);
        }

        private void CheckBox_ShowStatus_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowStatusUnchecked != null)
                OnShowStatusUnchecked(sender, e);
        }

        /// <summary>
        /// A failed parse, including an empty box, restores the last good value. That assignment
        /// re-enters this handler, which parses it and raises OnFrequencyChanged, and the outer
        /// call then raises it a second time. Example: editing "12" to "12x" snaps back to "12"
        /// with two events.
        /// </summary>
        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                frequency = Int32.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = frequency.ToString();
            }

            if (OnFrequencyChanged != null)
                OnFrequencyChanged(sender, e);
        }

        /// <summary>
        /// OnApply is raised whether or not the parse succeeds; on failure temp restores the box to
        /// the previous value.
        /// </summary>
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            int temp = frequency;
            try
            {
                frequency = Int32.Parse(TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = temp.ToString();
            }


            if (OnApply != null)
                OnApply(sender, e);
        }

        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OnFlyOutWPF != null)
                OnFlyOutWPF(sender, e);
        }
    }
}
