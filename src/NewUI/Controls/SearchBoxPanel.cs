/*
 * A ListBox-derived control whose template supplies a toggle button, two tab items and a filtered
 * combo box. Checking the button selects the search tab and focuses the combo's text box once it
 * shows, and unchecking returns to the content tab. An item picked in the combo becomes this
 * control's SelectedItem, so listeners see combo picks through the normal ListBox selection path.
 * OnApplyTemplate must run before any of this works, and it throws if a part is missing.
 * Automation names for the button, combo and clear button are kept in dependency properties and
 * copied onto the parts when set and when the automation peer is created.
 */
using NewUI.Controls.AutomationPeers;
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.ComponentModel;

namespace NewUI.Controls
{
    /// <summary>
    /// Represents a search panel with a filtered combo box
    /// </summary>
    [TemplatePart(Name = SearchButtonTemplateName, Type = typeof(ToggleButton))]
    [TemplatePart(Name = ContentPanelTemplateName, Type = typeof(TabItem))]
    [TemplatePart(Name = SearchPanelTemplateName, Type = typeof(TabItem))]
    [TemplatePart(Name = SearchComboTemplateName, Type = typeof(AutoCompletedFilteredComboBox))]
    public class SearchBoxPanel : ListBox
    {
        static SearchBoxPanel()
        {
            // Points the default style lookup at this type, so the theme's style and template for
            // SearchBoxPanel are used instead of the ListBox ones.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchBoxPanel), new FrameworkPropertyMetadata(typeof(SearchBoxPanel)));
            // The panel itself takes no keyboard focus, and Tab moves through its parts with local
            // tab indexes.
            FocusableProperty.OverrideMetadata(typeof(SearchBoxPanel), new FrameworkPropertyMetadata(false));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(SearchBoxPanel), new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        }
        public SearchBoxPanel()
        {
            DefaultStyleKey = typeof(SearchBoxPanel);
        }

        /// <summary>
        /// Detaches the handlers OnApplyTemplate attached; each field stays null when no template
        /// was applied, hence the checks.
        /// </summary>
        ~SearchBoxPanel()
        {
            if (m_searchButton != null)
            {
                m_searchButton.Checked -= OnSearchButtonChecked;
                m_searchButton.Unchecked -= OnSearchButtonUnchecked;
            }

            if (m_searchCombo != null)
            {
                m_searchCombo.SelectionChanged -= OnComboSelectionChanged;
            }
        }

        /// <summary>
        /// Bubbling routed event raised each time the search button becomes checked, before the
        /// search tab is selected.
        /// </summary>
        public event RoutedEventHandler SearchActivated
        {
            add { AddHandler(SearchActivatedEvent, value); }
            remove { RemoveHandler(SearchActivatedEvent, value); }
        }

        public string Watermark
        {
            // The `as` cast returns null for an unset property, since WatermarkProperty registers
            // no default.
            get { return GetValue(WatermarkProperty) as string; }
            set { SetValue(WatermarkProperty, value); }
        }

        public string NoResultsString
        {
            get { return (string)GetValue(NoResultsStringProperty); }
            set { SetValue(NoResultsStringProperty, value); }
        }

        public FrameworkElement PanelContent
        {
            get { return (FrameworkElement)GetValue(PanelContentProperty); }
            set { SetValue(PanelContentProperty, value); }
        }

        public IEnumerable RecentItemsSource
        {
            get { return (IEnumerable)GetValue(RecentItemsSourceProperty); }
            set { SetValue(RecentItemsSourceProperty, value); }
        }

        public Style ToggleButtonStyle
        {
            get { return (Style)GetValue(ToggleButtonStyleProperty); }
            set { SetValue(ToggleButtonStyleProperty, value); }
        }

        public Style FilteredComboBoxStyle
        {
            get { return (Style)GetValue(FilteredComboBoxStyleProperty); }
            set { SetValue(FilteredComboBoxStyleProperty, value); }
        }

        /// <summary>
        /// Besides storing the value, pushes it onto the button's automation name when the template
        /// is already applied.
        /// </summary>
        public string SearchButtonName
        {
            get { return (string)GetValue(SearchButtonNameProperty); }
            // Values set by bindings, styles or XAML go straight to the dependency property and
            // skip this setter; OnCreateAutomationPeer copies them later.
            set
            {
                SetValue(SearchButtonNameProperty, value);
                m_searchButton?.SetValue(AutomationProperties.NameProperty, value);
            }
        }

