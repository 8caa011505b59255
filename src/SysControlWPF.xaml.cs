/*
 * A WPF user control that shows power actions, shortcut icons for system tools and Office
 * applications, and a collapsible settings area with a frequency box and section checkboxes. The
 * control does no work itself: each click or checkbox change raises one of its public EventHandler
 * fields, which the host assigns, and a handler that is still null is skipped. Display state is
 * kept partly in private bool fields (settings, up arrow, config label) and partly in checkbox
 * IsChecked values. Each property setter stores its value and calls an Update method, which sets
 * the matching panels' Visibility through Utilities.SetVisibility. The frequency is parsed from
 * the text box on each text change and on Apply.
 */
#region System
using System;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Win32;
#endregion

namespace melriza
{
    /// <summary>
    /// Interaction logic for SysControlWPF.xaml
    /// </summary>
    public partial class SysControlWPF : UserControl
    {
        /// <summary>
        /// Callbacks are plain public delegate fields rather than events, so the host assigns or
        /// combines them directly; every raising handler below checks for null first.
        /// </summary>
        public System.EventHandler OnMoveUp;
        public System.EventHandler OnConfig;
        public System.EventHandler OnApply;
        public System.EventHandler OnFlyOutWPF;
        public System.EventHandler OnFrequencyChanged;
        public System.EventHandler OnShowShortcutsChecked;
        public System.EventHandler OnShowShortcutsUnChecked;
        public System.EventHandler OnShowOfficeChecked;
        public System.EventHandler OnShowOfficeUnChecked;
        public System.EventHandler OnShowMgmtChecked;
        public System.EventHandler OnShowMgmtUnChecked;
        public System.EventHandler OnAdminChecked;
        public System.EventHandler OnAdminUnChecked;
        /// <summary>
        /// The last frequency that parsed from TextBox_Frequency; it starts at 0 and is changed
        /// only by TextBox_Frequency_TextChanged and Button_Apply_Click.
        /// </summary>
        private int frequency;
        /// <summary>
        /// Starts false, so InitializeDisplay collapses the settings panels until ShowSettings or
        /// the config label turns them on.
        /// </summary>
        private bool showsettings = false;
        public System.EventHandler OnShutdown;
        /// <summary>
        /// The up arrow and config label start visible unless the host turns them off.
        /// </summary>
        private bool showuparrow = true;
        private bool showconfig = true;
        public System.EventHandler OnStandby;
        public System.EventHandler OnRestart;
        public System.EventHandler OnOpenFileManager;
        public System.EventHandler OnOpenCommandPrompt;
        public System.EventHandler OnOpenControlPanel;
        public System.EventHandler OnOpenComputerManagement;
        public System.EventHandler OnOpenNotepad;
        public System.EventHandler OnOpenInternetExplorer;
        public System.EventHandler OnOpenRemoteDesktop;
        public System.EventHandler OnOpenDiskCleanup;
        public System.EventHandler OnOpenPowerShell;
        public System.EventHandler OnOpenWindowsUpdate;
        /// <summary>
        /// All Office icons share this one callback; the AppEventArgs names which application was
        /// clicked.
        /// </summary>
        public AppEventArgs.OfficeEventHandler OnOpenMSOfficeApplication;

        public SysControlWPF()
        {
            // InitializeComponent must run first because InitializeDisplay reads the named
            // elements that it creates.
            this.InitializeComponent();
            this.InitializeDisplay();
        }

        public string Title
        {
            set
            {
                this.Label_Name.Content = value;
            }
        }

        /// <summary>
        /// The getter returns the last parsed value, while the setter only writes the text box. The
        /// field therefore catches up only when the text is parsed again.
        /// </summary>
        public int Frequency
        {
            get
            {
                return frequency;
            }
            set
            {
                this.TextBox_Frequency.Text = value.ToString();
            }
        }

        /// <summary>
        /// Write-only; the stored flag is what UpdateShowSettingsChanged reads.
        /// </summary>
        public bool ShowSettings
        {
            set
            {
                showsettings = value;
                this.UpdateShowSettingsChanged();
            }


        }

        public bool ShowUpArrow
        {
            set
            {
                showuparrow = value;
                this.UpdateShowUpArrowChanged();
            }


        }

        public bool ShowConfig
        {
            set
            {
                showconfig = value;
                this.UpdateShowConfigChanged();
            }


        }

        /// <summary>
        /// There is no backing field; the checkbox's IsChecked is the state, and
        /// UpdateShowShortcuts reads it back. If the Checked/Unchecked handlers below are attached,
        /// setting IsChecked to a new value raises them, and they call this setter again with the
        /// same value.
        /// </summary>
        public bool ShowShortcuts
        {
            set
            {
                this.CheckBox_ShowShortcuts.IsChecked = value;
                this.UpdateShowShortcuts();
            }


        }

