/*
 * Monitors one network device on a schedule and mirrors its settings and results onto its own WPF
 * view. Settings live in the NetworkDeviceItem ndi and persist in a registry group named after the
 * device title. A Timer tick calls Update, which stops the timer, hands a Ping, HTTP(S) or TCP
 * request to the background worker and returns; the worker's success or failure event is queued
 * onto the dispatcher captured in Initialize, where status and Up or Down state are set and
 * StartUpdates restarts the timer. Initialize must run on the thread that owns the view, after
 * title and registry name are set.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Threading;

namespace melriza
{
    public class NetworkDevice : IDisposable
    {
        public void Initialize()
        {
            // All worker results are later handled on the thread that calls this. InitializeWPF
            // runs before the registry is read, so stored values reach the view only at the next
            // UpdateWPF.
            dispatcher = Dispatcher.CurrentDispatcher;

            InitializeWPF();
            InitializeRegistry();
            InitializeTimer();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
            timer = null;
        }

        private void InitializeWPF()
        {
            wpf = new NetworkDeviceWPF();
            wpf.Title = ndi.title;

            wpf.OnSelected += new EventHandler(OnDeviceSelected);
            wpf.OnDelete += new EventHandler(OnDeviceDelete);
            wpf.OnEnableChanged += new EventHandler(OnDeviceEnableChanged);

            UpdateWPF();
        }

        public delegate void UpdateWPFDelegate();
        public void UpdateWPF()
        {
            wpf.Host = ndi.host;
            wpf.Page = ndi.page;
            wpf.Method = GetMethodString(ndi.method);
            wpf.Lookup = GetLookupString(ndi.lookup);
            wpf.IPv4 = ndi.ipv4;
            wpf.Port = ndi.port;
            wpf.TTL = ndi.ttl;
            wpf.Timeout = ndi.timeout;
            wpf.Enabled = ndi.enabled;
            wpf.Frequency = ndi.frequency;
            wpf.Time = ndi.time;
            wpf.TimePrefix = ndi.timeprefix;
            wpf.CurrentDeviceState = ndi.state;

            // A non-empty error takes the status line's place, so a failure shows its message
            // instead of the status text.
            if (ndi.error == "") { wpf.Status = ndi.status; }
            else { wpf.Status = ndi.error; }
        }

        public static int GetLookupIndex(string value)
        {
            // Enum GetHashCode yields the member's numeric value, so the stored lookup integer is
            // compared against that; any unknown name falls back to DNS.
            if (value == NetworkDeviceItem.LookupMethod.DNS.ToString()) { return NetworkDeviceItem.LookupMethod.DNS.GetHashCode(); }
            else if (value == NetworkDeviceItem.LookupMethod.IP.ToString()) { return NetworkDeviceItem.LookupMethod.IP.GetHashCode(); }
            else { return NetworkDeviceItem.LookupMethod.DNS.GetHashCode(); }
        }

        public static string GetLookupString(int value)
        {

            // Inverse of GetLookupIndex: an integer matching neither member is shown as DNS.
            if (value == NetworkDeviceItem.LookupMethod.DNS.GetHashCode()) { return NetworkDeviceItem.LookupMethod.DNS.ToString(); }
            else if (value == NetworkDeviceItem.LookupMethod.IP.GetHashCode()) { return NetworkDeviceItem.LookupMethod.IP.ToString(); }
            else { return NetworkDeviceItem.LookupMethod.DNS.ToString(); }
        }

        public static int GetMethodIndex(string value)
        {
            // Unknown names map to 0 rather than to a named member's value.
            if (value == NetworkDeviceItem.UpdateMethod.Ping.ToString()) { return NetworkDeviceItem.UpdateMethod.Ping.GetHashCode(); }
            else if (value == NetworkDeviceItem.UpdateMethod.HTTP.ToString()) { return NetworkDeviceItem.UpdateMethod.HTTP.GetHashCode(); }
            else if (value == NetworkDeviceItem.UpdateMethod.HTTPS.ToString()) { return NetworkDeviceItem.UpdateMethod.HTTPS.GetHashCode(); }
            else if (value == NetworkDeviceItem.UpdateMethod.TCP.ToString()) { return NetworkDeviceItem.UpdateMethod.TCP.GetHashCode(); }
            else if (value == NetworkDeviceItem.UpdateMethod.SNMP.ToString()) { return NetworkDeviceItem.UpdateMethod.SNMP.GetHashCode(); }
            else { return 0; }
        }

        /// <summary>
        /// SNMP is named here, but Update has no SNMP check, so the method list does not offer it.
        /// </summary>
        public static string GetMethodString(int value)
        {
            // An integer matching no member is shown as Ping.
            if (value == NetworkDeviceItem.UpdateMethod.Ping.GetHashCode()) { return NetworkDeviceItem.UpdateMethod.Ping.ToString(); }
            else if (value == NetworkDeviceItem.UpdateMethod.HTTP.GetHashCode()) { return NetworkDeviceItem.UpdateMethod.HTTP.ToString(); }
            else if (value == NetworkDeviceItem.UpdateMethod.HTTPS.GetHashCode()) { return NetworkDeviceItem.UpdateMethod.HTTPS.ToString(); }
            else if (value == NetworkDeviceItem.UpdateMethod.TCP.GetHashCode()) { return NetworkDeviceItem.UpdateMethod.TCP.ToString(); }
            else if (value == NetworkDeviceItem.UpdateMethod.SNMP.GetHashCode()) { return NetworkDeviceItem.UpdateMethod.SNMP.ToString(); }
            else { return NetworkDeviceItem.UpdateMethod.Ping.ToString(); }
        }

        #region registry
        private void InitializeRegistry()
        {
            // Example: title Router gives the path Network Monitor\Device-Router under the
            // registry name, fixed from here on. ReadRegistry then replaces each ndi field,
            // passing its current value as the fallback for a missing key.
            registry = new Registry(ndi.registryname, "Network Monitor\\Device-" + ndi.title);
            registry.CreateGroup();
            ReadRegistry();
        }

        public void WriteRegistry()
	    {
            // Title and registry name are not written; together they form the group path itself.
            registry.WriteRegistry("enabled", ndi.enabled);
            registry.WriteRegistry("host", ndi.host);
            registry.WriteRegistry("ipv4", ndi.ipv4);
            registry.WriteRegistry("page", ndi.page);
            registry.WriteRegistry("frequency", ndi.frequency);
            registry.WriteRegistry("method", ndi.method);
            registry.WriteRegistry("lookup", ndi.lookup);
            registry.WriteRegistry("port", ndi.port);
            registry.WriteRegistry("ttl", ndi.ttl);
            registry.WriteRegistry("timeout", ndi.timeout);
        }   
    
        private void ReadRegistry()
        {
            ndi.enabled = registry.ReadRegistryBoolean("enabled", ndi.enabled);
            ndi.host = registry.ReadRegistryString("host", ndi.host);
            ndi.ipv4 = registry.ReadRegistryString("ipv4", ndi.ipv4);
            ndi.page = registry.ReadRegistryString("page", ndi.page);
            ndi.frequency = registry.ReadRegistryInteger("frequency", ndi.frequency);
            ndi.method = registry.ReadRegistryInteger("method", ndi.method);
            ndi.lookup = registry.ReadRegistryInteger("lookup", ndi.lookup);
            ndi.port = registry.ReadRegistryInteger("port", ndi.port);
            ndi.ttl = registry.ReadRegistryInteger("ttl", ndi.ttl);
            ndi.timeout = registry.ReadRegistryInteger("timeout", ndi.timeout);
        }
          
        public void DeleteRegistry()
        {
            registry.DeleteRegistry();
        }
        #endregion registry

        #region updates
         private void InitializeTimer()
        {
            timer = new Timer();
            if (timer != null)
            {
                timer.OnUpdate += new EventHandler(OnDeviceUpdate);
                timer.Initialize();
            }
            timer.Set(ndi.frequency);
        }

        public virtual void StartUpdates()
        {
            // Clearing isupdating here is what reopens Update after a check, even when the device
            // is disabled and the timer stays stopped.
            ndi.isupdating = false;

            if (ndi.enabled && timer != null)
            {
                // Example: frequency 60 at 10:15:00 shows Next Update: 10:16:00 in the long time
                // format.
                ndi.timeprefix = "Next Update:";
                ndi.time = GetUpdateTime();
                timer.Start();
            }

            UpdateWPF();
        }

        public string GetUpdateTime()
        {
            // frequency counts seconds here, matching Timer.Set(int).
            TimeSpan ts = new TimeSpan(0, 0, ndi.frequency);

            DateTime dt = DateTime.Now.Add(ts);
            return dt.ToLongTimeString(); 
            
        }

        public virtual void StopUpdates()
        {
            if (timer != null)
            {
                timer.Stop();
            }
        }

        private void UpdateFrequency(int freq)
        {
            ndi.frequency = freq;
            // Stop, Set, Start restarts the count from now and refreshes the next-update time;
            // through StartUpdates it also clears isupdating.
            StopUpdates();
            timer.Set(ndi.frequency);
            StartUpdates();
        }

        private void OnDeviceUpdate(object sender, EventArgs e)
        {
            // The Enabled property changes the flag without stopping the timer, so this check
            // keeps ticks from polling a disabled device.
            if (!ndi.enabled) return;
            Update(); 
        }

        /// <summary>
        /// The isupdating flag blocks re-entry while a check is in flight. The timer is stopped for
        /// the duration and restarted only by StartUpdates in a success or failure handler. A
        /// method with no check of its own, such as SNMP, fails at once, so polling goes on.
        /// </summary>
        private void Update()
        {
            if (ndi.isupdating) return;

            ndi.isupdating = true;

            // Resetting success, status and error first means the view shows Updating... with no
            // stale error until a handler fills them in.
            ndi.success = false;
            ndi.status = "Updating...";
            ndi.error = "";

            UpdateWPF();

            try
            {
                StopUpdates();

                if (ndi.method == NetworkDeviceItem.UpdateMethod.Ping.GetHashCode())
                {
                    PerformPingCheckAndUpdate();
                }
                else if (ndi.method == NetworkDeviceItem.UpdateMethod.HTTP.GetHashCode() || ndi.method == NetworkDeviceItem.UpdateMethod.HTTPS.GetHashCode())
                {
                    PerformHttpCheckAndUpdate();
                }
                else if (ndi.method == NetworkDeviceItem.UpdateMethod.TCP.GetHashCode())
                {
                    PerformTCPCheckAndUpdate();
                }
                else
                {
                    // ndi.error is set before RequestFailed, so the view shows this message and
                    // hides the status text chosen there.
                    ndi.error = "Method Not Supported";
                    RequestFailed();
                }
            }
            catch { StartUpdates(); }
        }


        private void PerformPingCheckAndUpdate()
        {
            // While the worker is still busy nothing is started and no handler runs for this call.
            if (worker.IsBusy) return; 
           
                   try
                   {
                       worker.Port = ndi.port;
                       worker.Ttl = ndi.ttl;
                       worker.Timeout = ndi.timeout;
                       worker.Host = ndi.host;
                       worker.IPv4 = ndi.ipv4;
                       worker.Method = NetworkDeviceItem.UpdateMethod.Ping;
                       // A lookup value matching neither member leaves worker.Lookup at its
                       // previous setting.
                       if (ndi.lookup == NetworkDeviceItem.LookupMethod.DNS.GetHashCode()) { worker.Lookup = NetworkDeviceItem.LookupMethod.DNS; }
                       else if (ndi.lookup == NetworkDeviceItem.LookupMethod.IP.GetHashCode()) { worker.Lookup = NetworkDeviceItem.LookupMethod.IP; }

                       worker.RunWorkerAsync();
                   }
                   catch (Exception e)
                   {
                       // Any exception raised while configuring or starting the worker goes
                       // through the same failure path, so polling restarts.
                       ndi.error = e.Message;
                       RequestFailed();
                   }

        }

        private void PerformHttpCheckAndUpdate()
        {
            if (worker.IsBusy) return; 

                  try
                  {
                      worker.Host = ndi.host;
                      worker.IPv4 = ndi.ipv4;
                      worker.Page = ndi.page;
                      worker.Port = ndi.port;
                      worker.Timeout = ndi.timeout;
                      // HTTP and HTTPS share this path; only an exact HTTPS value selects HTTPS.
                      // Ttl is not assigned, so the worker keeps its last value.
                      if (ndi.method == NetworkDeviceItem.UpdateMethod.HTTPS.GetHashCode()) { worker.Method = NetworkDeviceItem.UpdateMethod.HTTPS; }
                      else { worker.Method = NetworkDeviceItem.UpdateMethod.HTTP; }
                      if (ndi.lookup == NetworkDeviceItem.LookupMethod.DNS.GetHashCode()) { worker.Lookup = NetworkDeviceItem.LookupMethod.DNS; }
                      else if (ndi.lookup == NetworkDeviceItem.LookupMethod.IP.GetHashCode()) { worker.Lookup = NetworkDeviceItem.LookupMethod.IP; }
                      worker.RunWorkerAsync();
                  }
                  catch (Exception e)
                  {
                      ndi.error = e.Message;
                      RequestFailed();
                  }
        }

        private void PerformTCPCheckAndUpdate()
        {
            if (worker.IsBusy) return;

            try
            {
                // Page, Ttl and Timeout are not assigned for TCP, so the worker keeps whatever an
                // earlier request left in them.
                worker.Host = ndi.host;
                worker.Port = ndi.port;
                worker.IPv4 = ndi.ipv4;
                worker.Method = NetworkDeviceItem.UpdateMethod.TCP;
                if (ndi.lookup == NetworkDeviceItem.LookupMethod.DNS.GetHashCode()) { worker.Lookup = NetworkDeviceItem.LookupMethod.DNS; }
                else if (ndi.lookup == NetworkDeviceItem.LookupMethod.IP.GetHashCode()) { worker.Lookup = NetworkDeviceItem.LookupMethod.IP; }

                worker.RunWorkerAsync();
            }
            catch (System.Exception e)
            {
                ndi.error = e.Message;
                RequestFailed();
            }
        }
       
            private void WorkerRequestSucceeded(System.Object sender, EventArgs args)
            {
                // BeginInvoke queues the handling onto the dispatcher captured in Initialize, so
                // ndi and the view change on that thread rather than on the one raising the event.
                dispatcher.BeginInvoke(new Action(()=>
                    { WorkerRequestSucceeded(); }));
            }

            private void WorkerRequestSucceeded()
            {
                CheckSucceeded(); 
            }

            private void CheckSucceeded()
            {
                // The finally block runs UpdateState and StartUpdates even when building the
                // status throws, so a completed check always sets Up or Down and restarts polling.
                ndi.success = true;

                try
                {
                    // Example: a ping with RoundTripTime 12 gives Ping - 12 (ms).
                    if (worker.Method == NetworkDeviceItem.UpdateMethod.Ping) { ndi.status = "Ping - " + worker.RoundTripTime + " (ms)"; }
                    else if (worker.Method == NetworkDeviceItem.UpdateMethod.HTTP) { ndi.status = "HTTP Success - " + worker.RoundTripTime + " (ms)"; }
                    else if (worker.Method == NetworkDeviceItem.UpdateMethod.HTTPS) { ndi.status = "HTTPS Success - " + worker.RoundTripTime + " (ms)"; }
                    else if (worker.Method == NetworkDeviceItem.UpdateMethod.TCP) { ndi.status = "TCP Success - " + worker.RoundTripTime + " (ms)"; }
                }
                catch (Exception e) { ndi.error = e.Message; }
                finally { UpdateState(); StartUpdates(); }
            }

            private void WorkerRequestFailed(System.Object sender, EventArgs args)
            {
                dispatcher.BeginInvoke(new Action( ()=> 
                    { WorkerRequestFailed(); }));
            }

            private void WorkerRequestFailed()
            {
                // The worker's message becomes ndi.error, which UpdateWPF displays in place of the
                // status text.
                ndi.error = worker.ErrorMessage;
                RequestFailed(); 
            }

            private void RequestFailed()
            {
                // Reached from worker failures and directly from Update and the Perform methods.
                // The status text follows worker.Method, which on the direct paths may still hold
                // the previous request's method; only Ping adds the worker's message.
                ndi.success = false;

                try
                {
                    if (worker.Method == NetworkDeviceItem.UpdateMethod.Ping) { ndi.status = "Ping - " + worker.ErrorMessage; }
                    else if (worker.Method == NetworkDeviceItem.UpdateMethod.HTTP) { ndi.status = "HTTP Failure "; }
                    else if (worker.Method == NetworkDeviceItem.UpdateMethod.HTTPS) { ndi.status = "HTTPS Failure "; }
                    else if (worker.Method == NetworkDeviceItem.UpdateMethod.TCP) { ndi.status = "TCP Failure "; }
                }
                catch (Exception e) { ndi.error = e.Message; }
                finally { UpdateState(); StartUpdates(); }
            }

            public void UpdateState()
            {
                // Up only when the last check set success; a failed or reset check counts as Down.
                if (ndi.success) { ndi.state = NetworkDeviceItem.DeviceState.Up; }
                else { ndi.state = NetworkDeviceItem.DeviceState.Down; }
            }

        #endregion updates
   
        #region device methods
        public void UpdateDevice(string ahost, string aipv4, string apage, int amethod, int alookup, int afreq, int aport, int attl, int atimeout)
        {
            ndi.host = ahost;
            ndi.ipv4 = aipv4;
            ndi.page = apage;

            ndi.method = amethod;
            ndi.lookup = alookup;
            ndi.frequency = afreq; 
            ndi.port = aport;
            ndi.ttl = attl;
            ndi.timeout = atimeout;
            
            // The view is refreshed, then UpdateFrequency restarts the timer with the new interval
            // and recomputes the next-update time, then every setting is persisted.
            UpdateWPF();
            UpdateFrequency(ndi.frequency); 
            WriteRegistry();
        }

        public void Select()
        {
            wpf.ShowBorder();
        }

        public void UnSelect()
        {
            wpf.HideBorder();
        }
        #endregion device methods


        #region delegates
        private void OnDeviceSelected(object sender, EventArgs e)
        {
            if (OnSelected != null)
            {
                OnSelected(this, e);
            }
        }

        private void OnDeviceDelete(object sender, EventArgs e)
        {
            if (OnDelete != null)
            {
                OnDelete(this, e);
            }
        }

        private void OnDeviceEnableChanged(object sender, EventArgs e)
        {
            // Disabling stops the timer; enabling runs a check at once and then StartUpdates,
            // which clears isupdating and starts the timer while that check may still be running,
            // leaving the worker's IsBusy test to keep a tick from starting a second request.
            if (ndi.enabled)
            {
                ndi.enabled = false;
                StopUpdates(); 
            }
            else
            {
                ndi.enabled = true; 
                Update(); 
                StartUpdates();
            }

            // The new enabled state is persisted along with every other setting.
            WriteRegistry(); 
            UpdateWPF();
        }
        #endregion delegates

        #region properties
        public NetworkDeviceWPF ndwpf
        {
            get { return wpf; }
        }

        /// <summary>
        /// These setters push the value to the view but do not write the registry; WriteRegistry or
        /// UpdateDevice persists them. Title does not move the registry group named from it at
        /// initialization.
        /// </summary>
        public string Title { get { return ndi.title; } set { ndi.title = value; wpf.Title = ndi.title; } }
        public string Host { get { return ndi.host; } set { ndi.host = value; wpf.Host = ndi.host; } }
        public string IPv4 { get { return ndi.ipv4; } set { ndi.ipv4 = value; wpf.IPv4 = ndi.ipv4; } }
        public string Page { get { return ndi.page; } set { ndi.page = value; wpf.Page = ndi.page; } }
        /// <summary>
        /// Only the flag changes: timer and view stay as they are until the next StartUpdates or
        /// UpdateWPF.
        /// </summary>
        public bool Enabled { get { return ndi.enabled; } set { ndi.enabled = value; } }
        public int Method { get { return ndi.method; } set { ndi.method = value; wpf.Method = GetMethodString(ndi.method); } }
        public int Lookup { get { return ndi.lookup; } set { ndi.lookup = value; wpf.Lookup = GetLookupString(ndi.lookup); } }
        /// <summary>
        /// Goes through UpdateFrequency, so setting it restarts the timer.
        /// </summary>
        public int Frequency { get { return ndi.frequency; } set { UpdateFrequency(value); } }
        public int Port { get { return ndi.port; } set { ndi.port = value; wpf.Port = ndi.port; } }
        public int TTL { get { return ndi.ttl; } set { ndi.ttl = value; wpf.TTL = ndi.ttl; } }
        public int Timeout { get { return ndi.timeout; } set { ndi.timeout = value; wpf.Timeout = ndi.timeout; } }
        #endregion properties
 
        #region variables
        NetworkDeviceWPF wpf;
        Registry registry;
        Timer timer = new Timer();
        NetworkDeviceItem ndi = new NetworkDeviceItem();
        NetworkDeviceBackgroundWorker worker = new NetworkDeviceBackgroundWorker();
        Dispatcher dispatcher;
        int debugconsoleid;
        #endregion variables
 
        #region events
        public System.EventHandler OnSelected;
        public System.EventHandler OnDelete;
        #endregion events  
 
        #region ctor
        public NetworkDevice(string aregistryname, string ahost, string aipv4, string atitle, string apage, int amethod, int alookup, int afreq,
            int aport, int attl, int atimeout, int consoleid)
        {
            ndi.title = atitle;
            ndi.registryname = aregistryname;
            debugconsoleid = consoleid;

            // Worker events are hooked before Initialize so the result of the check started below
            // reaches this object.
            worker.OnRequestFailed += new EventHandler(WorkerRequestFailed);
            worker.OnRequestSucceeded += new EventHandler(WorkerRequestSucceeded); 

            try
            {
                // Initialize reads the registry, then UpdateDevice overwrites those values with
                // the arguments and writes them back, and Update starts the first check right
                // away. Any exception is shown in a message box marked ND1 and leaves the object
                // partly set up.
                Initialize();
                UpdateFrequency(ndi.frequency);
                UpdateDevice(ahost, aipv4, apage, amethod, alookup, afreq, aport, attl, atimeout);
                Update(); 
            }
            catch (Exception e) {  System.Windows.Forms.MessageBox.Show("ND1 - " + e.Message); } 
        }
        public NetworkDevice(string aregistryname, string atitle)
        {
            ndi.title = atitle;
            ndi.registryname = aregistryname;

            worker.OnRequestFailed += new EventHandler(WorkerRequestFailed);
            worker.OnRequestSucceeded += new EventHandler(WorkerRequestSucceeded); 

             try
            {
                // Without device arguments the settings come from the registry, or from
                // NetworkDeviceItem defaults for keys not stored; errors are shown marked ND2.
                Initialize();
                UpdateFrequency(ndi.frequency);
                Update(); 
            }
             catch (Exception e) {  System.Windows.Forms.MessageBox.Show("ND2 - " + e.Message); }
        }
        #endregion ctor
    }
}
