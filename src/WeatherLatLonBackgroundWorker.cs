/*
 * Looks up the latitude and longitude for a zip code through the graphical.weather.gov zip list
 * query. Callers set ZipCode and start the worker; DoWork submits the request on the worker
 * thread. WorkerCompleted then parses the first latLonList element into Lat and Lon before raising
 * OnRequestSucceeded or OnRequestFailed. Lat and Lon are assigned only on a successful parse, so
 * after a failure they keep any earlier values.
 */
using System;
using System.ComponentModel;
using System.Xml;


namespace melriza

{
public class WeatherLatLonBackgroundWorker : System.ComponentModel.BackgroundWorker
   {
   
   private bool async = false;
   private int timeout = 15000;
   private string status;
   private string errormessage;
   private string url;
   private string zipcode;
   private string lat;
   private string lon;
   private bool success = false;
   
   private RESTClient restclient;

   public System.EventHandler OnRequestSucceeded;
   public System.EventHandler OnRequestSubmitted;
   public System.EventHandler OnRequestFailed;

   public string Status
      {
      get { return status; }
      }
      
   public string ZipCode
      {
      get { return zipcode; }
      set { zipcode = value; }
      }
      
   public bool Success
      {
      get { return success; }
      }
      
   public string Lat
      {
      get { return lat; }
      }
      
   public string Lon
      {
      get { return lon; }
      }

   public bool Async
      {
      get { return async; }
      set { async = value; }
      }

   public int Timeout
      {
      get { return timeout; }
      set { timeout = value; }
      }      
      
   public string ErrorMessage
      {
      get { return errormessage; }
      }

      
   // constructor
   public WeatherLatLonBackgroundWorker()
      {
      restclient = new RESTClient();
      restclient.ProcessResponse += new RESTClientEventArgs.RESTClientEventHandler(RestReponseReceived);
      restclient.ReturnData = true;
      DoWork += new DoWorkEventHandler(SubmitZipCodeToLatLonRequest);
      this.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
      this.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
      
      this.WorkerReportsProgress = true;
      }


   // submit
   private void SubmitZipCodeToLatLonRequest(Object sender, DoWorkEventArgs e)
      {   
      success = false;   
      
      try
         {
         // A null zip code leaves success false, so completion raises OnRequestFailed; an empty
         // string is still sent.
         if(this.zipcode == null) return;

         status = "Submitting LatLon Req";
         
         // The zip code is appended as given, with no encoding.
         url = "http://graphical.weather.gov/xml/sample_products/browser_interface/ndfdXMLclient.php?listZipCodeList=" + zipcode;                
         
         // Like the forecast worker, the request runs synchronously on this worker thread
         // regardless of Async, so it completes before WorkerCompleted reads success.
         success = restclient.SubmitRequest(url,false,timeout);         
         }

      // unhandled exceptions here lock up BG Worker
      catch(Exception ex)
         {
         // Exception text goes into status here, not ErrorMessage.
         status = "Weather Widget:  Error During LatLonRequest [" + ex.Message + "]";
         success = false;
         }
      }
      
      
   private void CloseOutSubmit()
      {
      if(success == true)
         {
         if(OnRequestSubmitted != null) OnRequestSubmitted(this,null);
         }
      else
         {
         if(OnRequestFailed != null) OnRequestFailed(this,null);
         }
      }
      
   private void CloseOutResponse()
      {
      if(success == true)
         {
         if(OnRequestSucceeded != null) OnRequestSucceeded(this,null);
         }

      else
         {
         if(OnRequestFailed != null) OnRequestFailed(this,null);
         }      
      }
      
      
   // process
   private void WorkerProgressChanged(Object sender, ProgressChangedEventArgs e)
      {
      }


   private void WorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
      {
      // process response
      if(success == true) ProcessLatLonData();
      // Called whether or not parsing ran, so exactly one of the two events is raised per run.
      CloseOutResponse();
      }
      
      
   // callback from REST client
   private void RestReponseReceived(Object sender, RESTClientEventArgs e)
      {
      // Any status other than Failed or TimedOut counts as success.
      success = false;

      if(e.Status == RESTClient.RequestStatus.Failed || e.Status == RESTClient.RequestStatus.TimedOut) 
         {
         success = false;
         }
      
      else
         {
         success = true;
         }
      }
      
      
   // response
   private void ProcessLatLonData()
      {
      string[] arrTxt;
      
      success = false;       
 
      try
         {       
         status = "LatLon Resp Recieved";
      
         // Only the first latLonList element is read, and a text of just "," is reported as an
         // invalid zip code.
         XmlNodeList xnl = restclient.GetElementsByTagName("latLonList");

         if(xnl == null || xnl.Count < 1) 
            {
            success = false;
            status = "Invalid Response";
            return;
            }

         else if(xnl[0].InnerText == ",")
            {
            success = false;
            status = "Invalid Zip Code";
            return;
            }
      
         // Splitting on commas turns "39.1,-84.5" into lat "39.1" and lon "-84.5"; text without a
         // comma throws on arrTxt[1], and the catch leaves success false with status "LatLon Data
         // Error".
         arrTxt = xnl[0].InnerText.Split(',');
         lat = arrTxt[0];
         lon = arrTxt[1];
         
         status = "LatLon Resp Complete";
         success = true;
         }
      
      catch(Exception e)
         {
         status = "LatLon Data Error";
         // Only the exception message is stored; status above names the stage.
         errormessage = e.Message;
         }
      }


   }
}
