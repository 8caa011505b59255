/*
 * Shows the state of one network adapter in a widget and refreshes it on the widget's timer.
 * InitializeWidget loads saved display options, InitializeWPF builds the control, hooks its events
 * and subscribes to address-change notifications, and UpdateWidget runs each refresh. A refresh
 * blanks the displayed values and then runs UpdateInterfaceSettings, which goes through a chain:
 * find the adapter, read hardware data, check that it is up, read IPv4 and servers, read wireless
 * data. The chain stops at the first of the first four steps that fails. Steps record failures in
 * the shared error string, which is shown on the status line, and isfirstrun makes a pass fetch
 * every value whatever the display options.
 */
using System;
using System.Net.NetworkInformation;
using NativeWifi;
using Microsoft.Win32;
 
namespace melriza
{
    public class NetworkWidget : BaseWidget
    {
        // MainWindow User Control 
        private NetworkWPF wpf;

        // Network Interface 
        private NetworkInterface ni;
        // Wlan Interface
        private NativeWifi.WlanClient.WlanInterface wi;

        // Wireless Variables
        private bool iswireless = false;
        /// <summary>
        /// Copied from the current wireless connection's security flag; ClearSettings resets it to
        /// false on every refresh.
        /// </summary>
        private bool secure = false;

        // Registry Variables
        private bool showspeed = false;
        private bool showmac = false;
        private bool shownetworkname = false;
        private bool showservers = false;
        private bool showstatus = false;
        /// <summary>
        /// Overwritten in InitializeWidget from the title, so this initial value never reaches the
        /// control.
        /// </summary>
        private bool showwireless = true;

        // Widget Variables
        private string networkname = "----";
        private string ssid = "----";
        private string sig = "----";
        private string speed = "----";
        /// <summary>
        /// Shown only by PopulateWPF; UpdateWidget writes its status text straight to the control.
        /// </summary>
        private string status = "Initializing...";
        /// <summary>
        /// ClearSettings empties it at the start of each refresh, a later failure overwrites an
        /// earlier one, and UpdateWidget appends it to the status line.
        /// </summary>
        private string error = "";

        // Format Variables
        private string ipv4 = "[Checking]";

        // Event Handlers 
        private bool networkaddresschanged = false;

        // Data Console ID
        private int debugconsoleid;

        //This is to overcome the issue with initialising boolean values during the first run.
        private bool isfirstrun = true;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="n"></param>
        /// <param name="t"></param>
        public NetworkWidget(string n, string t, string r)
            : base(n, t, r)
        {
        }

        /// <summary>
        /// Removes the handler from the static NetworkChange event; a new delegate for the same
        /// method removes the one added in InitializeWPF, and without this the static event would
        /// keep the widget reachable.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            NetworkChange.NetworkAddressChanged -= new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
            wpf = null;
            ni = null;
            wi = null;
        }

        /// <summary>
        /// Resets both the cached fields and the control, so stale wireless or server values are
        /// not shown if a later step fails; MAC and IPv4 on the control are left as they are.
        /// </summary>
        private void ClearSettings()
        {
            error = "";
            speed = "----";
            wpf.SSID = ssid = "----";
            wpf.SIG = sig = "----";
            wpf.DHCPServers = "----";
            wpf.DNSServers = "----";
            wpf.WINSServers = "----";
            secure = false;
        }
        
        /// <summary>
        /// Pushes the cached wireless fields to the control and blanks the three server lines.
        /// </summary>
        private void UpdateSetting()
        {
            wpf.SSID = ssid;
            wpf.SIG = sig;
            wpf.DHCPServers = "----";
            wpf.DNSServers = "----";
            wpf.WINSServers = "----";
            wpf.IsSecure = secure;
        }
        #region Abstract Methods

        /// <summary>
        /// Defaults are set before ReadRegistry, so saved values override them, and the registry
        /// group is created before anything is read.
        /// </summary>
        protected override void InitializeWidget()
        {
            type = WidgetType.Network;
            networkname = this.name;
            frequency = 5;
            // Contains is case-sensitive, so a title of "wireless lan" turns on wireless reading
            // while "Wireless LAN" does not.
            iswireless = showwireless = this.title.Contains("wireless");
            registry = new Registry(registryname, this.name);
            registry.CreateGroup();
            ReadRegistry();
            this.debugconsoleid = Utilities.console.AddTab("Network Interfaces");
            Utilities.console.AppendLine(this.debugconsoleid, "Network :  Adding Interface (" + this.title + ", " + this.networkname + ")");
        }