        public string ComboBoxName
        {
            get { return (string)GetValue(ComboBoxNameProperty); }
            set
            {
                SetValue(ComboBoxNameProperty, value);
                m_searchCombo?.SetValue(AutomationProperties.NameProperty, value);
            }
        }

        /// <summary>
        /// Forwarded to the combo's ClearButtonName rather than to an automation property, so the
        /// combo decides where it goes.
        /// </summary>
        public string ComboBoxClearButtonName
        {
            get { return (string)GetValue(ComboBoxClearButtonNameProperty); }
            set
            {
                SetValue(ComboBoxClearButtonNameProperty, value);
                if (m_searchCombo != null)
                {
                    m_searchCombo.ClearButtonName = value;
                }
            }
        }


        /// <summary>
        /// Gets/sets the minimum required search string length in order to
        /// filter the list items. The default value is 3
        /// </summary>
        [Description("Length of the search string that triggers filtering."), Category("Filtered ComboBox"), DefaultValue(3)]
        public int MinimumSearchLength
        {
            [DebuggerStepThrough]
            get { return (int)GetValue(MinimumSearchLengthProperty); }
            [DebuggerStepThrough]
            set { SetValue(MinimumSearchLengthProperty, value); }
        }

        /// <summary>
        /// This function is called when a ControlTemplate has been applied to the control
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GetTemplateChild returns null for a missing name, and `as` also yields null when a
            // part has the wrong type.
            m_searchButton = GetTemplateChild(SearchButtonTemplateName) as ToggleButton;
            m_contentPanel = GetTemplateChild(ContentPanelTemplateName) as TabItem;
            m_searchPanel = GetTemplateChild(SearchPanelTemplateName) as TabItem;
            m_searchCombo = GetTemplateChild(SearchComboTemplateName) as AutoCompletedFilteredComboBox;

            // Any missing or wrongly typed part stops template application, so the handlers below
            // can use the fields without null checks.
            if (m_searchButton == null || m_contentPanel == null || m_searchPanel == null || m_searchCombo == null)
                throw new NullReferenceException("Template parts are not defined.");

            // Handlers are attached on every template application; the finalizer removes them from
            // the last parts stored.
            m_searchButton.Checked += OnSearchButtonChecked;
            m_searchButton.Unchecked += OnSearchButtonUnchecked;
            m_searchCombo.SelectionChanged += OnComboSelectionChanged;
        }

        /// <summary>
        /// Copies the current name properties onto the parts each time a peer is requested, then
        /// returns one cached peer for the control's lifetime.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            m_searchButton?.SetValue(AutomationProperties.NameProperty, SearchButtonName);
            if (m_searchCombo != null)
            {
                m_searchCombo.SetValue(AutomationProperties.NameProperty, ComboBoxName);
                m_searchCombo.ClearButtonName = ComboBoxClearButtonName;
            }

