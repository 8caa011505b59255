/*
 * Owns the desktop widgets shown in one StackPanel and keeps three lists in step with the tray
 * menus: active widgets, titles of widgets that can be opened, and a delete list. Initialize must
 * run first. It clears state, decides whether this is a first run (which the Add methods consult),
 * wires the tray menu handlers and builds the global settings widget. It then creates each default
 * widget, places active controls in saved order, fills the tray menus and starts a timer whose
 * ticks make each active widget check for missed events. Panel order is persisted by writing each
 * active widget's panel index to its registry record after every open, close or move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Management;
using System.Windows.Forms;

namespace melriza
{
    class Widgets : IDisposable
    {
        /// <summary>
        /// Raised, with this object as sender, after the global widget reports a task bar change
        /// and TaskBarOnTop has been refreshed.
        /// </summary>
        public EventHandler OnTaskBarChange;

        private StackPanel mainpanel;
        private Tray tray;
        private GlobalWidget globalwidget;
        private bool globalactive = false;
        private bool taskbarontop = false;
        private Timer timer;
        public bool TaskBarOnTop { get { return taskbarontop; } }


        /// <summary>
        /// Holds the BaseWidget instances whose controls are shown. Start, Stop, CheckMissedEvent,
        /// position writes and Dispose act only on these.
        /// </summary>
        private ArrayList activelist = new ArrayList();
        /// <summary>
        /// Holds widget titles, not widgets: the entries the tray offers to open, which OpenWidget
        /// matches against the menu text.
        /// </summary>
        private ArrayList openlist = new ArrayList();
        private ArrayList deletelist = new ArrayList();

        /// <summary>
        /// Set by CheckFirstRun before any widget is created. On a first run some widgets start
        /// closed and panel placement ignores saved positions.
        /// </summary>
        private bool isfirstrun = true;
        protected int frequency = 60;

        // CONSTRUCTOR ------------------------------------

        public Widgets(StackPanel p)
        {
            mainpanel = p;
        }

        // CONSTRUCTOR ------------------------------------

        public virtual void Dispose()
        {
            // The timer goes first, so no tick polls a disposed widget.
            timer.Dispose();
            // Dispose expects Initialize to have run, since it dereferences timer and globalwidget
            // without checks. Closed widgets were already disposed when they left activelist or
            // were started inactive.
            foreach (BaseWidget w in activelist)
            {
                w.Dispose();
            }
            globalwidget.Dispose();
        }

        // METHODS --------------------------------------

        public void Initialize(Tray t)
        {
            // Order matters. CheckFirstRun must come before widget creation, the tray must be set
            // before UpdateTray, and active widgets must exist before UpdateDisplayPanel places
            // them.
            Clear();
            CheckFirstRun();
            InitializeTray(t);
            InitializeGlobalWidget();
            InitializeDefaultWidgets();
            UpdateDisplayPanel();
            UpdateTray();
            InitializeTimer();
        }

        private void InitializeTray(Tray t)
        {
            tray = t;
            tray.OnOpen += OpenWidget;
            tray.OnClose += CloseWidget;
            tray.OnDelete += DeleteWidget;
            tray.OnSettings += ShowGlobalWidget;
            // Assigned rather than added, so this replaces any handler already on OnTest.
            tray.OnTest = Test;
        }

        private void InitializeGlobalWidget()
        {
            string id = "melriza";
            globalwidget = new GlobalWidget("Global Settings", "Global Settings", id);
            globalwidget.OnHideGlobalWidget += HideGlobalWidget;
            globalwidget.UpdateGlobalColors();
            globalwidget.OnTaskBarChanged += TaskBarChanged;
            globalwidget.UpdateTaskBarChanged();
            // The flag is also read directly, so the cached value matches the setting whether or
            // not UpdateTaskBarChanged raised a change event.
            taskbarontop=globalwidget.TaskBar;
        }

        private void InitializeDefaultWidgets()
        {
            Utilities.console.AppendLine(1, "Initialize Widget:  Start");

            Utilities.console.AppendLine(1, "Initialize Widget:  SysControl...");
            // On a first run, when placement ignores saved positions, this creation order is also
            // the panel order.
            AddSysControlWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  SysInfo...");
            AddSysInfoWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  Clock...");
            AddClockWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widgets:  CPU...");
            AddCpuWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  Networks...");
            AddNetworkWidgets(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  Network Monitor...");
            AddNetworkMonitorWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  Weather...");
            AddWeatherWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  PostIt...");
            AddPostItWidget(false);

            Utilities.console.AppendLine(1, "Initialize Widget:  Complete");
        }

        private void InitializeTimer()
        {
            timer = new Timer();

            if (timer != null)
            {
                // Each tick reaches CheckMissedEvent through OnUpdate and Update.
                timer.OnUpdate += new EventHandler(OnUpdate);
                timer.Initialize();
            }

            timer.Set(frequency);
            timer.Start();
        }

        public void OnUpdate(object sender, EventArgs e)
        {
            Update();
        }

        public void Update()
        {
            // The timer is paused while the widgets are checked and restarted afterwards. The null
            // checks let Update run before InitializeTimer has created the timer.
            if (timer != null)
            {
                timer.Stop();
            }

            CheckMissedEvent();

            if (timer != null)
            {
                timer.Start();
            }
        }

        private void Clear()
        {
            activelist.Clear();
            openlist.Clear();
            deletelist.Clear();
            // Removes the controls from the panel without disposing the widgets that owned them.
            mainpanel.Children.Clear();
        }

        // Utility

        private string ReadIsActive(string n, string r)
        { 
            Registry regwidget = new Registry(r, n);
            return regwidget.ReadRegistryString("state", "active");
        }

        // Control

        public void Start()
        {
            foreach (BaseWidget w in activelist)
            {
                w.Start();
            }
        }

        public void Stop()
        {
            foreach (BaseWidget w in activelist)
            {
                w.Stop();
            }
        }

        public void CheckMissedEvent()
        {
            foreach (BaseWidget w in activelist)
            {
                w.CheckMissedEvent();
            }
        }

        // Widgets

        // Widget Utilities
        #region Widget utilities
        private void UpdateTray()
        {
            // Each menu is rebuilt from its list, so a change to the lists shows up in the tray
            // only after this call.
            tray.UpdateOpenMenuItemList(openlist);
            tray.UpdateCloseMenuItemList(activelist);
            tray.UpdateDeleteMenuItemList(deletelist);
        }

        public void OpenWidget(object sender, EventArgs e)
        {
            BaseWidget w = null;
            // Opening, closing and moving are ignored while the global settings widget is shown.
            // This also keeps positions from being written while that widget sits at index 0 and
            // shifts every other index by one.
            if (globalactive) return;

            // The sender must be a Windows Forms MenuItem. Its text is the widget title that picks
            // the factory below.
            System.Windows.Forms.MenuItem m = (System.Windows.Forms.MenuItem)sender;
            string title = m.Text;

            if (title == "CPU Information")
            {
                w = AddCpuWidget(true);
            }
            else if (title == "Clock (Local Time)")
            {
                w = AddClockWidget(true);
            }
            else if (title == "Network Monitor")
            {
                w = AddNetworkMonitorWidget(true);
            }
            else if (title.Contains("Network "))
            {
                // Returns null when the title cannot be traced back to a present interface. The
                // title then stays in openlist and nothing is added.
                w = AddNetworkWidget(title, true);
            }
            else if (title == "PostIt Note")
            {
                w = AddPostItWidget(true);
            }
            else if (title == "System Control")
            {
                w = AddSysControlWidget(true);
            }
            else if (title == "System Information")
            {
                w = AddSysInfoWidget(true);
            }
            else if (title == "Weather (default)")
            {
                w = AddWeatherWidget(true);
            }

            // With goactive true the widget is already in activelist. Its control is appended at
            // the bottom of the panel, and the position write below records that index.
            if (w != null)
            {
                openlist.Remove(title);
                mainpanel.Children.Add(w.WPFControl);
                w.Update();
            }

            UpdateTray();
            WriteWidgetPositions();
        }

        public void CloseWidget(object sender, EventArgs e)
        {
            if (globalactive) return;
            // The last active widget cannot be closed, so this menu never leaves the panel empty.
            if (activelist.Count == 1) return;

            System.Windows.Forms.MenuItem m = (System.Windows.Forms.MenuItem)sender;
            string title = m.Text;
            BaseWidget w = null;

            // There is no break, so if several active widgets share the title, the last one in
            // activelist is closed.
            foreach (BaseWidget temp in activelist)
            {
                if (temp.WidgetTitle.Equals(title))
                {
                    w = temp;
                }
            }

            if (w != null)
            {
                w.Active = "inactive";
                w.Stop();
                // Positions are saved before the control leaves the panel, while this widget is
                // still in activelist; its own entry is then overwritten with the index it holds
                // at that moment. The widgets left are saved again once it is gone.
                w.WidgetPosition=0;
                WriteWidgetPositions();
                mainpanel.Children.Remove(w.WPFControl);
                activelist.Remove(w);
                WriteWidgetPositions();
                // The title goes back to openlist so the tray's open menu offers it again. Dispose
                // comes last, after the widget's state has been written.
                openlist.Add(w.WidgetTitle);
                w.Dispose();
            }

            UpdateTray();
        }

        public void DeleteWidget(object sender, EventArgs e)
        {

        }
        #endregion
        // Add Default Widgets
        #region AddWidgets
        private BaseWidget AddSysControlWidget(bool goactive)
        {
            string id = "System Control";
            string title = "System Control";
            string folder = "melriza";
            SysControlWidget w = new SysControlWidget(id, title, folder);

            // On a first run, and only when it is not being opened from the tray, this widget
            // starts closed whatever its Active value. Otherwise Add decides.
            if (isfirstrun && !goactive)
            {
                StartInactive(w);
            }
            else
            {
                Add(w,goactive);
            }

            return w;
        }

        private BaseWidget AddSysInfoWidget(bool goactive)
        {
            string id = "System Information";
            string title = "System Information";
            string folder = "melriza";
            SysInfoWidget w = new SysInfoWidget(id, title, folder);
            // There is no first-run rule here: Add opens this widget when its Active value is
            // "active" or goactive is true.
            Add(w, goactive);
            return w;
        }

        private BaseWidget AddClockWidget(bool goactive)
        {
            // The id differs from the title, and OpenWidget matches on the title "Clock (Local
            // Time)".
            string id = "Clock (default)";
            string title = "Clock (Local Time)";
            string folder = "melriza\\Clocks";
            ClockWidget w = new ClockWidget(id, title, folder);
            Add(w, goactive);
            return w;
        }

        private BaseWidget AddCpuWidget(bool goactive)
        {
            string id = "CPU Information";
            string title = "CPU Information";
            string folder = "melriza";
            CpuWidget w = new CpuWidget(id, title, folder);
            Add(w, goactive);
            return w;
        }

        private BaseWidget AddWeatherWidget(bool goactive)
        {
            string id = "Weather (default)";
            string title = "Weather (default)";
            string folder = "melriza\\Weather";
            WeatherWidget w = new WeatherWidget(id, title, folder);

            if (isfirstrun && !goactive)
            {
                StartInactive(w);
            }
            else
            {
                Add(w, goactive);
            }

            return w;
        }

        private BaseWidget AddPostItWidget(bool goactive)
        {
            string id = "PostIt Note";
            string title = "PostIt Note";
            string folder = "melriza";
            PostItWidget w = new PostItWidget(id, title, folder);

            if (isfirstrun && !goactive)
            {
                StartInactive(w);
            }
            else
            {
                Add(w, goactive);
            }

            return w;
        }

        private BaseWidget AddNetworkMonitorWidget(bool goactive)
        {
            string id = "Network Monitor";
            string title = "Network Monitor";
            string folder = "melriza";
            NetworkMonitorWidget w = new NetworkMonitorWidget(id, title, folder);

            if (isfirstrun && !goactive)
            {
                StartInactive(w);
            }
            else
            {
                Add(w, goactive);
            }

            return w;
        }

        private void AddNetworkWidgets(bool goactive)
        {
            // With no network available, no network widget is created at all, not even a closed
            // one, so none appears in the open menu.
            bool available = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

            if (available == false)
            {
                return;
            }

            // check all availible network interface cards
            System.Net.NetworkInformation.NetworkInterface[] networkinterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            for (int i = 0; i < networkinterfaces.Length; i++)
            {
                if (Utilities.networkinfo.IsValidMAC(networkinterfaces[i]))
                {
                    // Numbers count every interface, including skipped ones, so they can have
                    // gaps. If the first interface fails the MAC check and the second passes, the
                    // widget is titled "Network 2 (...)".
                    AddNetworkWidget(networkinterfaces[i], (i + 1), goactive);
                }
            }
        }

        private BaseWidget AddNetworkWidget(System.Net.NetworkInformation.NetworkInterface ni, int id, bool goactive)
        {
            string nid = ni.Name;
            string type = Utilities.networkinfo.GetNetworkType(ni);
            // An id of 3 with type "vmware" gives "Network 3 (vmware)". This is the title the tray
            // shows and the one GetNetworkName later compares with each stored "title".
            string title = "Network " + id.ToString() + " (" + type + ")";
            string folder = "melriza\\Networks";

            NetworkWidget w = new NetworkWidget(nid, title, folder);
            // The four listed adapter types start closed only on a first run, and only when not
            // opened from the tray. Every other interface goes through Add.
            bool defaultinactive = isfirstrun && !goactive;

            if (defaultinactive & type == "bluetooth")
            {
                StartInactive(w);
            }
            else if (defaultinactive & type == "miniport")
            {
                StartInactive(w);
            }
            else if (defaultinactive & type == "openvpn tap")
            {
                StartInactive(w);
            }
            else if (defaultinactive & type == "vmware")
            {
                StartInactive(w);
            }
            else
            {
                Add(w, goactive);
            }

            return w;
        }


        /// <summary>
        /// Maps a tray title back to a live interface: title to registry subkey name, subkey name
        /// to interface, interface to its index. Any step that fails returns null.
        /// </summary>
        private BaseWidget AddNetworkWidget(string networktitle,bool goactive)
        {
            BaseWidget w=null;

            if (networktitle == null)
            {
                return null;
            }

            string nid = GetNetworkName(networktitle);

            if (nid == null)
            {
                return null;
            }

            System.Net.NetworkInformation.NetworkInterface ni = Utilities.networkinfo.GetInterface(nid);

            if (ni == null)
            {
                return null;
            }

            int id = Utilities.networkinfo.GetInterfaceID(nid);

            if (id < 0)
            {
                return null;
            }

            // The + 1 mirrors the i + 1 numbering in AddNetworkWidgets.
            w = AddNetworkWidget(ni, id + 1, goactive);
            
            return w;
        }

        /// <summary>
        /// Scans each adapter record under melriza\Networks for a stored title equal to the given one
        /// and returns the subkey name, or null when none matches.
        /// </summary>
        private string GetNetworkName(string title)
        {
            string nid = null;
            string regfolder = "melriza";
            string ifregfolder = regfolder + "\\" + "Networks";
            Registry regroot = new Registry(regfolder, "Networks");
            string[] subkeys = regroot.GetSubKeys();

            foreach (string s in subkeys)
            {
                Registry regif = new Registry(ifregfolder, s);
                string temptitle = regif.ReadRegistryString("title", "");

                if (temptitle == title)
                {
                    nid = s;
                    break;
                }
            }

            return nid;
        }


        #endregion
        // GlobalWidget
        #region GlobalWidget
        public void ShowGlobalWidget(object sender, EventArgs e)
        {
            // exit if global widget is active
            if (globalactive) return;

            // Colors are refreshed before the control is inserted at the top of the panel, above
            // every widget.
            globalwidget.UpdateWPFColors();
            mainpanel.Children.Insert(0, globalwidget.WPFControl);
            globalactive = true;

            // hide configure icons
            HideWidgetConfigureIcons();
        }

        private void HideGlobalWidget(object sender, EventArgs e)
        {
            // Removing the control and clearing the flag lets the open, close and move handlers
            // act again.
            mainpanel.Children.Remove(globalwidget.WPFControl);
            globalactive = false;

            // show configure icons
            ShowWidgetConfigureIcons();
        }

        private void HideWidgetConfigureIcons()
        {
            foreach (BaseWidget w in activelist)
            {
                w.HideArrow();
            }
        }

        private void ShowWidgetConfigureIcons()
        {
            foreach (BaseWidget w in activelist)
            {
                w.ShowArrow();
            }
        }
        #endregion

        // Widget Control
        #region Widget Control

        private void Add(BaseWidget w,bool goactive)
        {
            // A widget starts active when its Active value is "active" or the caller forces it.
            // StartActive does not place the control; UpdateDisplayPanel or OpenWidget does.
            if (w.Active == "active" || goactive)
            {
                // active
                StartActive(w);
            }
            else
            {
                // inactive
                StartInactive(w);
            }
        }

        private void UpdateDisplayPanel()
        {
            // add controls to the mainpanel in position order; a stable sort keeps creation order
            // on a first run, where every position is equal
            // the controls at lower positions will just be added first and then higher later

            foreach (BaseWidget w in activelist.Cast<BaseWidget>().OrderBy(widget => widget.WidgetPosition))
            {
                // Appends when the panel is empty, the saved position lies past the end, the
                // position is negative, or this is a first run; otherwise inserts at the saved
                // index. With saved positions 0 and 0, the first widget is appended and the second
                // is inserted at 0, so it ends up above the first.
                if (mainpanel.Children.Count == 0 || w.WidgetPosition >= mainpanel.Children.Count || w.WidgetPosition < 0 || isfirstrun)
                {
                    mainpanel.Children.Add(w.WPFControl);
                }
                else if (w.WidgetPosition < mainpanel.Children.Count)
                {
                    mainpanel.Children.Insert(w.WidgetPosition, w.WPFControl);
                }
            }

            // Rewrites every position as the control's actual panel index, so gaps or duplicates
            // in the saved values become 0, 1, 2 and so on.
            WriteWidgetPositions();
        }

        public void OnMoveUp(object sender, EventArgs e)
        {
            if (globalactive)
            {
                return;
            }

            // The sender must be the BaseWidget that raised its OnMoveUp, which StartActive
            // subscribed to this method.
            BaseWidget w = (BaseWidget)sender;
            int index = mainpanel.Children.IndexOf(w.WPFControl);

            // Swaps the control with the one above it. At index 2 it is removed and reinserted at
            // 1, pushing the former index 1 down to 2. Index 0 (already at the top) or -1 (not in
            // the panel) leaves the panel unchanged.
            if (index > 0 && index < mainpanel.Children.Count)
            {
                System.Windows.Controls.UserControl temp = (System.Windows.Controls.UserControl)mainpanel.Children[index];
                mainpanel.Children.RemoveAt(index);
                mainpanel.Children.Insert(index - 1, temp);
            }

            WriteWidgetPositions();
        }

        private void WriteWidgetPositions()
        {
            int i;

            foreach (BaseWidget w in activelist)
            {
                // IndexOf gives -1 when the control is not in the panel, and that -1 is stored as
                // the position. UpdateDisplayPanel later appends such widgets at the end.
                i = mainpanel.Children.IndexOf(w.WPFControl);
                w.WidgetPosition = i;
                w.WriteRegistry();
            }
        }


        private void CheckFirstRun()
        {
            // Reset first so that a repeated Initialize decides afresh.
            isfirstrun = true;

            Registry reg = new Registry("melriza", "base");
            string first = reg.ReadBaseRegistry("firstrun");

            if (first == "1")
            {
                isfirstrun = false;
                return;
            }

            // Any value other than "1", including a missing one, counts as a first run. The marker
            // is written at once, so the next start is not a first run even if this one goes no
            // further.
            reg.WriteBaseRegistry("firstrun", "1");
        }

        private void StartInactive(BaseWidget w)
        {
            // State is written before Dispose. The widget never joins activelist or gets a move
            // handler; only its title is kept, for the open menu.
            w.Active = "inactive";
            w.WidgetPosition = 0;
            w.WriteRegistry();
            w.Stop();
            openlist.Add(w.WidgetTitle);
            w.Dispose();
        }


        private void StartActive(BaseWidget w)
        {
            // The move handler is attached only here, so only active widgets can be moved.
            w.OnMoveUp += OnMoveUp;
            w.Active = "active";
            w.WriteRegistry();
            activelist.Add(w);
        }

        #endregion

        // Event Handlers
        
        private void TaskBarChanged(object sender,EventArgs e)
        {
            // The cached flag is refreshed before the event is raised, so handlers that read
            // TaskBarOnTop see the new value.
            taskbarontop = globalwidget.TaskBar;
            if (OnTaskBarChange != null)
            {
                OnTaskBarChange(this,e);
            }
        }



        // TEST

        private void Test(object sender,EventArgs e)
        {
            // Reached only through the tray's OnTest delegate, which InitializeTray assigns.
            System.Windows.Forms.MessageBox.Show("Widgets Test");
        }

    }
}
