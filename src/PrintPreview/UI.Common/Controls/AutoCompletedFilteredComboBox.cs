/*
 * Editable WPF combo box that narrows its drop-down to items whose text contains the typed text,
 * ignoring case. Typing is handled mostly in OnKeyUp, which compares the text with the snapshot
 * taken in OnPreviewKeyDown and then calls RefreshFilter to re-run FilterPredicate over the
 * control's own collection view. When nothing matches and NoResultsString is set, the items source
 * is swapped for a one-item list and ElementsEnabled turns false, until the next refresh restores
 * the remembered source. Selecting an item copies its text into the box and, if it measures wider
 * than VisualSizeInPixels, stores a middle-shortened copy that the focus and popup handlers put
 * back. The template must contain PART_Popup, the clear button is optional, and text changes
 * outside key handling are processed only after a left Alt key release.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// Provides a read/write combo box that filters its drop-down list to match the entered text.
    /// </summary>
    [TemplatePart(Name = "PART_ClearButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_EditableTextBox", Type = typeof(TextBox))]
    public class AutoCompletedFilteredComboBox : ComboBox
    {
        /// <summary>
        /// Initializes static members of the <see cref="AutoCompletedFilteredComboBox"/> class.
        /// </summary>
        static AutoCompletedFilteredComboBox()
        {
            // The class-level default style key points at ComboBox, while the instance constructor
            // sets DefaultStyleKey to this type, so each instance looks up a style keyed on
            // AutoCompletedFilteredComboBox.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompletedFilteredComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
            // Every value assigned to ItemsSource passes through CoerceItemsSource before
            // OnItemsSourceChanged sees it, so the source handed to that method is usually a
            // ListCollectionView wrapping the caller's list.
            ItemsSourceProperty.OverrideMetadata(typeof(AutoCompletedFilteredComboBox), new FrameworkPropertyMetadata(null, null, CoerceItemsSource));
            // An own view would otherwise select its current item, which the default view does not.
            IsSynchronizedWithCurrentItemProperty.OverrideMetadata(typeof(AutoCompletedFilteredComboBox), new FrameworkPropertyMetadata(false));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoCompletedFilteredComboBox"/> class.
        /// </summary>
        public AutoCompletedFilteredComboBox()
        {
            this.DefaultStyleKey = typeof(AutoCompletedFilteredComboBox);
            // Must not be null, because OnKeyUp reads m_previousFilter.Length when Delete or Back
            // changes the text.
            m_previousFilter = string.Empty;
        }

        /// <summary>
        /// Defines the <see cref="MinimumSearchLength" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumSearchLengthProperty = DependencyProperty.Register(
            "MinimumSearchLength",
            typeof(int),
            typeof(AutoCompletedFilteredComboBox),
            new UIPropertyMetadata(3));

        /// <summary>
        /// Defines the <see cref="Watermark" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark",
            typeof(string),
            typeof(AutoCompletedFilteredComboBox));

        /// <summary>
        /// Defines the <see cref="NoResultsString" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty NoResultsStringProperty = DependencyProperty.Register(
            "NoResultsString",
            typeof(string),
            typeof(AutoCompletedFilteredComboBox),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defines the <see cref="AllowUserTypedValue" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty AllowUserTypedValueProperty = DependencyProperty.Register(
            "AllowUserTypedValue",
            typeof(bool),
            typeof(AutoCompletedFilteredComboBox),
            new PropertyMetadata(false));

        /// <summary>
        /// Defines the <see cref="ClearButtonName" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ClearButtonNameProperty = DependencyProperty.Register(
            "ClearButtonName",
            typeof(string),
            typeof(AutoCompletedFilteredComboBox),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defines the <see cref="HasText" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty = DependencyProperty.Register(
            "HasText",
            typeof(bool),
            typeof(AutoCompletedFilteredComboBox),
            new PropertyMetadata());

        /// <summary>
        /// Defines the <see cref="ElementsEnabled" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ElementsEnabledProperty = DependencyProperty.Register(
            "ElementsEnabled",
            typeof(bool),
            typeof(AutoCompletedFilteredComboBox),
            new PropertyMetadata(true));

        /// <summary>
        /// Defines the <see cref="VisualSizeInPixels"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualSizeInPixelsProperty = DependencyProperty.Register(
            "VisualSizeInPixels",
            typeof(int),
            typeof(AutoCompletedFilteredComboBox),
            new UIPropertyMetadata(410));

        /// <summary>
        /// Defines the <see cref="TextFieldStyle" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty TextFieldStyleProperty = DependencyProperty.Register(
            "TextFieldStyle",
            typeof(Style),
            typeof(AutoCompletedFilteredComboBox));

        /// <summary>
        /// Defines the <see cref="MaxLength" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register(
            "MaxLength",
            typeof(int?),
            typeof(AutoCompletedFilteredComboBox),
            new PropertyMetadata(null, OnMaxLengthChanged));

        /// <summary>
        /// Watermark property for this control
        /// </summary>
        public string Watermark
        {
            get
            {
                return (string)GetValue(WatermarkProperty);
            }

            set
            {
                SetValue(WatermarkProperty, value);
            }
        }

        /// <summary>
        /// Maximum length of text that combobox can take.
        /// </summary>
        public int? MaxLength
        {
            // A null value leaves the editable text box's own MaxLength untouched;
            // OnMaxLengthChanged copies only non-null values.
            get
            {
                return (int?)GetValue(MaxLengthProperty);
            }

            set
            {
                SetValue(MaxLengthProperty, value);
            }
        }

        /// <summary>
        /// Flag that tells if user has entered a sign into an editable textbox.
        /// </summary>
        public bool HasText
        {
            // Recomputed from Text at the end of OnKeyUp, OnSelectionChanged and a handled
            // OnTextChanged.
            get
            {
                return (bool)GetValue(HasTextProperty);
            }

            private set
            {
                SetValue(HasTextProperty, value);
            }
        }

        /// <summary>
        /// Determine whenever elements in item source are browsable
        /// </summary>
        public bool ElementsEnabled
        {
            // False only while RefreshFilter has replaced the items with DefaultDictionary;
            // FilterPredicate then passes every item, and OnKeyUp skips its single-match
            // selection.
            get { return (bool)GetValue(ElementsEnabledProperty); }
            private set { SetValue(ElementsEnabledProperty, value); }
        }

        /// <summary>
        /// Visual size of the combo box.
        /// </summary>
        public int VisualSizeInPixels
        {
            // Compared in OnSelectionChanged with the GDI-measured width of the selected text; the
            // default is 410.
            get
            {
                return (int)GetValue(VisualSizeInPixelsProperty);
            }

            set
            {
                SetValue(VisualSizeInPixelsProperty, value);
            }
        }

        /// <summary>
        /// Style of the editable TextBox.
        /// </summary>
        public Style TextFieldStyle
        {
            get
            {
                return (Style)GetValue(TextFieldStyleProperty);
            }

            set
            {
                SetValue(TextFieldStyleProperty, value);
            }
        }

        /// <summary>
        /// String for displaying in the combobox's item not existing in list.
        /// </summary>
        public string NoResultsString
        {
            // Empty by default, which keeps RefreshFilter from ever showing the no-results item.
            get
            {
                return (string)GetValue(NoResultsStringProperty);
            }

            set
            {
                SetValue(NoResultsStringProperty, value);
            }
        }

        /// <summary>
        /// Whether user can type own value, not from the list of items
        /// </summary>
        public bool AllowUserTypedValue
        {
            // When false, OnTextBoxLostFocus wipes any text that did not end in a selection.
            get { return (bool)GetValue(AllowUserTypedValueProperty); }
            set { SetValue(AllowUserTypedValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets ClearButtonName.
        /// </summary>
        public string ClearButtonName
        {
            get
            {
                return (string)GetValue(ClearButtonNameProperty);
            }

            // Setting ClearButtonNameProperty directly, as bindings and XAML do, bypasses this
            // setter, so OnCreateAutomationPeer applies the name to the clear button as well.
            set
            {
                SetValue(ClearButtonNameProperty, value);

                if (m_clearButton != null)
                {
                    m_clearButton.SetValue(AutomationProperties.NameProperty, value);
                }
            }
        }

        /// <summary>
        /// Gets default dictionary holding the item displayed when there are no results.
        /// </summary>
        public List<NoResultsItem> DefaultDictionary
        {
            get
            {
                // Builds a new list on every read, holding one item whose Value and DisplayName
                // both equal NoResultsString; its List<NoResultsItem> type is what
                // CoerceItemsSource and OnItemsSourceChanged test to recognise it.
                return new List<NoResultsItem>()
                {
                    new NoResultsItem()
                    {
                        Value = NoResultsString,
                        DisplayName = NoResultsString
                    }
                };
            }
        }

        /// <summary>
        /// Gets or sets the length of the search string that triggers filtering.
        /// </summary>
        [DefaultValue(3), Category("Filtered ComboBox"), Description("Length of the search string that triggers filtering.")]
        public int MinimumSearchLength
        {
            [DebuggerStepThrough]
            get
            {
                // With the default of 3, one or two typed characters do not open the drop-down,
                // while an empty box or three or more characters do; the view is still refreshed
                // against Text in either case through ClearFilter.
                return (int)GetValue(MinimumSearchLengthProperty);
            }

            [DebuggerStepThrough]
            set
            {
                SetValue(MinimumSearchLengthProperty, value);
            }
        }

        /// <summary>
        /// Gets the textbox in the Template.
        /// </summary>
        public TextBox EditableTextBox
        {
            get 
            { 
                // Looked up in the template on every read, so it is null until a template
                // containing PART_EditableTextBox has been applied.
                return GetTemplateChild("PART_EditableTextBox") as TextBox;
            }
        }

        /// <summary>
        /// Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The clear button is optional; the popup below is required.
            m_clearButton = GetTemplateChild("PART_ClearButton") as Button;
            var popup = GetTemplateChild("PART_Popup") as System.Windows.Controls.Primitives.Popup;

            if (popup == null)
            {
                throw new System.NullReferenceException("Template parts are not defined.");
            }

            // Closing the popup re-runs the filter unless the box shows the shortened selection
            // text; see Popup_Closed.
            popup.Closed += this.Popup_Closed;

            if (m_clearButton != null)
            {
                m_clearButton.Click += this.OnClearButtonClick;
            }

            if (this.EditableTextBox != null)
            {
                this.EditableTextBox.GotFocus += OnTextBoxGotFocus;
                this.EditableTextBox.LostFocus += OnTextBoxLostFocus;
                this.EditableTextBox.TextChanged += OnTextChanged;

                // A selection made before the template existed: re-run the filter, then put the
                // shortened text computed by OnSelectionChanged, if any, into the new text box.
                if (this.SelectedItem != null)
                {
                    this.RefreshFilter();

                    if (m_textWithEllipsis != string.Empty)
                    {
                        EditableTextBox.Text = m_textWithEllipsis;
                    }
                }
            }
        }

        /// <summary>
        /// Called when ItemsSource changes.
        /// </summary>
        /// <param name="oldValue">Old ItemsSource for the ComboBox.</param>
        /// <param name="newValue">New ItemsSource for the ComboBox.</param>
        protected override void OnItemsSourceChanged(System.Collections.IEnumerable oldValue, System.Collections.IEnumerable newValue)
        {
            if (newValue != null)
            {
                // For a coerced ListCollectionView, GetDefaultView returns that view itself, so
                // the predicate goes on the control's own view rather than on a view shared with
                // other controls.
                ICollectionView newCollectionView = CollectionViewSource.GetDefaultView(newValue);
                newCollectionView.Filter += this.FilterPredicate;
            }

            if (oldValue != null)
            {
                ICollectionView oldCollectionView = CollectionViewSource.GetDefaultView(oldValue);
                if (oldCollectionView != null)
                {
                    // Detaches the predicate so the previous view stops filtering by this
                    // control's text.
                    oldCollectionView.Filter -= this.FilterPredicate;
                }
            }

            // The one-item no-results list is never remembered, so RefreshFilter can always switch
            // back to the last real source.
            if (!(newValue is List<NoResultsItem>))
            {
                m_originalItemsSource = newValue;
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// Resets the index to -1 if the user left the combobox without picking a valid item
        /// from the list. This is to tell the underlying ViewModel that this control won't
        /// hold a valid value anymore and to give it a chance to update itself.
        /// </summary>
        /// <param name="eventArgs">Information about the event.</param>
        protected override void OnPreviewLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs eventArgs)
        {
            base.OnPreviewLostKeyboardFocus(eventArgs);

            if (eventArgs == null)
            {
                return;
            }

            // Runs before focus leaves; an emptied box drops the selection, so SelectedIndex reads
            // -1 afterwards.
            if (this.Text.Length == 0)
            {
                this.SelectedIndex = -1;
                ToolTip = null;
            }
        }

        /// <summary>
        /// Handles Tab, Return, Escape, Down keys.
        /// </summary>
        /// <param name="eventArgs">Information about the event.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                // Tab and Return reach the base handler only while the drop-down is open, which is
                // then closed; with it closed the base handler never sees them.
                if (eventArgs.Key == Key.Tab || eventArgs.Key == Key.Return)
                {
                    if (this.IsDropDownOpen)
                    {
                        base.OnPreviewKeyDown(eventArgs);
                        this.IsDropDownOpen = false;
                    }
                }
                else if (eventArgs.Key == Key.Escape)
                {
                    // Escape resets selection, text, tooltip and filter, and the base handler is
                    // skipped.
                    this.IsDropDownOpen = false;
                    this.SelectedIndex = -1;
                    EditableTextBox.Text = string.Empty;
                    ToolTip = null;
                    this.ClearFilter();
                }
                else
                {
                    // Down opens the drop-down, then goes to the base handler like every other
                    // key.
                    if (eventArgs.Key == Key.Down)
                    {
                        this.IsDropDownOpen = true;
                    }

                    base.OnPreviewKeyDown(eventArgs);
                }

                // Snapshot of the text taken before the key's input is applied; OnKeyUp and
                // OnTextChanged compare against it to learn whether the key actually changed the
                // text.
                m_previousFilter = Text;
            }
        }

        /// <summary>
        /// Handles Up, Down, Return, Tab keys.
        /// </summary>
        /// <param name="eventArgs">Information about the event.</param>
        protected override void OnKeyUp(KeyEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                // Up and Down are excluded from refiltering; for them only HasText is updated.
                if ((eventArgs.Key != Key.Up) && (eventArgs.Key != Key.Down))
                {
                    if (eventArgs.Key == Key.Tab || eventArgs.Key == Key.Return)
                    {
                        if (IsKeyboardFocusWithin)
                        {
                            // ClearFilter empties m_currentFilter, but FilterPredicate reads Text,
                            // so this refresh still keeps only items containing the typed text.
                            this.ClearFilter();

                            // Skipped in no-results mode, so the placeholder item is never
                            // selected this way.
                            if (ElementsEnabled && this.ItemsSource != null)
                            {
                                ICollectionView availableItems = CollectionViewSource.GetDefaultView(ItemsSource);
                                availableItems.Refresh();

                                // The filter delegate's target is the combo box that attached
                                // FilterPredicate in OnItemsSourceChanged; if exactly one item
                                // survives, it is selected, e.g. pressing Tab after typing "let"
                                // when only one item contains "let".
                                AutoCompletedFilteredComboBox filteringComboBox = availableItems.Filter.Target as AutoCompletedFilteredComboBox;
                                if (filteringComboBox?.Items.Count == 1)
                                {
                                    this.SelectedItem = filteringComboBox.Items[0];
                                }
                            }
                        }
                    }
                    else if (eventArgs.Key == Key.LeftAlt)
                    {
                        // Arms OnTextChanged for a single text change; no other path sets this
                        // flag.
                        m_handleTextChanges = true;
                    }
                    else
                    {
                        // Runs only when this key changed the text since OnPreviewKeyDown.
                        if (Text != m_previousFilter)
                        {
                            // The caret is read before ClearFilter, because RefreshFilter
                            // reassigns Text.
                            int caretIndex = EditableTextBox.CaretIndex;
                            this.ClearFilter();

                            ToolTip = Text;
                            // Any edit drops the selection, so a partial match is never left
                            // selected.
                            SelectedIndex = -1;

                            // With MinimumSearchLength 3, "Le" leaves the drop-down as it was,
                            // while "Let" or an emptied box opens it.
                            if (Text.Length == 0 || Text.Length >= MinimumSearchLength)
                            {
                                if (eventArgs.Key == Key.Delete || eventArgs.Key == Key.Back)
                                {
                                    if (EditableTextBox.Text.Length > 0 && m_previousFilter.Length > 0)
                                    {
                                        m_currentFilter = Text;
                                        ToolTip = Text;
                                    }
                                }

                                RefreshFilter();

                                IsDropDownOpen = true;
                                // Collapses any selection before the caret is put back; Math.Min
                                // keeps the caret inside the text when it has become shorter.
                                this.EditableTextBox.SelectionStart = int.MaxValue;
                                this.EditableTextBox.CaretIndex = System.Math.Min(caretIndex, EditableTextBox.Text.Length);
                            }
                        }

                        base.OnKeyUp(eventArgs);
                        // m_currentFilter follows the text after every key that is not Up, Down,
                        // Tab, Return or left Alt.
                        m_currentFilter = Text;
                    }
                }

                HasText = Text.Length != 0;
            }
        }
        
        /// <summary>
        /// Updates the text and tooltip of the selection and shortens too long text with an ellipsis.
        /// </summary>
        /// <param name="e">Information about the event.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (e != null)
            {
                // Cleared first, so a selection that fits leaves no stale shortened text from an
                // earlier one.
                m_textWithEllipsis = string.Empty;

                if (e.AddedItems.Count > 0)
                {
                    ComboBoxItem selectedItem = e.AddedItems[0] as ComboBoxItem;

                    if (selectedItem != null)
                    {
                        // ComboBoxItem containers supply their Content; data items supply
                        // ToString().
                        Text = selectedItem.Content.ToString();
                    }
                    else
                    {
                        Text = e.AddedItems[0].ToString();
                    }

                    base.OnSelectionChanged(e);

                    // Each added item is measured; with several, the last one's tooltip and
                    // shortened text remain.
                    foreach (var item in e.AddedItems)
                    {
                        ComboBoxItem comboBoxItem = item as ComboBoxItem;
                        bool selectedItemIsContentControl = comboBoxItem != null;

                        int itemLength = selectedItemIsContentControl ? comboBoxItem.Content.ToString().Length : item.ToString().Length;
                        int ellipsisAdded = 0;
                        // Measured with the GDI default font rather than the control's font; see
                        // CalculateStringSizeInPixels.
                        SizeF sizeText = CalculateStringSizeInPixels(selectedItemIsContentControl ? comboBoxItem.Content.ToString() : item.ToString());

                        while (sizeText.Width > this.VisualSizeInPixels)
                        {
                            // The first pass keeps itemLength/2 characters at each end around the
                            // ellipsis, and each later pass removes one character per side. A
                            // 60-character text gives 30 + "..." + 30, then 29 + "..." + 29, and
                            // so on until the width is at most VisualSizeInPixels; an odd length
                            // such as 61 also gives 30 per side.
                            if (ellipsisAdded > 0)
                            {
                                itemLength -= 2;
                            }

                            string itemText = selectedItemIsContentControl ? comboBoxItem.Content.ToString() : item.ToString();
                            string text = string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", itemText.Substring(0, itemLength / 2), Ellipsis, item.ToString().Substring(item.ToString().Length - itemLength / 2));
                            m_textWithEllipsis = text;
                            sizeText = CalculateStringSizeInPixels(text);
                            ellipsisAdded++;
                        }

                        // The tooltip carries the full text, so nothing is lost when the box shows
                        // the shortened form.
                        ToolTip = selectedItemIsContentControl ? comboBoxItem.Content.ToString() : item.ToString();
                    }
                }

                HasText = Text.Length != 0;
            }
        }

        /// <summary>
        /// Called when automation peer is being created.
        /// </summary>
        /// <returns>Automation peer of the combo box.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            if (m_clearButton != null)
            {
                // Applied here as well because setting the dependency property directly bypasses
                // the ClearButtonName setter.
                m_clearButton.SetValue(AutomationProperties.NameProperty, ClearButtonName);
            }

            return base.OnCreateAutomationPeer();
        }

        /// <summary>
        /// Called when Button inside of the Filtering ComboBox is being clicked.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">e.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are not used.")]
        protected void OnClearButtonClick(object sender, RoutedEventArgs e)
        {
            // Same reset as Escape in OnPreviewKeyDown, except that the drop-down state is left
            // alone.
            SelectedIndex = -1;
            EditableTextBox.Text = string.Empty;
            ToolTip = null;
            ClearFilter();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters checked inside lambda.")]
        private static void OnMaxLengthChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is ComboBox control)
            {
                // The handler removes itself, so each queued change is applied once, as soon as
                // the control is loaded and its template exists.
                RoutedEventHandler applyMaxLength = null;
                applyMaxLength = (s, e) =>
                {
                    control.Loaded -= applyMaxLength;
                    TextBox tb = (TextBox)control.Template.FindName("PART_EditableTextBox", control);
                    // A null new value leaves the text box's MaxLength as it was instead of
                    // resetting it.
                    if (tb != null && args.NewValue != null)
                    {
                        tb.SetValue(TextBox.MaxLengthProperty, args.NewValue);
                    }
                };

                if (control.IsLoaded)
                {
                    // Already loaded: apply at once; the lambda ignores its sender and arguments,
                    // so null is accepted.
                    applyMaxLength(control, null);
                }
                else
                {
                    control.Loaded += applyMaxLength;
                }
            }
        }

        /// <summary>
        /// Gives the control its own view of a list, as the default view and its filter are shared by every control bound to the list.
        /// </summary>
        /// <param name="obj">The combo box.</param>
        /// <param name="value">The new ItemsSource.</param>
        /// <returns>An own view of the list, or the value itself.</returns>
        private static object CoerceItemsSource(DependencyObject obj, object value)
        {
            System.Collections.IList list = value as System.Collections.IList;
            // Each assignment of an IList other than the no-results list gets a fresh
            // ListCollectionView; null and non-IList sequences pass through unchanged and keep the
            // shared default view.
            return list != null && !(value is List<NoResultsItem>) ? new ListCollectionView(list) : value;
        }

        private static SizeF CalculateStringSizeInPixels(string item)
        {
            // The 1x1 bitmap only provides a GDI+ Graphics to measure with; both are disposed once
            // the size is returned.
            using (var bmp = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(bmp))
                {
                    return graphics.MeasureString(item, System.Drawing.SystemFonts.DefaultFont);
                }
            }
        }

        private void RefreshFilter()
        {
            if (ItemsSource != null)
            {
                // Kept because swapping ItemsSource below can change Text; it is written back at
                // the end.
                var currentText = Text;

                // Leaving no-results mode: the last real source comes back before the refresh, so
                // the filter runs over real items again.
                if (!ElementsEnabled)
                {
                    SetCurrentValue(ItemsSourceProperty, m_originalItemsSource);
                    ElementsEnabled = true;
                }

                ICollectionView itemsView = CollectionViewSource.GetDefaultView(ItemsSource);
                // Re-runs FilterPredicate against the current Text.
                itemsView.Refresh();

                // Nothing matched and a no-results text exists: the one-item list replaces the
                // items, and with ElementsEnabled false the predicate lets it through. With
                // NoResultsString empty the drop-down is simply left empty.
                if (itemsView.IsEmpty && NoResultsString.Length != 0)
                {
                    SetCurrentValue(ItemsSourceProperty, DefaultDictionary);
                    ICollectionView availableItems = CollectionViewSource.GetDefaultView(ItemsSource);
                    ElementsEnabled = false;
                    availableItems.Refresh();
                    // Keeps the no-results entry from being selected.
                    this.SelectedIndex = -1;
                }

                Text = m_currentFilter = currentText;
            }
        }

        private void ClearFilter()
        {
            // Resets only the stored filter text; the refresh still filters by Text.
            m_currentFilter = string.Empty;
            RefreshFilter();
        }

        private bool FilterPredicate(object value)
        {
            if (value == null)
            {
                // Null items are never shown.
                return false;
            }

            // An empty box shows every item, and in no-results mode the single placeholder passes.
            if (Text.Length == 0 || !ElementsEnabled)
            {
                return true;
            }

            // Case-insensitive substring match with current-culture lowercasing: "let" matches
            // "Letter" and "US Letter" but not "Legal".
            return value.ToString().ToLower(CultureInfo.CurrentCulture).Contains(Text.ToLower(CultureInfo.CurrentCulture));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are not used.")]
        private void Popup_Closed(object sender, System.EventArgs e)
        {
            // Skips the refresh while Text equals the shortened selection text, which would
            // otherwise become the filter.
            if (Text != m_textWithEllipsis)
            {
                this.RefreshFilter();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are not used.")]
        private void OnTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            // A ComboBoxItem selection gets its full Content back in place of the shortened
            // display; data-item selections are left as they are.
            if (SelectedItem != null)
            {
                ComboBoxItem selectedItem = SelectedItem as ComboBoxItem;
                if (selectedItem != null)
                {
                    ((TextBox)sender).Text = selectedItem.Content.ToString();
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are not used.")]
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Shows the shortened form of the selection when OnSelectionChanged computed one.
            if (m_textWithEllipsis != string.Empty)
            {
                ((TextBox)sender).Text = m_textWithEllipsis;
            }
            
            // No selection means the typed text did not end on an item.
            if (SelectedItem == null)
            {
                // Unless typed values are allowed, the text is wiped and the filter refreshed so
                // the full list returns.
                if (!AllowUserTypedValue)
                {
                    ToolTip = null;

                    // Empty text, clear items - fill items again
                    ((TextBox)sender).Text = string.Empty;
                    this.RefreshFilter();
                }

                // The drop-down closes whether or not the typed text was kept.
                IsDropDownOpen = false;
            }            
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are not used.")]
        private void OnTextChanged(object sender, RoutedEventArgs e)
        {
            // Reacts only after a left Alt release armed the flag in OnKeyUp, and only when the
            // text differs from the key-down snapshot; the flag is cleared at the end.
            if (m_handleTextChanges && Text != m_previousFilter)
            {
                ClearFilter();
                ToolTip = Text;
                SelectedIndex = -1;
                if (Text.Length == 0 || Text.Length >= MinimumSearchLength)
                {
                    this.RefreshFilter();

                    // Unlike OnKeyUp, the caret is read here after RefreshFilter has rewritten
                    // Text.
                    int caretIndex = EditableTextBox.CaretIndex;
                    IsDropDownOpen = true;
                    EditableTextBox.SelectionStart = int.MaxValue;
                    EditableTextBox.CaretIndex = caretIndex;
                }

                m_currentFilter = Text;
                HasText = Text.Length != 0;
                m_handleTextChanges = false;
            }
        }

        /// <summary>
        /// Text as it stood at the latest OnPreviewKeyDown.
        /// </summary>
        private string m_previousFilter;
        private Button m_clearButton;
        private const string Ellipsis = "...";
        /// <summary>
        /// Middle-shortened text of the current selection, or empty when the selection fits within
        /// VisualSizeInPixels.
        /// </summary>
        private string m_textWithEllipsis = string.Empty;
        /// <summary>
        /// Text recorded after each filter pass; FilterPredicate itself reads Text, not this field.
        /// </summary>
        private string m_currentFilter = string.Empty;
        /// <summary>
        /// Last items source that was not the no-results list, restored by RefreshFilter.
        /// </summary>
        private System.Collections.IEnumerable m_originalItemsSource;
        /// <summary>
        /// One-shot switch set by a left Alt release and cleared by OnTextChanged.
        /// </summary>
        private bool m_handleTextChanges = false;
    }
}
