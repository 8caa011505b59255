using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

namespace melriza
{
    public class WeatherWidget : BaseWidget
    {
        private WeatherWPF wpf;
        /// <summary>
        /// The default zip code is used until ReadRegistry finds a saved one.
        /// </summary>
        private String zip = "90210";                                       //repeat zipcode
        private String status = "Initializing...";                          // status message
        /// <summary>
        /// Set by any failing step of the chain and read by CloseOutUpdate to choose the retry
        /// interval.
        /// </summary>
        private Boolean failedrequest;                                      // flag we can use down the line to repeat request
        /// <summary>
        /// True from the start of an update until CloseOutUpdate, so a timer tick or settings
        /// change cannot start a second chain.
        /// </summary>
        private Boolean isupdating;                                         // flag to prevent out of order updates
        private int debugconsoleid;                                         // widget debugging console
        /// <summary>
        /// Used only for the debug line that reports a zip change.
        /// </summary>
        private String oldzip = "";                                         // last zip
        /// <summary>
        /// The normal frequency, in seconds, saved at the end of each update so a retry interval
        /// can be undone.
        /// </summary>
        private int oldfrequency;                                           // last update frequency
        private Dispatcher dispatcher;
        private Boolean showcity = true;
        private Boolean showzip = true;
        private Boolean showlarge = true;
        private Boolean showlatlon = true;
        private Boolean showforecast = true;
        private Boolean showstatus = true;
        private Boolean showheatindex = true;
        /// <summary>
        /// True forces a location lookup on the next update. It starts true so the first update
        /// always resolves the saved zip code.
        /// </summary>
        private Boolean getlatlon = true;
        /// <summary>
        /// A zero time at start, so the first CheckMissedEvent always finds the update missed.
        /// </summary>
        private DateTime nextupdate = new DateTime();                         // time of the next scheduled update
        /// <summary>
        /// In seconds.
        /// </summary>
        private int repeatrequestfrequency = 60;            // 1 minutes after a failed request
        private WeatherBackgroundWorker weatherworker = new WeatherBackgroundWorker();
        private WeatherLatLonBackgroundWorker latlonworker = new WeatherLatLonBackgroundWorker();
        private WeatherForecastBackgroundWorker forecastworker = new WeatherForecastBackgroundWorker();

