namespace NewUI.Controls
{
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents a text field designed to print numbers as well as strings.
    /// </summary>
    public class CustomsNumericTextBox : NumericTextBox
    {
        /// <summary>
        /// Constructor for the Custom Numeric Text Box
        /// </summary>
        public CustomsNumericTextBox()
        {
            // Both handlers replace the DefaultText placeholder on focus and restore it on blur.
            GotFocus += ValueTextBoxOnGotFocus;
            LostFocus += ValueTextBoxOnLostFocus;
        }
        
        /// <summary>
        /// Dependency property that saves the information on the state of an empty page size
        /// </summary>
        public static readonly DependencyProperty IsCustomPageSizeEmptyProperty = DependencyProperty.Register("IsCustomPageSizeEmpty", typeof(bool), typeof(CustomsNumericTextBox), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// Dependency property that saves the information on the text to be shown if textbox is empty
        /// </summary>
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty.Register("DefaultText", typeof(string), typeof(CustomsNumericTextBox), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Dependency property that saves the information on a double value inside a CustomsNumericTextBox
        /// </summary>
        public static readonly DependencyProperty CustomValueProperty = DependencyProperty.Register("CustomValue", typeof(double), typeof(CustomsNumericTextBox), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets a value indicating whether the Custom Page Size is Empty right now
        /// </summary>
        public bool IsCustomPageSizeEmpty
        {
            get { return (bool)GetValue(IsCustomPageSizeEmptyProperty); }
            set { SetValue(IsCustomPageSizeEmptyProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the default text of the control box when it is empty
        /// </summary>
        public string DefaultText
        {
            get { return (string)GetValue(DefaultTextProperty); }
            set { SetValue(DefaultTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the value typed in the control box
        /// </summary>
        public double CustomValue
        {
            get { return (double)GetValue(CustomValueProperty); }
            set { SetValue(CustomValueProperty, value); }
        }

        /// <summary>
        /// This method formats the text from the numeric text box according to the value
        /// inside the numeric text box
        /// </summary>
        /// <param name="textBox">Represents the control whose text is determined within the text box</param>
        public override void FormatText(TextBox textBox)
        {
            // The placeholder is never run through the number format.
            if (Text.Equals(DefaultText))
            {
                return;
            }

            // Uses FormatNumber and CurrentCulture from NumericTextBox.
            Text = string.Format(CurrentCulture, FormatNumber, CustomValue);
        }

        /// <summary>
        /// Called when the text box loses focus. Expands the method OnLostFocus in NumericTextBox class.
        /// </summary>
        /// <param name="sender">Represents the control upon which the method was called</param>
        /// <param name="e">Contains information about the event that called the method</param>
        protected override void ValueTextBoxOnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox valueTextBox))
            {
                return;
            }

            // Empty text or the placeholder resets the value to 0 and shows the placeholder again.
            if (valueTextBox.Text == DefaultText || valueTextBox.Text.Length == 0)
            {
                IsCustomPageSizeEmpty = true;
                CustomValue = 0.0;
                valueTextBox.Text = DefaultText;
                return;
            }

            // If value out of range enforce range
            if (CustomValue < Minimum)
            {
                CustomValue = Minimum;
            }
            else if (CustomValue > Maximum)
            {
                CustomValue = Maximum;
            }

            // Otherwise format text
            this.FormatText(valueTextBox);

            // Formatting that yields empty text is treated like an empty box.
            if (!string.IsNullOrEmpty(valueTextBox.Text))
            {
                return;
            }

            CustomValue = 0;
            IsCustomPageSizeEmpty = true;
            valueTextBox.Text = DefaultText;
        }

        /// <summary>
        /// Called when the text inside the text box for custom printer properties is changed
        /// </summary>
        /// <param name="sender">Represents the TextBox control that triggered the event call</param>
        /// <param name="e">Contains information about the Event that has triggered the function call</param>
        protected override void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox valueTextBox))
            {
                return;
            }

            // Still true as long as text parsed to double
            if (double.TryParse(
                Text.Replace(',', '.'),
                NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture,
                out var tempValue) && Text.Length > 0)
            {
                CustomValue = tempValue;
            }

            // The placeholder text is kept away from the base text handling.
            if (valueTextBox.Text != DefaultText)
            {
                base.HandleTextChanged(sender, e);
            }
        }

        /// <summary>
        /// Updates the visual appearance of the text box every time that a custom page
        /// size value has been changed and that value is different than the default value
        /// </summary>
        /// <param name="e">Contains information on the Event destined to update the visual appearance</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // On property value change check which one – and update UI if not – focused textbox
            if (e.Property.Equals(CustomValueProperty) && !this.IsFocused)
            {
                this.FormatText(this);
            }
        }

        /// <summary>
        /// Sets the indicator of the custom page size to the empty state
        /// </summary>
        /// <param name="sender">Represents the control upon which the method was called</param>
        /// <param name="e">Contains information about the event that called the method</param>
        private void ValueTextBoxOnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus clears both the placeholder and the empty flag.
            IsCustomPageSizeEmpty = false;
            if (sender is TextBox valueTextBox && valueTextBox.Text == DefaultText)
            {
                valueTextBox.Text = string.Empty;
            }
        }
    }
}
