/*
 * Runs one reachability check of a network device on a BackgroundWorker thread and reports the
 * outcome through delegate fields. Callers set the target (a host name or IPv4 text), the lookup
 * kind, the check method, port, TTL, timeout and page through setters, then start the worker. Work
 * resets the shared results and dispatches on method to an ICMP ping, a TCP connect, or an HTTP or
 * HTTPS GET. Each check writes success, roundtriptime and errormessage, and a finally block in
 * Work then raises OnRequestSucceeded or OnRequestFailed. Results are read back through Success,
 * RoundTripTime and ErrorMessage.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.ComponentModel;

namespace melriza
{
    public class NetworkDeviceBackgroundWorker : BackgroundWorker
    {
        public class HttpClientEventArgs : System.EventArgs
        {
            public RequestStatus Status { get; internal set; }
            public string Message { get; internal set; }
            public string Data { get; internal set; }

            public delegate void HttpClientEventHandler(object sender, RESTClientEventArgs e);

            /// <summary>
            /// Message and Data start as empty strings rather than null.
            /// </summary>
            public HttpClientEventArgs()
            {
                this.Message = "";
                this.Data = "";
            }
        }

        public enum RequestStatus
        {
            Wait = 0,
            Initializing = 1,
            Running = 2,
            Success = 3,
            Failed = 4,
            TimedOut = 5
        }

        private bool success = false;
        private string errormessage;
        /// <summary>
        /// Milliseconds. A value of 0 stands for no measured reply, and PerformPingCheck uses it as
        /// its failure signal.
        /// </summary>
        private long roundtriptime = 0;
        /// <summary>
        /// The default of 80 adds no port to an HTTP URL; see SubmitHttpUpdateRequest.
        /// </summary>
        private int port = 80;
        /// <summary>
        /// Used only as the PingOptions TTL for ping checks.
        /// </summary>
        private int ttl = 128;
        /// <summary>
        /// Milliseconds. Serves both as the per-echo ping timeout and as the WebRequest timeout.
        /// </summary>
        private int timeout = 1500;
        /// <summary>
        /// host is used when lookup is DNS and ipv4 otherwise; page is the path appended after the
        /// slash in HTTP checks.
        /// </summary>
        private string host;
        private string page;
        private string ipv4;
        /// <summary>
        /// With these defaults, a worker that is not configured pings the IPv4 text.
        /// </summary>
        private NetworkDeviceItem.UpdateMethod method = NetworkDeviceItem.UpdateMethod.Ping;
        private NetworkDeviceItem.LookupMethod lookup = NetworkDeviceItem.LookupMethod.IP;

        // Public Common Results
        public bool Success { get { return success; } }
        public string ErrorMessage { get { return errormessage; } }
        public long RoundTripTime { get { return roundtriptime; } }

        // Public Setup Configurations
        public string Host { set { host = value; } }
        public string Page { set { page = value; } }
        public string IPv4 { set { ipv4 = value; } }
        public int Port { set { port = value; } }
        public int Ttl { set { ttl = value; } }
        public int Timeout { set { timeout = value; } }
        /// <summary>
        /// Method is the only configuration property that also has a getter.
        /// </summary>
        public NetworkDeviceItem.UpdateMethod Method { get { return method; } set { method = value; } }
        public NetworkDeviceItem.LookupMethod Lookup { set { lookup = value; } }

        // Events
        public EventHandler OnRequestSucceeded;
        public EventHandler OnRequestSubmitted;
        public EventHandler OnRequestFailed;

        public RESTClientEventArgs.RESTClientEventHandler ProcessResponse;

        public NetworkDeviceBackgroundWorker()
        {
            DoWork += new DoWorkEventHandler(Work);
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            WorkerReportsProgress = true;
        }

        // Work ========================================================================
        //
        private void Work(object sender, DoWorkEventArgs e)
        {
            // Initialization
            success = false;
            // Clearing the results here lets one instance run again without earlier values
            // carrying over into the next outcome.
            roundtriptime = 0;
            errormessage = "";

            try
            {
                // A method value outside these four cases runs no check, so success stays false
                // and OnRequestFailed is raised.
                switch (method)
                {
                    case NetworkDeviceItem.UpdateMethod.Ping:
                        PerformPingCheck();
                        break;

                    case NetworkDeviceItem.UpdateMethod.HTTP:
                        PerformHTTPCheck();
                        break;

                    case NetworkDeviceItem.UpdateMethod.HTTPS:
                        PerformHTTPSCheck();
                        break;

                    case NetworkDeviceItem.UpdateMethod.TCP:
                        PerformTCPCheck();
                        break;
                }
            }
            catch (Exception ex)
            {
                // success keeps its reset value of false, so an exception that escapes a check
                // ends in OnRequestFailed.
                errormessage = ex.Message;
            }
            finally
            {
                // Raises the outcome event, once per check, from the worker thread as soon as the
                // check returns, including after an exception.
                CloseOutResponse();
            }
        }

        // Processes
        //
        private void PerformPingCheck()
        {
            roundtriptime = 0;

            try
            {
                if (lookup == NetworkDeviceItem.LookupMethod.DNS)
                {
                    roundtriptime = PingHostDNS(host, ttl, timeout);
                }
                else
                {
                    roundtriptime = PingHostIP(ipv4, ttl, timeout);
                }

                // PingHost returns 0 when no echo succeeded and at least 1 when any did, so the
                // round-trip time doubles as the pass flag.
                success = (roundtriptime > 0);
            }
            catch (Exception ex)
            {
                // Catches IPAddress.Parse rejecting the ipv4 text, for example null or "abc";
                // success is left false.
                errormessage = ex.Message;
            }
        }

        private void PerformTCPCheck()
        {
            try
            {
                // Wall-clock timing around the helper call, so the span covers whatever work that
                // helper does.
                DateTime start = DateTime.Now;

                if (lookup == NetworkDeviceItem.LookupMethod.DNS)
                {
                    success = Utilities.networkinfo.SubmitTcpUpdateRequestDNS(host, port);
                }
                else
                {
                    success = Utilities.networkinfo.SubmitTcpUpdateRequestIP(ipv4, port);
                }

                DateTime end = DateTime.Now;

                TimeSpan timespan = end - start;

                if (success)
                {
                    // The cast truncates, so a success that completes in under 1 ms stores 0, the
                    // same value the failure branch writes.
                    roundtriptime = (long)timespan.TotalMilliseconds;
                }
                else
                {
                    roundtriptime = 0;
                }
            }
            catch (Exception ex)
            {
                roundtriptime = 0;
                errormessage = ex.Message;
            }
        }

        private void PerformHTTPCheck()
        {
            try
            {
                if (lookup == NetworkDeviceItem.LookupMethod.DNS)
                {
                    // Any success or round-trip value comes from SubmitRequest; this method only
                    // picks the target and the scheme.
                    SubmitHttpUpdateRequest(host, false);
                }
                else
                {
                    SubmitHttpUpdateRequest(ipv4, false);
                }
            }
            catch (Exception ex)
            {
                roundtriptime = 0;
                // The prefix keeps HTTP failures apart from HTTPS failures in ErrorMessage.
                errormessage = "HTTPCheck: " + ex.Message;
            }
        }

        private void PerformHTTPSCheck()
        {
            try
            {
                if (lookup == NetworkDeviceItem.LookupMethod.DNS)
                {
                    SubmitHttpUpdateRequest(host, true);
                }
                else
                {
                    SubmitHttpUpdateRequest(ipv4, true);
                }
            }
            catch (Exception ex)
            {
                roundtriptime = 0;
                errormessage = "HTTPSCheck: " + ex.Message;
            }
        }

        // Status Reporting ------------------------------------------------------ 
        //
        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        // Completion ------------------------------------------------------ 
        //
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private void CloseOutSubmit()
        {
            try
            {
                if (success)
                {
                    if (OnRequestSubmitted != null) { OnRequestSubmitted(this, null); }
                }
                else
                {
                    if (OnRequestFailed != null) { OnRequestFailed(this, null); }
                }
            }
            catch (Exception ex)
            {
                errormessage = "COS: " + ex.Message;
            }
        }

        /// <summary>
        /// Called from the finally block in Work, so it runs on the worker thread rather than
        /// through RunWorkerCompleted. If a handler throws, the exception is caught and its message
        /// is stored with a prefix; the check result is left as it was.
        /// </summary>
        private void CloseOutResponse()
        {
            try
            {
                if (success)
                {
                    if (OnRequestSucceeded != null) { OnRequestSucceeded(this, null); }
                }
                else
                {
                    if (OnRequestFailed != null) { OnRequestFailed(this, null); }
                }
            }
            catch (Exception ex)
            {
                errormessage = "COR: " + ex.Message;
            }
        }

        // HTTP Status Update Request ------------------------------------------------------ 
        //
        private void SubmitHttpUpdateRequest(string target, bool secure)
        {
            // Build up the URL
            try
            {
                string uri = "";
                // Port 0 (not set), 80 and 443 leave the scheme's default port.
                string portString = "";

                // Example: port 8080 gives ":8080". Ports 0, 80 and 443 add nothing whichever
                // scheme is chosen.
                if (port != 0 && port != 80 && port != 443)
                {
                    portString = ":" + port.ToString();
                }

                // This writes back to the page field, so the placeholder is replaced once and
                // stays empty for later runs.
                if (page == "not set" || page == null) { page = ""; }

                if (secure)
                {
                    // The scheme, target, optional port string, a slash and the page are joined,
                    // so an empty page still leaves the URL ending in a slash.
                    uri = "https://" + target + portString + "/" + page;
                }
                else
                {
                    uri = "http://" + target + portString + "/" + page;
                }

                // Primary
                //
                SubmitRequest(uri);
            }
            catch (Exception e)
            {
                errormessage = "HUR: " + e.Message;
            }
        }

        // HTTP Requests ------------------------------------------------------ 
        //
        private void SubmitRequest(string url)
        {
            // Declared outside the try so the finally block can close whatever was opened.
            WebRequest wr = null;
            WebResponse resp = null;
            Stream respstream = null;
            Uri uri = null;

            try
            {
                // Setup the Web Request 
                uri = new Uri(url, UriKind.Absolute);
                wr = HttpWebRequest.Create(uri);
                ((HttpWebRequest)wr).UserAgent = Utilities.GetUserAgent(Utilities.BrowserUserAgent.IE11Win7);
                wr.Timeout = timeout;

                // The span covers only the GetResponse call. The response stream is opened, but
                // its body is never read.
                DateTime start = DateTime.Now;

                // Submit the Web Request
                resp = wr.GetResponse();

                DateTime end = DateTime.Now;

                TimeSpan timespan = end - start;
                roundtriptime = (long)timespan.TotalMilliseconds;

                // Get the Web Response Stream
                respstream = resp.GetResponseStream();

                // Reaching this line means GetResponse accepted the reply. Error statuses such as
                // 404 raise a WebException with ProtocolError instead and land in the default case
                // below.
                success = true;

                return;
            }
            catch (WebException exweb)
            {
                // Resolve the Web reply
                switch (exweb.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        errormessage = "Connection Failed";
                        break;

                    case WebExceptionStatus.NameResolutionFailure:
                        errormessage = "DNS Lookup Failed";
                        break;

                    case WebExceptionStatus.Timeout:
                        errormessage = " Timed Out";
                        break;

                    default:
                        errormessage = "SR1: " + exweb.Message;
                        break;
                }
            }
            catch (Exception ex)
            {
                errormessage = "SR2: " + ex.Message;
            }
            finally
            {
                // The response is closed before its stream. Both are null-checked because an
                // exception can leave either one unset.
                if (resp != null)
                {
                    resp.Close();
                }

                if (respstream != null)
                {
                    respstream.Close();
                }
            }
        }

        // Ping -------------------------------------------------------------- 
        //
        private long PingHostDNS(string host, int ttl, int timeout)
        {
            // A null address from this lookup makes PingHost return 0 instead of throwing.
            IPAddress hostip = Utilities.networkinfo.HostnameToAddress(host);

            return PingHost(hostip, ttl, timeout);
        }

        private long PingHostIP(string address, int ttl, int timeout)
        {
            IPAddress addr = IPAddress.Parse(address);

            return PingHost(addr, ttl, timeout);
        }

        private long PingHost(IPAddress address, int ttl, int timeout)
        {
            if (address == null) { return 0; }

            // The second argument sets the don't-fragment flag. The 32-byte zeroed buffer is the
            // echo payload.
            PingOptions options = new PingOptions(ttl, true);
            Ping ping = new Ping();
            byte[] buffer = new byte[32];

            try
            {
                int avgcnt = 0;
                double avgtime = 0;

                // Sends four echoes in sequence on one Ping object, and each waits up to timeout
                // ms. With the default of 1500, an unreachable host can take about 6 seconds.
                for (int i = 0; i < 4; i++)
                {
                    PingReply reply = ping.Send(address, timeout, buffer, options);

                    if(reply != null)
                    {
                        // Overwritten on every reply, so after the loop errormessage holds the
                        // status text of the last reply, even when earlier replies succeeded.
                        errormessage = reply.Status.ToString();
                    }

                    if (reply != null)
                    {
                        if (reply.Status == IPStatus.Success)
                        {
                            avgcnt++;
                            avgtime += reply.RoundtripTime;
                        }
                    }
                }

                // Example: replies of 10, 11 and 12 ms plus one timeout give avgcnt 3 and avgtime
                // 33, so Math.Ceiling(11.0) is 11; replies of 10 and 11 give Math.Ceiling(10.5),
                // which is 11. Successful replies that all report 0 ms are raised to 1 so the
                // caller still sees a pass.
                if (avgcnt > 0 && avgtime == 0)
                {
                    avgtime = 1;
                }
                else if(avgcnt > 0)
                {
                    avgtime = Math.Ceiling(avgtime / avgcnt);
                }
                else
                {
                    errormessage = "No Replys";
                }

                return (long)avgtime;
            }
            catch (Exception ex)
            {
                errormessage = ex.Message;
            }
            finally
            {
                ping.Dispose();
            }

            // Reached only after an exception, and the finally block has already disposed the Ping
            // by then.
            return 0;
        }
    }
}