        /// <summary>
        /// Constructor - call the base class constructor
        /// </summary>
        /// <param widget name="n"></param>
        /// <param registry name="t"></param>
        /// <param melriza version  name="r"></param>
        public WeatherWidget(String n, String t, String r) : base(n, t, r)
        {
            // Capture the creating thread's dispatcher. Every worker completion handler is
            // marshalled onto it before it touches the display.
            this.dispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Dispose for this widget
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #region Widget Initialization

        /// <summary>
        /// Initialize the widget variables and external variables (engine and controller
        /// </summary>
        protected override void InitializeWidget()
        {
            // set widget variables
            this.type = WidgetType.Weather;
            // Frequency is kept in seconds. 300 means an update every five minutes until the
            // registry value replaces it.
            this.frequency = 300;
            // These defaults are set before ReadRegistry, so saved values override them. A first
            // run without saved settings hides status, zip, lat/lon and forecast.
            this.showstatus = false;
            this.showzip = false;
            this.showlatlon = false;
            this.showforecast = false;

            // setup worker event handlers
            this.latlonworker.OnRequestFailed += LatLonRequestFailed;
            this.latlonworker.OnRequestSubmitted += LatLonRequestSubmitted;
            this.latlonworker.OnRequestSucceeded += LatLonRequestSucceeded;
            this.weatherworker.OnRequestFailed += CurrentWeatherRequestFailed;
            this.weatherworker.OnRequestSubmitted += CurrentWeatherRequestSubmitted;
            this.weatherworker.OnRequestSucceeded += CurrentWeatherRequestSucceeded;
            this.forecastworker.OnRequestFailed += CurrentForecastRequestFailed;
            this.forecastworker.OnRequestSubmitted += CurrentForecastRequestSubmitted;
            this.forecastworker.OnRequestSucceeded += CurrentForecastRequestSucceeded;

            //  setup and read the registry
            this.registry = new Registry(this.registryname, this.name);
            // The registry group must exist before the values are read. Each read falls back to
            // the current field value when a key is missing.
            this.registry.CreateGroup();
            this.ReadRegistry();

            // set up debug console
            this.debugconsoleid = Utilities.console.AddTab(this.name);
            // Starts each run with an empty debug tab for this widget.
            Utilities.console.Clear(this.debugconsoleid);
        }

        /// <summary>
        /// Write widget settings to registry
        /// </summary>
        public override void WriteRegistry()
        {
            // The zip code is stored as entered. The heat index setting is not persisted and
            // always starts as true.
            this.registry.WriteRegistry("zip", this.zip);  

            // widget stuff
            this.registry.WriteRegistry("frequency", this.frequency);
            this.registry.WriteRegistry("showcity", this.showcity);
            this.registry.WriteRegistry("showzip", this.showzip);
            this.registry.WriteRegistry("showlarge", this.showlarge);
            this.registry.WriteRegistry("showlatlon", this.showlatlon);
            this.registry.WriteRegistry("showforecast", this.showforecast);
            this.registry.WriteRegistry("showstatus", this.showstatus);
            this.registry.WriteRegistry("position", this.position);
            this.registry.WriteRegistry("state", this.active);
        }

        /// <summary>
        /// Read widget settings from registry
        /// </summary>
        protected override void ReadRegistry()
        {
            // read all the registry values
            this.zip = this.registry.ReadRegistryString("zip", this.zip);

            // read common registry entries
            this.frequency = this.registry.ReadRegistryInteger("frequency", this.frequency);
            this.showcity = this.registry.ReadRegistryBoolean("showcity", this.showcity);
            this.showzip = this.registry.ReadRegistryBoolean("showzip", this.showzip);
            this.showlarge = this.registry.ReadRegistryBoolean("showlarge", this.showlarge);
            this.showlatlon = this.registry.ReadRegistryBoolean("showlatlon", this.showlatlon);
            this.showforecast = this.registry.ReadRegistryBoolean("showforecast", this.showforecast);
            this.showstatus = this.registry.ReadRegistryBoolean("showstatus", this.showstatus);

            this.position = this.registry.ReadRegistryInteger("position", this.position);
            // The active state is read back from the "state" key that WriteRegistry writes.
            this.active = this.registry.ReadRegistryString("state", this.active);
        }
        #endregion

        #region Widget Update Handling
        /// <summary>
        /// Since these widgets use timers, the timer may get stopped by the OS during
        /// a resume from suspend.  As a result, regularly check to see if nextupdate
        /// is in the past - if it is, go ahead and update
        /// </summary>
        public override void CheckMissedEvent()
        {
            if (Utilities.debuglevel > 2)
            {
                Utilities.console.AppendLine(this.debugconsoleid, "CheckMissedEvent");
            }

            // Compare against the scheduled time with three minutes of slack, so an update that is
            // merely running late is not forced; only one missed by more than that triggers
            // UpdateWidget here.
            if (this.nextupdate < DateTime.Now - TimeSpan.FromMinutes(3.0))
            {
                if (Utilities.debuglevel > 1)
                {
                    Utilities.console.AppendLine(this.debugconsoleid, "------------------------------------------");
                    Utilities.console.AppendLine(this.debugconsoleid, "Force Missed Update");
                }
                this.UpdateWidget();
            }
        }

        #endregion

        #region WPF Presentation and Update
        /// <summary>
        /// Handle WPF Presentation
        /// </summary>
        protected override void InitializeWPF()
        {
            // load the user control into memory....
            this.wpf = new WeatherWPF();
            this.wpfcontrol = this.wpf;
            this.statuswpf.WidgetUserControl = this.wpfcontrol;

            // add widget control to flyout
            this.statuswpf.Header = name + " Log";
            this.statuswpf.FlyOutHeight = 150;
            this.statuswpf.FlyOutWidth = 250;

            // setup event handlers
            this.statuswpf.OnFlyOutCompleted += OnFlyOutCompleted;
            // The event hookups are guarded by the null check, but the lines that fill in the data
            // below use wpf without a check.
            if (this.wpf != null)
            {
                this.wpf.OnApply += OnApply;

                this.wpf.OnFlyOutWPF += OnFlyOut;

                this.wpf.OnShowCityChecked += OnShowCityChecked;
                this.wpf.OnShowCityUnchecked += OnShowCityUnchecked;
                this.wpf.OnShowZipChecked += OnShowZipChecked;
                this.wpf.OnShowZipUnchecked += OnShowZipUnchecked;
                this.wpf.OnShowLargeChecked += OnShowLargeChecked;
                this.wpf.OnShowLargeUnchecked += OnShowLargeUnchecked;
                this.wpf.OnShowLatLonChecked += OnShowLatLonChecked;
                this.wpf.OnShowLatLonUnchecked += OnShowLatLonUnchecked;
                this.wpf.OnShowForecastChecked += OnShowForecastChecked;
                this.wpf.OnShowForecastUnchecked += OnShowForecastUnchecked;
                this.wpf.OnShowStatusChecked += OnShowStatusChecked;
                this.wpf.OnShowStatusUnchecked += OnShowStatusUnchecked;
                this.wpf.OnMoveUp += this.MoveUp;
            }

            // fill in the data
            this.wpf.Title = this.title;
            // The control shows minutes, so 300 seconds displays as 5.
            this.wpf.Frequency = this.frequency / 60;
            // City shows the zip code until the first successful weather response supplies the
            // city name.
            this.wpf.City = this.wpf.Zip = this.zip;
            this.wpf.Lat = "---";
            this.wpf.Lon = "---";
            this.wpf.STemp = "---";
            this.wpf.LTemp = "---";
            this.wpf.HeatIndex = "---";
            this.wpf.Status = "Initializing...";

            // and the status - this is initial value
            this.AppendLineToLog("WPF Initialized...");
        }

        /// <summary>
        /// Update the widget's WPF display
        /// This handles displaying properties of the weather widget
        /// </summary>
        private void UpdateWPF()
        {
            // this handles updating the display - we never update the wpf class directly
            // from the background worker - that would fail since the background worker
            // is in another thread. As a result, we do it here! We don't use dispatcher
            // because these calls happen on the desktop thread
            try
            {
                // this changes if we changed zip codes
                this.wpf.ShowCity = this.showcity;
                this.wpf.ShowLarge = this.showlarge;
                this.wpf.ShowLatLon = this.showlatlon;
                this.wpf.ShowZip = this.showzip;
                this.wpf.ShowStatus = this.showstatus;
                this.wpf.ShowForecast = this.showforecast;

                // UpdateWPF also runs after failed updates, so this time marks the last attempt,
                // not the last success.
                this.wpf.Time = "Last Update: " + DateTime.Now.ToLongTimeString();
            }
            catch (Exception ex)
            {
                this.wpf.Status = "WPF Update Error";
                this.AppendLineToLog("Error During UpdateWPF [" + ex.Message + "]");
            }
        }
        #endregion

        #region Update Events
        /// <summary>
        /// This is the main worker routine for an update
        /// it starts the chain by submitting an update request
        /// </summary>
        protected override void UpdateWidget()
        {   
            String s = DateTime.Now.ToLongTimeString();
            try
            {
                // isupdating is set below and cleared only in CloseOutUpdate. Every path of the
                // lookup, weather and forecast chain must end in CloseOutUpdate, or all later
                // updates are refused here.
                if (this.isupdating)
                {
                    this.AppendLineToLog("[" + s + "] --- Weather Update Pending");
                    return;
                }

                // Status is written to both the field and the control; the field keeps a copy that
                // does not depend on the display.
                this.wpf.Status = this.status = "Weather Update Started";
                this.wpf.Time = "Update Attempt: " + s;

                // The flyout log holds only the current update, so it is cleared at the start of
                // each attempt.
                this.ClearLog();
                this.AppendLineToLog("[" + s + "] --- Update Started ---");
                // Marks that the widget has been updated at least once, whatever the outcome of
                // this attempt.
                this.isfirstupdate = false;

                this.isupdating = true;
               
                // A failed update shortens the interval to the retry interval. The next attempt
                // restores the normal frequency saved in oldfrequency before it starts, so a
                // success goes back to the regular schedule.
                if (this.failedrequest)
                    this.ResetFrequency(this.oldfrequency);
                this.failedrequest = false;

                // latlon or not???
                if (this.getlatlon)
                    this.SubmitLatLonRequest();
                else
                    this.SubmitCurrentWeatherRequest();

                // Keeps the base timer from restarting while requests are still in flight.
                // CloseOutUpdate clears this flag and restarts the timer itself.
                this.donotstarttimer = true;
            }
            catch (Exception ex)
            {
                this.status = "Weather Update Failure";
                this.AppendLineToLog("[" + s + "] Weather Update Failure [" + ex.Message + "]");
            }
        }

        /// <summary>
        /// fires when update is done
        /// after all succeed (or fail!) dowork or succeed event handler  calls
        /// this code
        /// </summary>
        private void CloseOutUpdate()
        {
            // This is the single exit point of an update. It refreshes the display, picks the next
            // interval, releases isupdating and restarts the timer.
            this.UpdateWPF();

            int f;
            f = this.frequency;
            if (this.failedrequest)
            {
                // After any failed request, retry after repeatrequestfrequency seconds instead of
                // the normal frequency. For example, a 300 second schedule becomes a 60 second
                // retry.
                f = this.repeatrequestfrequency;
                this.wpf.Status = "Failed Update Retrying";
            }

            // f is in seconds. With f = 300 and the current time 10:00:00, the next update is due
            // at 10:05:00.
            this.nextupdate = DateTime.Now + new TimeSpan(0, 0, f);

            // Integer division, so the logged minutes are whole: 300 gives 5 and 60 gives 1.
            double freq = f / 60;

            String s2 = this.wpf.NextTime = "Next Update: " + this.nextupdate.ToLongTimeString();
            String s3 = "Frequency :  " + f.ToString() + " (sec) or " + freq.ToString() + " (min)";
            String s4 = DateTime.Now.ToLongTimeString();

            this.AppendLineToLog("[" + s4 + "] --- Update Complete ---");
            this.AppendLineToLog(s2);
            this.AppendLineToLog(s3);
            this.isupdating = false;
            this.donotstarttimer = false;
            // Save the normal frequency before switching the timer to f. UpdateWidget uses it to
            // undo a retry interval on the next attempt.
            this.oldfrequency = this.frequency;
            if (this.timer != null) { this.timer.Set(f); }
            this.Start(); // restart timer
        }

        /// <summary>
        /// Called from the update request - submits the UDP LatLon Request 
        /// </summary>
        private void SubmitLatLonRequest()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Submitting LatLon Request");

            // Reachability check before the worker starts. If the server cannot be reached, the
            // update closes out without setting failedrequest, so it runs again on the normal
            // schedule rather than the retry interval.
            Boolean ret = Utilities.networkinfo.SubmitTcpUpdateRequestDNS("graphical.weather.gov", 80);
            if (ret)
            {
                // The worker keeps the zip it was given, and the failure and success handlers read
                // it back from the worker.
                this.latlonworker.ZipCode = this.zip;
                this.latlonworker.RunWorkerAsync();
            }
            else
            {
                this.AppendLineToLog("[" + s + "] LatLon Server Unavailable");
                this.CloseOutUpdate(); // we are all done with this update
            }
        }

