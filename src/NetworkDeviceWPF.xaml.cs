/*
 * Shows one network device as a row whose labels are filled through write-only properties, with a
 * status indicator that follows a DeviceState of Up, Down or Checking. A mouse-down marks the row
 * selected, showing its border, delete label and enabled box and hiding the Up and Down
 * indicators. Leaving the row clears the selection and restores the indicator for the stored
 * state, and a double-click toggles a details panel. Delete, selection and enable-toggle clicks
 * are reported through events whose sender is this control rather than the clicked label.
 */
namespace melriza
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for NetworkDeviceWPF.xaml
    /// </summary>
    public partial class NetworkDeviceWPF : UserControl
    {
        public EventHandler OnSelected;
        public EventHandler OnDelete;
        public EventHandler OnFlyOutWPF;
        public EventHandler OnEnableChanged;

        /// <summary>
        /// While true, UpdateCurrentDeviceState leaves the indicators alone, so a state set during
        /// selection only shows after MouseLeave.
        /// </summary>
        private bool selected = false;
        /// <summary>
        /// Starts as Checking, so a new row shows the Checking indicator until a state is assigned.
        /// </summary>
        private NetworkDeviceItem.DeviceState state = NetworkDeviceItem.DeviceState.Checking;

        /// <summary>
        /// Hides everything that belongs to the selected or expanded look before the first state
        /// refresh.
        /// </summary>
        public NetworkDeviceWPF()
        {
            InitializeComponent();
           
            HideDetails();
            HideBorder();
            HideDelete();
            HideEnabled();
           
            UpdateCurrentDeviceState();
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
        public string TimePrefix
        {
            set 
            { 
                Label_TimePrefix.Content = value; 
            }
        }
        public string Host
        {
            set 
            { 
                Label_Host.Content = value; 
            }
        }
        public string IPv4
        {
            set 
            { 
                Label_IPv4.Content = value; 
            }
        }
        public string Title
        {
            set 
            { 
                Label_Title.Content = value; 
            }
        }
        public string Page
        {
            set 
            { 
                Label_Page.Content = value; 
            }
        }
        public string Method
        {
            set 
            { 
                Label_Method.Content = value; 
            }
        }
        public string Lookup
        {
            set
            {
                Label_Lookup.Content = value;
            }
        }
        /// <summary>
        /// The state is stored even while the row is selected. For example, setting Down while
        /// selected changes nothing visible until the mouse leaves, and then Label_Down appears.
        /// </summary>
        public NetworkDeviceItem.DeviceState CurrentDeviceState
        {
            set
            {              
                state = value;
                UpdateCurrentDeviceState();
            }
        }
        /// <summary>
        /// Writes the text "true" or "false", which ShowEnabled reads back to decide whether the
        /// tick is shown.
        /// </summary>
        public bool Enabled
        {
            set
            {
                String val = (value) ? "true" : "false";
                Label_Enabled.Content = val;
            }
        }
        /// <summary>
        /// A value of 30 is shown as "30 (seconds)".
        /// </summary>
        public int Frequency
        {
            set
            {
                Label_Frequency.Content = value.ToString() + " (seconds)";
            }
        }
        public int Port
        {
            set
            {
                Label_Port.Content = value.ToString();
            }
        }
        public int TTL
        {
            set
            {
                Label_TTL.Content = value.ToString();
            }
        }
        public int Timeout
        {
            set
            {
                Label_Timeout.Content = value.ToString();
            }
        }
        /// <summary>
        /// Each of the three known states makes exactly one indicator visible, and any other value
        /// leaves them as they were.
        /// </summary>
        private void UpdateCurrentDeviceState()
        {
            if (selected == false)
            {
                switch (state)
                {
                    case NetworkDeviceItem.DeviceState.Up:
                        ShowUp();
                        HideDown();
                        HideChecking();
                        break;
                    case NetworkDeviceItem.DeviceState.Down:
                        HideUp();
                        ShowDown();
                        HideChecking();
                        break;
                    case NetworkDeviceItem.DeviceState.Checking:
                        HideUp();
                        HideDown();
                        ShowChecking();
                        break;
                    default:
                        break;
                }
            }
        }
        public void ShowDetails()
        {
            StackPanel_Details.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Collapsed removes the panel from layout, while the Hidden used for the other parts keeps
        /// their space. The double-click handler tests for Collapsed to decide which way to toggle.
        /// </summary>
        public void HideDetails()
        {
            StackPanel_Details.Visibility = Visibility.Collapsed;
        }
        public void HideBorder()
        {
            Border_Grid.Visibility = Visibility.Hidden;
        }
        public void ShowBorder()
        {
            Border_Grid.Visibility = Visibility.Visible;
        }
        public void HideDivider()
        {
            StackPanel_Divider_3.Visibility = Visibility.Hidden;
        }
        public void ShowDivider()
        {
            StackPanel_Divider_3.Visibility = Visibility.Visible;
        }
        public void HideDelete()
        {
            Label_Delete.Visibility = Visibility.Hidden;
        }
        public void ShowDelete()
        {
            Label_Delete.Visibility = Visibility.Visible;
        }
        public void HideEnabled()
        {
            Label_Box.Visibility = Visibility.Hidden;
            Label_Check.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Only the exact text "false" clears isenabled. Any other content shows the tick according
        /// to SetVisibility's choice between Visible and Hidden.
        /// </summary>
        public void ShowEnabled()
        {
            bool isenabled = true;
            string enabled = Label_Enabled.Content.ToString();
            if (enabled == "false")
            {
                isenabled = false;
            }
            Label_Box.Visibility = Visibility.Visible;
            Label_Check.Visibility = Utilities.SetVisibility(
                Visibility.Visible,
                Visibility.Hidden,
                isenabled);
        }
        public void HideUp()
        {
            Label_Up.Visibility = Visibility.Hidden;
        }
        public void ShowUp()
        {
            Label_Up.Visibility = Visibility.Visible;
        }
        public void HideDown()
        {
            Label_Down.Visibility = Visibility.Hidden;
        }
        public void ShowDown()
        {
            Label_Down.Visibility = Visibility.Visible;
        }
        public void HideChecking()
        {
            Label_Checking.Visibility = Visibility.Hidden;
        }
        public void ShowChecking()
        {
            Label_Checking.Visibility = Visibility.Visible;
        }
        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (StackPanel_Details.Visibility == Visibility.Collapsed)
            {
                ShowDetails();
            }
            else
            {
                HideDetails();
            }
        }
        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// Reverses UserControl_MouseDown and re-runs the state refresh, which brings back the Up
        /// or Down indicator hidden on selection.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            selected = false;
            HideDelete();
            HideEnabled();
            HideBorder();
            UpdateCurrentDeviceState();
        }
        private void Label_Delete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnDelete != null)
            {
                OnDelete(this, e);
            }
        }
        /// <summary>
        /// Only Up and Down are hidden, so a row in the Checking state keeps Label_Checking visible
        /// while selected.
        /// </summary>
        private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            selected = true;
            ShowDelete();
            ShowEnabled();
            ShowBorder();
            HideUp();
            HideDown();
            if (OnSelected != null)
            {
                OnSelected(this, e);
            }
        }
        /// <summary>
        /// Only the tick's visibility flips here. Label_Enabled keeps its text until the owner sets
        /// Enabled again, and the next ShowEnabled redraws the tick from that text.
        /// </summary>
        private void Label_Check_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Label_Check.Visibility == Visibility.Hidden)
            {
                Label_Check.Visibility = Visibility.Visible;
            }
            else
            {
                Label_Check.Visibility = Visibility.Hidden;
            }
            if (OnEnableChanged != null)
            {
                OnEnableChanged(this, e);
            }
        }
    }
}