        public bool ShowOffice
        {
            set
            {
                this.CheckBox_ShowOffice.IsChecked = value;
                this.UpdateShowOffice();
            }


        }

        public bool ShowMgmt
        {
            set
            {
                this.CheckBox_ShowMgmt.IsChecked = value;
                this.UpdateShowMgmt();
            }


        }
        /// <summary>
        /// Only mirrors the value into the checkbox; no section depends on it.
        /// </summary>
        public bool AdminShell
        {
            set
            {
                this.CheckBox_Admin.IsChecked = value;
            }
        }

        #region Private Methods

        private void InitializeDisplay()
        {
            // Only the shortcut section is refreshed here; the Office and management sections keep
            // their XAML visibility until their setters or checkboxes change.
            this.UpdateShowSettingsChanged();
            this.UpdateShowUpArrowChanged();
            this.UpdateShowConfigChanged();
            this.UpdateShowShortcuts();
        }

        private void UpdateDisplay()
        {
        }

        /// <summary>
        /// A false value dims the icon rather than hiding it. Application values without a case
        /// here are ignored.
        /// </summary>
        public void SetIconVisibility(SysControlWidget.SysControlApplication app, bool visible)
        {
            switch (app)
            {
                case SysControlWidget.SysControlApplication.Word:
                    SetIconOpacity(this.Canvas_MSWord, visible);
                    break;

                case SysControlWidget.SysControlApplication.Excel:
                    SetIconOpacity(this.Canvas_MSExcel, visible);
                    break;

                case SysControlWidget.SysControlApplication.Access:
                    SetIconOpacity(this.Canvas_MSAccess, visible);
                    break;

                case SysControlWidget.SysControlApplication.Outlook:
                    SetIconOpacity(this.Canvas_MSOutlook, visible);
                    break;

                case SysControlWidget.SysControlApplication.PowerPoint:
                    SetIconOpacity(this.Canvas_MSPowerPoint, visible);
                    break;

                case SysControlWidget.SysControlApplication.InternetExplorer:
                    SetIconOpacity(this.Canvas_InternetExplorer, visible);
                    break;

                case SysControlWidget.SysControlApplication.CmdShell:
                    SetIconOpacity(this.Canvas_CommandPrompt, visible);
                    break;

                case SysControlWidget.SysControlApplication.ComputerManagement:
                    SetIconOpacity(this.Canvas_ComputerManagement, visible);
                    break;

                case SysControlWidget.SysControlApplication.ControlPanel:
                    SetIconOpacity(this.Canvas_ControlPanel, visible);
                    break;

                case SysControlWidget.SysControlApplication.Notepad:
                    SetIconOpacity(this.Canvas_Notepad, visible);
                    break;

                case SysControlWidget.SysControlApplication.FileManager:
                    SetIconOpacity(this.Canvas_FileManager, visible);
                    break;

                case SysControlWidget.SysControlApplication.RemoteDesktop:
                    SetIconOpacity(this.Canvas_RemoteDesktop, visible);
                    break;

                case SysControlWidget.SysControlApplication.DiskCleanup:
                    SetIconOpacity(this.Canvas_DiskCleanup, visible);
                    break;

                case SysControlWidget.SysControlApplication.PowerShell:
                    SetIconOpacity(this.Canvas_PowerShell, visible);
                    break;

                case SysControlWidget.SysControlApplication.WindowsUpdate:
                    SetIconOpacity(this.Canvas_Windows_Update, visible);
                    break;

            }
        }

        private void SetIconOpacity(Canvas canvas, bool visible)
        {
            // Dimmed icons stay at 0.25 opacity, so they can still be seen and clicked.
            if (visible)
                canvas.Background.Opacity = 1.0;
            else
                canvas.Background.Opacity = 0.25;

            // Exact comparison with 0.25 holds because the same literal is assigned above. After
            // Word, Excel, Access, Outlook and PowerPoint have each been dimmed in turn, only the
            // fifth call finds all five at 0.25 and unchecks ShowOffice. Icons made visible again
            // never re-check it.
            if (Canvas_MSWord.Background.Opacity == 0.25 &&
                Canvas_MSExcel.Background.Opacity == 0.25 &&
                Canvas_MSAccess.Background.Opacity == 0.25 &&
                Canvas_MSOutlook.Background.Opacity == 0.25 &&
                Canvas_MSPowerPoint.Background.Opacity == 0.25)
            {
                // If the Unchecked handler is attached, this also collapses the Office section and
                // raises OnShowOfficeUnChecked.
                CheckBox_ShowOffice.IsChecked = false;
            }
        }

