/*
 * A WPF user control for a note: a text area whose height can be set, plus a toggled settings area
 * with a height box and an Apply button. Two flags set from TextChanged track edits. heightchanged
 * makes Apply reparse, clamp and reapply the height, and noteschanged makes losing focus notify
 * the owner once per batch of edits. Owners subscribe through public delegate fields, and each is
 * invoked only when non-null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace melriza
{
    /// <summary>
    /// Interaction logic for PostItWPF.xaml
    /// </summary>
    public partial class PostItWPF : UserControl
    {
        /// <summary>
        /// Height of the note text area in device-independent units. It starts at 150, but the
        /// constructor does not push it to TextBox_Height or Canvas_PostItText.
        /// </summary>
        int height = 150;

        int frequency;
        public int Frequency
        {
            get { return frequency; }
            set { frequency = value; }
        }

        /// <summary>
        /// Set by TextBox_Height_TextChanged; it tells Button_Apply_Click that the height box must
        /// be reparsed.
        /// </summary>
        bool heightchanged = false;
        public int TextHeight
        {
            get { return height; }
            set
            {
                // No clamping here: TextHeight = 500 sizes the canvas to 500 until the next Apply,
                // which clamps it to 300. Writing TextBox_Height also raises TextChanged, which
                // sets heightchanged.
                height = value;
                UpdateHeightChanged();
            }
        }

        /// <summary>
        /// Set on every text change of TextBox_Info and cleared after each focus loss.
        /// </summary>
        bool noteschanged = false;
        /// <summary>
        /// Assigning Notes raises TextChanged, so a programmatic set also counts as a user edit. It
        /// is then reported on the next LostKeyboardFocus.
        /// </summary>
        public string Notes
        {
            get { return TextBox_Info.Text; }
            set { TextBox_Info.Text = value; }
        }
        public bool NotesChanged
        {
            get { return noteschanged; }
        }
        bool showsettings;
        public bool ShowSettings
        {
            set
            {
                showsettings = value;
                UpdateShowSettingsChanged();
            }
        }

        bool showuparrow = true;
        public bool ShowUpArrow
        {
            set
            {
                showuparrow = value;
                UpdateShowUpArrowChanged();
            }
        }

        bool showconfig = true;
        public bool ShowConfig
        {
            set
            {
                showconfig = value;
                UpdateShowConfigChanged();
            }
        }
        public String Title
        {
            set
            {
                Label_Name.Content = value;
            }
        }

        public PostItWPF()
        {
            InitializeComponent();
            InitializeDisplay();
        }

        void InitializeDisplay()
        {
            UpdateShowSettingsChanged();
            UpdateShowUpArrowChanged();
            UpdateShowConfigChanged();
        }

        void UpdateDisplay()
        {

        }

        void UpdateShowSettingsChanged()
        {
            StackPanel_2.Visibility = StackPanel_3.Visibility =
               Utilities.SetVisibility(Visibility.Visible, Visibility.Collapsed, showsettings);
        }

        void UpdateShowConfigChanged()
        {
            Label_Config.Visibility =
               Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showconfig);
        }

        void UpdateShowUpArrowChanged()
        {
            Label_Up.Visibility =
               Utilities.SetVisibility(Visibility.Visible, Visibility.Hidden, showuparrow);
        }

        void UpdateHeightChanged()
        {
            // Writes the text before the height; when the text differs, this raises TextChanged
            // and sets heightchanged again.
            TextBox_Height.Text = height.ToString();
            Canvas_PostItText.Height = height;
        }
        #region Event Handlers
        public EventHandler OnMoveUp;
        private void Label_Up_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnMoveUp != null) OnMoveUp(sender, e);
        }

        public EventHandler OnConfig;
        private void Label_Config_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the settings area by reading the panel's visibility, and calls OnConfig only
            // when the area opens.
            if (StackPanel_2.Visibility == Visibility.Collapsed)
            {
                ShowSettings = true;
                if (OnConfig != null) OnConfig(sender, e);
            }
            else
            {
                ShowSettings = false;
            }
        }

        public EventHandler OnApply;
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Skipped when the height box is unchanged, so Apply then only notifies the owner.
            if (heightchanged)
            {
                try
                {
                    // A failed parse (empty, non-digits or out of int range) is ignored, and the
                    // previous height stays.
                    height = int.Parse(TextBox_Height.Text);
                }
                catch { }
                // Clamps to 0..300: "450" becomes 300, "-20" becomes 0, and the box is then
                // rewritten to show the clamped number.
                if (height > 300) height = 300;
                if (height < 0) height = 0;
                UpdateHeightChanged();
                // Must follow UpdateHeightChanged, whose text write sets the flag again; clearing
                // it first would force a reparse on every later Apply.
                heightchanged = false;
            }
            if (OnApply != null) OnApply(sender, e);
        }

        public EventHandler OnFlyOutWPF;
        private void Label_Name_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OnFlyOutWPF != null) OnFlyOutWPF(sender, e);
        }
        #endregion

        public EventHandler OnFrequencyChanged;
        public EventHandler OnTextBoxLostFocus;

        private void TextBox_Info_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void TextBox_Info_TextChanged(object sender, TextChangedEventArgs e)
        {
            noteschanged = true;
        }

        private void TextBox_Info_LostFocus(object sender, RoutedEventArgs e)
        {
            if (noteschanged)
            {
                // Called before the flag is cleared, so a handler reading NotesChanged still sees
                // true.
                if (OnTextBoxLostFocus != null) OnTextBoxLostFocus(sender, e);
            }
            noteschanged = false;
        }

        private void TextBox_Height_TextChanged(object sender, TextChangedEventArgs e)
        {
            heightchanged = true;
        }
    }
}
