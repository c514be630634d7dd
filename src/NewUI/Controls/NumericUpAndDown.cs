/*
 * Provides a spin box on top of RangeBase whose Value is shown in a templated TextBox and changed
 * by two RepeatButtons, the Up and Down keys or typed digits. OnApplyTemplate looks up the named
 * template parts and wires them. Button clicks, arrow keys and the text committed on lost focus
 * all pass through SetValueSafety, which clamps to Minimum and Maximum. OnValueChanged then writes
 * the new Value back into the TextBox. The tooltip lists the range and is built once on Loaded; it
 * is rebuilt only when IsEnabled or NotEnabledTooltip changes after that.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    ///     Numeric control with the possibility to increment or decrement values by using two buttons.
    /// </summary>
    [TemplatePart(Name = PartValueTextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PartDecrementButton, Type = typeof(RepeatButton))]
    [TemplatePart(Name = PartIncrementButton, Type = typeof(RepeatButton))]
    public class NumericUpAndDown : RangeBase
    {
        /// <summary> MaximumValueString Dependency Property </summary>
        public static readonly DependencyProperty MaximunValueStringProperty = DependencyProperty
            .Register("MaximumValueString", typeof(string), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary> MinimumValueString Dependency Property </summary>
        public static readonly DependencyProperty MinimumValueStringProperty = DependencyProperty
            .Register("MinimumValueString", typeof(string), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary> IncrementButtonName Dependency Property </summary>
        public static readonly DependencyProperty IncrementButtonNameProperty = DependencyProperty
            .Register("IncrementButtonName", typeof(string), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary> DecrementButtonName Dependency Property </summary>
        public static readonly DependencyProperty DecrementButtonNameProperty = DependencyProperty
            .Register("DecrementButtonName", typeof(string), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary> NotEnabledTooltip Dependency Property </summary>
        public static readonly DependencyProperty NotEnabledTooltipProperty = DependencyProperty
            .Register("NotEnabledTooltip", typeof(string), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary> AllowNegativeNumbers Dependency Property </summary>
        public static readonly DependencyProperty AllowNegativeNumbersProperty = DependencyProperty
            .Register("AllowNegativeNumbers", typeof(bool), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(false));

        /// <summary> AutomationIdTextValue Dependency Property </summary>
        public static readonly DependencyProperty AutomationIdTextValueProperty = DependencyProperty
            .Register("AutomationIdTextValue", typeof(string), typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Template part names that OnApplyTemplate looks up; the TemplatePart attributes on the
        /// class advertise the same names to template authors.
        /// </summary>
        private const string PartValueTextBox = "PART_ValueTextBox";
        private const string PartDecrementButton = "PART_DecrementButton";
        private const string PartIncrementButton = "PART_IncrementButton";

        /// <summary>
        /// Cached tooltip text built on the first GetToolTipString call; later calls return it
        /// instead of rebuilding it.
        /// </summary>
        private string m_standardTooltip = string.Empty;

        /// <summary>
        /// Template parts; each stays null until OnApplyTemplate runs, or if the template lacks
        /// that part.
        /// </summary>
        private TextBox m_valueTextBox;
        private RepeatButton m_incrementButton;
        private RepeatButton m_decrementButton;

        /// <summary>
        /// Chosen by SetCurrentCulture and used only to format the range numbers in the tooltip;
        /// the TextBox itself always uses the invariant culture.
        /// </summary>
        private CultureInfo m_currentCulture;

        /// <summary>
        /// Set by OnLoaded after the first SetTooltip call, so that first call builds
        /// m_standardTooltip and later ones reuse it.
        /// </summary>
        private bool m_toolTipInitialized;

        /// <summary>
        ///     Sets the default style key.
        /// </summary>
        static NumericUpAndDown()
        {
            // Points the default style key at this type so WPF looks up the control's own theme
            // style, which supplies the template with the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericUpAndDown),
                new FrameworkPropertyMetadata(typeof(NumericUpAndDown)));
        }

        /// <summary>
        ///     Attaches the event handlers and sets the culture.
        /// </summary>
        public NumericUpAndDown()
        {
            // The same handler is also attached to the TextBox's PreviewKeyDown in
            // OnApplyTemplate, so keys typed into the box are filtered before they reach it.
            KeyDown += HandledKeyDown;
            Loaded += OnLoaded;

            SetCurrentCulture();
        }

        /// <summary> Gets or sets the MinimumValueString property. </summary>
        public string MinimumValueString
        {
            get { return (string)GetValue(MinimumValueStringProperty); }
            set { SetValue(MinimumValueStringProperty, value); }
        }

        /// <summary> Gets or sets the NotEnabledTooltip property. </summary>
        public string NotEnabledTooltip
        {
            get { return (string)GetValue(NotEnabledTooltipProperty); }
            set { SetValue(NotEnabledTooltipProperty, value); }
        }

        /// <summary> Gets or sets the AutomationIdTextValue property. </summary>
        public string AutomationIdTextValue
        {
            get { return (string)GetValue(AutomationIdTextValueProperty); }
            set { SetValue(AutomationIdTextValueProperty, value); }
        }

        /// <summary> Gets or sets the MaximumValueString property. </summary>
        public string MaximumValueString
        {
            get { return (string)GetValue(MaximunValueStringProperty); }
            set { SetValue(MaximunValueStringProperty, value); }
        }

        /// <summary> Gets or sets the IncrementButtonName property. </summary>
        public string IncrementButtonName
        {
            get { return (string)GetValue(IncrementButtonNameProperty); }
            set
            {
                SetValue(IncrementButtonNameProperty, value);
                // Bindings and styles set the dependency property without running this setter, so
                // OnCreateAutomationPeer copies the name onto the button again.
                m_incrementButton?.SetValue(AutomationProperties.NameProperty, value);
            }
        }

        /// <summary> Gets or sets the DecrementButtonName property. </summary>
        public string DecrementButtonName
        {
            get { return (string)GetValue(DecrementButtonNameProperty); }
            set
            {
                SetValue(DecrementButtonNameProperty, value);
                m_decrementButton?.SetValue(AutomationProperties.NameProperty, value);
            }
        }

        /// <summary> Gets or sets the AllowNegativeNumbers property. </summary>
        public bool AllowNegativeNumbers
        {
            get { return (bool)GetValue(AllowNegativeNumbersProperty); }
            set { SetValue(AllowNegativeNumbersProperty, value); }
        }

        /// <summary>
        ///     Handles every relevant key pressed on the textbox.
        /// </summary>
        /// <param name="sender">The textbox</param>
        /// <param name="e">Key event</param>
        public void HandledKeyDown(object sender, RoutedEventArgs e)
        {
            var args = e as KeyEventArgs;

            if (args != null)
            {
                var key = args.Key;

                // Alt combinations only move focus to the sender and are otherwise left unhandled.
                if (Keyboard.IsKeyDown(Key.LeftAlt))
                {
                    Keyboard.Focus((IInputElement)sender);
                    return;
                }

                // Left and Right keys move the caret when the TextBox has focus; anywhere else
                // they are swallowed.
                if (Keyboard.IsKeyDown(Key.Left) || Keyboard.IsKeyDown(Key.Right))
                {
                    args.Handled = !m_valueTextBox.IsFocused;
                    return;
                }

                // Backspace, Delete and Shift+Tab always pass through so editing and reverse tab
                // navigation still work.
                if (Keyboard.IsKeyDown(Key.Back) ||
                    Keyboard.IsKeyDown(Key.Delete) ||
                    (key == Key.Tab &&
                       (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))))
                {
                    args.Handled = false;
                    return;
                }

                // Up and Down step Value by SmallChange through the same methods as the buttons;
                // the key is then marked handled so the TextBox does not move its caret.
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    IncrementButtonOnClick(null, null);
                    args.Handled = true;
                    return;
                }

                if (Keyboard.IsKeyDown(Key.Down))
                {
                    DecrementButtonOnClick(null, null);
                    args.Handled = true;
                    return;
                }

                // Any other Shift combination is blocked, which keeps the symbols on shifted digit
                // keys out of the box.
                if (Keyboard.IsKeyDown(Key.LeftShift) ||
                    Keyboard.IsKeyDown(Key.RightShift))
                {
                    args.Handled = true;
                    return;
                }

                // Right Alt acts as AltGr on many layouts and could produce other characters, so
                // it is blocked as well.
                if (Keyboard.IsKeyDown(Key.RightAlt))
                {
                    args.Handled = true;
                    return;
                }

                if (AllowNegativeNumbers)
                {
                    // A minus sign is accepted only at caret position 0 and only if the text has
                    // none yet; otherwise the same digits-and-Tab rule as below applies.
                    if (m_valueTextBox.SelectionStart != 0 || m_valueTextBox.Text.Contains("-"))
                    {
                        args.Handled = (key < Key.D0 || key > Key.D9) &&
                                       (key < Key.NumPad0 || key > Key.NumPad9) &&
                                       key != Key.Tab;
                    }
                    else
                    {
                        // Handled is false, so the key is let through, for digits, keypad digits,
                        // Tab, OemMinus or Subtract; every other key is swallowed.
                        args.Handled = (key < Key.D0 || key > Key.D9) &&
                                       (key < Key.NumPad0 || key > Key.NumPad9) &&
                                       key != Key.Tab && key != Key.OemMinus &&
                                       key != Key.Subtract;
                    }
                }
                else
                {
                    // Without negatives, only main-row digits, keypad digits and Tab reach the
                    // TextBox.
                    args.Handled = (key < Key.D0 || key > Key.D9) &&
                                           (key < Key.NumPad0 || key > Key.NumPad9) &&
                                           key != Key.Tab;
                }
            }
        }

        /// <summary>
        ///     Initializes the tooltip on loaded event.
        /// </summary>
        /// <param name="sender">Object that launches the event.</param>
        /// <param name="e">Event Arguments.</param>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!m_toolTipInitialized)
            {
                // m_toolTipInitialized is still false here, so this first call makes
                // GetToolTipString build and cache the standard text.
                SetTooltip();
                m_toolTipInitialized = true;
            }
        }

        /// <summary>
        ///     Called when the ApplyTemplate() method is called.
        ///     Finds an instantiated visual tree for a control designed with a template and attaches event handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The direct casts throw if a part with that name exists but has another type; a
            // missing part gives null and is skipped below.
            m_valueTextBox = (TextBox)GetTemplateChild(PartValueTextBox);
            m_incrementButton = (RepeatButton)GetTemplateChild(PartIncrementButton);
            m_decrementButton = (RepeatButton)GetTemplateChild(PartDecrementButton);

            if (m_incrementButton != null)
            {
                m_incrementButton.Click += IncrementButtonOnClick;
            }

            if (m_decrementButton != null)
            {
                m_decrementButton.Click += DecrementButtonOnClick;
            }

            if (m_valueTextBox != null)
            {
                // Shows the current Value when the template is applied, since OnValueChanged fires
                // only on later changes.
                m_valueTextBox.Text = Value.ToString(CultureInfo.InvariantCulture);
                m_valueTextBox.LostFocus += ValueTextBoxOnLostFocus;
                m_valueTextBox.PreviewKeyDown += HandledKeyDown;
                m_valueTextBox.SetValue(AutomationProperties.AutomationIdProperty, AutomationIdTextValue);
                // Turning off the input method editor makes typed text arrive as plain key events,
                // so HandledKeyDown can filter it.
                InputMethod.SetIsInputMethodEnabled(m_valueTextBox, false);
            }
        }

        /// <summary>
        ///     Sets the value of the textbox when the RangeBase.Value dependency property is changed through this UI.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            if (m_valueTextBox != null)
            {
                // Value is formatted with the invariant culture, for example 2.5 shows as "2.5"
                // whatever the region.
                m_valueTextBox.Text = Value.ToString(CultureInfo.InvariantCulture);
            }

            base.OnValueChanged(oldValue, newValue);
        }

        /// <summary>
        ///     Names the buttons and creates the automation peer.
        /// </summary>
        /// <returns>Returns the automation peer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Copies the accessible names onto the buttons before the peer is created, since names
            // set through bindings never pass through the CLR setters.
            m_incrementButton?.SetValue(AutomationProperties.NameProperty, IncrementButtonName);
            m_decrementButton?.SetValue(AutomationProperties.NameProperty, DecrementButtonName);

            return base.OnCreateAutomationPeer();
        }

        /// <summary>
        ///     Sets the culture info.
        /// </summary>
        protected void SetCurrentCulture()
        {
            // Metric regions get de-DE, whose decimal separator is a comma; others get en-US,
            // which uses a period.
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
        ///     Called when the value of any dependency property on the NumericUpAndDown is changed.
        /// </summary>
        /// <param name="e">Information about what dependency property changed and how.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Before OnLoaded has built the tooltip, these changes are ignored; afterwards they
            // switch between the disabled text and the cached standard text.
            if ((e.Property.Name == "NotEnabledTooltip" || e.Property.Name == "IsEnabled") && m_toolTipInitialized)
            {
                SetTooltip();
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        ///     Sets the tooltip. If the control is disabled and there is a string specified for its tooltip when
        ///     disabled, that one is set as tooltip. Otherwise, the default tooltip is used.
        /// </summary>
        private void SetTooltip()
        {
            // If ToolTip already holds a ToolTip element, only its Content is replaced so its
            // styling is kept; otherwise the property takes the plain string.
            var toolTip = ToolTip as ToolTip;

            if (toolTip != null)
            {
                toolTip.Content = GetToolTipString();
            }
            else
            {
                ToolTip = GetToolTipString();
            }
        }

        private string GetToolTipString()
        {
            // A disabled control with a NotEnabledTooltip shows that text alone, without the
            // range.
            if (!IsEnabled && !string.IsNullOrEmpty(NotEnabledTooltip))
            {
                return NotEnabledTooltip;
            }

            if (m_toolTipInitialized)
            {
                return m_standardTooltip.Trim();
            }
            else
            {
                var initialTooltip = string.Empty;
                var maximumValueTooltip = string.Empty;

                // Only the Content of a ToolTip element is picked up as leading text; a ToolTip
                // set as a plain string is not.
                var initialToolTipContent = (ToolTip as ToolTip)?.Content;

                if (initialToolTipContent != null)
                {
                    initialTooltip = initialToolTipContent + ". ";
                }

                // With de-DE and Minimum 2.5, "{0:0.##}" gives "2,5"; with Minimum 0 it gives "0".
                var minimumValueNum = string.Format(m_currentCulture, "{0:0.##}", Minimum);
                var minimumValueTooltip = MinimumValueString + " " + minimumValueNum + ".";

                // The maximum sentence is left out when Maximum is not greater than Minimum.
                // Example: labels "Min" and "Max" with range 0 to 10 give "Min 0.Max 10.".
                if (Maximum > Minimum)
                {
                    var maximumValueNum = string.Format(m_currentCulture, "{0:0.##}", Maximum);
                    maximumValueTooltip = MaximumValueString + " " + maximumValueNum + ".";
                }

                // Cached here; later calls return this text until the control is recreated.
                m_standardTooltip = initialTooltip + minimumValueTooltip + maximumValueTooltip;
            }

            return m_standardTooltip.Trim();
        }

        private void ValueTextBoxOnLostFocus(object sender, RoutedEventArgs e)
        {
            int newValue;

            // NumberStyles.Any accepts leading and trailing whitespace and a sign. Text that does
            // not parse as an integer leaves Value as it is, and the box is reset to the current
            // Value.
            if (int.TryParse(m_valueTextBox.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
            {
                SetValueSafety(newValue);
                // Rewrites the text from the clamped Value, so typing 50 with Maximum 10 shows
                // "10".
                m_valueTextBox.Text = Value.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                m_valueTextBox.Text = Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        private void DecrementButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // SmallChange is the step for the Down key and the decrement button alike;
            // SetValueSafety keeps the result in range.
            SetValueSafety(Value - SmallChange);
        }

        private void IncrementButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            SetValueSafety(Value + SmallChange);
        }

        /// <summary>
        /// Clamps into [Minimum, Maximum] before assigning: with Maximum 10, Value 10 and
        /// SmallChange 1, an increment asks for 11 and stores 10.
        /// </summary>
        private void SetValueSafety(double newVal)
        {
            if (newVal > Maximum)
            {
                Value = Maximum;
            }
            else if (newVal < Minimum)
            {
                Value = Minimum;
            }
            else
            {
                Value = newVal;
            }
        }
    }
}
