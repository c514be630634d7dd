using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// Class designed to handle a numeric textbox, which can be configured with
    /// decimals or integers.
    /// </summary>
    public class NumericTextBox : PasteDisabledTextBox
    {
        /// <summary> Minimum Dependency Property.</summary>
        protected static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum",
            typeof(double),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata(MinimumDefaultValue));

        /// <summary> Maximum Dependency Property.</summary>
        protected static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum",
            typeof(double),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata(MaximumDefaultValue));

        /// <summary> IsDecimal Dependency Property.</summary>
        protected static readonly DependencyProperty IsDecimalProperty = DependencyProperty.Register(
            "IsDecimal",
            typeof(bool),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata(false));

        /// <summary> Maximum String Dependency Property.</summary>
        protected static readonly DependencyProperty MaximumValueStringProperty = DependencyProperty.Register(
            "MaximumValueString",
            typeof(string),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>Minimum String Dependency Property.</summary>
        protected static readonly DependencyProperty MinimumValueStringProperty = DependencyProperty.Register(
            "MinimumValueString",
            typeof(string),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary> IsValidValue Dependency Property.</summary>
        protected static readonly DependencyProperty IsValidValueProperty = DependencyProperty.Register(
            "IsValidValue",
            typeof(bool),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata(false));

        /// <summary> FormatExtremeValues Dependency Property. </summary>
        protected static readonly DependencyProperty FormatExtremeValuesProperty = DependencyProperty.Register(
            "FormatExtremeValues",
            typeof(string),
            typeof(NumericTextBox),
            new FrameworkPropertyMetadata("{0:0.##}"));

        /// <summary> Format number to be shown on a textbox.</summary>
        protected const string FormatNumber = "{0:#####0.00}";

        /// <summary>
        /// Default range 0 to 9999, used for clamping and for the tooltip text.
        /// </summary>
        private const double MinimumDefaultValue = 0;
        private const double MaximumDefaultValue = 9999;

        /// <summary>
        /// Set once a separator is accepted, which blocks a second one. Cleared on key up when the
        /// text holds neither ',' nor '.', or when a lone separator is cleared.
        /// </summary>
        private bool m_isDecimalPreviouslyPressed;
        /// <summary>
        /// Chosen once in the constructor from the region, not the UI culture. Formatting uses it,
        /// while parsing always uses the invariant culture after mapping ',' to '.'.
        /// </summary>
        private CultureInfo m_currentCulture;

        /// <summary>
        /// The tooltip is built only on the first Loaded. Later loads would otherwise append the
        /// range text to the captured tooltip again.
        /// </summary>
        private bool m_toolTipInitialized;
        private string m_initialToolTip = string.Empty;

        /// <summary>
        ///     Sets the culture and attaches the event handlers.
        /// </summary>
        public NumericTextBox()
        {
            SetCurrentCulture();

            KeyDown += HandledKeyDown;
            KeyUp += HandledKeyUp;
            Loaded += OnLoaded;
            LostFocus += ValueTextBoxOnLostFocus;
        }

        /// <summary> Gets or sets the Minimum property. </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        /// <summary> Gets or sets the Maximum property. </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary> Gets or sets the MinimumValueString property. </summary>
        public string MinimumValueString
        {
            get { return (string)GetValue(MinimumValueStringProperty); }
            set { SetValue(MinimumValueStringProperty, value); }
        }

        /// <summary> Gets or sets the MaximumValueString property. </summary>
        public string MaximumValueString
        {
            get { return (string)GetValue(MaximumValueStringProperty); }
            set { SetValue(MaximumValueStringProperty, value); }
        }

        /// <summary> Gets or sets the FormatExtremeValues property. </summary>
        public string FormatExtremeValues
        {
            get { return (string)GetValue(FormatExtremeValuesProperty); }
            set { SetValue(FormatExtremeValuesProperty, value); }
        }

        /// <summary> Gets or sets the IsDecimal property. </summary>
        public bool IsDecimal
        {
            get { return (bool)GetValue(IsDecimalProperty); }
            set { SetValue(IsDecimalProperty, value); }
        }

        /// <summary> Gets the CurrentCulture property. </summary>
        public CultureInfo CurrentCulture
        {
            get { return m_currentCulture; }
        }

        /// <summary>
        ///     Initialize tooltip on loaded event.
        /// </summary>
        /// <param name="sender">Object that launches the event.</param>
        /// <param name="e">Event Arguments.</param>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_toolTipInitialized)
            {
                // Captures whatever tooltip was set in markup, so the range text is appended to it
                // rather than replacing it.
                m_initialToolTip = ToolTip?.ToString();
                ToolTip = GetToolTipString();
                m_toolTipInitialized = true;
            }
        }

        /// <summary>
        ///     Stuff needs to be done when textbox turns into template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            LostFocus += ValueTextBoxOnLostFocus;
        }

        /// <summary>
        ///     Handles every relevant key pressed on the textbox.
        /// <param name="sender">The textbox.</param>
        /// <param name="e">Key event.</param>
        /// </summary>
        public void HandledKeyDown(object sender, RoutedEventArgs e)
        {
            var senderTextBox = sender as TextBox;
            var args = e as KeyEventArgs;

            if (args != null && senderTextBox != null)
            {
                var decimalSeparatorKey = Key.OemComma;
                var decimalSeparatorString = string.Empty;
                var key = args.Key;

                // Retrieving current decimal separator.
                RetrieveDecimalSeparator(ref decimalSeparatorKey, ref decimalSeparatorString);

                // Saving current cursor position.
                var cursorPosition = senderTextBox.CaretIndex;

                // Setting flags to improve control context.
                var isNumericEvent = key >= Key.D0 && key <= Key.D9 || key >= Key.NumPad0 && key <= Key.NumPad9 || key == Key.Tab;
                // Exact matches: Ctrl+Shift matches none of these, so it falls through to the
                // normal digit checks.
                var isShiftPressed = Keyboard.Modifiers == ModifierKeys.Shift;
                var isDecimalOutsideOfMetricWindows = key == Key.Decimal && RegionInfo.CurrentRegion.IsMetric == false;
                var isSeparator = key == decimalSeparatorKey || key == Key.Decimal;
                var isHandledSpecialKey = (Keyboard.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) || Keyboard.Modifiers == ModifierKeys.Alt || Keyboard.Modifiers == ModifierKeys.Control) || isShiftPressed;
                var isOemCommaInMetricWindows = key == Key.Decimal && RegionInfo.CurrentRegion.IsMetric;

                // Shift+Tab must pass so focus can move back. It is checked first because the
                // block below swallows any Shift combination.
                if (key == Key.Tab && isShiftPressed == true)
                {
                    // If Shift+Tab is pressed, event is not handled.
                    args.Handled = false;
                    return;
                }

                // Evaluating Special cases
                if (isHandledSpecialKey == false)
                {
                    if (IsDecimal)
                    {
                        // In decimal mode the keys let through are digits, Tab, the region
                        // separator key and the numpad Decimal key.
                        if ((isNumericEvent || key == decimalSeparatorKey) == false &&
                            isDecimalOutsideOfMetricWindows == false &&
                            isOemCommaInMetricWindows == false)
                        {
                            // Ignore if key is not a numeric character nor the specific decimal separator key
                            args.Handled = true;
                            return;
                        }

                        // Rejects a second separator, or a separator with the caret at 0, so the
                        // text never starts with one.
                        if ((isSeparator && m_isDecimalPreviouslyPressed) ||
                            (!IsTextLeftOfCurrentCursor(cursorPosition) && isSeparator))
                        {
                            /*
                             * Ignoring behavior if insertion point is on the leftmost and separator_key is the first
                             * character being entered.
                             */
                            args.Handled = true;
                            return;
                        }

                        // The flag is set only when a separator is actually accepted after some
                        // text.
                        if (m_isDecimalPreviouslyPressed == false &&
                            ((key == decimalSeparatorKey ||
                            isDecimalOutsideOfMetricWindows ||
                            isOemCommaInMetricWindows) &&
                            IsTextLeftOfCurrentCursor(cursorPosition)))
                        {
                            /* Decimal series should behave the same way as a decimal separator,
                             * except when control is metric.*/

                            // A decimal separator has been entered.
                            m_isDecimalPreviouslyPressed = true;
                        }
                    }
                    else
                    {
                        // Integer mode lets through only digits and Tab.
                        args.Handled = !isNumericEvent;
                        return;
                    }
                }
                else
                {
                    // Any Alt, Ctrl or Shift combination is swallowed, including Shift+digit.
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles every relevant action after a key has been released.
        /// </summary>
        /// <param name="sender">Object that launches the event.</param>
        /// <param name="e">The event arguments.</param>
        public void HandledKeyUp(object sender, RoutedEventArgs e)
        {
            var args = e as KeyEventArgs;
            var senderTextBox = sender as TextBox;

            if (senderTextBox != null && args != null)
            {
                if (args.Key == Key.Space)
                {
                    var cursorPosition = senderTextBox.CaretIndex;
                    // Spaces are stripped from the whole text, and the caret is put back at its
                    // old index.
                    senderTextBox.Text = senderTextBox.Text.Replace(" ", string.Empty);
                    senderTextBox.CaretIndex = cursorPosition;
                    args.Handled = true;
                }

                if (args.Key == Key.Decimal &&
                    RegionInfo.CurrentRegion.IsMetric &&
                    IsDecimal)
                {
                    var cursorPosition = senderTextBox.CaretIndex;
                    // The numpad Decimal key types '.', so in metric regions every '.' becomes ','
                    // to match the region separator.
                    senderTextBox.Text = senderTextBox.Text.Replace(".", ",");
                    senderTextBox.CaretIndex = cursorPosition;
                    args.Handled = true;
                }

                // If no decimal separator is left, a new one may be entered.
                if (!senderTextBox.Text.Contains(",") &&
                    !senderTextBox.Text.Contains(".") &&
                    IsDecimal)
                {
                    m_isDecimalPreviouslyPressed = false;
                }
            }
        }

        /// <summary>
        ///     Applies formatting rules to the value contained in the textbox.
        /// </summary>
        /// <param name="textBox">The Textbox to be formatted.</param>
        public virtual void FormatText(TextBox textBox)
        {
            // Integer mode does no formatting at all, and the null check applies only in decimal
            // mode.
            if (IsDecimal)
            {
                if (textBox == null)
                {
                    throw new ArgumentNullException("textBox", "textBox parameter is null");
                }

                double initialValue;

                // "12,5" and "12.5" both read as 12.5. AllowDecimalPoint rejects signs and group
                // separators, so "-3" fails to parse and is not clamped.
                if (double.TryParse(textBox.Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out initialValue))
                {
                    // If the value is greater than maximum, we change it by setting it to maximum value.
                    if (initialValue > Maximum)
                    {
                        textBox.Text = Maximum.ToString(m_currentCulture);
                    }
                    else if (initialValue < Minimum)
                    {
                        textBox.Text = Minimum.ToString(m_currentCulture);
                    }
                }

                if (!string.IsNullOrEmpty(textBox.Text) && textBox.Text != "," && textBox.Text != ".")
                {
                    // Changing format
                    double newValue;
                    // Text that still fails to parse, such as "1,2,3", ends up as Minimum in
                    // FormatNumber.
                    if (!double.TryParse(textBox.Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newValue))
                    {
                        double prevValue;
                        textBox.Text = (double.TryParse(textBox.Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out prevValue)) ?
                                            string.Format(m_currentCulture, FormatNumber, prevValue) : string.Format(m_currentCulture, FormatNumber, Minimum);
                    }
                    else
                    {
                        // Always two decimals and at least one integer digit. For example, 5
                        // becomes "5,00" under de-DE and "5.00" under en-US, and 12000 with the
                        // default Maximum becomes "9999,00" or "9999.00".
                        textBox.Text = string.Format(m_currentCulture, FormatNumber, newValue);
                    }

                    // Formatted text always contains a separator, so a further one must be
                    // blocked.
                    m_isDecimalPreviouslyPressed = true;
                }

                // A lone separator is cleared, which lets a new separator be typed. Empty text is
                // left empty.
                if (textBox.Text == "," || textBox.Text == ".")
                {
                    var leftSeparator = textBox.Text;
                    var cursorPosition = textBox.CaretIndex;

                    textBox.Text = textBox.Text.Replace(leftSeparator, string.Empty);
                    textBox.CaretIndex = cursorPosition;

                    m_isDecimalPreviouslyPressed = false;
                }
            }
        }

        /// <summary>
        ///     Manages the correct formatting of the numeric textbox.
        /// </summary>
        /// <param name="sender">The textbox.</param>
        /// <param name="e">Every event sent by the textbox.</param>
        protected virtual void ValueTextBoxOnLostFocus(object sender, RoutedEventArgs e)
        {
            var senderTextBox = sender as TextBox;
            FormatText(senderTextBox);
        }

        /// <summary>
        ///     Sets the culture info.
        /// </summary>
        protected void SetCurrentCulture()
        {
            // Metric regions use de-DE (comma separator); all others use en-US (period).
            if (RegionInfo.CurrentRegion.IsMetric)
            {
                m_currentCulture = CultureInfo.GetCultureInfo("de-DE");
            }
            else
            {
                m_currentCulture = CultureInfo.GetCultureInfo("en-US");
            }
        }

        /// <summary>
        /// Handles every change on the textbox content.
        /// </summary>
        /// <param name="e">Dependency property changed event.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only after Loaded, so Minimum and Maximum set in markup don't reformat before the
            // tooltip has been captured.
            if (IsLoaded)
            {
                // If we change format parameters, we should change tooltip as well.
                if (e.Property.Equals(MaximumProperty) || e.Property.Equals(MinimumProperty))
                {
                    // Reformats only parseable text, so empty text is not replaced by Minimum.
                    if (double.TryParse(Text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out _))
                    {
                        FormatText(this);
                    }

                    // Rebuilt from the captured tooltip, so old range text does not pile up.
                    ToolTip = GetToolTipString();
                }
            }
        }

        /// <summary>
        /// Handles input when the content of the textbox changes.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Text Changed event.</param>
        protected override void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded && e != null)
            {
                var textBox = sender as TextBox;

                if (textBox != null)
                {
                    foreach (var textChange in e.Changes)
                    {
                        // Only the first added character of each change is examined.
                        if (textChange.AddedLength > 0 && textBox.Text.Length > textChange.Offset)
                        {
                            var character = textBox.Text[textChange.Offset];

                            // A space typed at the start is trimmed away.
                            if (character == ' ' && textChange.Offset == 0)
                            {
                                textBox.Text = textBox.Text.TrimStart();
                                textBox.CaretIndex = textChange.Offset;
                                continue;
                            }

                            // Retrieving current decimal separator.
                            var decimalSeparatorKey = Key.OemComma;
                            var decimalSeparatorString = string.Empty;
                            RetrieveDecimalSeparator(ref decimalSeparatorKey, ref decimalSeparatorString);

                            if (char.IsDigit(character) == false)
                            {
                                /* We clear any non-numeric character if the decimal property is false.
                                 * In any other case, we clear any other character than the current decimal separator,
                                 * and the separator too when it is the first character. */
                                if (IsDecimal == false || string.IsNullOrEmpty(decimalSeparatorString) || decimalSeparatorString.Equals(character.ToString(CultureInfo.InvariantCulture), StringComparison.Ordinal) == false ||
                                    textBox.Text.IndexOf(character) <= 0)
                                {
                                    textBox.Text = textBox.Text.Remove(textChange.Offset, 1);
                                    textBox.CaretIndex = textChange.Offset;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The separator follows the region's metric flag, not the culture's NumberFormat.
        /// </summary>
        private static void RetrieveDecimalSeparator(ref Key decimalSeparatorKey, ref string decimalSeparatorString)
        {
            if (RegionInfo.CurrentRegion.IsMetric)
            {
                decimalSeparatorKey = Key.OemComma;
                decimalSeparatorString = ",";
            }
            else
            {
                decimalSeparatorKey = Key.OemPeriod;
                decimalSeparatorString = ".";
            }
        }

        /// <summary>
        /// Looks only at the caret, not at the text: caret 0 means nothing lies to its left.
        /// </summary>
        private static bool IsTextLeftOfCurrentCursor(int cursorPosition)
        {
            return cursorPosition != 0;
        }

        private string GetToolTipString()
        {
            var minimumValueTooltip = string.Empty;
            var maximumValueTooltip = string.Empty;

            // Minimum is listed only when non-negative, and Maximum only when above Minimum. For
            // example, 0 and 9999 with "{0:0.##}" give "<min text> 0. <max text> 9999.", and Trim
            // drops the edge spaces when parts are empty.
            if (Minimum >= 0)
            {
                var minimumValueNum = string.Format(m_currentCulture, FormatExtremeValues, Minimum);
                minimumValueTooltip = MinimumValueString + " " + minimumValueNum + ". ";
            }

            if (Maximum > Minimum)
            {
                var maximumValueNum = string.Format(m_currentCulture, FormatExtremeValues, Maximum);
                maximumValueTooltip = MaximumValueString + " " + maximumValueNum + ".";
            }

            return (m_initialToolTip + minimumValueTooltip + maximumValueTooltip).Trim();
        }
    }
}
