/*
 * Fetches current weather for a latitude and longitude from one of two public services and parses
 * the XML reply into display strings. DoWork sends the request through a RESTClient on the worker
 * thread. It uses forecast.weather.gov when WeatherSite holds exactly that string and
 * OpenWeatherMap otherwise. The SubmitRequest result sets success, and the client's
 * ProcessResponse callback can overwrite it. In RunWorkerCompleted, a successful request is parsed
 * into city, temperature, dew point, humidity and a computed heat index, and then
 * OnRequestSucceeded or OnRequestFailed is raised. Parsing resets success first, so a reply that
 * cannot be parsed ends in OnRequestFailed.
 */
using System;
using System.Threading;
using System.Net.NetworkInformation;
using System.ComponentModel;
using System.Globalization;
using System.Xml;

namespace melriza
{
    public class WeatherBackgroundWorker : BackgroundWorker
    {
        // Common Results
        private bool async = false;
        /// <summary>
        /// Readable progress text that each stage overwrites, so it holds the last stage reached
        /// rather than a history.
        /// </summary>
        private string status;
        private string errormessage;

        // Action Request Variables
        private string url;
        private bool success = false;
        /// <summary>
        /// One client per worker. Both process methods query this same client after the request, so
        /// parsing works on the reply it received.
        /// </summary>
        private RESTClient restclient = null;
        /// <summary>
        /// lat and lon are inserted into the query string as given, with no formatting or
        /// validation.
        /// </summary>
        private string lat;
        private string lon;
        private string city;
        /// <summary>
        /// The forecast.weather.gov parser resets temperature, dew point, humidity and heat index
        /// to "---" before parsing, and CalculateHeatIndex treats "---" as missing.
        /// </summary>
        private string temperature;
        private string dewpoint;
        private string humidity;
        private string heatindex;
        /// <summary>
        /// Milliseconds, passed to RESTClient.SubmitRequest.
        /// </summary>
        private int timeout = 15000;
        /// <summary>
        /// Compared with Equals in both dispatch methods, so any other value, including a
        /// difference in letter case, selects OpenWeatherMap.
        /// </summary>
        private string weathersite = "forecast.weather.gov";

        // Public Common Results
        public string Status { get { return status; } }
        public string Temperature { get { return temperature; } }
        public string WeatherSite { set { weathersite = value; } }
        public bool Success { get { return success; } }
        public bool Async { get { return async; } set { async = value; } }
        public int Timeout { get { return timeout; } set { timeout = value; } }
        public string ErrorMessage { get { return errormessage; } }
        public string Lat { set { lat = value; } }
        public string Lon { set { lon = value; } }
        public string City { get { return city; } }
        public string DewPoint { get { return dewpoint; } }
        public string Humidity { get { return humidity; } }
        public string HeatIndex { get { return heatindex; } }

        // Events
        public EventHandler OnRequestSucceeded;
        public EventHandler OnRequestSubmitted;
        public EventHandler OnRequestFailed;

        public WeatherBackgroundWorker()
        {
            restclient = new RESTClient();
            // Subscribed once here; during a request this callback can overwrite success.
            restclient.ProcessResponse += new RESTClientEventArgs.RESTClientEventHandler(RestReponseReceived);
            restclient.ReturnData = true;

            DoWork += new DoWorkEventHandler(SubmitWeatherRequest);
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerCompleted);
            ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);