        /// <summary>
        /// Saves the title and options together on every call; showwireless is not stored because
        /// it is derived from the title.
        /// </summary>
        public override void WriteRegistry()
        {
            registry.WriteRegistry("title", title);
            registry.WriteRegistry("frequency", frequency);
            registry.WriteRegistry("showmac", showmac);
            registry.WriteRegistry("shownetworkname", shownetworkname);
            registry.WriteRegistry("showservers", showservers);
            registry.WriteRegistry("showstatus", showstatus);
            registry.WriteRegistry("position", position);
            registry.WriteRegistry("state", active);
        }

        /// <summary>
        /// Each read passes the current value as the default, so a missing key keeps the value set
        /// in InitializeWidget; title is written but not read back here.
        /// </summary>
        protected override void ReadRegistry()
        {
            frequency = registry.ReadRegistryInteger("frequency", frequency);
            showmac = registry.ReadRegistryBoolean("showmac", showmac);
            shownetworkname = registry.ReadRegistryBoolean("shownetworkname", shownetworkname);
            showservers = registry.ReadRegistryBoolean("showservers", showservers);
            showstatus = registry.ReadRegistryBoolean("showstatus", showstatus);
            position = registry.ReadRegistryInteger("position", position);
            active = registry.ReadRegistryString("state", active);
        }

        /// <summary>
        /// The control is handed to the status host before its own events are wired, and it is
        /// filled by PopulateWPF before address-change notifications start arriving.
        /// </summary>
        protected override void InitializeWPF()
        {
            wpf = new NetworkWPF();
            wpfcontrol = wpf;
            statuswpf.WidgetUserControl = wpfcontrol;
            statuswpf.Header = name + " Log";
            statuswpf.OnFlyOutCompleted += new EventHandler(OnFlyOutCompleted);
            statuswpf.FlyOutHeight = 150;
            statuswpf.FlyOutWidth = 250;
            statuswpf.MaxLines = 12;

            if (this.wpf != null)
            {
                wpf.OnApply += new EventHandler(OnApply);
                wpf.OnFlyOutWPF += new EventHandler(this.OnFlyOut);
                wpf.OnShowMACChecked += new EventHandler(OnShowMACChecked);
                wpf.OnShowMACUnchecked += new EventHandler(OnShowMACUnchecked);
                wpf.OnShowNetworkNameChecked += new EventHandler(OnShowNetworkNameChecked);
                wpf.OnShowNetworkNameUnchecked += new EventHandler(OnShowNetworkNameUnchecked);
                wpf.OnShowServersChecked += new EventHandler(OnShowServersChecked);
                wpf.OnShowServersUnchecked += new EventHandler(OnShowServersUnchecked);
                wpf.OnShowStatusChecked += new EventHandler(OnShowStatusChecked);
                wpf.OnShowStatusUnchecked += new EventHandler(OnShowStatusUnchecked);
                wpf.OnMoveUp += new EventHandler(MoveUp);
                // The adapter name is cut to 17 characters by TruncateDot for the control's label.
                wpf.NetworkName = Utilities.TruncateDot(networkname,17);
            }

            PopulateWPF();
            AppendLineToLog("WPF Initialized...");
            // The handler only sets a flag, so an address change is picked up at the next timed
            // refresh rather than right away.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkAddressChanged);
        }

        /// <summary>
        /// Copies all settings to the control; any exception is logged and turned into the generic
        /// error text.
        /// </summary>
        private void PopulateWPF()
        {
            try
            {
                wpf.ShowMAC = showmac;
                wpf.ShowNetworkName = shownetworkname;
                wpf.ShowWireless = showwireless;
                wpf.ShowStatus = showstatus;
                wpf.ShowServers = showservers;
                wpf.Title = title;
                wpf.Frequency = frequency;
                wpf.Status = status;
                wpf.Time = "Last Update: " + DateTime.Now.ToLongTimeString(); 
            }
            catch (Exception e)
            {
                AppendLineToLog("Populate WFP Error - " + e.Message);
                error = "[Unknown Error]";
            }
        }

        /// <summary>
        /// Runs the update chain, where each step returns false after logging and setting error, so
        /// the next steps are skipped. For example, a dormant adapter gets past the lookup and
        /// hardware steps, InterfaceIsUp writes "Dormant" to IPv4, and ClearSettings blanks the
        /// rest. The wireless result is ignored because the IPv4 text has already been shown.
        /// </summary>
        public void UpdateInterfaceSettings()
        {
            try
            {
                if (!NetworkInterfaceUpdateSuccessful())
                    return;

                if (!HardwareInterfaceUpdateSuccessful())
                    return;

                // InterfaceIsUp has already put the state text into IPv4, so only the other values
                // need blanking here.
                if (!InterfaceIsUp())
                {
                    ClearSettings();
                    return;
                }

                if (!IPv4InterfaceUpdateSuccessful())
                    return;

                WirelessInterfaceUpdateSuccessful();

                this.wpf.IPv4 = ipv4;
            }
            catch (Exception e)
            {
                AppendLineToLog("Update Settings Error - " + e.Message);
                error = "[Unknown Error]";
            }
            // Early returns inside the try skip this line, so first-run fetching of MAC, speed and
            // servers repeats until a pass reaches the end of the chain or throws.
            isfirstrun = false;
        }

