/*
 * Shows a log window that slides out beside a widget control and back in, changing direction with
 * each Fly call. flydirection picks the next move, and flystatus blocks new moves while one runs.
 * The completion handlers reset both, and the fly-in handler hides the window. Text set through
 * Log, Append or AppendLine is trimmed to the last maxlines lines. WidgetUserControl must be set
 * before the first fly-out, because FlyOut positions the window from it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace melriza
{
    /// <summary>
    /// Interaction logic for FlyOutStatusWPF.xaml
    /// </summary>
    public partial class FlyOutStatusWPF : System.Windows.Window
    {
        public enum FlyStatus { Out, Flying, In}

        enum FlyDirection { Flyin, Flyout}
        FlyDirection flydirection = FlyDirection.Flyout;
        FlyStatus flystatus = FlyStatus.In;
        UserControl control = null;
        public EventHandler OnFlyOutCompleted = null;
        public EventHandler OnFlyInCompleted = null;
        int maxlines = 15;

        public FlyStatus Status { get { return flystatus; } }
        public double NewX
        {
            set { Left = value; }
        }
        double width = 250;
        double height = 90;
        public UserControl WidgetUserControl { set { control = value; } }
        public string Header { set { labelHeader.Content = value; } }
       
        public string Log
        {
            get { return tbContent.Text; }
            set
            {
                tbContent.Text = value;
                ClipContentToMaxLines();
            }
        }
        public double FlyOutHeight
        {
            set { Height = height = value;  }
        }
        public double FlyOutWidth
        {
            set {  Width = width = value;  }
        }
        public int MaxLines
        {
            // Clamped so that, for example, MaxLines = 1 stores 2.
            set { maxlines = value; 
                if (maxlines < 2)
                { maxlines = 2; } 
            }
        }
        public FlyOutStatusWPF()
        {
            InitializeComponent();
            Left = 1;
            Top = 1;
            Width = width;
            Height = height;
            tbContent.TextChanged += new System.Windows.Controls.TextChangedEventHandler(tbContent_TextChanged);
        }

        /// <summary>
        /// Keeps the newest text in view after every change, including each step of a clip rebuild.
        /// </summary>
        void tbContent_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            tbContent.ScrollToEnd();
        }
        /// <summary>
        /// Splitting on '\r' gives one token per line plus a last token after the last
        /// Environment.NewLine, empty unless a line is still unfinished. For example, 17 lines
        /// give 18 tokens; with maxlines 15, 2 are dropped and tokens 2..16 are kept with the last
        /// one, so 15 lines remain.
        /// </summary>
        void ClipContentToMaxLines()
        {
            string[] tokens = tbContent.Text.Split(new char[] { '\r' });

            int numlinestoremove = tokens.Length - 1 - maxlines;
            if ( numlinestoremove > 0)
            {
                // Each token after the first begins with the '\n' of a "\r\n" pair, which is
                // stripped before a new newline is appended.
                tbContent.Text = "";
                for (int i = numlinestoremove; i < tokens.Length-1; i++)
                {
                    tokens[i] = tokens[i].Replace("\r", "");
                    tokens[i] = tokens[i].Replace("\n", "");
                    tbContent.Text += tokens[i] + Environment.NewLine;
                }
                // The last token gets no newline, so an unfinished line left by Append stays open.
                tbContent.Text += tokens[tokens.Length - 1].Replace("\n", "");
            }
        }
        public void Stop()
        {
            Close();
        }
        void Fly(object sender, EventArgs e)
        {
            Fly();
        }
        public void Fly()
        {
            if (flystatus == FlyStatus.Flying)
            {
                return; // Do not allow fly while flying.
            }

            switch(flydirection)
            {
                default:
                    break;
                case FlyDirection.Flyin:
                    FlyIn();
                    break;
                case FlyDirection.Flyout:
                    FlyOut(); 
                    break;
            }
        }

        void FlyOut()
        {
            Storyboard storyboard = (Storyboard)Canvas_Left.Resources["flyoutStoryboard"];

            // Only the first child is set, and it must be a DoubleAnimation or the cast throws; it
            // runs from width down to 0, and FlyIn reverses the range.
            var doubleAnimation = (DoubleAnimation)storyboard.Children.ElementAt(0);
            doubleAnimation.From = width;
            doubleAnimation.To = 0;

            tbContent.Visibility = System.Windows.Visibility.Hidden;
            Label_Hide.Visibility = System.Windows.Visibility.Hidden;
            
            flystatus = FlyStatus.Flying;

            // The translate to itself yields (0,0), so this takes the control's screen top-left;
            // control X 800 with width 250 gives Left 548.
            Left = control.PointToScreen(this.TranslatePoint(new Point(0, 0), this)).X - width - 2;
            Top = control.PointToScreen(this.TranslatePoint(new Point(0, 0), this)).Y;

            this.Show();
            storyboard.Begin(this);
        }
        /// <summary>
        /// Until this clears Flying, every Fly call is ignored; it also sets the next move to fly
        /// in.
        /// </summary>
        void FlyOutComplete(object sender, EventArgs e)
        {
            flystatus = FlyStatus.Out;
            flydirection = FlyDirection.Flyin;
            if (OnFlyOutCompleted != null)
                OnFlyOutCompleted(this, null);
            tbContent.Visibility = System.Windows.Visibility.Visible;
            Label_Hide.Visibility = System.Windows.Visibility.Visible;
        }
        void FlyIn()
        {
            Storyboard storyboard = (Storyboard)Canvas_Left.Resources["flyinStoryboard"];

            var doubleAnimation = (DoubleAnimation)storyboard.Children.ElementAt(0);
            doubleAnimation.From = 0;
            doubleAnimation.To = width;

            tbContent.Visibility = System.Windows.Visibility.Hidden;
            Label_Hide.Visibility = System.Windows.Visibility.Hidden;

            flystatus = FlyStatus.Flying;

            this.Show();
            storyboard.Begin(this);
        }

        void FlyInComplete(object sender, EventArgs e)
        {
            flystatus = FlyStatus.In;
            flydirection = FlyDirection.Flyout;
            if (OnFlyInCompleted != null)
                OnFlyInCompleted(this, null);
            // Hidden rather than closed, since a closed window cannot be shown again.
            this.Hide();
        }

        /// <summary>
        /// No newline is added, so the text continues the current last line.
        /// </summary>
        public void Append(string text)
        {
            tbContent.Text += text;
            ClipContentToMaxLines();
        }
        public void AppendLine(string text)
        {
            tbContent.Text += text + Environment.NewLine;
            ClipContentToMaxLines();
        }

        private void Label_Hide_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (flystatus == FlyStatus.Flying)
                return;

            Fly();
        }
    }
}
