/*
 * Fetches a URL over HTTP, parses the body as XML into a document the caller can query, and
 * reports the outcome through the ProcessResponse delegate. SubmitRequest either blocks on the
 * response or hands off to SubmitASyncRequest, which starts the request and arms a thread-pool
 * wait that aborts it at the timeout. Both paths end in ProcessRequestComplete, which reads the
 * shared requeststatus and errormessage to build the event arguments. Status, message, current
 * request and document are all instance fields, so one client serves one request at a time.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;

namespace melriza
{
    /// <summary>
    /// Outcome handed to ProcessResponse; Message and Data start empty rather than null.
    /// </summary>
    public class RESTClientEventArgs : EventArgs
    {
        public delegate void RESTClientEventHandler(object sender, RESTClientEventArgs e);
        public RESTClient.RequestStatus Status { get; internal set; }
        public string Message { get; internal set; }
        public string Data { get; internal set; }

        public RESTClientEventArgs() 
        {
            Message = "";
            Data = "";
        }
    }

    public class RESTClient : IDisposable
    {
        /// <summary>
        /// Lifecycle of a request: Wait before any call, Initializing while the request is built,
        /// Running once sent, then Success, Failed or TimedOut.
        /// </summary>
        public enum RequestStatus
        {
            Wait = 0,
            Initializing = 1,
            Running = 2,
            Success = 3,
            Failed = 4,
            TimedOut = 5
        }

        // Private fields


        private string status = null;
        private bool requesttimedout = false;
        /// <summary>
        /// Written by the submit methods and by callbacks on pool threads, and read by
        /// ProcessRequestComplete to choose the event status.
        /// </summary>
        private RequestStatus requeststatus = RequestStatus.Wait;
        private WebRequest request;
        private int debugconsoleid = -1;
        private string errormessage = "";
        private System.Xml.XmlDocument xdoc = new System.Xml.XmlDocument();
        private bool success = false;

        // Public Fields

        public RESTClientEventArgs.RESTClientEventHandler ProcessResponse = null;

        // Class Properties
        public int ChildNodes
        {
            // Counts top-level nodes of the loaded document; a fresh document has none, so this is
            // 0 before any response parses.
            get { return xdoc.ChildNodes.Count; }
        }
        public string Message
        {
            get { return errormessage; }
        }
        /// <summary>
        /// When true, the response body, truncated, is copied into the event's Data.
        /// </summary>
        public bool ReturnData { get; set; }

        public string Status
        {
            get { return status; }
        }

        public bool Success
        {
            get { return success; }
        }
        // Public Methods

        public RESTClient()
        {
            ReturnData = false;
            // A null resolver stops LoadXml from fetching external resources such as DTDs that a
            // response refers to.
            xdoc.XmlResolver = null;
        }

         public void Dispose() 
         {
             // After Dispose the document is gone, so ChildNodes and the query methods throw
             // NullReferenceException.
             xdoc = null;
             ProcessResponse = null;
         }


        public bool SubmitRequest(string url, bool async, int timeoutmilliseconds) 
        {
            errormessage = "";
         
            if (async)
            {
                // The async path returns true as soon as the request has started; the real result
                // arrives later through ProcessResponse.
                return SubmitASyncRequest(url, timeoutmilliseconds);
            }

            requeststatus = RequestStatus.Initializing;
            try
            {
                Uri uri = new Uri(url, UriKind.Absolute);
                request = HttpWebRequest.Create(uri);
                ((HttpWebRequest)request).UserAgent = Utilities.GetUserAgent(Utilities.BrowserUserAgent.IE11Win7);
                // In the blocking path the request's own Timeout governs GetResponse; a timeout
                // surfaces as a WebException and lands in the catch below.
                request.Timeout = timeoutmilliseconds;
                requeststatus = RequestStatus.Running;
                WebResponse response = request.GetResponse();
                Stream stream = response.GetResponseStream();
                // Status is set to Success before parsing; a body that fails to parse turns it to
                // Failed, and ProcessResponse sees that status.
                requeststatus = RequestStatus.Success;
                ProcessRequestComplete(stream);
                response.Close();
            }
            catch (Exception ex)
            {
                // Failures before parsing return false without calling ProcessResponse; only the
                // async callback path notifies the handler of a transport error.
                errormessage = "RestClient Error: " + ex.Message;
                requeststatus = RequestStatus.Failed;
                return false;
            }
            // A body that does not parse leaves the status Failed.
            return (requeststatus == RequestStatus.Success);
        }

        public bool SubmitASyncRequest(string url, int timeoutmilliseconds)
        {
            requeststatus = RequestStatus.Initializing;
            try
            {
                Uri uri = new Uri(url, UriKind.Absolute);
                request = HttpWebRequest.Create(uri);
                ((HttpWebRequest)request).UserAgent = ".NET Framework Client";
                request.Timeout = timeoutmilliseconds;
                requeststatus = RequestStatus.Running;
                // HttpWebRequest.Timeout has no effect on BeginGetResponse, hence the separate
                // timed wait registered below.
                IAsyncResult result = request.BeginGetResponse(
                    new AsyncCallback(RespCallback), request);

                // The wait handle is signalled when the response arrives; if timeoutmilliseconds
                // pass first, TimeoutCallback runs with timedOut true, and executeOnlyOnce makes
                // it fire at most once.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle,
                             new WaitOrTimerCallback(TimeoutCallback), request,
                             timeoutmilliseconds, true);
            }
            catch (Exception)
            {
                requeststatus = RequestStatus.Failed;
                return false;
            }
            return true;
        }

        private void RespCallback(IAsyncResult asyncResult)
        {
            try
            {
                // Runs on a thread-pool thread, so ProcessResponse handlers are called off the
                // submitting thread and must marshal to a UI thread themselves.
                HttpWebRequest myHttpWebRequest = (HttpWebRequest)asyncResult.AsyncState;
                HttpWebResponse myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.EndGetResponse(asyncResult);
                Stream stream = myHttpWebResponse.GetResponseStream();
                requeststatus = RequestStatus.Success;
                ProcessRequestComplete(stream);
                myHttpWebResponse.Close();
            }
            catch (Exception ex)
            {
                // A timed-out request was aborted, which lands here; it keeps its status and
                // message, and the handler hears of the failure either way.
                if (requeststatus != RequestStatus.TimedOut)
                {
                    requeststatus = RequestStatus.Failed;
                    errormessage = "AsyncRestClient RespCallback Error " + ex.Message;
                }
                // Passing null works here because the Failed or TimedOut status makes
                // ProcessRequestComplete return before it touches the stream.
                ProcessRequestComplete(null);
            }
        }
        private void TimeoutCallback(object state, bool timedOut)
        {
            // With timedOut false the response arrived in time, and nothing is done.
            if (timedOut)
            {
                // Abort makes the pending EndGetResponse throw, so RespCallback then reports the
                // time-out to the handler.
                requeststatus = RequestStatus.TimedOut;
                errormessage = "AsyncRestClient Timed Out";
                HttpWebRequest request = state as HttpWebRequest;
                if (request != null)
                {
                    request.Abort();
                }
            }
        }

        private void LogResponse(Stream stream)
        {
            StreamReader reader = new StreamReader(stream);
            string str = reader.ReadToEnd();
            // Example: a 500-character body is stored as its first 199 characters plus "...", per
            // TruncateDot.
            errormessage = Utilities.TruncateDot(str, 200);
        }

        /// <summary>
        /// Matches the WebClient OpenReadCompleted signature and forwards the downloaded stream to
        /// the common completion path.
        /// </summary>
        private void RequestCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            ProcessRequestComplete(e.Result);
        }

        private void ProcessRequestComplete(Stream reply)
        {
            StreamReader reader = null;
            string strrep = "";
            RESTClientEventArgs args = new RESTClientEventArgs();
            // Status and message are copied at call time; the catch below updates both the fields
            // and these arguments.
            args.Status = requeststatus;
            args.Message = errormessage;
            args.Data = "No Data Processed";


            // A failed or timed-out request has no body to read, so the handler is told at once.
            if (requeststatus == RequestStatus.Failed || requeststatus == RequestStatus.TimedOut)
            {
                if (ProcessResponse != null)
                {
                    ProcessResponse.Invoke(this, args);
                }
                return;
            }

            try
            {
                reader = new StreamReader(reply);
                strrep = reader.ReadToEnd();
                // A non-XML body throws here, and the catch reports the failure to the handler.
                xdoc.LoadXml(strrep);
                reader.Close();
                reply.Close();

                if(ReturnData) 
                {
                    // Process the data within the response
                    args.Data = Utilities.TruncateDot(strrep, 2000); 
                }
                else 
                {
                    args.Data = "No Data Requested";
                }
                if (ProcessResponse != null)
                {
                    ProcessResponse.Invoke(this, args);
                }
            }
            catch (Exception ex)
            {
                args.Status = requeststatus = RequestStatus.Failed;
                args.Message = errormessage = ex.Message;
                if (ProcessResponse != null)
                {
                    ProcessResponse.Invoke(this, args);
                }
            }
        }
        /// <summary>
        /// Get/Select members of the XmlDocument
        /// </summary>
        /// 

        public System.Xml.XmlNodeList GetElementsByTagName(string tag)
        {
            // Queries run against the document held in xdoc, as filled by the last LoadXml call.
            return xdoc.GetElementsByTagName(tag);
        }


        public System.Xml.XmlNodeList SelectNodes(string xpath)
        {
            // Returns an empty list, not null, when nothing matches the XPath.
            return xdoc.SelectNodes(xpath);
        }


        public System.Xml.XmlNode SelectSingleNode(string xpath)
        {
            // Returns null when no node matches.
            return xdoc.SelectSingleNode(xpath);
        }
    }
}