        /// <summary>
        /// Returns true only when an adapter object is available; the lookup is repeated only when
        /// none is cached or an address change was flagged.
        /// </summary>
        private bool NetworkInterfaceUpdateSuccessful()
        {
            try
            {
                // The adapter is looked up again after an address change, because the cached
                // NetworkInterface can hold stale data. The flag is cleared before the lookup, so
                // a change event that arrives during it is kept for the next update.
                bool addresschanged = networkaddresschanged;
                networkaddresschanged = false;
                if (this.ni == null || addresschanged)
                    this.ni = Utilities.networkinfo.GetInterface(this.networkname);

                if (this.ni == null)
                {
                    AppendLineToLog("Interface Error - Network Refresh Failed");
                    error = "[Interface Error]";
                }

                if (addresschanged && ni != null)
                    AppendLineToLog("Network Address Changed [" + Utilities.networkinfo.GetIPV4(ni));
            }
            catch (Exception e)
            {
                AppendLineToLog("Interface Error - " + e.Message);
                error = "[Interface Error]";
            }
            return (ni != null);
        }

        /// <summary>
        /// Reads the MAC and speed only on the first run or when their options are on; any
        /// exception returns false and stops the chain.
        /// </summary>
        private bool HardwareInterfaceUpdateSuccessful()
        {
            bool success = false;
            try
            {
                if(isfirstrun || showmac)
                    this.wpf.MAC = Utilities.networkinfo.GetMACString(Utilities.networkinfo.GetMAC(this.ni));

                if(isfirstrun || showspeed)
                    this.speed = Utilities.networkinfo.GetSpeed(this.ni);

                success =  true;
            }
            catch (Exception e)
            {
                AppendLineToLog("Update Hardware Interface Error - " + e.Message);
                error = "[Hardware Error]";
            }
            return success;
        }

        /// <summary>
        /// The address is read on every refresh; the servers are read only on the first run or when
        /// shown, otherwise they keep the "----" set by ClearSettings.
        /// </summary>
        private bool IPv4InterfaceUpdateSuccessful()
        {
            bool success = false;
            try
            {
                this.wpf.IPv4 = ipv4 = Utilities.networkinfo.GetIPV4(this.ni);

                if (isfirstrun || showservers)
                {
                    this.wpf.DHCPServers = Utilities.networkinfo.GetDHCPServers(this.ni);
                    this.wpf.DNSServers = Utilities.networkinfo.GetDNSServers(this.ni);
                    this.wpf.WINSServers = Utilities.networkinfo.GetWINSServers(this.ni);
                }
                success = true;
            }
            catch (Exception e)
            {
                AppendLineToLog("Update IPv4 Interface Error - " + e.Message);
                error = "[IPv4 Error]";
            }
            return success;
        }

        /// <summary>
        /// Reading is skipped, and counted as success, for adapters whose title does not mark them
        /// as wireless and for systems whose OS version string contains "NT 6.0". It fails when no
        /// wireless interface is found for the adapter name.
        /// </summary>
        private bool WirelessInterfaceUpdateSuccessful()
        {
            bool success = false;
            try
            {
                if (iswireless && showwireless && !Utilities.systeminfo.OSVersion.Contains("NT 6.0")) // OK so this is my second time to try to deal with detecting Vista
                {
                    // The lookup runs only while no interface is cached, so later refreshes reuse
                    // the first interface found.
                    if (this.wi == null)
                        this.wi = Utilities.networkinfo.GetWirelessInterface(this.networkname);

                    if (this.wi != null)
                    {
                        UpdateWireless();
                        this.wpf.SSID = ssid;
                        this.wpf.SIG = sig;
                        this.wpf.IsSecure = secure;
                        success = true;
                    }
                }
                else
                {
                    success = true;
                }

                if (!success)
                {
                    error = "[Wireless Error]";
                }
            }
            catch (Exception e)
            {
                AppendLineToLog("Update Wireless Interface Error - " + e.Message);
                error = "[Wireless Error]";
            }
            return success;
        }