        private void UpdateShowShortcuts()
        {
            // The divider and its section always share one Visibility. Casting IsChecked to bool
            // requires the checkbox never to be in its null (indeterminate) state, or the cast
            // throws.
            this.StackPanel_Divider_1.Visibility = this.StackPanel_Shortcuts.Visibility = Utilities.SetVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed, (bool)this.CheckBox_ShowShortcuts.IsChecked);
        }

        private void UpdateShowOffice()
        {
            this.StackPanel_Divider_2.Visibility = this.StackPanel_ShowOffice.Visibility = Utilities.SetVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed, (bool)this.CheckBox_ShowOffice.IsChecked);
        }

        private void UpdateShowMgmt()
        {
            this.StackPanel_Divider_3.Visibility = this.StackPanel_ShowMgmt.Visibility = Utilities.SetVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed, (bool)this.CheckBox_ShowMgmt.IsChecked);
        }

        private void UpdateShowSettingsChanged()
        {
            // The settings area spans two panels, which always open and close together.
            this.StackPanel_2.Visibility = this.StackPanel_3.Visibility = Utilities.SetVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Collapsed, showsettings);
        }

        private void UpdateShowConfigChanged()
        {
            // Hidden rather than Collapsed keeps the label's layout space, so nearby elements
            // don't shift when it toggles.
            this.Label_Config.Visibility = Utilities.SetVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden, showconfig);
        }

        private void UpdateShowUpArrowChanged()
        {
            this.Label_Up.Visibility = Utilities.SetVisibility(System.Windows.Visibility.Visible, System.Windows.Visibility.Hidden, showuparrow);
        }

        #endregion

        #region Event Handlers

        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OnMoveUp != null)
            {
                OnMoveUp(sender, e);
            }
        }

        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The toggle follows the panel's actual Visibility, not the showsettings field.
            // OnConfig is raised only when the settings open, never when they close.
            if (this.StackPanel_2.Visibility == System.Windows.Visibility.Collapsed)
            {
                ShowSettings = true;
                if (this.OnConfig != null)
                {
                    OnConfig(sender, e);
                }
            }
            else
            {
                ShowSettings = false;
            }
        }

        /// <summary>
        /// The control only forwards the click; the host's handler decides what shutdown means.
        /// </summary>
        private void Label_Shutdown_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (this.OnShutdown != null)
            {
                OnShutdown(sender, e);
            }
        }

        private void Label_Standby_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OnStandby != null)
            {
                OnStandby(sender, e);
            }
        }

        private void Label_Restart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OnRestart != null)
            {
                OnRestart(sender, e);
            }
        }


        /// <summary>
        /// Int32.Parse throws on empty text, non-digits or values outside the int range (for
        /// example "3000000000"). In that case frequency keeps its last good value.
        /// </summary>
        private void TextBox_Frequency_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                frequency = System.Int32.Parse(this.TextBox_Frequency.Text);
            }
            catch
            {
                // Writing Text raises TextChanged again, and the restored text parses. Example:
                // with frequency 12, typing "12a" fails, the text resets to "12", and
                // OnFrequencyChanged is raised on both passes.
                TextBox_Frequency.Text = frequency.ToString();
            }

            // Raised whether or not the parse succeeded.
            if (this.OnFrequencyChanged != null)
            {
                OnFrequencyChanged(sender, e);
            }
        }

        private void Button_Apply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The field keeps its value when Parse throws, so freq still equals frequency in the
            // catch. Restoring the text then leads to a reparse if TextChanged is attached.
            int freq = frequency;
            try
            {
                frequency = System.Int32.Parse(this.TextBox_Frequency.Text);
            }
            catch
            {
                TextBox_Frequency.Text = freq.ToString();
            }
            // Apply is forwarded even when the text didn't parse; the host then sees the previous
            // frequency.
            if (this.OnApply != null)
            {
                OnApply(sender, e);
            }
        }

        private void CheckBox_ShowShortcuts_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Going through the setter re-asserts IsChecked and refreshes the shortcut panel
            // before the host is told.
            ShowShortcuts = true;
            if (this.OnShowShortcutsChecked != null)
            {
                OnShowShortcutsChecked(sender, e);
            }
        }

        private void CheckBox_ShowShortcuts_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowShortcuts = false;
            if (this.OnShowShortcutsUnChecked != null)
            {
                OnShowShortcutsUnChecked(sender, e);
            }
        }

        /// <summary>
        /// Tool shortcuts react on MouseLeftButtonUp and pass the original mouse arguments through.
        /// </summary>
        private void Canvas_ControlPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnOpenControlPanel != null)
            {
                OnOpenControlPanel(sender, e);
            }
        }

        private void Canvas_CommandPrompt_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnOpenCommandPrompt != null)
            {
                OnOpenCommandPrompt(sender, e);
            }
        }

        private void Canvas_FileManager_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnOpenFileManager != null)
            {
                OnOpenFileManager(sender, e);
            }
        }

        private void Canvas_ComputerManagement_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnOpenComputerManagement != null)
            {
                OnOpenComputerManagement(sender, e);
            }
        }

        private void Canvas_Notepad_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnOpenNotepad != null)
            {
                OnOpenNotepad(sender, e);
            }
        }

        private void Canvas_InternetExplorer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OnOpenInternetExplorer != null)
            {
                OnOpenInternetExplorer(sender, e);
            }
        }

        /// <summary>
        /// Each Office icon builds an AppEventArgs naming its application and raises the shared
        /// Office callback, so one host handler serves all five.
        /// </summary>
        private void Canvas_MSOutlook_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.Outlook);
            if (this.OnOpenMSOfficeApplication != null)
            {
                OnOpenMSOfficeApplication(sender, args);
            }
        }

        private void Canvas_MSWord_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.Word);
            if (this.OnOpenMSOfficeApplication != null)
            {
                OnOpenMSOfficeApplication(sender, args);
            }
        }

        private void Canvas_MSExcel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.Excel);
            if (this.OnOpenMSOfficeApplication != null)
            {
                OnOpenMSOfficeApplication(sender, args);
            }
        }

        private void Canvas_MSPowerPoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.PowerPoint);
            if (this.OnOpenMSOfficeApplication != null)
            {
                OnOpenMSOfficeApplication(sender, args);
            }
        }

        /// <summary>
        /// This group reacts on MouseLeftButtonDown. It passes an AppEventArgs through a plain
        /// EventHandler, so the host must cast it back to read the application.
        /// </summary>
        private void Canvas_Windows_Update_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.WindowsUpdate);
            if (this.OnOpenWindowsUpdate != null)
            {
                this.OnOpenWindowsUpdate(sender, args);
            }
        }

        private void Canvas_DiskCleanup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.DiskCleanup);
            if (this.OnOpenDiskCleanup != null)
            {
                this.OnOpenDiskCleanup(sender, args);
            }
        }

        private void Canvas_PowerShell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.PowerShell);
            if (this.OnOpenPowerShell != null)
            {
                this.OnOpenPowerShell(sender, args);
            }
        }

        private void Canvas_RemoteDesktop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.RemoteDesktop);
            if (this.OnOpenRemoteDesktop != null)
            {
                this.OnOpenRemoteDesktop(sender, args);
            }
        }

        private void Canvas_MSAccess_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AppEventArgs args = new AppEventArgs(SysControlWidget.SysControlApplication.Access);
            if (this.OnOpenMSOfficeApplication != null)
            {
                OnOpenMSOfficeApplication(sender, args);
            }
        }

        private void CheckBox_ShowOffice_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sets IsChecked back to its current value and refreshes the Office section before
            // notifying the host.
            ShowOffice = true;
            if (this.OnShowOfficeChecked != null)
            {
                OnShowOfficeChecked(sender, e);
            }
        }

        private void CheckBox_ShowOffice_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowOffice = false;
            if (this.OnShowOfficeUnChecked != null)
            {
                OnShowOfficeUnChecked(sender, e);
            }
        }

        private void CheckBox_ShowMgmt_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same order as the Office checkbox: refresh the management section first, then
            // notify.
            ShowMgmt = true;
            if (this.OnShowMgmtChecked != null)
            {
                OnShowMgmtChecked(sender, e);
            }
        }

        private void CheckBox_ShowMgmt_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            ShowMgmt = false;
            if (this.OnShowMgmtUnChecked != null)
            {
                OnShowMgmtUnChecked(sender, e);
            }
        }

        #endregion

        /// <summary>
        /// A double-click on the title label asks the host to open the flyout.
        /// </summary>
        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.OnFlyOutWPF != null)
            {
                OnFlyOutWPF(sender, e);
            }
        }

        /// <summary>
        /// Admin state changes only notify the host; nothing in this control reacts to them.
        /// </summary>
        private void CheckBox_Admin_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.OnAdminChecked != null)
            {
                OnAdminChecked(sender, e);
            }
        }

        private void CheckBox_Admin_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.OnAdminUnChecked != null)
            {
                OnAdminUnChecked(sender, e);
            }
        }
    }
}
