/*
 * Builds the notification-area icon and its context menu, and forwards menu clicks to the
 * EventHandler fields that the owning code assigns. ShowTray assembles the fixed menu. The Update
 * methods then rebuild the Open, Close and Delete submenus from lists the owner supplies. The
 * Exit, Open, Close and Delete handlers are read when their items are added, so those fields must
 * be set before ShowTray or the matching Update call. The Settings and debug-console items go
 * through wrapper methods that read their fields at click time.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Threading;
using System.Resources;
using System.Collections;

using melriza.Properties;

namespace melriza
{
    public class Tray
    {
        /// <summary>
        /// Owner-assigned callbacks; when a wrapper method finds its field null, it shows a message
        /// box instead.
        /// </summary>
        public EventHandler OnExit;
        public EventHandler OnSettings;
        public EventHandler OnAddClock;
        public EventHandler OnAddWeather;
        public EventHandler OnOpen;
        public EventHandler OnClose;
        public EventHandler OnTest;
        public EventHandler OnDelete;
        public EventHandler OnShowDebug;
        public EventHandler OnHideDebug;
        public EventHandler OnClearDebug;

        /// <summary>
        /// Used as the icon's tooltip text.
        /// </summary>
        private string name;
        private NotifyIcon TrayIcon = new NotifyIcon();
        private ContextMenu TrayMenu = new ContextMenu();
        private ContextMenu CloseMenu = new ContextMenu();
        private ContextMenu AddMenu = new ContextMenu();
        private ContextMenu DeleteMenu = new ContextMenu();
        private ContextMenu AboutMenu = new ContextMenu();

        private MenuItem AddMenuItem = new MenuItem("Add");
        private MenuItem CloseMenuItem = new MenuItem("Close");
        private MenuItem OpenMenuItem = new MenuItem("Open");
        private MenuItem DeleteMenuItem = new MenuItem("Delete");
        private MenuItem VersionMenuItem = new MenuItem("Version");

        private MenuItem SettingsMenuItem = new MenuItem("Settings");
        private MenuItem DebugMenuItem = new MenuItem("Debug Console");

        // Constructor
        public Tray(string n) 
        {
            name = n;
        }

        public void ShowTray() 
        {           
            // NotifyIcon rejects tooltip text longer than 63 characters with an ArgumentException.
            TrayIcon.Text = name;

            TrayIcon.ContextMenu = TrayMenu;

       // Version

            TrayMenu.MenuItems.Add(VersionMenuItem);
            // The version string becomes a child item with no handler, so hovering Version shows
            // it as a submenu.
            VersionMenuItem.MenuItems.Add(Utilities.programinfo.Version);

       // Debug Console
            TrayMenu.MenuItems.Add(DebugMenuItem);
            // These route through wrapper methods, so their handler fields may be assigned after
            // ShowTray.
            DebugMenuItem.MenuItems.Add("Show", new EventHandler(ShowDebugConsole));
            DebugMenuItem.MenuItems.Add("Hide", new EventHandler(HideDebugConsole));
            DebugMenuItem.MenuItems.Add("Clear", new EventHandler(ClearDebugConsole));


       // Settings
            TrayMenu.MenuItems.Add("-");
            // The "-" added just above renders as a separator; ShowSettings checks OnSettings on
            // each click.
            TrayMenu.MenuItems.Add("Settings", new EventHandler(ShowSettings));

       // Widgets


            TrayMenu.MenuItems.Add("-");
            TrayMenu.MenuItems.Add(OpenMenuItem);
            TrayMenu.MenuItems.Add(CloseMenuItem);
            TrayMenu.MenuItems.Add(DeleteMenuItem);

            TrayMenu.MenuItems.Add("-");
            // The current value of OnExit is captured here, so assigning OnExit after ShowTray
            // leaves this item with the old, possibly null, handler.
            TrayMenu.MenuItems.Add("Exit", OnExit);
           
            TrayIcon.Icon = Resources.melriza;
        
            TrayIcon.Visible = true;
                  
            

        }

        public void UpdateCloseMenuItemList(ArrayList list)
        {
            CloseMenuItem.MenuItems.Clear();
            foreach (BaseWidget bw in list)
            {
                // Each entry takes the widget's title as its text; the handler receives the
                // clicked MenuItem as sender and can read its Text to tell entries apart. The list
                // must hold only BaseWidget objects, or the foreach cast throws.
                CloseMenuItem.MenuItems.Add(bw.WidgetTitle, OnClose);
            }

        }

        public void UpdateOpenMenuItemList(ArrayList list)
        {
            OpenMenuItem.MenuItems.Clear();
            // This list holds strings, which become the item texts; any other element type makes
            // the foreach cast throw.
            foreach (string key in list)
            {
                OpenMenuItem.MenuItems.Add(key, OnOpen);
            }

        }

        public void UpdateDeleteMenuItemList(ArrayList list)
        {
            DeleteMenuItem.MenuItems.Clear();
            foreach (string key in list)
            {
                DeleteMenuItem.MenuItems.Add(key, OnDelete);
            }
        }
        
        public void UpdateAddMenuItemList()
        {
        }

        public void CloseTray() 
        {
            // Hiding the icon before disposing takes it out of the notification area at once.
            TrayIcon.Visible = false;
            TrayIcon.Dispose();
            TrayMenu.Dispose();
            
        }

        public void ShowSettings(Object sender, EventArgs e)
        {
            if (OnSettings != null)
            {
                OnSettings(this, e);
            }
            else
            {
                // Shown when a menu item is clicked before its handler field was assigned.
                System.Windows.Forms.MessageBox.Show("OnSettings Is Null");
            }
        }

        public void ShowDebugConsole(Object sender, EventArgs e)
        {
            if (OnShowDebug != null)
            {
                OnShowDebug(this, e);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("OnShowDebug Is Null");
            }
        }

        public void HideDebugConsole(Object sender, EventArgs e)
        {
            if (OnHideDebug != null)
            {
                OnHideDebug(this, e);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("OnHideDebug Is Null");
            }
        }

        public void ClearDebugConsole(Object sender, EventArgs e)
        {
            if (OnClearDebug != null)
            {
                OnClearDebug(this, e);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("OnClearDebug Is Null");
            }
        }
        public void Test(Object sender, EventArgs e) 
        {
            System.Windows.Forms.MessageBox.Show("Test Menu Item");
        }
    }
}
