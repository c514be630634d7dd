/*
 * Password entry box that keeps the real password in a private string. The template TextBox shows
 * either that string or an equal-length run of mask characters, and an eye button switches between
 * them. Editing happens on the displayed text: OnTextBoxChanged works out the edit from the
 * recorded selection, the caret and the last previewed key, then applies it to the real string. It
 * then redraws the display and writes TextPassword. Programmatic writes to the display are kept
 * out of this either by a guard flag or by matching the expected text. The other handlers swap the
 * eye icon and the border brush.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Drawing = System.Drawing;
using Math = System.Math;

namespace NewUI.Controls
{
    /// <summary>
    /// Text box for password entry that has a button to toggle between password and plain text visibility.
    /// </summary>
    [TemplatePart(Name = "PART_EditableTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_EyeButton", Type = typeof(Button))]
    public class PasswordTextBox : PasteDisabledTextBox
    {
        static PasswordTextBox()
        {
            MinimumSearchLengthProperty = DependencyProperty.Register(
                                            "MinimumSearchLength",
                                            typeof(int),
                                            typeof(PasswordTextBox),
                                            new UIPropertyMetadata(3));

            WatermarkProperty = DependencyProperty.Register(
                                            "Watermark",
                                            typeof(string),
                                            typeof(PasswordTextBox));

            AllowUserTypedValueProperty = DependencyProperty.Register(
                                            "AllowUserTypedValue",
                                            typeof(bool),
                                            typeof(PasswordTextBox),
                                            new PropertyMetadata(false));

            EyeButtonNameProperty = DependencyProperty.Register(
                                            "EyeButtonName",
                                            typeof(string),
                                            typeof(PasswordTextBox),
                                            new PropertyMetadata(string.Empty));

            HasTextProperty = DependencyProperty.Register(
                                            "HasText",
                                            typeof(bool),
                                            typeof(PasswordTextBox),
                                            new PropertyMetadata());

            VisualSizeInPixelsProperty = DependencyProperty.Register(
                                            "VisualSizeInPixels",
                                            typeof(int),
                                            typeof(PasswordTextBox),
                                            new UIPropertyMetadata(410));

            TextFieldStyleProperty = DependencyProperty.Register(
                                            "TextFieldStyle",
                                            typeof(Style),
                                            typeof(PasswordTextBox));

            TextPasswordProperty = DependencyProperty.Register(
                                            "TextPassword",
                                            typeof(string),
                                            typeof(PasswordTextBox),
                                            new PropertyMetadata(string.Empty));

            IsNumericProperty = DependencyProperty.Register(
                                            "IsNumeric",
                                            typeof(bool),
                                            typeof(PasswordTextBox),
                                            new FrameworkPropertyMetadata(false));

            ActiveBorderFocusedBrushProperty = DependencyProperty.Register(
                                           "ActiveBorderFocusedBrush",
                                           typeof(Brush),
                                           typeof(PasswordTextBox),
                                           new FrameworkPropertyMetadata(SystemColors.ActiveBorderBrush));

            InactiveBorderFocusedBrushProperty = DependencyProperty.Register(
                                           "InactiveBorderFocusedBrush",
                                           typeof(Brush),
                                           typeof(PasswordTextBox),
                                           new FrameworkPropertyMetadata(SystemColors.InactiveBorderBrush));

            InactiveDisabledBorderFocusedBrushProperty = DependencyProperty.Register(
                                          "InactiveDisabledBorderFocusedBrush",
                                          typeof(Brush),
                                          typeof(PasswordTextBox),
                                          new FrameworkPropertyMetadata(SystemColors.ControlDarkBrush));

            ActiveDisabledBorderFocusedBrushProperty = DependencyProperty.Register(
                                          "ActiveDisabledBorderFocusedBrush",
                                          typeof(Brush),
                                          typeof(PasswordTextBox),
                                          new FrameworkPropertyMetadata(SystemColors.ControlDarkDarkBrush));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordTextBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PasswordTextBox()
        {
            // A local DefaultStyleKey value takes precedence over the ComboBox default registered
            // in the static constructor, so the theme style keyed by PasswordTextBox supplies the
            // template.
            DefaultStyleKey = typeof(PasswordTextBox);
            m_text = string.Empty;
            m_textHidden = string.Empty;
            // The password starts masked; m_firstTime and m_firstFocus choose the border brush for
            // the first focus and for the first mouse capture.
            m_hidden = true;
            m_isEnabledChecked = false;
            m_firstTime = true;
            m_firstFocus = true;

            // KeyDown filters keys in numeric mode, and PreviewKeyDown records each key before the
            // text box applies it, which OnTextBoxChanged needs to tell Delete from Backspace.
            this.KeyDown += HandledKeyDown;
            this.PreviewKeyDown += HandledPreviewKeyDown;
        }

        /// <summary>
        /// Data binding property for watermark.
        /// </summary>
        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        /// <summary>
        /// Data binding property for password string.
        /// </summary>
        public string TextPassword
        {
            get { return (string)GetValue(TextPasswordProperty); }
            set { SetValue(TextPasswordProperty, value); }
        }

        /// <summary>
        /// Dependency Property indicating whether this control has content.
        /// </summary>
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            private set { SetValue(HasTextProperty, value); }
        }

        /// <summary>
        /// Dependency property for the visual size in pixels.
        /// </summary>
        public int VisualSizeInPixels
        {
            get { return (int)GetValue(VisualSizeInPixelsProperty); }
            set { SetValue(VisualSizeInPixelsProperty, value); }
        }

        /// <summary>
        /// Dependency property for determining the text field style.
        /// </summary>
        public Style TextFieldStyle
        {
            get { return (Style)GetValue(TextFieldStyleProperty); }
            set { SetValue(TextFieldStyleProperty, value); }
        }

        /// <summary>
        /// Control allows end users to type in values directly.
        /// </summary>
        public bool AllowUserTypedValue
        {
            get { return (bool)GetValue(AllowUserTypedValueProperty); }
            set { SetValue(AllowUserTypedValueProperty, value); }
        }

        /// <summary>
        /// Dependency property for determining the Eye button name. Also used for AutomationProperties.Name
        /// </summary>
        public string EyeButtonName
        {
            get { return (string)GetValue(EyeButtonNameProperty); }
            set 
            {   
                SetValue(EyeButtonNameProperty, value);

                // Bindings and styles set the value without calling this setter, so in that case
                // the name reaches the button only in OnCreateAutomationPeer.
                if (m_eyeButton != null)
                {
                    m_eyeButton.SetValue(AutomationProperties.NameProperty, value);
                }
            }
        }

        /// <summary>
        /// Returns the editable text box of the template
        /// </summary>
        public TextBox EditableTextBox
        {
            // Looked up on each access through GetTemplateChild, so it is null until a template
            // containing the part has been applied.
            get { return GetTemplateChild("PART_EditableTextBox") as TextBox; }
        }

        /// <summary>
        /// Returns EyeButton
        /// </summary>
        public Button EyeButton
        {
            get { return GetTemplateChild("PART_EyeButton") as Button; }
        }

        /// <summary>
        /// Eye DrawingImage resource
        /// </summary>
        public DrawingImage Eye
        {
            // FindResource throws when the key cannot be found, so these four images must be
            // defined in resources reachable from the control.
            get { return FindResource("ChallisEyeDrawingImage") as DrawingImage; }
        }

        /// <summary>
        /// EyeOff DrawingImage resource
        /// </summary>
        public DrawingImage EyeOff
        {
            get { return FindResource("ChallisEyeOffDrawingImage") as DrawingImage; }
        }

        /// <summary>
        /// EyeFilled DrawingImage resource
        /// </summary>
        public DrawingImage EyeFilled
        {
            get { return FindResource("ChallisEyeFilledDrawingImage") as DrawingImage; }
        }

        /// <summary>
        /// EyeOffFilled DrawingImage resource
        /// </summary>
        public DrawingImage EyeOffFilled
        {
            get { return FindResource("ChallisEyeFilledOffDrawingImage") as DrawingImage; }
        }

        /// <summary>
        /// Dependency Property to return SystemColors.ActiveBorder when MouseOver
        /// </summary>
        public Brush ActiveBorderFocusedBrush
        {
            get { return (Brush)GetValue(ActiveBorderFocusedBrushProperty); }
            set { SetValue(ActiveBorderFocusedBrushProperty, value); }
        }

        /// <summary>
        /// Dependency Property to return SystemColors.InactiveBorder when textbox is focused
        /// </summary>
        public Brush InactiveBorderFocusedBrush
        {
            get { return (Brush)GetValue(InactiveBorderFocusedBrushProperty); }
            set { SetValue(InactiveBorderFocusedBrushProperty, value); }
        }

        /// <summary>
        /// Dependency Property to return SystemColors.ControlDarkBrush when textbox is disabled and is focused (button clicked)
        /// </summary>
        public Brush InactiveDisabledBorderFocusedBrush
        {
            get { return (Brush)GetValue(InactiveDisabledBorderFocusedBrushProperty); }
            set { SetValue(InactiveDisabledBorderFocusedBrushProperty, value); }
        }

        public Brush ActiveDisabledBorderFocusedBrush
        {
            get { return (Brush)GetValue(ActiveDisabledBorderFocusedBrushProperty); }
            set { SetValue(ActiveDisabledBorderFocusedBrushProperty, value); }
        }

        /// <summary>
        /// Dependency property to set if edit box is numeric only
        /// </summary>
        public bool IsNumeric
        {
            get { return (bool)GetValue(IsNumericProperty); }
            set { SetValue(IsNumericProperty, value); }
        }

        /// <summary>
        /// Called on Template change.  Add event handlers to parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_eyeButton = GetTemplateChild("PART_EyeButton") as Button;
            m_textBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            m_border = GetTemplateChild("PART_Border") as Border;

            if (m_eyeButton != null)
            {
                m_eyeButton.Click += OnEyeButtonClick;
                m_eyeButton.MouseEnter += OnEyeButtonEnter;
                m_eyeButton.MouseLeave += OnEyeButtonLeave;
            }

            // LayoutUpdated fires after every layout pass; OnLoaded removes itself only after it
            // has run with a non-null TextPassword, so the text box setup waits until that value
            // exists.
            LayoutUpdated += OnLoaded;
        }   

        /// <summary>
        /// Allows only numerals when IsNumeric is true
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandledKeyDown(object sender, RoutedEventArgs e)
        {
            // Outside numeric mode this handler leaves every key alone.
            if(!IsNumeric)
            {
                return;
            }

            KeyEventArgs arg = e as KeyEventArgs;
            if (arg != null)
            {
                Key key = arg.Key;
                // Both main-row and keypad digits count as numerals, and Tab is allowed so focus
                // can leave the box.
                bool isNumeral = (key >= Key.D0 && key <= Key.D9) || (key >= Key.NumPad0 && key <= Key.NumPad9) || key == Key.Tab;
                bool isShiftDown = Keyboard.Modifiers == ModifierKeys.Shift;
                bool isModifierDown = (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) || Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control) | isShiftDown;
                // Shift+Tab is let through before the modifier test, which would otherwise swallow
                // it along with Shift combinations such as Shift+1.
                if (key == Key.Tab && isShiftDown)
                {
                    arg.Handled = false;
                    return;
                }
                if (!isModifierDown)
                {
                    // Example: with no modifier held, D5 and NumPad5 pass, while A or Space are
                    // marked handled.
                    arg.Handled = !isNumeral;
                }
                else
                {
                    arg.Handled = true;
                }
            }
        }

        /// <summary>
        /// Keeps track of the last pressed key to tell back space from delete.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void HandledPreviewKeyDown(object sender, RoutedEventArgs e)
        {
            KeyEventArgs arg = e as KeyEventArgs;

            if (arg != null)
            {
                // Preview events tunnel through this control before reaching the template TextBox,
                // so the key is stored before the edit raises TextChanged.
                m_lastKey = arg.Key;
            }
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs eventArgs)
        {
            base.OnPreviewLostKeyboardFocus(eventArgs);
        }

        /// <summary>
        /// Override Automation Peer for Visibility/HasContent Checks
        /// </summary>
        /// <returns></returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (m_eyeButton != null)
            {
                // Automation Peer needs to be created each time it is pulled up in Automation Window
                m_eyeButton.SetValue(AutomationProperties.NameProperty, EyeButtonName);
            }

            return base.OnCreateAutomationPeer();
        }

        /// <summary>
        /// OnClick event code that alternates text source between _text and textHidden
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnEyeButtonClick(object sender, RoutedEventArgs e)
        {
            // Toggle between unmasked and masked passwords
            bool storedHiddenState = m_hidden;

            // m_hidden is flipped before the text is replaced, so the TextChanged raised by that
            // assignment finds the display equal to the expected text and OnTextBoxChanged returns
            // without touching m_text.
            m_hidden = !m_hidden;

            if (storedHiddenState)
            {
                EditableTextBox.Text = m_text;
                // Filled icons match the hover state set by OnEyeButtonEnter, since a click
                // happens with the pointer over the button.
                EyeButton.Content = EyeOffFilled;
            }
            else
            {
                EditableTextBox.Text = m_textHidden;
                EyeButton.Content = EyeFilled;
            }

            m_border.BorderBrush = InactiveBorderFocusedBrush;
        }

        private void OnLoaded(object sender, EventArgs e)
        {
            // TextPassword defaults to an empty string, so this normally runs on the first layout
            // pass; only a null value postpones the setup to a later pass.
            if (TextPassword != null)
            {
                // The box starts read-only; OnTextBoxEnter, or a change to enabled in
                // OnTextBoxEnabledChanged, clears the flag.
                m_textBox.IsReadOnly = true;

                if (m_textBox != null)
                {
                    if (TextPassword != null)
                    {
                        // Convert text to hidden format
                        m_textHidden = string.Empty;

                        // Example: a TextPassword of four characters gives m_textHidden four mask
                        // characters and m_text the same four characters.
                        foreach (char item in TextPassword)
                        {
                            m_textHidden = m_textHidden + "\u25CF";
                        }

                        m_text = TextPassword;
                    }

                    // m_isEnabledChecked is raised around each assignment so the resulting
                    // TextChanged is ignored by OnTextBoxChanged instead of being read as typing.
                    if (m_hidden)
                    {
                        EyeButton.Content = Eye;
                        m_isEnabledChecked = true;
                        EditableTextBox.Text = m_textHidden;
                        m_isEnabledChecked = false;
                    }
                    else
                    {
                        EyeButton.Content = EyeOff;
                        m_isEnabledChecked = true;
                        EditableTextBox.Text = m_text;
                        m_isEnabledChecked = false;
                    }

                    EditableTextBox.UpdateLayout();
                    // These handlers are attached once, since OnLoaded unsubscribes itself after
                    // reaching this point.
                    m_textBox.TextChanged += OnTextBoxChanged;
                    m_textBox.IsEnabledChanged += OnTextBoxEnabledChanged;
                    m_textBox.MouseEnter += OnTextBoxEnter;
                    m_textBox.MouseLeave += OnTextBoxLeave;
                    m_textBox.GotFocus += OnTextBoxFocus;
                    m_textBox.LostFocus += OnTextBoxNoFocus;
                    m_textBox.GotMouseCapture += OnTextBoxClick;
                    m_textBox.SelectionChanged += OnTextBoxSelectionChanged;
                }

                LayoutUpdated -= OnLoaded;
            }
        }

        /// <summary>
        /// Shows the filled variant of the current icon and the active border while the pointer is
        /// over the eye button.
        /// </summary>
        private void OnEyeButtonEnter(object sender, MouseEventArgs e)
        {
            // Change visual states for enter
            EyeButton.Content = m_hidden ? EyeFilled : EyeOffFilled;
            m_border.BorderBrush = ActiveBorderFocusedBrush;
        }

        private void OnEyeButtonLeave(object sender, MouseEventArgs e)
        {
            // Change visual states for leave
            EyeButton.Content = m_hidden ? Eye : EyeOff;

            // On leave, the border falls back to the inactive brush unless the text box has focus
            // and has already had its first mouse capture.
            if (!m_textBox.IsFocused)
            {
                m_border.BorderBrush = InactiveDisabledBorderFocusedBrush;
            }
            else 
            {
                if (m_firstFocus)
                {
                    m_border.BorderBrush = InactiveDisabledBorderFocusedBrush;
                }
            }
        }
       
        private void OnTextBoxChanged(object sender, RoutedEventArgs e)
        {
            // The display is compared with what it should show in the current mode; equality means
            // the change came from this control's own assignment, such as the reset at the end of
            // this method, and needs no processing.
            string textToCompare = m_hidden ? m_textHidden : m_text;
            bool hasTextChanged = !EditableTextBox.Text.Equals(textToCompare);

            if (m_isEnabledChecked || !hasTextChanged)
            {
                return;
            }

            // Update index location and selected characters.
            int curSelectionBegin = m_selectionBegin;
            // m_selectionBegin and m_selectionLength are read as the selection from before the
            // edit, while CaretIndex is already the position after it; a caret past the old
            // selection start means characters were inserted.
            int curCaretIndex = EditableTextBox.CaretIndex;
            bool isCaretMovedForward = curCaretIndex > curSelectionBegin;
            bool isSelectedTextDeleted = m_selectionLength > 0;
            bool isTextDeleted = false;

            // Example: m_text "abcd" with the caret at 2 and no selection; Backspace leaves the
            // caret at 1 and removes index 1, giving "acd", while Delete keeps the caret at 2 and
            // removes index 2, giving "abd".
            if (!isCaretMovedForward && !isSelectedTextDeleted && EditableTextBox.Text.Length < m_text.Length)
            {
                // BackSpace or Delete of a character
                if (m_lastKey == Key.Delete)
                {
                    // Delete action has been performed.
                    m_text = m_text.Remove(curSelectionBegin, 1);
                }
                else
                {
                    // Back Space has been performed.
                    m_text = m_text.Remove(curSelectionBegin - 1, 1);
                }

                // All mask characters are identical, so dropping the last one keeps m_textHidden
                // as long as m_text.
                m_textHidden = m_textHidden.Remove(m_textHidden.Length - 1);
                isTextDeleted = true;
            }
            else if (isCaretMovedForward || isSelectedTextDeleted)
            {
                // Delete selected characters and add new characters
                String text = m_text;

                // The old selection is removed first, so typing over a selection replaces it.
                if (isSelectedTextDeleted)
                {
                    text = m_text.Remove(curSelectionBegin, m_selectionLength);
                }

                if (isCaretMovedForward)
                {
                    // The inserted text is what now lies between the old selection start and the
                    // caret; example: m_text "ab" with the caret at 2, typing c moves the caret to
                    // 3, so newChar is Substring(2, 1).
                    String newChar = EditableTextBox.Text.Substring(curSelectionBegin, curCaretIndex - curSelectionBegin);
                    // A rejected insertion restores m_text, which also discards the removal of the
                    // selection, and puts the caret back at the selection start.
                    bool validInput = IsValidString(newChar);
                    text = validInput ? text.Insert(curSelectionBegin, newChar) : m_text;
                    curCaretIndex = validInput ? curCaretIndex : curSelectionBegin;
                }

                m_text = text;

                // Regenerate Hidden
                m_textHidden = string.Empty;
                // After an insertion or a selection removal the mask is rebuilt from scratch, one
                // mask character per password character.
                foreach (char item in m_text)
                {
                    m_textHidden = m_textHidden + "\u25CF";
                }

                isTextDeleted = true;
            }

            // Rewriting the display replaces a typed plain character with a mask character in
            // hidden mode; the caret is clamped because the new text can be shorter than the saved
            // caret index.
            if (isTextDeleted)
            {
                // Reset text and caret
                EditableTextBox.Text = m_hidden ? m_textHidden : m_text;
                EditableTextBox.CaretIndex = Math.Min(curCaretIndex, EditableTextBox.Text.Length);
            }

            // Runs for every unguarded change that differs from the expected display, so anything
            // bound to TextPassword sees the password after each edit.
            TextPassword = m_text;
        }

        private void OnTextBoxEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any enabled change first sets this brush; the branches below then clear or restore
            // the content.
            m_border.BorderBrush = ActiveDisabledBorderFocusedBrush;

            // Disabling moves the password into TextPassword and empties the box and both local
            // copies, with the guard flag keeping OnTextBoxChanged out of these writes.
            if (!EditableTextBox.IsEnabled)
            {
                // Clear Textbox when disabled.
                m_isEnabledChecked = true;
                TextPassword = m_text;
                m_text = string.Empty;
                m_textHidden = string.Empty;
                EditableTextBox.Text = string.Empty;
                m_isEnabledChecked = false;
            }
            else
            {
                m_textBox.IsReadOnly = false;

                // Re-enabling rebuilds m_text and its mask from TextPassword only when m_text is
                // empty, as it is after a disable; m_textHidden was emptied then, so appending
                // gives one mask per character.
                if (TextPassword != null && m_text == string.Empty)
                {
                    foreach (char item in TextPassword)
                    {
                        m_textHidden = m_textHidden + "\u25CF";
                    }

                    m_text = TextPassword;
                    CaretIndex = TextPassword.Length;
                }

                if (m_hidden)
                {
                    EyeButton.Content = Eye;
                    m_isEnabledChecked = true;
                    EditableTextBox.Text = m_textHidden;
                    m_isEnabledChecked = false;
                }
                else
                {
                    EyeButton.Content = EyeOff;
                    m_isEnabledChecked = true;
                    EditableTextBox.Text = m_text;
                    m_isEnabledChecked = false;
                }
            }
        }

        private bool IsValidString(string str)
        {
            // Each pattern is anchored at both ends and matches exactly one character, so "7"
            // passes in both modes, "a" only when IsNumeric is false, and any longer or empty
            // string fails.
            Regex alphaNumeric = new Regex("^[0-9a-zA-Z]$");
            Regex numeric = new Regex("^[0-9]$");
            return IsNumeric ? numeric.IsMatch(str) : alphaNumeric.IsMatch(str);
        }

        private void OnTextBoxClick(object sender, MouseEventArgs e)
        {
            // Only the first mouse capture changes the border here; clearing m_firstFocus also
            // changes how OnTextBoxLeave and OnEyeButtonLeave treat a focused box.
            if (m_firstFocus)
            {
                m_border.BorderBrush = ActiveBorderFocusedBrush;
                m_firstFocus = false;
            }
        }

        private void OnTextBoxEnter(object sender, MouseEventArgs e)
        {
            // Pointer entry makes the box editable and focusable, lifting the read-only state set
            // in OnLoaded.
            m_textBox.IsReadOnly = false;
            EditableTextBox.Focusable = true;

            m_border.BorderBrush = m_textBox.IsFocused ? ActiveBorderFocusedBrush : InactiveBorderFocusedBrush;
        }

        private void OnTextBoxLeave(object sender, MouseEventArgs e)
        {
            if (!m_textBox.IsFocused)
            {
                m_border.BorderBrush = InactiveDisabledBorderFocusedBrush;
            }
            else
            {
                if (m_firstFocus)
                {
                    m_border.BorderBrush = InactiveDisabledBorderFocusedBrush;
                }
            }
        }

        private void OnTextBoxFocus(object sender, RoutedEventArgs e)
        {
            // The first focus of an enabled box, while m_firstTime is set, shows
            // ActiveDisabledBorderFocusedBrush and clears the flag; later focuses show
            // ActiveBorderFocusedBrush, and a disabled box shows ActiveDisabledBorderFocusedBrush.
            if (m_textBox.IsFocused && m_textBox.IsEnabled && !m_firstTime)
            {
                m_border.BorderBrush = ActiveBorderFocusedBrush;
            }
            else if (m_textBox.IsFocused && !m_textBox.IsEnabled)
            {
                m_border.BorderBrush = ActiveDisabledBorderFocusedBrush;
            }
            else if (m_textBox.IsFocused && m_firstTime)
            {
                m_border.BorderBrush = ActiveDisabledBorderFocusedBrush;
                m_firstTime = false;
            }
            else
            {
                m_border.BorderBrush = InactiveDisabledBorderFocusedBrush;
            }
        }

        private void OnTextBoxNoFocus(object sender, RoutedEventArgs e)
        {
            m_border.BorderBrush = m_textBox.IsEnabled ? InactiveDisabledBorderFocusedBrush : ActiveDisabledBorderFocusedBrush;
        }

        private void OnTextBoxSelectionChanged(object sender, RoutedEventArgs e)
        {
            // Recorded on every selection change so the next TextChanged can tell where the edit
            // began and how much text it replaced.
            m_selectionBegin = m_textBox.SelectionStart;
            m_selectionLength = m_textBox.SelectionLength;
        }

        protected static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ComboBox control = obj as ComboBox;

            if (control != null)
            {
                // The copy waits for Loaded because the template TextBox can be found only once
                // the template is applied; objects that are not a ComboBox are ignored.
                control.Loaded += (object s, RoutedEventArgs e) =>
                {
                    TextBox tb = (TextBox)control.Template.FindName("PART_EditableTextBox", control);

                    if (tb != null && args.NewValue != null)
                    {
                        tb.SetValue(TextBox.MaxLengthProperty, args.NewValue);
                    }
                };
            }
        }

        private static Drawing.SizeF CalculateStringSizeInPixels(string item)
        {
            // A 1x1 bitmap supplies a GDI+ Graphics to measure with; both are disposed before the
            // size, measured in the default system font, is returned.
            using (var bmp = new Drawing.Bitmap(1, 1))
            {
                using (var gfx = Drawing.Graphics.FromImage(bmp))
                {
                    return gfx.MeasureString(item, Drawing.SystemFonts.DefaultFont);
                }
            }
        }

        public static readonly DependencyProperty MinimumSearchLengthProperty;
        public static readonly DependencyProperty WatermarkProperty;
        public static readonly DependencyProperty AllowUserTypedValueProperty;
        public static readonly DependencyProperty EyeButtonNameProperty;
        public static readonly DependencyProperty HasTextProperty;
        public static readonly DependencyProperty VisualSizeInPixelsProperty;
        public static readonly DependencyProperty TextFieldStyleProperty;
        public static readonly DependencyProperty TextPasswordProperty;
        protected static readonly DependencyProperty IsNumericProperty;
        protected static readonly DependencyProperty ActiveBorderFocusedBrushProperty;
        protected static readonly DependencyProperty InactiveBorderFocusedBrushProperty;
        protected static readonly DependencyProperty InactiveDisabledBorderFocusedBrushProperty;
        protected static readonly DependencyProperty ActiveDisabledBorderFocusedBrushProperty;

        private Button m_eyeButton;
        private TextBox m_textBox;
        private Border m_border;

        private System.Windows.Media.DrawingImage m_eyeOff;
        private System.Windows.Media.DrawingImage m_eye;

        /// <summary>
        /// Guard flag raised around programmatic writes to the displayed text so OnTextBoxChanged
        /// ignores them.
        /// </summary>
        private bool m_isEnabledChecked; 
        /// <summary>
        /// The real password; m_textHidden holds one mask character for each of its characters.
        /// </summary>
        private string m_text;
        private string m_textHidden;
        /// <summary>
        /// True while the mask is shown; changed only by OnEyeButtonClick.
        /// </summary>
        private bool m_hidden;

        private bool m_firstTime;
        private bool m_firstFocus;

        /// <summary>
        /// Selection from before the current edit, captured by OnTextBoxSelectionChanged.
        /// </summary>
        private int m_selectionBegin;
        private int m_selectionLength;
        /// <summary>
        /// Last key seen in PreviewKeyDown, read only to tell Delete from Backspace.
        /// </summary>
        private Key m_lastKey;
    }
}
