/*
 * Manages a list of network devices, each a NetworkDevice with its own control in a stack panel
 * and its own registry entries, plus a form for adding or changing them. InitializeWPF builds the
 * control and calls InitializeDevices, which reloads every device found among the widget's
 * registry subkeys, or creates three defaults when none load. Selecting a device copies its
 * settings into the form. Applying the form updates the device with the matching title or adds a
 * new one. Deleting removes a device everywhere and adds a default back when the list becomes
 * empty. Devices are started individually, so the widget's timer is not started and UpdateWidget
 * is empty. The isupdating flag is shared by UpdateDevice and OnDelete.
 */
using System;
using System.Windows;
using System.Collections;

namespace melriza
{
    public class NetworkMonitorWidget : BaseWidget
    {
        NetworkMonitorWPF wpf;
        /// <summary>
        /// The device most recently created by AddDevice; callers read it right after adding in
        /// order to select that device.
        /// </summary>
        NetworkDevice nd;
        /// <summary>
        /// Holds the NetworkDevice items in the order they were added; FindNetworkDevice returns
        /// the first entry whose title matches.
        /// </summary>
        ArrayList devicelist = new ArrayList();
        /// <summary>
        /// The highlighted device whose settings fill the form; SelectDevice unselects the previous
        /// device before replacing it.
        /// </summary>
        NetworkDevice selected;
        private bool isupdating;

        /// <summary>
        /// Id of a tab in the shared debug console, created in InitializeWidget and passed to each
        /// device built with full settings.
        /// </summary>
        int debugconsoleid;

        public NetworkMonitorWidget(string n, string t, string r) : base(n, t, r)
        { }
 
        public override void Dispose()
        {
            base.Dispose();
            wpf = null;
            selected = null;
            nd = null;
            foreach (NetworkDevice n in devicelist)
            {
                if (n != null)
                {
                    n.Dispose();
                }
            }
        }
               
        /// <summary>
        /// Called After constructor... put all default settings here
        /// </summary>
        protected override void InitializeWidget()
        {
            type = WidgetType.NetworkMonitor;
            frequency = 10;
            // Devices are started individually through StartUpdates, so the widget's own timer is
            // not started.
            donotstarttimer = true;
            registry = new Registry(registryname, name);
            registry.CreateGroup();
            ReadRegistry();

            // A tab named after the widget is created and cleared, so each widget's output starts
            // empty in its own tab.
            debugconsoleid = Utilities.console.AddTab(name);
            Utilities.console.Clear(debugconsoleid);
        }

        /// <summary>
        /// Write all settings to the registry
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("frequency", frequency);
            registry.WriteRegistry("position", position);
            registry.WriteRegistry("state", active);
        }

        /// <summary>
        /// Read all Stored settings and update wpf
        /// </summary>
        protected override void ReadRegistry()
        {
            frequency = registry.ReadRegistryInteger("frequency", frequency);
            position = registry.ReadRegistryInteger("position", position);
            active = registry.ReadRegistryString("state", active);

        }

        /// <summary>
        /// Called 0..* times to create new wpf control
        /// </summary>
        protected override void InitializeWPF()
        {
            wpf = new NetworkMonitorWPF();
            wpfcontrol = wpf;
            statuswpf.WidgetUserControl = wpfcontrol;
            statuswpf.Header = name + " Log";
            statuswpf.OnFlyOutCompleted += new EventHandler(OnFlyOutCompleted);

            wpf.Title = title;
            wpf.UpdateFrequency = frequency;

            if (wpf != null)
            {
                wpf.OnUpdate += new EventHandler(OnUpdateDevice);
                wpf.OnMoveUp += new EventHandler(MoveUp);
                wpf.OnConfig += new EventHandler(OnConfigure);
                wpf.OnFlyOutWPF += new EventHandler(OnFlyOut);
            }
            InitializeDevices();
            PopulateWPF();
            AppendLineToLog("WPF Initialized...");
        }