            return m_automationPeer ?? (m_automationPeer = new SearchBoxPanelAutomationPeer(this));
        }

        /// <summary>
        /// Selecting the search tab first and then calling ApplyTemplate on the combo makes sure
        /// EditableTextBox exists before it is used. Removing the handler before adding it keeps a
        /// single subscription however often the button is checked.
        /// </summary>
        private void OnSearchButtonChecked(object sender, RoutedEventArgs e)
        {
            RaiseSearchActivatedEvent();
            m_searchPanel.IsSelected = true;
            m_searchCombo.ApplyTemplate();

            if (m_searchCombo.EditableTextBox != null)
            {
                m_searchCombo.EditableTextBox.IsVisibleChanged -= OnEditableTextBoxIsVisibleChanged;
                m_searchCombo.EditableTextBox.IsVisibleChanged += OnEditableTextBoxIsVisibleChanged;
            }
        }

        /// <summary>
        /// Focus is set only when the text box turns visible (NewValue true), since a text box that
        /// is not yet shown after the tab switch would not keep focus.
        /// </summary>
        private void OnEditableTextBoxIsVisibleChanged(object o, DependencyPropertyChangedEventArgs args)
        {
            var tb = o as TextBox;
            if (tb != null && (bool)args.NewValue)
            {
                tb.Focus();
            }
        }

        /// <summary>
        /// Selecting the content tab deselects the search tab, hiding the combo.
        /// </summary>
        private void OnSearchButtonUnchecked(object sender, RoutedEventArgs e)
        {
            m_contentPanel.IsSelected = true;
        }

        /// <summary>
        /// Null args or an empty AddedItems are ignored, and only the first added item is used.
        /// </summary>
        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e != null && e.AddedItems != null && e.AddedItems.Count > 0)
            {
                // Selecting another item raises SelectionChanged itself; an item already selected raises it here.
                bool isAlreadySelected = Equals(SelectedItem, e.AddedItems[0]);
                SelectedItem = e.AddedItems[0];
                if (isAlreadySelected)
                {
                    // Passes on the combo's own args, so handlers here get the combo's AddedItems
                    // and RemovedItems. Example: SelectedItem is already A and the combo picks A
                    // again. Setting SelectedItem to A changes nothing, so this call is what
                    // notifies listeners.
                    OnSelectionChanged(e);
                }
            }
        }

        private void RaiseSearchActivatedEvent()
        {
            RaiseEvent(new RoutedEventArgs(SearchActivatedEvent));
        }

        /// <summary>
        /// Default of 3 matches the DefaultValue attribute on MinimumSearchLength.
        /// </summary>
        public static readonly DependencyProperty MinimumSearchLengthProperty =
            DependencyProperty.Register("MinimumSearchLength", typeof(int), typeof(SearchBoxPanel), new UIPropertyMetadata(3));

        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(SearchBoxPanel));

        /// <summary>
        /// Defaults to an empty string, unlike Watermark, which defaults to null.
        /// </summary>
        public static readonly DependencyProperty NoResultsStringProperty = DependencyProperty.Register("NoResultsString", typeof(string), typeof(SearchBoxPanel), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty PanelContentProperty =
            DependencyProperty.Register("PanelContent", typeof(FrameworkElement), typeof(SearchBoxPanel), new UIPropertyMetadata(null));

        public static readonly DependencyProperty RecentItemsSourceProperty = DependencyProperty.Register("RecentItemsSource", typeof(IEnumerable), typeof(SearchBoxPanel));

        public static readonly DependencyProperty ToggleButtonStyleProperty = DependencyProperty.Register("ToggleButtonStyle", typeof(Style), typeof(SearchBoxPanel));
        public static readonly DependencyProperty FilteredComboBoxStyleProperty = DependencyProperty.Register("FilteredComboBoxStyle", typeof(Style), typeof(SearchBoxPanel));

        /// <summary>
        /// Bubbling lets any ancestor handle activation without a reference to this control.
        /// </summary>
        public static readonly RoutedEvent SearchActivatedEvent = EventManager.RegisterRoutedEvent("SearchActivated",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchBoxPanel));

        /// <summary>
        /// The three automation name properties default to empty strings, so an unset name reaches
        /// the parts as empty, not null.
        /// </summary>
        public static readonly DependencyProperty SearchButtonNameProperty = DependencyProperty.Register("SearchButtonName", typeof(string), typeof(SearchBoxPanel), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ComboBoxNameProperty = DependencyProperty.Register("ComboBoxName", typeof(string), typeof(SearchBoxPanel), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ComboBoxClearButtonNameProperty = DependencyProperty.Register("ComboBoxClearButtonName", typeof(string), typeof(SearchBoxPanel), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Template parts stay null until OnApplyTemplate succeeds; the property setters and
        /// OnCreateAutomationPeer skip them while null.
        /// </summary>
        private ToggleButton m_searchButton = null;
        private TabItem m_contentPanel = null;
        private TabItem m_searchPanel = null;
        private AutoCompletedFilteredComboBox m_searchCombo = null;
        /// <summary>
        /// These names must match the x:Name values in the control template, and the TemplatePart
        /// attributes on the class declare them.
        /// </summary>
        private const string SearchButtonTemplateName = "PART_SearchButton";
        private const string ContentPanelTemplateName = "PART_ContentPanel";
        private const string SearchPanelTemplateName = "PART_SearchPanel";
        private const string SearchComboTemplateName = "PART_SearchCombo";
        /// <summary>
        /// Created on the first OnCreateAutomationPeer call and reused after that.
        /// </summary>
        private SearchBoxPanelAutomationPeer m_automationPeer = null;
    }
}