        /// <summary>
        /// LatLon background worker request has been submitted, but not handled by the service
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void LatLonRequestSubmitted(object sender, EventArgs e)
        {
            this.wpf.Status = "LatLon Request Submitted";
        }

        /// <summary>
        /// LatLon background worker request has FAILED...
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void LatLonRequestFailed(object sender, EventArgs e)
        {
            // Worker events can arrive off the UI thread. They are posted to the dispatcher
            // captured in the constructor, so the constructor must run on the thread that owns the
            // WPF control.
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.LatLonRequestFailed();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void LatLonRequestFailed()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] LatLon Request Failed");

            this.wpf.Lat = "-----";
            this.wpf.Lon = "-----";
            this.wpf.Zip = this.latlonworker.ZipCode;
            this.wpf.Status = "LatLon Request Failed";

            // Marks the update as failed so CloseOutUpdate schedules a quick retry. getlatlon
            // stays true, so the retry repeats the lookup.
            this.failedrequest = true;

            this.CloseOutUpdate(); // we are all done with this update
        }

        /// <summary>
        /// LatLon background worker request has succeeded
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void LatLonRequestSucceeded(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.LatLonRequestSucceeded();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void LatLonRequestSucceeded()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] LatLon Request Succeeded");
            this.wpf.Status = "LatLon Request Succeeded";

