using System;
using System.Windows;

namespace melriza
{
    /// <summary>
    /// The sidebar: places itself with Screen, builds the tray and the widgets on
    /// StackPanel_MainWindows, and starts them.
    /// </summary>
    public partial class MainWindow : Window
    {
        private Screen screen;
        private Tray tray;
        private Widgets widgets;

        public MainWindow()
        {
            InitializeComponent();

            // 230 wide, so Global Settings' 220-wide panel fits.
            screen = new Screen(this, 230, 700);
            screen.Initialize();

            tray = new Tray("melriza");
            // ShowTray captures OnExit, so it is set first.
            tray.OnExit = OnExit;

            Utilities.console.InitializeConsole(tray);

            widgets = new Widgets(StackPanel_MainWindows);
            widgets.OnTaskBarChange += OnTaskBarChange;
            // Raises OnTaskBarChange once, which places the window.
            widgets.Initialize(tray);

            tray.ShowTray();
            widgets.Start();

            if (Utilities.showdebugconsole)
            {
                Utilities.console.ShowConsole();
            }
        }

        private void OnTaskBarChange(object sender, EventArgs e)
        {
            screen.TaskBarOnTop = widgets.TaskBarOnTop;
        }

        private void OnExit(object sender, EventArgs e)
        {
            // Disposing a widget stops its timer and closes its fly-out.
            widgets.Dispose();
            tray.CloseTray();
            Application.Current.Shutdown();
        }
    }
}
