/*
 * Edits a six-colour scheme for a window preview and reports whether the user applied or
 * cancelled. Colours are kept as name strings in three pairs (content, title header and settings
 * header, each with a body and a text colour). Each of the six combo boxes is filled from the same
 * list of names that BrushConverter accepts, and picking one stores the name and repaints the
 * preview. A host sets the colour properties, calls UpdateDisplay to select the matching items and
 * repaint, and later reads ApplyChanges and the colours when OnApply is raised.
 */
namespace melriza
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for GlobalWPF.xaml
    /// </summary>
    public partial class GlobalWPF : UserControl
    {
        /// <summary>
        /// Raised by both the Apply and Cancel buttons, with ApplyChanges set just before the call
        /// so a handler can tell which one fired.
        /// </summary>
        public EventHandler OnApply;
        /// <summary>
        /// These four are forwarded from the show checkbox handlers with the checkbox as sender,
        /// and nothing is raised while a field is null.
        /// </summary>
        public EventHandler OnShowAAAChecked;
        public EventHandler OnShowAAAUnchecked;
        public EventHandler OnShowBBBChecked;
        public EventHandler OnShowBBBUnchecked;

        /// <summary>
        /// Default preview colours: Black text on Orange content, White on Black for the title
        /// header and White on Gray for the settings header. A null name means that area is skipped
        /// when repainting.
        /// </summary>
        private string ctext = "Black";
        private string cbody = "Orange";
        private string ttext = "White";
        private string tbody = "Black";
        private string stext = "White";
        private string sbody = "Gray";
        private string[] colorlist;
        private bool taskbar = false;
        private bool applychanges = false;

        /// <summary>
        /// FillColorPicker must run first, because InitializeColorPicker matches the stored names
        /// against the combo box items and would select nothing in empty lists.
        /// </summary>
        public GlobalWPF()
        {
            InitializeComponent();
            FillColorPicker();
            UpdateDisplay();
        }

        public string Title
        {
            set 
            {
                Label_Name.Content = value; 
            }
        }
        /// <summary>
        /// The colour setters only store the name, and nothing repaints until UpdateDisplay or
        /// UpdateWPFDisplay is called.
        /// </summary>
        public string CText
        {
            set 
            {
                ctext = value;
            }
            get
            {
                return (ctext);
            }
        }
        public string CBody
        {
            set 
            {
                cbody = value;
            }
            get
            {
                return (cbody);
            }
        }
        public string TText
        {
            set 
            {
                ttext = value;
            }
            get
            {
                return (ttext);
            }
        }
        public string TBody
        {
            set 
            {
                tbody = value;
            }
            get
            {
                return (tbody);
            }
        }
        public string SText
        {
            set 
            {
                stext = value;
            }
            get
            {
                return (stext);
            }
        }
        public string SBody
        {
            set 
            {
                sbody = value;
            }
            get
            {
                return (sbody);
            }
        }
        /// <summary>
        /// Backed by the checkbox itself rather than a field, so reading it throws
        /// InvalidOperationException whenever IsChecked is null.
        /// </summary>
        public bool TaskBar
        {
            get 
            {
                return (CheckBox_TaskBar.IsChecked.Value);
            }
            set 
            {
                CheckBox_TaskBar.IsChecked = value;
            }
        }
        public bool ApplyChanges
        {
            get
            {
                return (applychanges);
            }
            set 
            {
                applychanges = value;
            }
        }
        /// <summary>
        /// Call after setting colours from outside. For example, after CBody = "Red", the Red item
        /// is selected in ComboBox_CBody if it is listed, and Canvas_Content is painted red.
        /// </summary>
        public void UpdateDisplay()
        {
            InitializeColorPicker();
            UpdateWPFDisplay();
        }
        /// <summary>
        /// Each area is painted from its own field, and a null field leaves that area's current
        /// brush. ConvertFromString throws FormatException for a name it cannot parse, and nothing
        /// here catches it.
        /// </summary>
        public void UpdateWPFDisplay()
        {
            Brush brush = null;

            if (tbody != null)
            {
                brush = (Brush)new BrushConverter().ConvertFromString(tbody);
                Canvas_TitleHeader.Background = brush;
            }
            if (ttext != null)
            {
                brush = (Brush)new BrushConverter().ConvertFromString(ttext);
                Label_TitleHeader.Foreground = brush;
            }
            if (cbody != null)
            {
                brush = (Brush)new BrushConverter().ConvertFromString(cbody);
                Canvas_Content.Background = brush;
            }
            if (ctext != null)
            {
                brush = (Brush)new BrushConverter().ConvertFromString(ctext);
                Label_SampleSetting.Foreground = brush;
                Label_SampleContent.Foreground = brush;
            }
            if (sbody != null)
            {
                brush = (Brush)new BrushConverter().ConvertFromString(sbody);
                Canvas_SettingsHeader.Background = brush;
            }
            if (stext != null)
            {
                brush = (Brush)new BrushConverter().ConvertFromString(stext);
                Label_SettingsHeader.Foreground = brush;
            }
        }
        /// <summary>
        /// Uses ComboBox_CBody's items as the reference list, which works because FillColorPicker
        /// adds the same names to all six boxes. Matching is an exact, case-sensitive compare, so
        /// "orange" does not select "Orange", and an unlisted name leaves that box unchanged.
        /// </summary>
        private void InitializeColorPicker()
        {
            foreach (string color in ComboBox_CBody.Items) 
            {
                if (color == cbody)
                {
                    ComboBox_CBody.SelectedItem = color;
                }
                if (color == tbody)
                {
                    ComboBox_TBody.SelectedItem = color;
                }
                if (color == sbody)
                {
                    ComboBox_SBody.SelectedItem = color;
                }
                if (color == ctext)
                {
                    ComboBox_CText.SelectedItem = color;
                }
                if (color == ttext)
                {
                    ComboBox_TText.SelectedItem = color;
                }
                if (color == stext)
                {
                    ComboBox_SText.SelectedItem = color;
                }
            }
        }
        /// <summary>
        /// A name is listed only if BrushConverter turns it into a non-null brush, and names that
        /// throw are dropped by the empty catch. Any name picked from these boxes can therefore be
        /// painted by UpdateWPFDisplay.
        /// </summary>
        private void FillColorPicker()
        {
            colorlist = Utilities.GetColorNames();

            foreach (string clr in colorlist)
            {
                try
                {
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFromString(clr);
                    if (brush != null)
                    {
                        ComboBox_CBody.Items.Add(clr);
                        ComboBox_CText.Items.Add(clr);
                        ComboBox_TBody.Items.Add(clr);
                        ComboBox_TText.Items.Add(clr);
                        ComboBox_SBody.Items.Add(clr);
                        ComboBox_SText.Items.Add(clr);
                    }
                }
                catch { }
            }
        }
        private void CheckBox_ShowAAA_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowAAAChecked != null)
            {
                OnShowAAAChecked(sender, e);
            }
        }

        private void CheckBox_ShowAAA_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowAAAUnchecked != null)
            {
                OnShowAAAUnchecked(sender, e);
            }
        }

        private void CheckBox_ShowBBB_Checked(object sender, RoutedEventArgs e)
        {
            if (OnShowBBBChecked != null)
            {
                OnShowBBBChecked(sender, e);
            }
        }

        private void CheckBox_ShowBBB_Unchecked(object sender, RoutedEventArgs e)
        {
            if (OnShowBBBUnchecked != null)
            {
                OnShowBBBUnchecked(sender, e);
            }
        }

        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            applychanges = true;
            if (OnApply != null)
            {
                OnApply(sender, e);
            }
        }

        /// <summary>
        /// Colours picked before Cancel stay in the fields and on the preview, because this control
        /// keeps no earlier values to restore.
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            applychanges = false;
            if (OnApply != null)
            {
                OnApply(sender, e);
            }
        }

        /// <summary>
        /// When the selection is cleared, SelectedItem is null, so CBody becomes null and
        /// Canvas_Content keeps its last brush. The other five handlers follow the same pattern for
        /// their own area.
        /// </summary>
        private void ComboBox_CBody_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CBody = (string)ComboBox_CBody.SelectedItem;
            UpdateWPFDisplay();
        }

        private void ComboBox_TBody_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TBody = (string)ComboBox_TBody.SelectedItem;
            UpdateWPFDisplay();
        }

        private void ComboBox_SBody_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SBody = (string)ComboBox_SBody.SelectedItem;
            UpdateWPFDisplay();
        }

        private void ComboBox_CText_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CText = (string)ComboBox_CText.SelectedItem;
            UpdateWPFDisplay();
        }

        private void ComboBox_TText_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TText = (string)ComboBox_TText.SelectedItem;
            UpdateWPFDisplay();
        }

        private void ComboBox_SText_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SText = (string)ComboBox_SText.SelectedItem;
            UpdateWPFDisplay();
        }

        private void CheckBox_TaskBar_UnChecked(object sender, RoutedEventArgs e)
        {
          
        }

        private void CheckBox_TaskBar_Checked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