        private bool InterfaceIsUp()
        {
            bool isup = false;
            string msg = "0.0.0.0";
            try
            {
                if (this.ni.OperationalStatus == OperationalStatus.NotPresent)
                {
                    msg = "Not Present";
                }
                else if (this.ni.OperationalStatus == OperationalStatus.Dormant)
                {
                    msg = "Dormant";
                }
                else if (this.ni.OperationalStatus == OperationalStatus.Down)
                {
                    msg = "Unavailable [Down]";
                }
                else if (this.ni.OperationalStatus != OperationalStatus.Up)
                {
                    msg = "Unavailable [Other]";
                }
                else
                {
                    isup = true;
                }
            }
            catch (Exception e)
            {
                AppendLineToLog("Get Interface Status Error - " + e.Message);
                msg = "Unavailable [Error]";
            }
            this.wpf.IPv4 = ipv4 = msg;
            return isup;
        }

        /// <summary>
        /// Refreshes the SSID, signal and security fields only while connected; otherwise it pushes
        /// whatever the fields hold, which after ClearSettings is "----" and false. A signal of 72
        /// gives the text from GetSignalString followed by " [72%]".
        /// </summary>
        public void UpdateWireless()
        {
            try
            {               
                if (Utilities.networkinfo.WirelessIsConnected(this.wi))
                {
                    ssid = Utilities.networkinfo.GetWirelessSSID(wi);
                    double signal = Utilities.networkinfo.GetWirelessLanSignalStrength(wi, ssid);
                    sig = Utilities.networkinfo.GetSignalString(signal);
                    sig = sig + " [" + signal.ToString() + "%]";
                    secure = wi.CurrentConnection.wlanSecurityAttributes.securityEnabled;
                }
                this.wpf.SSID = ssid;
                this.wpf.SIG = sig;
                this.wpf.IsSecure = secure;
            }
            catch (Exception e)
            {
                this.AppendLineToLog("Update Wireless Error - " + e.Message);
                error = "[Wireless Error]";
            }
        }

        /// <summary>
        /// Called for each refresh; the status line reads "Update Complete [IPv4 Error]" after a
        /// failed IPv4 step and "Update Complete " with a trailing space when nothing failed.
        /// </summary>
        protected override void UpdateWidget()
        {
            try
            {
                ClearSettings();

                // When no network is available the whole interface chain is skipped, so isfirstrun
                // is left unchanged.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    UpdateInterfaceSettings();
                    this.wpf.Status = "Update Complete " + error;
                }
                else
                {
                    this.wpf.IPv4 = "Network Unavilable";
                    this.wpf.Status = "Update Complete";
                }
                
                wpf.Time = "Last Update: " + DateTime.Now.ToLongTimeString(); 
            }
            catch (Exception e)
            {
                AppendLineToLog("Update Widget Error - " + e.ToString());
            }
        }
        
        /// <summary>
        /// Applies the frequency typed in the control and then saves it with the other options.
        /// </summary>
        private void OnApply(object sender, EventArgs e)
        {
            ResetFrequency(wpf.Frequency);
            WriteRegistry();
        }

        /// <summary>
        /// This and the other toggle handlers set one option and save all options at once; the
        /// option also decides what the next refresh fetches.
        /// </summary>
        public void OnShowMACChecked(object sender, EventArgs e)
        {
            showmac = true;
            WriteRegistry();
        }

        public void OnShowMACUnchecked(object sender, EventArgs e)
        {
            showmac = false;
            WriteRegistry();
        }

        public void OnShowNetworkNameChecked(object sender, EventArgs e)
        {
            shownetworkname = true;
            WriteRegistry();
        }

        public void OnShowNetworkNameUnchecked(object sender, EventArgs e)
        {
            shownetworkname = false;
            WriteRegistry();
        }

        public void OnShowServersChecked(object sender, EventArgs e)
        {
            showservers = true;
            WriteRegistry();
        }

        public void OnShowServersUnchecked(object sender, EventArgs e)
        {
            showservers = false;
            WriteRegistry();
        }

        public void OnShowStatusChecked(object sender, EventArgs e)
        {
            showstatus = true;
            WriteRegistry();
        }

        public void OnShowStatusUnchecked(object sender, EventArgs e)
        {
            showstatus = false;
            WriteRegistry();
        }

        #endregion

        #region Network Events 

        /// <summary>
        /// Only records the change, because the adapter is re-read during the next
        /// UpdateInterfaceSettings.
        /// </summary>
        public void OnNetworkAddressChanged(object sender, EventArgs e)
        {
            this.networkaddresschanged = true;
        }

        public void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
        }

        public void WlanConnectionNotification(object sender,EventArgs e)
        {
        }

        public void WlanNotification(object sender,EventArgs e)
        {
        }
        /// <summary>
        /// Forwards the up-arrow visibility only when the base flagged a change, then clears the
        /// flag so the next call does nothing until it changes again.
        /// </summary>
        public override void UpdateDisplay()
        {
            base.UpdateDisplay();
            if (showarrowchanged)
            {
                this.wpf.ShowUpArrow = showarrow;
            }
            showarrowchanged = false;
        }
        #endregion
    }
}
