/*
 * Extends a categorized combo box with a Button taken from the control template, whose command,
 * label, tooltip, visibility and enabled state come from dependency properties. Up and Down keys
 * move focus between that button and the list. Down moves from the last enabled, visible item to
 * the button, and Up moves from the first such item to it. Those two items are cached and
 * recomputed only after the item collection has changed. A SelectionChanged handler refills a null
 * selection from SelectedIndex or, failing that, from the second item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NewUI.Controls
{
    [TemplatePart(Name = AddButtonTemplateName, Type = typeof(Button))]
    public class PaperSizeComboBox : CategorizedComboBox
    {
        static PaperSizeComboBox()
        {
            ButtonCommandProperty = DependencyProperty.Register("ButtonCommand", typeof(ICommand), typeof(PaperSizeComboBox), new PropertyMetadata(null));
            ButtonLocalizedStringProperty = DependencyProperty.Register("ButtonLocalizedString", typeof(String), typeof(PaperSizeComboBox), new PropertyMetadata(null));
            IsButtonVisibleProperty = DependencyProperty.Register("IsButtonVisible", typeof(Boolean), typeof(PaperSizeComboBox), new PropertyMetadata(true));
            IsButtonEnabledProperty = DependencyProperty.Register("IsButtonEnabled", typeof(Boolean), typeof(PaperSizeComboBox), new PropertyMetadata(true));
            CreateButtonToolTipStringProperty = DependencyProperty.Register("CreateButtonToolTipString", typeof(String), typeof(PaperSizeComboBox), new PropertyMetadata(String.Empty));

            // Points the default style lookup at this type, so the theme style keyed by
            // PaperSizeComboBox supplies the template, and that template must contain
            // PART_AddButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PaperSizeComboBox), new FrameworkPropertyMetadata(typeof(PaperSizeComboBox)));
        }

        public PaperSizeComboBox()
        {
            SelectionChanged += AssignSelectedItem;
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }

        public String ButtonLocalizedString
        {
            get { return (String)GetValue(ButtonLocalizedStringProperty); }
            set { SetValue(ButtonLocalizedStringProperty, value); }
        }

        public bool IsButtonVisible
        {
            get { return (Boolean)GetValue(IsButtonVisibleProperty); }
            set { SetValue(IsButtonVisibleProperty, value); }
        }

        public bool IsButtonEnabled
        {
            get { return (Boolean)GetValue(IsButtonEnabledProperty); }
            set { SetValue(IsButtonEnabledProperty, value); }
        }

        public String CreateButtonToolTipString
        {
            get { return (String)GetValue(CreateButtonToolTipStringProperty); }
            set { SetValue(CreateButtonToolTipStringProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_addButton = GetTemplateChild(AddButtonTemplateName) as Button;
            // A template without a Button named PART_AddButton makes this throw, which keeps
            // m_addButton non-null for OnPreviewKeyDown.
            if (m_addButton == null)
            {
                throw new NullReferenceException("Template parts are not defined.");
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Only marks the cached first and last items as stale; they are recomputed on the next
            // Up or Down key.
            m_itemsChanged = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (Items.IsEmpty || (e.Key != Key.Down && e.Key != Key.Up))
            {
                base.OnPreviewKeyDown(e);
                return;
            }

            if (!(m_addButton.IsVisible && m_addButton.IsEnabled))
            {
                base.OnPreviewKeyDown(e);
                return;
            }

            if (m_itemsChanged)
            {
                // ContainerFromItem gives null for items whose container has not been generated,
                // and OfType drops those nulls, so the list holds only realized containers in item
                // order.
                List<UIElement> items = Items.Cast<object>().Select(item => ItemContainerGenerator.ContainerFromItem(item)).OfType<UIElement>().ToList();

                // Example: with containers A (disabled), B, C and D (collapsed), m_firstItem is B
                // and m_lastItem is C.
                m_firstItem = items.FirstOrDefault(item => item.IsEnabled && item.IsVisible);
                m_lastItem = items.LastOrDefault(item => item.IsEnabled && item.IsVisible);

                m_itemsChanged = false;
            }

            if (e.Key == Key.Down)
            {   
                // From the button, Down moves focus to the next element without setting Handled,
                // so the base class still gets the key.
                if (m_addButton.IsFocused)
                {
                    m_addButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (m_lastItem != null && m_lastItem.IsFocused)
                {
                    // Down on the last usable item jumps to the button, and Handled keeps the base
                    // class from also acting on the key.
                    m_addButton.Focus();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Up)
            {
                if (m_addButton.IsFocused)
                {
                    m_addButton.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
                else if (m_firstItem != null && m_firstItem.IsFocused)
                {
                    m_addButton.Focus();
                    e.Handled = true;
                }
            }

            base.OnPreviewKeyDown(e);
        }

        private void AssignSelectedItem(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedItem == null)
            {
                // Example: with three items and SelectedIndex -1, the range test fails and
                // Items[1] is selected; with one item and SelectedIndex -1 nothing is selected.
                if (SelectedIndex >= 0 && SelectedIndex < Items.Count)
                {
                    // Assigning SelectedItem raises SelectionChanged again, but SelectedItem is
                    // then non-null, so the nested call does nothing.
                    SelectedItem = Items[SelectedIndex];
                }
                else if (Items.Count > 1)
                {
                    SelectedItem = Items[1];
                }
            }
        }
        
        public static readonly DependencyProperty ButtonCommandProperty;
        public static readonly DependencyProperty ButtonLocalizedStringProperty;
        public static readonly DependencyProperty IsButtonVisibleProperty;
        public static readonly DependencyProperty IsButtonEnabledProperty;
        public static readonly DependencyProperty CreateButtonToolTipStringProperty;

        private const string AddButtonTemplateName = "PART_AddButton";

        private Button m_addButton;

        // First and last items are used for keyboard navigation purposes
        private UIElement m_firstItem;     
        
        private UIElement m_lastItem;

        /// <summary>
        /// Starts false and is set only by OnItemsChanged, so the first and last items are computed
        /// only after the item collection has changed at least once.
        /// </summary>
        private bool m_itemsChanged;
    }
}
