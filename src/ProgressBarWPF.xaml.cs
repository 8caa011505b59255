/*
 * Draws a progress bar as a WPF user control. Setting Value clamps it to the range 0 to 1 and then
 * calls Update. Update stretches the front canvas to that fraction of its width and shows the
 * value in the overlay, formatted with Text. The brush and font setters write straight to the
 * named XAML elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace melriza
{
    /// <summary>
    /// Interaction logic for ProgressBarWPF.xaml
    /// </summary>
    public partial class ProgressBarWPF : UserControl
    {
        double min;
        double max = 1;
        double position = 0.5;
        string text = "0%";

        public ProgressBarWPF()
        {

            InitializeComponent();


        }

        public double Value
        {
            get
            {
                return position;
            }
            set
            {
                // Out-of-range input is pulled to the nearest bound, so 1.4 becomes 1 and -0.2
                // becomes 0.
                if (value > max) value = max;
                if (value < min) value = min;
                position = value;
                Update();
            }
        }

        public int OverlayFontSize
        {
            set { WidgetOverlay.FontSize = value; }
        }

        public SolidColorBrush BarBackground
        {
            set { BackCanvas.Background = value; }
        }

        public System.Windows.Media.Brush BarForeground
        {
            set { FrontCanvas.Background = value; }
        }

        public System.Windows.Media.Brush OverlayFontColor
        {
            set { WidgetOverlay.Foreground = value; }
        }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                Update();
            }
        }

        public void Update()
        {
            // The fraction is used directly as the horizontal scale, so 0.5 draws half the bar.
            FrontCanvas_ScaleTransform.ScaleX = position;
            // Text is a numeric format string: "0%" turns 0.5 into "50%".
            WidgetOverlay.Content = position.ToString(text);
        }

    }
}