        private void InitializeDevices()
        {
            int count = 0;
            // A new control reloads every stored device, so the devices of an earlier control are
            // stopped and dropped first.
            foreach (NetworkDevice n in devicelist)
            {
                n.Dispose();
            }
            devicelist.Clear();
            // Every subkey of this widget's group is checked, and only those containing "Device-"
            // are loaded as devices.
            String[]devices = registry.GetSubKeys();
            String title;
            foreach (String s in devices)
            {
                if (s.Contains("Device-"))
                {
                    // Any exception while loading one device is swallowed, so that key is skipped,
                    // is not counted, and loading continues with the next key.
                    try
                    {
                        // Removes the first "Device-" to get the device title, e.g.
                        // "Device-Router" gives "Router".
                        title = s.Remove(s.IndexOf("Device-"), "Device-".Length);
                        AddDevice(title);
                        count++;

                        if (count == 1)
                        {
                            // Only the first device that loads successfully is selected.
                            SelectDevice(nd);
                        }
                    }
                    catch { }
                }
            }
            // When no stored device loaded, three defaults are created using the Ping, HTTP and
            // TCP methods, and the first of them is selected.
            if (count == 0)
            {
                AddDevice("www.msftncsi.com", "not set", "Microsoft (Ping)", "not set", "Ping", "DNS", 10, 0, 128, 1500);
                SelectDevice(nd);
                AddDevice("www.msftncsi.com", "not set", "Microsoft (HTTP)", "ncsi.txt", "HTTP", "DNS", 20, 0, 128, 3000);
                AddDevice("www.msftncsi.com", "not set", "Microsoft (TCP)", "not set", "TCP", "DNS", 20, 80, 128, 1500);
            }
        }

        private void AddDevice(String host, String ipv4, String title, String page, String method, String lookup,
                               int freq, int port, int ttl, int timeout)
        {
            // Converts the method and lookup names into the indices that the other overload and
            // NetworkDevice take.
            int m = NetworkDevice.GetMethodIndex(method);
            int l = NetworkDevice.GetLookupIndex(lookup);
            AddDevice(host, ipv4, title, page, m, l, freq, port, ttl, timeout);
        }

        private void AddDevice(String host, String ipv4, String title, String page, int method, int lookup,
                               int freq, int port, int ttl, int timeout)
        {
            // Builds a device from explicit settings, shows its control, saves it and starts it,
            // leaving nd pointing at it.
            nd = new NetworkDevice(registryname, host, ipv4, title, page, method, lookup, freq, port, ttl, timeout, debugconsoleid);
            
            nd.OnSelected += new EventHandler(OnSelected);
            nd.OnDelete += new EventHandler(OnDelete);
            wpf.StackPanel_Devices.Children.Add(nd.ndwpf);
            devicelist.Add(nd);

            nd.WriteRegistry();
            nd.StartUpdates();
        }

        private void AddDevice(String title)
        {
            // Loads an existing device by title; the divider is hidden when its control is the
            // first one in the panel.
            nd = new NetworkDevice(registryname, title);
            nd.OnSelected += new EventHandler(OnSelected);
            nd.OnDelete += new EventHandler(OnDelete);
            wpf.StackPanel_Devices.Children.Add(nd.ndwpf);
            if (wpf.StackPanel_Devices.Children.Count==1)
            {
                nd.ndwpf.HideDivider();
            }
            devicelist.Add(nd);

            nd.WriteRegistry();
            nd.StartUpdates();
        }

        private void UpdateDevice(NetworkDevice device, String host, String ipv4, String page, int method, int lookup,
                                  int freq, int port, int ttl, int timeout)
        {
            // A call made while another update or delete holds the flag is dropped instead of
            // waiting.
            if (isupdating)
            {
                return;
            }
            isupdating = true;
            device.UpdateDevice(host, ipv4, page, method, lookup, freq, port, ttl, timeout);
            isupdating = false;
        }

