/*
 * Fetches a seven-day temperature forecast for a latitude and longitude, from
 * graphical.weather.gov by default or OpenWeatherMap when ForecastSite is set to anything else.
 * Callers set Lat and Lon, then start the worker. DoWork clears the result lists and submits the
 * request through the RESTClient on the worker thread. WorkerCompleted, raised after DoWork
 * finishes, parses the retained XML into maxtemps and mintemps and raises OnRequestSucceeded or
 * OnRequestFailed. The success and status fields carry state between these steps, and each step
 * resets success before deciding it, so the event reflects both the request and the parse.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Xml;

namespace melriza

{
public class WeatherForecastBackgroundWorker : BackgroundWorker
   {
   
   private bool async = false;
   private int timeout = 15000;
   private string status;
   private string errormessage;
   private string url;
   private string lat;
   private string lon;
   /// <summary>
   /// An exact, case-sensitive match on this default picks the NDFD endpoint and parser; any other
   /// value selects OpenWeatherMap.
   /// </summary>
   private string forecastsite = "graphical.weather.gov";
   private bool success = false;
   private RESTClient restclient;
   private string city;
   /// <summary>
   /// Day of month taken from the first matching 24-hour start time, or -1 when no matching time
   /// layout is found.
   /// </summary>
   private int forecaststartday;

   public System.EventHandler OnRequestSucceeded;
   public System.EventHandler OnRequestSubmitted;
   public System.EventHandler OnRequestFailed;

   /// <summary>
   /// Temperatures are kept as strings: raw element text from graphical.weather.gov, or whole
   /// numbers truncated from decimals for OpenWeatherMap.
   /// </summary>
   public ArrayList mintemps = new ArrayList();
   public ArrayList maxtemps = new ArrayList();
   public ArrayList daytemps = new ArrayList();
   public ArrayList mindaylist = new ArrayList();
   public ArrayList maxdaylist = new ArrayList();

   public string Status
      {
      get { return status; }
      }
      
   public string ForecastSite
      {
      set { forecastsite = value; }
      }
      
   public bool Success
      {
      get { return success; }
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
      
   public string Lat
      {
      set { lat = value; }
      }
      
   public string Lon
      {
      set { lon = value; }
      }
      
   public string City
      {
      get { return city; }
      }

   public int ForecastStartDay
      {
      get { return forecaststartday; }
      }

   public WeatherForecastBackgroundWorker()
      {
      restclient = new RESTClient();
      restclient.ProcessResponse += new RESTClientEventArgs.RESTClientEventHandler(RestReponseReceived);
      restclient.ReturnData = true;
      // DoWork runs on a pool thread; RunWorkerCompleted runs after it, on the starting thread's
      // synchronization context when one exists, which is where parsing and events happen.
      DoWork += new DoWorkEventHandler(SubmitWeatherForecastRequest);
      this.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
      this.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
      
      this.WorkerReportsProgress = true;
      }

   /// <summary>
   /// Empties all five result lists first, so readers see empty lists until WorkerCompleted refills
   /// them, then dispatches on the exact site string.
   /// </summary>
   private void SubmitWeatherForecastRequest(Object sender, DoWorkEventArgs e)
      {
      // clear
      this.mintemps.Clear();
      this.maxtemps.Clear();
      this.daytemps.Clear();
      this.mindaylist.Clear();
      this.maxdaylist.Clear();

      // graphical weather
      if(forecastsite.Equals("graphical.weather.gov") == true)
         SubmitGraphicalWeatherRequest();

      // open weather map
      else
         SubmitOpenWeatherMapRequest();         
      }
      
   private void SubmitGraphicalWeatherRequest()
      {   
      success = false;   
      
      try
         {              
         status = "Submitting Weather Req";

         url = "http://graphical.weather.gov/xml/sample_products/browser_interface/ndfdBrowserClientByDay.php?";
         // Coordinates are appended as given, with no encoding; the query asks for 24-hourly
         // summaries over seven days.
         url += "&lat=" + lat;
         url += "&lon=" + lon;
         url += "&format=24+hourly";
         url += "&numDays=7";

         // success ends as SubmitRequest's return value unless the RESTClient callback sets it
         // again after this assignment; an exception skips this line and leaves it false.
         success = restclient.SubmitRequest(url,false,timeout);         
         }

      // unhandled exceptions here lock up BG Worker
      catch(Exception e)
         {
         success = false;
         // The message is kept for ErrorMessage, while status, set below, records only failure.
         errormessage = "Weather Widget:  Error During Forecast Request (graphical.weather.gov) [" + e.Message + "]";
         }
      
      // pass success and error message to response thread
      if(success == true) status = "GraphicalWeather Forecast Req Success";
      else status = "GraphicalWeather Forecast Req Failure";     
      }
      
   private void SubmitOpenWeatherMapRequest()
      {   
      success = false;   
      
      try
         {              
         status = "Submitting Weather Req";

         url = "http://api.openweathermap.org/data/2.5/forecast/daily?";
         url += "&lat=" + lat;
         url += "&lon=" + lon;
         url += "&mode=xml";
         url += "&units=imperial";
         // Imperial units and seven daily entries in XML, so the response carries Fahrenheit min
         // and max attributes per day.
         url += "&cnt=7";

         success = restclient.SubmitRequest(url,false,timeout);         
         }

      // unhandled exceptions here lock up BG Worker
      catch(Exception e)
         {
         success = false;
         errormessage = "Weather Widget:  Error During Forecast Request (openweathermap.org) [" + e.Message + "]";
         }
      
      // pass success and error message to response thread
      if(success == true) status = "OpenWeatherMap Forecast Req Success";
      else status = "OpenWeatherMap Forecast Req Failure";     
      }   
      
   /// <summary>
   /// Raises OnRequestSubmitted when the request went out, otherwise OnRequestFailed, both with
   /// null event args.
   /// </summary>
   private void CloseOutSubmit()
      {
      if(success == true)
         {
         if(OnRequestSubmitted != null) 
            OnRequestSubmitted(this,null);
         }
      else
         {
         if(OnRequestFailed != null)
            OnRequestFailed(this,null);
         }
      }
      
   private void CloseOutResponse()
      {
      if(success == true)
         {
         if(OnRequestSucceeded != null) 
            OnRequestSucceeded(this,null);
         }
      else
         {
         if(OnRequestFailed != null)
            OnRequestFailed(this,null);
         }      
      }
      
   private void WorkerProgressChanged(Object sender, ProgressChangedEventArgs e)
      {
      }

   private void WorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
      {
      // process response
      if(success == true) ProcessWeatherResponse();
      // Runs even when the request failed, so OnRequestFailed covers both request and parse
      // failures; handlers receive null event args.
      CloseOutResponse();
      }
      
   private void RestReponseReceived(Object sender, RESTClientEventArgs e)
      {
      // Any status other than Failed or TimedOut counts as success.
      success = (e.Status != RESTClient.RequestStatus.Failed && e.Status != RESTClient.RequestStatus.TimedOut);
      }
      
   private void ProcessWeatherResponse()
      {
      if(forecastsite.Equals("graphical.weather.gov") == true)
         ProcessGraphicalWeatherResponse();
         
      else
         ProcessOpenWeatherMapResponse();
      }
      
   private void ProcessOpenWeatherMapResponse()
      {
      success = false;          
 
      try
         {    
         XmlNodeList temps;
         double min;
         double max;
         int minint;
         int maxint;

         status = "Forecast Resp Recieved";

         // get all temp nodes
         temps = restclient.SelectNodes("//temperature");
         
         if(temps == null)
            { 
            status = "Forecast Unresolved Temps";
            return;
            }
          
         // get all min and max temp values
         foreach(XmlNode node in temps)
            {
            // Invariant culture expects a dot decimal separator whatever the machine locale; a
            // missing min or max attribute makes GetNamedItem return null, and the resulting
            // exception ends the parse as a failure.
            min = double.Parse(node.Attributes.GetNamedItem("min").InnerText, CultureInfo.InvariantCulture);
            max = double.Parse(node.Attributes.GetNamedItem("max").InnerText, CultureInfo.InvariantCulture);
            
            // The cast truncates toward zero: 71.9 becomes 71 and -3.7 becomes -3.
            minint = (int) min;
            maxint = (int) max;
            
            this.mintemps.Add(minint.ToString());
            this.maxtemps.Add(maxint.ToString());            
            }

         // completed successfully             
         status = "Weather Update Complete";
         success = true;
         }
       
      catch(Exception e)
         {
         success = false;
         errormessage = "Weather Widget:  Error During Process Foercast Data (openweathermap.org) [" + e.Message + "]";
         }
      
      // pass success and error message to response thread
      if(success == true) status = "OpenWeatherMap Forecast Resp Success";
      else status = "OpenWeatherMap Forecast Resp Failure";     
      }      
      
   /// <summary>
   /// Requires, in order: a usable 24-hourly time layout, temperature nodes yielding at least four
   /// maximum and four minimum values, and a weather-conditions node list, which is only checked
   /// and not read. An early return inside the try skips the status lines at the end, so status
   /// keeps the specific reason and success stays false.
   /// </summary>
   private void ProcessGraphicalWeatherResponse()
      {
      success = false;          
 
      try
         {    
         XmlNodeList timelayouts;
         XmlNodeList temps;
         XmlNodeList conditions;

         status = "Forecast Resp Recieved";
         
         // get all timelayout nodes
         timelayouts = restclient.SelectNodes("//time-layout");
         
         if(timelayouts == null)
            { 
            status = "Forecast Unresolved TimeLayout";
            return;
            }
            
         // On -1 the method returns, with status left as GetForecastStartDay or the line above set
         // it.
         this.forecaststartday = GetForecastStartDay(timelayouts);
            
         if(forecaststartday == -1) return;

         // get all temp nodes
         temps = restclient.SelectNodes("//temperature");
         
         if(temps == null)
            { 
            status = "Forecast Unresolved Temps";
            return;
            }
            
         // get all min and max temp values
         GetForecast(temps);
         
         // For example, three maximum values with seven minimum values fail here.
         if(maxtemps.Count < 4 || mintemps.Count < 4)
            {
            status = "Forecase Did Not Find Temps";
            return;
            }
            
         // get all weather conditions nodes
         conditions = restclient.SelectNodes("//weather-conditions");
         
         if(conditions == null)
            { 
            status = "Forecast Unresolved Conditions";
            return;
            }
 
         // completed successfully             
         status = "Forecast Update Complete";
         success = true;
         }
       
      catch(Exception e)
         {
         errormessage = "Weather Widget:  Error During Process Foercast Data (graphical.weather.gov) [" + e.Message + "]";
         }
      
      // pass success and error message to response thread
      if(success == true) status = "GraphicalWeather Forecast Resp Success";
      else status = "GraphicalWeather Forecast Resp Failure";     
      }      
      
   /// <summary>
   /// Scans time layouts in document order and takes the first that is summarized 24hourly, has
   /// layout-key k-p24h-n7-1 and has a start time. A layout lacking the summarization attribute
   /// throws, which the caller's catch turns into a failure.
   /// </summary>
   private int GetForecastStartDay(XmlNodeList timelayoutnodes)
      {
      int startday = -1;

      if(timelayoutnodes == null)
         { 
         status = "Forecast Unresolved Time-Layout";
         return startday;
         }

      foreach(XmlNode node in timelayoutnodes)
         {
         string summarization = node.Attributes.GetNamedItem("summarization").InnerText;

         if(summarization.Equals("24hourly") == true)
            {
            XmlNode layoutkey = node.SelectSingleNode("layout-key");
            // Only this time-layout's own start times are read, so nodes[0] is its first day.
            XmlNodeList nodes = node.SelectNodes("start-valid-time");
            
            // first item in list is layout key check
            if(nodes.Count > 0 && layoutkey.InnerText.Equals("k-p24h-n7-1") == true)
               {
               // Characters 8 and 9 of text shaped like yyyy-MM-ddThh:mm:ss are the day of month,
               // parsed as an int.
               startday = int.Parse(nodes[0].InnerText.Substring(8,2));
               return startday;
               } 
            }
         }

      return startday;
      }
   
   /// <summary>
   /// Takes the text before the first comma of location/area-description as the city, cut to 15
   /// characters plus an ellipsis when longer, so a 20-character name becomes 18; a missing node
   /// leaves city unchanged and sets status.
   /// </summary>
   private void GetLocation(XmlNode currentnode)
      {
      XmlNode nodeReading;
      string strTxt;
      string[] arrTxt;
      
      nodeReading = currentnode.SelectSingleNode("location/area-description");
      
      if(nodeReading == null)
         {
         status = "Weather Resp Error";
         return;
         }
         
      strTxt = nodeReading.InnerText;
      arrTxt = strTxt.Split(',');
      city = arrTxt[0];

      if(city.Length > 15)
         {
         city = city.Substring(0,15) + "...";
         }


      }
      
   /// <summary>
   /// Appends every value under temperature nodes of type maximum to maxtemps and of type minimum
   /// to mintemps, in document order. Other types are skipped, and a node without a type or
   /// time-layout attribute throws.
   /// </summary>
   private void GetForecast(XmlNodeList forecastnodes)
      {
      string currenttype = null;
      
      if(forecastnodes == null)
         {
         status = "Forecast Resp Error";
         return;
         }
         
      foreach(XmlNode node in forecastnodes)
         {
         currenttype = node.Attributes.GetNamedItem("type").InnerText;
         string currenttimelayout = node.Attributes.GetNamedItem("time-layout").InnerText;
         
         if(currenttype != null && currenttype == "maximum")
            {
            XmlNodeList listnodes = node.SelectNodes("value");
            
            if(listnodes != null)
               {
               foreach(XmlNode listnode in listnodes)
                  {               
                  this.maxtemps.Add(listnode.InnerText);
                  }
               }

            }
            
         if(currenttype != null && currenttype == "minimum")
            {
            XmlNodeList listnodes = node.SelectNodes("value");
            
            if(listnodes != null)
               {
               foreach(XmlNode listnode in listnodes)
                  {               
                  this.mintemps.Add(listnode.InnerText);
                  }
               }
            }
         }
      }
      
   /// <summary>
   /// Returns the last node whose attribute equals value, since the loop keeps going after a match,
   /// or null when none match; a node lacking the attribute throws.
   /// </summary>
   private XmlNode GetNamedNode(XmlNodeList xnl,string attribute,string value)
      {
      XmlNode listnode = null;

      for(int k=0;k<xnl.Count;k++)
         {
         if(xnl[k].Attributes.GetNamedItem(attribute).InnerText == value)
            listnode = xnl[k];
         }

      return listnode;
      }

   }
}
