/*
 * Docks the main window to the right edge of the primary screen and reapplies the layout whenever
 * a size, border or flag property is set or the display settings change. UpdateAppSize derives
 * every coordinate from the cached screen width and height, so UpdateScreenSize must run first;
 * Initialize does both and hooks the display-change event. Example: screen width 1920, app width
 * 130 and right border 5 give Left 1785.
 */
using System;
using System.Windows;
using Microsoft.Win32;  

namespace melriza
{
    class Screen
    {
        #region properties

        public bool TaskBarOnTop
        { set { taskbarontop = value; Update(); } }

        public double AppWidth
        { 
            set 
            {  
                // Until UpdateScreenSize runs the cached width is 0, so a setter called before
                // Initialize puts Left at minus appwidth minus rightbordersize, for example -135
                // with the defaults.
                appwidth = value; 
                UpdateAppSize(); 
            } 

            get
            { return appwidth; }
        }

        public double AppHeight
        {
            set { appheight = value; UpdateAppSize(); }
            get { return appheight; }
        }

        public double TopBorderSize
        { 
            set { topbordersize = value; UpdateAppSize(); }
            get { return topbordersize; }
        }

        public double BotBorderSize
        {
            set { botbordersize = value; UpdateAppSize(); }
            get { return botbordersize; }
        }

        public double RightBorderSize
        {
            set { rightbordersize = value; UpdateAppSize(); }
            get { return rightbordersize; }
        }

        public bool FillHeight
        {
            set { fillheight = value; UpdateAppSize(); }
            get { return fillheight; }
        }

        public bool EnableTest
        {
            set { enabletest = value; }
            get { return enabletest; }
        }
        #endregion

        #region variables
        MainWindow mainwindow;
        bool taskbarontop;
        double screenwidth;
        double screenheight;

        double topbordersize = 5;
        double botbordersize = 35; 
        double rightbordersize = 5;
        double appwidth = 130;
        double appheight = 700;
        bool fillheight = true;

        bool enabletest = false;
        #endregion variables
        
        #region ctor
        public Screen(MainWindow w)
        {
            mainwindow = w;
        }

        public Screen(MainWindow w, double width, double height)
        {
            appwidth = width;
            appheight = height;
            mainwindow = w;
        }

        public void Initialize()
        {
            UpdateScreenSize();
            UpdateAppSize();

            // On display changes the screen size is refreshed and the window placed again.
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        void SystemEvents_DisplaySettingsChanged(object sender, System.EventArgs e) 
        {
            UpdateScreenSize(); 
            UpdateAppSize();
        }

        public void UpdateScreenSize()
        {
            screenwidth = SystemParameters.FullPrimaryScreenWidth;
            screenheight = SystemParameters.FullPrimaryScreenHeight;
        }

        public void UpdateAppSize()
        {
            mainwindow.Width = appwidth;

            if (taskbarontop)
            {
                // With the taskbar on top the window starts 30 below the top border, for example
                // Top 35 with the default border of 5.
                mainwindow.Top = topbordersize + 30;
            }
            else
            {
                mainwindow.Top = topbordersize;
            }

            mainwindow.Left = screenwidth - appwidth - rightbordersize;

            if (fillheight)
            {
                // Filling height spans from the top border to the bottom border: a screen height
                // of 1040 with borders 5 and 35 gives 1000; otherwise appheight is used.
                mainwindow.Height = screenheight - topbordersize - botbordersize;
            }
            else
            {
                mainwindow.Height = appheight;
            }
        }

        public void UpdateTestArea()
        {
            // The clock text is read at each call, so it refreshes only when Update or this method
            // runs.
            if (enabletest)
            {
                mainwindow.Label_Test.Visibility = System.Windows.Visibility.Visible;
                mainwindow.Label_Test.Content = Utilities.systeminfo.MilitaryTime;
            }
            else
            {
                mainwindow.Label_Test.Visibility = System.Windows.Visibility.Hidden;
                mainwindow.StackPanel_MainWindows.Background = null; 
            }
        }

        public void Update()
        {
            UpdateTestArea(); 
            UpdateScreenSize();
            UpdateAppSize();
        }
        #endregion
    }
}