            WorkerReportsProgress = true;
        }

        #region WeatherAPI

        // Submit Request
        //
        private void SubmitWeatherRequest(object sender, DoWorkEventArgs e)
        {
            if (weathersite.Equals("forecast.weather.gov"))
            {
                SubmitForecastWeatherRequest();
            }
            else
            {
                SubmitOpenWeatherMapRequest();
            }
        }

        // API Handler - Forecast.Weather.Gov
        //
        private void SubmitForecastWeatherRequest()
        {
            // Cleared before the request so an exception while building or sending it is reported
            // as a failure.
            success = false;

            try
            {
                // Status
                status = "Submitting Forecast Weather Req";

                // Forecast.Weather.Gov
                url = "http://forecast.weather.gov/MapClick.php?";
                // Each parameter starts with '&', so the query begins with "?&lat=". FcstType=dwml
                // selects the XML reply that ProcessForecastWeatherResponse parses.
                url += "&lat=" + lat;
                url += "&lon=" + lon;
                url += "&FcstType=dwml";

                // The value SubmitRequest returns becomes success, but a later callback from the
                // client can still change it.
                success = restclient.SubmitRequest(url, false, timeout);
            }
            catch (Exception ex)
            {
                success = false;
                errormessage = "Weather Widget:  Error During Weather Request (forecast.weather.gov) [" + ex.Message + "]";
            }

            if (success)
            {
                status = "Forecast Weather Req Success";
            }
            else
            {
                status = "Forecast Weather Req Failure";
            }
        }

        // API Handler - OpenWeatherMap
        //
        private void SubmitOpenWeatherMapRequest()
        {
            success = false;

            try
            {
                // Status
                status = "Submitting Weather Req";

                // Open Weather Map Free API
                url = "http://api.openweathermap.org/data/2.5/weather?";
                url += "&lat=" + lat;
                url += "&lon=" + lon;
                // mode=xml asks for XML instead of JSON, and units=imperial asks for Fahrenheit,
                // which matches the units of the heat-index formula.
                url += "&mode=xml";
                url += "&units=imperial";

                success = restclient.SubmitRequest(url, false, timeout);
            }
            catch (Exception ex)
            {
                success = false;
                errormessage = "Weather Widget:  Error During Weather Request (openweathermap.org) [" + ex.Message + "]";
            }

            if (success)
            {
                status = "OpenWeatherMap Current Weather Req Success";
            }
            else
            {
                status = "OpenWeatherMap Current Weather Req Failure";
            }
        }
        #endregion

        #region EventHandlers

        private void CloseOutSubmit()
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

        private void CloseOutResponse()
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

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs after DoWork returns. Parsing happens here, not on the worker thread, and only when
        /// the request step succeeded.
        /// </summary>
        private void WorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (success)
            {
                ProcessWeatherResponse();
            }

            // Reached even when parsing was skipped, so every run ends by invoking one of the two
            // outcome delegates.
            CloseOutResponse();
        }

        private void RestReponseReceived(object sender, RESTClientEventArgs e)
        {
            // Any status other than Failed or TimedOut counts as success.
            if (e.Status != RESTClient.RequestStatus.Failed && e.Status != RESTClient.RequestStatus.TimedOut)
            {
                success = true;
            }
            else
            {
                success = false;
            }
        }
        #endregion

        #region ResponseProcessing 

        // ResponseProcessing
        //
        private void ProcessWeatherResponse()
        {
            if (weathersite.Equals("forecast.weather.gov"))
            {
                ProcessForecastWeatherResponse();
            }
            else
            {
                ProcessOpenWeatherMapResponse();
            }
        }

        // Forecast.weather
        //
        private void ProcessForecastWeatherResponse()
        {
            // Reset so the run is reported as failed unless parsing reaches the end of the try
            // block.
            success = false;

            temperature = "---";
            dewpoint = "---";
            humidity = "---";
            heatindex = "---";

            try
            {
                // Get City -------------------------------------------------------
                XmlNodeList nodesdesc = restclient.SelectNodes("//description");
                // Falls back to the area description when the reply has no description element.
                if (nodesdesc.Count < 1)
                {
                    // Setup Other City
                    nodesdesc = restclient.SelectNodes("//data/location/area-description");
                }

                // When neither query matches, city keeps its value from an earlier run. If it was
                // never set, the Contains call below throws and the catch reports failure.
                if (nodesdesc.Count > 0)
                {
                    city = nodesdesc[0].InnerText;
                }

                // Example: "5 Miles NE Lakeview" splits into four words, and dropping the first
                // three leaves "Lakeview " with a trailing space.
                if (city.Contains(" Miles "))
                {
                    string[] fields = city.Split(' ');
                    city = "";
                    for (int i = 3; i < fields.Length; i++)
                    {
                        city += fields[i] + " ";
                    }
                }

                // Example: a 20-character name keeps its first 15 characters plus "...", 18 in
                // all. Names of 15 characters or fewer are left unchanged.
                if (city.Length > 15)
                {
                    city = city.Substring(0, 15) + "...";
                }

                // Setup Status
                status = "Forecast Weather Resp Recieved";

                // Get Temp & Humidity  -------------------------------------------------------

                XmlNodeList nodesdataparams = restclient.SelectNodes("//data");

                if (nodesdataparams == null)
                {
                    status = "Forecast Weather Unresolved Nodes";
                    return;
                }

                // Only data blocks whose type is "current observations" are read. A data element
                // with no type attribute makes GetNamedItem return null, and the InnerText access
                // then throws, which fails the whole parse.
                foreach (XmlNode nodeparams in nodesdataparams)
                {
                    // <data type = "current observations">
                    string paramtype = nodeparams.Attributes.GetNamedItem("type").InnerText;

                    if (paramtype != null && paramtype.Equals("current observations"))
                    {
                        // Process Temperature 
                        XmlNodeList nodestemp = nodeparams.SelectNodes(".//temperature");
                        if (nodestemp == null)
                        {
                            status = "Forecast Weather Unresolved Temps";
                            return;
                        }

                        // Within current observations, the apparent temperature becomes
                        // Temperature and the dew-point temperature becomes DewPoint. Other types
                        // are ignored, and a later match of the same type overwrites an earlier
                        // one.
                        foreach (XmlNode nodetemp in nodestemp)
                        {
                            // <temperature type="apparent" units="Fahrenheit" time-layout="k-p1h-n1-1">
                            // <temperature type="dew point" units="Fahrenheit" time-layout="k-p1h-n1-1">
                            string temptype = nodetemp.Attributes.GetNamedItem("type").InnerText;

                            if (temptype != null && temptype.Equals("apparent"))
                            {
                                // <name>Apparent Temperature</name>
                                // <value>16</value>
                                XmlNode nodevalue = nodetemp.SelectSingleNode("value");
                                string value = nodevalue.InnerText;
                                if (value != null)
                                {
                                    temperature = value;
                                }
                            }
                            else if (temptype != null && temptype.Equals("dew point"))
                            {
                                // <name>Dewpoint Temperature</name>
                                // <value>16</value>
                                XmlNode nodevalue = nodetemp.SelectSingleNode("value");
                                string value = nodevalue.InnerText;
                                if (value != null)
                                {
                                    dewpoint = value;
                                }
                            }
                        }

                        // Process Humditity 
                        //      <humidity type="relative" units="percent" time-layout="k-p1h-n1-1">
                        //        <name>Hourly Relative Humidity</name>
                        //        <value>79</value>
                        XmlNodeList nodeshumid = nodeparams.SelectNodes(".//humidity");
                        if (nodeshumid == null)
                        {
                            status = "Forecast Weather Unresolved Humditity";
                            temperature += " F";
                            return;
                        }

                        // Only relative humidity is kept, as the raw value text, for example "79".
                        foreach (XmlNode nodehumid in nodeshumid)
                        {
                            string humidtype = nodehumid.Attributes.GetNamedItem("type").InnerText;

                            if (humidtype != null && humidtype.Equals("relative"))
                            {
                                XmlNode nodevalue = nodehumid.SelectSingleNode("value");
                                string value = nodevalue.InnerText;
                                if (value != null)
                                {
                                    humidity = value;
                                }
                            }
                        }

                        // Calculate Heat Index
                        CalculateHeatIndex(temperature, humidity);
                    }
                }

                // Set even when no current-observations block was found; in that case the fields
                // stay "---".
                success = true;
            }
            catch (Exception e)
            {
                status = "Forecast Weather Resp Failure";
                errormessage = "Weather Widget:  Error During Process Weather Data (forecast.weather.gov) [" + e.Message + "]";
            }
        }

        // OpenWeatherMap
        //
        private void ProcessOpenWeatherMapResponse()
        {
            // Unlike the forecast parser, this one does not reset the result fields first, so an
            // early return keeps the values from a previous run.
            success = false;

            try
            {
                // Setup Status
                status = "OpenWeatherMap Resp Recieved";

                // <current>
                //      <city name="London" id="2643743">
                //          <coord lon="-0.13" lat="51.51" />
                //          <country>GB</country>
                //          <sun rise="2015-10-20T06:27:04" set="2015-10-20T16:42:43" />
                //      </city>

                XmlNode nodecurr = restclient.SelectSingleNode("current");
                // Each early return below leaves success false and sets a status that names the
                // missing element, so WorkerCompleted raises OnRequestFailed.
                if (nodecurr == null)
                {
                    status = "OpenWeatherMap Resp Error";
                    return;
                }

                XmlNode nodecity = nodecurr.SelectSingleNode("city");
                XmlNode nodetemp = nodecurr.SelectSingleNode("temperature");
                XmlNode nodehumid = nodecurr.SelectSingleNode("humidity");

                // Get City ------------------------------------------------------- 
                if (nodecity == null)
                {
                    status = "Unresolved City";
                    return;
                }

                city = nodecity.Attributes.GetNamedItem("name").InnerText;

                // Get Temperature ------------------------------------------------------- 
                if (nodetemp == null)
                {
                    status = "Unresolved Temperature";
                    return;
                }

                // The invariant culture makes a '.' decimal separator parse under any system
                // locale. The int cast truncates toward zero: 72.9 gives "72" and -3.7 gives "-3".
                double dtemp = Double.Parse(nodetemp.Attributes.GetNamedItem("value").InnerText, CultureInfo.InvariantCulture);
                int itemp = (int)(dtemp);
                temperature = itemp.ToString();

                // Get Humidity ------------------------------------------------------ 
                if (nodehumid == null)
                {
                    status = "Unresolved Humidity";
                    return;
                }

                // Stored as the raw attribute text; CalculateHeatIndex parses it later.
                humidity = nodehumid.Attributes.GetNamedItem("value").InnerText;

                // Calculate Heat Index
                CalculateHeatIndex(temperature, humidity);

                // Setup Completed Status
                status = "OpenWeatherMap Resp Complete";

                success = true;
            }
            catch (Exception e)
            {
                status = "OpenWeatherMap Resp Failure";
                errormessage = "Weather Widget:  Error During Process Weather Data (api.openweathermap.org) [" + e.Message + "]";
            }
        }

        #endregion

        #region HelperFunctions

        // Heat-Index Calculator - 
        //      formula taken from https://www.wpc.ncep.noaa.gov/html/heatindex_equation.shtml
        //
        private void CalculateHeatIndex(string t, string h)
        {
            // Starts from "---" so that any parse failure, which the empty catch below swallows,
            // leaves the heat index marked missing.
            heatindex = "---";
            double tdbl = 0;
            double hdbl = 0;
            double hindbl = 0;
            int hinint = 0;

            // Tests the fields rather than t and h. Both callers pass those same fields, so the
            // check applies to the arguments.
            if (!temperature.Equals("---") && !humidity.Equals("---"))
            {
                try
                {
                    tdbl = Double.Parse(t, CultureInfo.InvariantCulture);
                    hdbl = Double.Parse(h, CultureInfo.InvariantCulture);

                    // Example: 70 F and 40% give 0.5 * (70 + 61 + 2.4 + 3.76) = 68.58. That is
                    // under 80, so the result is "69".
                    hindbl = 0.5 * (tdbl + 61.0 + ((tdbl - 68.0) * 1.2) + (hdbl * 0.094)); // Simple Result

                    // At 80 or above, the regression replaces the simple result. Example: 90 F and
                    // 50% give 91.05 from the simple form, then about 94.59 from the regression,
                    // which rounds to "95". Neither adjustment applies at 50%.
                    if (hindbl >= 80)
                    {
                        hindbl = -42.379 + 2.04901523 * tdbl + 10.14333127 * hdbl - .22475541 * tdbl * hdbl;
                        hindbl = hindbl - .00683783 * tdbl * tdbl - .05481717 * hdbl * hdbl + .00122874 * tdbl * tdbl * hdbl;
                        hindbl = hindbl + .00085282 * tdbl * hdbl * hdbl - .00000199 * tdbl * tdbl * hdbl * hdbl;

                        // Below 13% humidity, between 80 and 112 F, the value is lowered by up to
                        // (13 - RH) / 4.
                        if ((hdbl < 13) && (tdbl >= 80.0) && (tdbl <= 112.0))
                        {
                            hindbl -= ((13.0 - hdbl) / 4.0) * Math.Sqrt((17.0 - Math.Abs(tdbl - 95.0)) / 17.0);
                        }
                        else if ((hdbl > 85.0) && (tdbl >= 80.0) && (tdbl <= 87.0))
                        {
                            // Above 85% humidity, between 80 and 87 F, the value is raised by (RH
                            // - 85) / 10 * (87 - T) / 5.
                            hindbl += ((hdbl - 85.0) / 10.0) * ((87.0 - tdbl) / 5.0);
                        }
                    }

                    // Math.Round rounds halves to even by default, so 94.5 becomes 94 and 95.5
                    // becomes 96.
                    hinint = (int)(Math.Round(hindbl));

                    heatindex = hinint.ToString();
                }
                catch { }
            }
        }

        #endregion
    }
}