            this.wpf.Lat = this.latlonworker.Lat;
            this.wpf.Lon = this.latlonworker.Lon;
            this.wpf.Zip = this.latlonworker.ZipCode;

            // The coordinates are now cached in latlonworker. Later updates skip the lookup until
            // OnApply sees a new zip code and sets this back to true.
            this.getlatlon = false; // dont do this everytime
            // The weather request continues the same update, so isupdating stays set until the
            // weather and forecast steps close it out.
            this.SubmitCurrentWeatherRequest();
        }

        /// <summary>
        /// Called from the LatLon Succeeded event handler when all is complete
        /// </summary>
        private void SubmitCurrentWeatherRequest()
        {
            // use tcp now!! 3/29
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Submitting Weather Request");

            String site = "forecast.weather.gov";
            Boolean ret = Utilities.networkinfo.SubmitTcpUpdateRequestDNS(site, 80);
            if (ret)
            {
                this.weatherworker.WeatherSite = site;
                // Coordinates always come from the lat/lon worker, including on updates that
                // skipped the lookup and reuse the last successful result.
                this.weatherworker.Lat = this.latlonworker.Lat;
                this.weatherworker.Lon = this.latlonworker.Lon;
                this.weatherworker.RunWorkerAsync();
            }
            else
            {
                this.AppendLineToLog("[" + s + "] WWeather Server Unavailable");
                this.CloseOutUpdate(); // we are all done with this update
            }
        }

        /// <summary>
        /// called when weather request has been submitted (still processing)
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void CurrentWeatherRequestSubmitted(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() => 
            {
                this.CurrentWeatherRequestSubmitted();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void CurrentWeatherRequestSubmitted()
        {
            this.wpf.Status = "Weather Request Submitted";
        }

        /// <summary>
        /// called when weather request has failed
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void CurrentWeatherRequestFailed(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.CurrentWeatherRequestFailed();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void CurrentWeatherRequestFailed()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Weather Request Failed");
            this.wpf.Status = "Weather Request Failed";

            this.failedrequest = true;

            this.CloseOutUpdate(); // we are all done with this update
        }

        /// <summary>
        /// called when weather request has succeeded - all done!
        /// handle from a worker thread - ugh!
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void CurrentWeatherRequestSucceeded(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.CurrentWeatherRequestSucceeded();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void CurrentWeatherRequestSucceeded()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Weather Request Succeeded");
            this.wpf.Status = "Weather Update Succeeded";
             
            // 0x00B0 is the degree sign, so a temperature reads like "72 °F". The small and large
            // displays show the same value.
            this.wpf.STemp = this.wpf.LTemp = this.weatherworker.Temperature + " " + (Char)0x00B0 + "F";
            this.wpf.Humidity = this.weatherworker.Humidity + " %";
            this.wpf.HeatIndex = this.weatherworker.HeatIndex + " " + (Char)0x00B0 + "F";
            this.wpf.DewPoint = this.weatherworker.DewPoint;
            this.wpf.City = this.weatherworker.City;

            // The forecast is fetched only while it is shown. Otherwise the update ends after the
            // current conditions.
            if (this.showforecast)
            {
                this.SubmitCurrentForecastRequest();
            }
            else
            {
                this.CloseOutUpdate(); // we are all done with this update
            }
        }

        /// <summary>
        /// Called from the CurrentWeatherRequestSucceeded - this continues the thread
        /// (from an "all is well" perspective)- if there is a failure - there is no recovery
        /// and we close the update
        /// </summary>
        private void SubmitCurrentForecastRequest()
        {
            // use tcp now!! 3/29
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Submitting Forecast Request");
            String site = "graphical.weather.gov";
            Boolean ret = Utilities.networkinfo.SubmitTcpUpdateRequestDNS(site, 80);
            if (ret)
            {
                this.forecastworker.ForecastSite = site;
                // The forecast uses the same cached coordinates as the current conditions request.
                this.forecastworker.Lat = this.latlonworker.Lat;
                this.forecastworker.Lon = this.latlonworker.Lon;
                this.forecastworker.RunWorkerAsync();
            }
            else
            {
                this.AppendLineToLog("[" + s + "] Forecast Server Unavailable");
                this.CloseOutUpdate(); // we are all done with this update
            }
        }

        /// <summary>
        /// called when weather request has been submitted (still processing)
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void CurrentForecastRequestSubmitted(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.CurrentForecastRequestSubmitted();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void CurrentForecastRequestSubmitted()
        {
            this.wpf.Status = "Forecast Request Submitted";
        }

        /// <summary>
        /// called when weather request has failed
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void CurrentForecastRequestFailed(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.CurrentForecastRequestFailed();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void CurrentForecastRequestFailed()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Forecast Request Failed");
            this.wpf.Status = "Forecast Request Failed";

            // A forecast failure marks the whole update as failed, even though the current
            // conditions were already shown.
            this.failedrequest = true;

            this.CloseOutUpdate(); // we are all done with this update
        }

        /// <summary>
        /// called when weather request has succeeded - all done!
        /// handle from a worker thread - ugh!
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        private void CurrentForecastRequestSucceeded(object sender, EventArgs e)
        {
            this.dispatcher.BeginInvoke(new Action(() =>
            {
                this.CurrentForecastRequestSucceeded();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }
        private void CurrentForecastRequestSucceeded()
        {
            String s = DateTime.Now.ToLongTimeString();
            this.AppendLineToLog("[" + s + "] Forecast Request Succeeded");
            this.wpf.Status = "Forecast Update Succeeded";

            // The forecast display is updated first, then CloseOutUpdate runs, so the log and
            // status reflect the finished update.
            this.UpdateForecastWPF(); // display
            this.CloseOutUpdate(); // we are all done with this update
        }

        /// <summary>
        /// If show forecast is checked - call this to update the forecast items
        /// </summary>
        private void UpdateForecastWPF()
        {
            // At least five values are needed to fill the five days. With fewer, the previous
            // highs are left on screen unchanged.
            if (this.forecastworker.maxtemps.Count > 4)
            {
                // When the forecast does not start today, the first slot shows "---" and each
                // value moves one day later; only four values are then used. Only the day of the
                // month is compared, not the full date.
                if (this.forecastworker.ForecastStartDay == DateTime.Now.Date.Day)
                {
                    this.wpf.SetHigh((String)this.forecastworker.maxtemps[0],
                                     (String)this.forecastworker.maxtemps[1],
                                     (String)this.forecastworker.maxtemps[2],
                                     (String)this.forecastworker.maxtemps[3],
                                     (String)this.forecastworker.maxtemps[4]);
                }
                else
                {
                    this.wpf.SetHigh("---",
                                     (String)this.forecastworker.maxtemps[0],
                                     (String)this.forecastworker.maxtemps[1],
                                     (String)this.forecastworker.maxtemps[2],
                                     (String)this.forecastworker.maxtemps[3]);
                }
            }
            // The lows follow the same five-value rule and day shift as the highs.
            if (this.forecastworker.mintemps.Count > 4)
            {
                if (this.forecastworker.ForecastStartDay == DateTime.Now.Date.Day)
                {
                    this.wpf.SetLow((String)this.forecastworker.mintemps[0],
                                    (String)this.forecastworker.mintemps[1],
                                    (String)this.forecastworker.mintemps[2],
                                    (String)this.forecastworker.mintemps[3],
                                    (String)this.forecastworker.mintemps[4]);
                }
                else
                {
                    this.wpf.SetLow("---",
                                    (String)this.forecastworker.mintemps[0],
                                    (String)this.forecastworker.mintemps[1],
                                    (String)this.forecastworker.mintemps[2],
                                    (String)this.forecastworker.mintemps[3]);                    
                }
            }
        }
        #endregion

        #region User Control Event Handlers
        /// <summary>
        /// User has clicked the "Show City" checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowCityChecked(Object sender, EventArgs e)
        {
            this.showcity = true;
            this.wpf.ShowCity = true;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked to uncheck "Show City"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowCityUnchecked(Object sender, EventArgs e)
        {
            this.showcity = false;
            this.wpf.ShowCity = false;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked the "Show Zip" checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowZipChecked(Object sender, EventArgs e)
        {
            this.showzip = true;
            this.wpf.ShowZip = true;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked to uncheck "Show Zip"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowZipUnchecked(Object sender, EventArgs e)
        {
            this.showzip = false;
            this.wpf.ShowZip = false;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked the "Show Large" checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowLargeChecked(Object sender, EventArgs e)
        {
            this.showlarge = true;
            this.wpf.ShowLarge = true;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked to uncheck "Show Large"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowLargeUnchecked(Object sender, EventArgs e)
        {
            this.showlarge = false;
            this.wpf.ShowLarge = false;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked the "Show LatLon" checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowLatLonChecked(Object sender, EventArgs e)
        {
            this.showlatlon = true;
            this.wpf.ShowLatLon = true;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked to uncheck "Show LatLon"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowLatLonUnchecked(Object sender, EventArgs e)
        {
            this.showlatlon = false;
            this.wpf.ShowLatLon = false;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked the "Show Status" checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowStatusChecked(Object sender, EventArgs e)
        {
            this.showstatus = true;
            this.wpf.ShowStatus = true;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked to uncheck "Show Status"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowStatusUnchecked(Object sender, EventArgs e)
        {
            this.showstatus = false;
            this.wpf.ShowStatus = false;
            this.WriteRegistry();
        }

        /// <summary>
        /// User has clicked the "Show Forecast" checkbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowForecastChecked(Object sender, EventArgs e)
        {
            this.showforecast = true;
            this.wpf.ShowForecast = true;
            this.WriteRegistry();
            // Turning the forecast on forces an update so the forecast is fetched right away.
            // Turning it off only hides it and leaves the next update to skip the request.
            this.UpdateWidget();
        }

        /// <summary>
        /// User has clicked to uncheck "Show Forecast"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnShowForecastUnchecked(Object sender, EventArgs e)
        {
            this.showforecast = false;
            this.wpf.ShowForecast = false;
            this.WriteRegistry();
        }

        /// <summary>
        /// Event handler for the Apply button from the user control
        /// </summary>
        /// <param widget name="sender"></param>
        /// <param widget name="e"></param>
        public void OnApply(Object sender, EventArgs e)
        {
            Utilities.console.AppendLine(this.debugconsoleid, "------------------------------------------");
            Boolean ret = false;
            String result = "";

            // Flips the control back from its settings side before the changes are applied.
            this.wpf.ShowSettings = false;  // shut off WPF flipper

            // check to see if zip code changed
            if (this.zip != this.wpf.Zip)
            {
                this.oldzip = this.zip;
                this.zip = this.wpf.Zip;
                // Without this, the new zip code would be shown but weather would still be fetched
                // for the old coordinates.
                this.getlatlon = true; // do not do it without this!
                ret = true;
                result = "Weather Widget:  Apply Changes - ZipCode [" + this.oldzip.ToString() + " -> " + this.zip.ToString() + "]";
                Utilities.console.AppendLine(this.debugconsoleid, result);

            }

            // save for result - do this before changing frequency to minutes
            int oldfreq = this.frequency / 60;
            int newfreq = this.wpf.Frequency;

            // check to see if frequency changed? convert from secs to mins!
            int f = this.wpf.Frequency * 60;
            if (f != this.frequency)
            {
                // zzz.. lower to nothing..
                if (f < 60)
                {
                    this.wpf.Frequency = 1;             // set back in user, in minutes
                    f = 60;
                }
                // Restarts the timer with the new interval in seconds.
                this.ResetFrequency(f);                     // kill anything going on..
                this.oldfrequency = f;                      // so a pending retry does not put the old one back
                ret = true;
                result = "Weather Widget:  Apply Changes - Frequency [" + oldfreq.ToString() + " -> " + newfreq.ToString() + "]";
                Utilities.console.AppendLine(this.debugconsoleid, result);
            }

            // Settings are saved even when nothing changed.
            this.WriteRegistry();

            // updatewidget would do this anyway but let's not waste time - zip changing requires this!
            if (ret) this.UpdateWidget();
        }
        #endregion

        /// <summary>
        /// handles updating display on a widget that has changed 
        /// </summary>
        public override void UpdateDisplay()
        {
            base.UpdateDisplay();

            // bad design here... this used to handle showupdatechanged
            // this updates the wpf showuparrow when showuparrow has changed
            // but widget is not updating! Who should own this data????
            if (this.showarrowchanged) this.wpf.ShowUpArrow = this.showarrow;

            // Reset after each display pass so the arrow is copied to the control only once per
            // change.
            this.showarrowchanged = false;
        }
    }
}