        private void SelectDevice(NetworkDevice device)
        {
            //Un select current device
            if (selected != null)
            {
                // Unselecting first keeps only one device highlighted; device must not be null,
                // because Select is called on it.
                selected.UnSelect();
            }
            //update reference
            selected = device;
            //Highlight newly selected
            selected.Select();
        }

        private void PopulateWPF()
        {
        }

        protected override void UpdateWidget()
        { 
        }

        private void OnSelected(object sender, EventArgs e)
        {
            // The sender is the device that raised OnSelected; after it is selected, its settings
            // are copied into the form.
            SelectDevice((NetworkDevice)sender);
            FillInput();
        }

        private void FillInput()
        {
            wpf.UpdateHost = selected.Host;
            wpf.UpdateIPv4 = selected.IPv4;
            wpf.UpdateMethod = selected.Method;
            wpf.UpdateLookup = selected.Lookup;
            wpf.UpdateTitle = selected.Title;
            wpf.UpdatePage = selected.Page;
            wpf.UpdateFrequency = selected.Frequency;
            wpf.UpdatePort = selected.Port;
            wpf.UpdateTTL = selected.TTL;
            wpf.UpdateTimeout = selected.Timeout;
            // Marks the form as editing an existing device rather than a new one.
            wpf.IsNewItem = false;
        }

        private void OnConfigure(object sender, EventArgs e)
        { }
            

        private void OnDelete(object sender, EventArgs e)
        {
            // Waits until no update or delete holds the flag, then holds it for the rest of the
            // delete.
            do{
            }while(isupdating);
            isupdating=true;
            NetworkDevice delete = (NetworkDevice)sender;
            // Updates are stopped before the registry entry and control are removed and the device
            // is disposed.
            delete.StopUpdates();
            delete.DeleteRegistry();
            devicelist.Remove(delete);
            wpf.StackPanel_Devices.Children.Remove(delete.ndwpf);
            delete.Dispose();
            // The list is not left empty: deleting the last device adds one default Ping device
            // and selects it.
            if (devicelist.Count == 0)
            {
                AddDevice("www.msftncsi.com", "not set", "Internet (Ping)", "ncsi.txt", "Ping", "DNS", 10, 0, 128, 1500);
                SelectDevice(nd);
            }
            isupdating = false;
        }

        private void OnUpdateDevice(object sender, EventArgs e)
        {
            // Titles act as the key: a title that matches an existing device updates that device
            // in place, and any other title adds a new device, so changing the title in the form
            // adds a device rather than renaming one.
            NetworkDevice selected = FindNetworkDevice(wpf.UpdateTitle);
            // The placeholder title or a missing host means the form was not filled in, so the
            // method returns and the settings stay open.
            if (wpf.UpdateTitle == "Enter New Title" || wpf.UpdateHost == null)
            {
                return;
            }
            if (selected == null)
            {
                AddDevice(wpf.UpdateHost, wpf.UpdateIPv4, wpf.UpdateTitle, wpf.UpdatePage, wpf.UpdateMethod, wpf.UpdateLookup, 
                          wpf.UpdateFrequency, wpf.UpdatePort, wpf.UpdateTTL, wpf.UpdateTimeout);
            }
            else
            {
                selected.UpdateDevice(wpf.UpdateHost, wpf.UpdateIPv4, wpf.UpdatePage, wpf.UpdateMethod, wpf.UpdateLookup,
                             wpf.UpdateFrequency, wpf.UpdatePort, wpf.UpdateTTL, wpf.UpdateTimeout);
            }
            wpf.ShowSettings = false;
        }

        private NetworkDevice FindNetworkDevice(string title)
        {
            foreach (NetworkDevice n in devicelist)
            {
                if (n.Title == title)
                {
                    return n;
                }
            }
            return null;
        }

        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            // The arrow state is applied only when it changed, and the flag is then reset.
            if (showarrowchanged)
            {
                wpf.ShowUpArrow = showarrow;
            }
            showarrowchanged = false;
        }

    }
}
