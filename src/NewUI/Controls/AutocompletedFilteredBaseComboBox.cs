using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace NewUI.Controls
{
	/// <summary>
	/// ComboBox фильтрующий отображаемые элементы в зависимости от вводимого в поиск текста
	/// </summary>
	public class AutoCompletedFilteredBaseComboBox : ComboBox
	{
		public static readonly DependencyProperty MinimumSearchLengthProperty = DependencyProperty.Register("MinimumSearchLength", typeof(int), typeof(AutoCompletedFilteredBaseComboBox), new UIPropertyMetadata(3));

		private string m_currentFilter = string.Empty;
		private string m_previousFilter;
		/// <summary>
		/// Starts at 0, so a control that never had a selection picks the first item when it loses
		/// focus.
		/// </summary>
		private int m_lastValidSelectedIndex;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AutoCompletedFilteredBaseComboBox"/>,
		/// </summary>
		public AutoCompletedFilteredBaseComboBox()
		{
			m_previousFilter = string.Empty;
		}

		static AutoCompletedFilteredBaseComboBox()
		{
			// Reuses the ComboBox style and template, which supply PART_EditableTextBox.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompletedFilteredBaseComboBox), new FrameworkPropertyMetadata(typeof(ComboBox)));
			// An IList source is replaced by this control's own ListCollectionView, so the filter
			// does not affect other controls bound to the same list. Other enumerables keep the
			// shared default view.
			ItemsSourceProperty.OverrideMetadata(typeof(AutoCompletedFilteredBaseComboBox), new FrameworkPropertyMetadata(null, null, CoerceItemsSource));
			// An own view would otherwise select its current item, which the default view does not.
			IsSynchronizedWithCurrentItemProperty.OverrideMetadata(typeof(AutoCompletedFilteredBaseComboBox), new FrameworkPropertyMetadata(false));
		}

		/// <summary>
		/// Получает или задает номер отсчета, при котором начинается фильтрация.
		/// </summary>
		/// <value>
		/// Номер отсчета при котором начинается фильтрация.
		/// </value>
		[Description("Length of the search string that triggers filtering.")]
		[Category("Filtered ComboBox")]
		[DefaultValue(1)]
		public int MinimumSearchLength
		{
			[DebuggerStepThrough]
			get { return (int)GetValue(MinimumSearchLengthProperty); }

			[DebuggerStepThrough]
			set { SetValue(MinimumSearchLengthProperty, value); }
		}

		/// <summary>
		/// Gets the System.Windows.Controls.Primitives.TextBoxBase control that is
		/// hosted in the System.Windows.Controls.ComboBox.
		/// </summary>
		/// <returns>
		/// If System.Windows.Controls.ComboBox.IsEditable is set to true, returns the
		/// System.Windows.Controls.Primitives.TextBoxBase control in the System.Windows.Controls.ComboBox;
		/// otherwise, returns null.
		/// </returns>
		protected TextBox EditableTextBox
		{
			get { return GetTemplateChild("PART_EditableTextBox") as TextBox; }
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Controls.ItemsControl.ItemsSourceChanged" />
		/// event. This method is invoked whenever the value of the System.Windows.Controls.ItemsControl.ItemsSource
		/// property changes.
		/// </summary>
		/// <param name="oldValue">The old value of the System.Windows.Controls.ItemsControl.ItemsSource
		/// property.</param>
		/// <param name="newValue">The new value of System.Windows.Controls.ItemsControl.ItemsSource
		/// property.</param>
		protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
		{
			if (newValue != null)
			{
				// For a coerced source this returns that ICollectionView itself, so the predicate
				// is attached to this control's own view.
				var view = CollectionViewSource.GetDefaultView(newValue);
				view.Filter += FilterPredicate;
			}

			if (oldValue != null)
			{
				var view = CollectionViewSource.GetDefaultView(oldValue);
				if (view != null)
				{
					view.Filter -= FilterPredicate;
				}
			}

			base.OnItemsSourceChanged(oldValue, newValue);
		}

		/// <summary>
		/// Called before the System.Windows.UIElement.KeyDown event occurs.
		/// </summary>
		/// <param name="eventArgs">The data for the event.</param>
		protected override void OnPreviewKeyDown(KeyEventArgs eventArgs)
		{
			if (eventArgs != null)
			{
				if ((eventArgs.Key == Key.Tab) || (eventArgs.Key == Key.Return))
				{
					IsDropDownOpen = false;
				}
				else
				{
					if (eventArgs.Key == Key.Escape)
					{
						IsDropDownOpen = false;
						// Escape drops the selection and puts the typed text back. Tab, Return and
						// Escape never reach the base handler.
						SelectedIndex = -1;
						Text = m_currentFilter;
					}
					else
					{
						if (eventArgs.Key == Key.Down)
						{
							IsDropDownOpen = true;
						}

						base.OnPreviewKeyDown(eventArgs);
					}
				}

				// The text before the key takes effect; OnKeyUp compares against it to tell
				// whether the key changed the text.
				m_previousFilter = Text;
			}
		}

		/// <summary>
		/// Called before the System.Windows.UIElement.KeyUp event occurs.
		/// </summary>
		/// <param name="eventArgs">The data for the event.</param>
		protected override void OnKeyUp(KeyEventArgs eventArgs)
		{
			if (eventArgs != null)
			{
				// Up and Down only move through the list and do not refilter it.
				if ((eventArgs.Key != Key.Up) && (eventArgs.Key != Key.Down))
				{
					if ((eventArgs.Key == Key.Tab) || (eventArgs.Key == Key.Return))
					{
						ClearFilter();
					}
					else
					{
						if (Text != m_previousFilter)
						{
							// Filtering starts only at MinimumSearchLength characters or when the
							// text is cleared. With the default 3, "ab" leaves the list as is,
							// "abc" filters it, and "" shows everything again.
							if ((Text.Length == 0) || (Text.Length >= MinimumSearchLength))
							{
								if (eventArgs.Key == Key.Delete || eventArgs.Key == Key.Back)
								{
									// Clearing the selection rewrites the text box, so the edited
									// text is saved and put back.
									if (EditableTextBox.Text.Length > 0 && m_previousFilter.Length > 0)
									{
										var text = EditableTextBox.Text;
										SelectedIndex = -1;
										EditableTextBox.Text = text;
									}
								}

								m_currentFilter = Text;
								RefreshFilter();
								IsDropDownOpen = true;
								// Moves the caret to the end of the typed text.
								EditableTextBox.SelectionStart = int.MaxValue;
							}
						}

						base.OnKeyUp(eventArgs);
						// Recorded even below the minimum length, so Escape restores what was
						// typed. The view is refreshed only in the branch above.
						m_currentFilter = Text;
					}
				}
			}
		}

		/// <summary>
		/// Вызывается, когда UIElement теряет фокус клавиатуры
		/// </summary>
		/// <param name="eventArgs"></param>
		protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs eventArgs)
		{
			ClearFilter();
			// Read after the filter is cleared, so the index refers to the full list. Index and
			// text are emptied before the selection is restored.
			var selectedIndex = SelectedIndex;
			SelectedIndex = -1;
			Text = string.Empty;
			SelectedIndex = selectedIndex >= 0 ? selectedIndex : m_lastValidSelectedIndex;

			base.OnPreviewLostKeyboardFocus(eventArgs);
		}

		/// <summary>
		/// Вызывается при изменении выбранного элемента списка
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			//Необходимо для того чтобы после применения фильтра и выбора другого элемента
			//отменить очистку выбранного пункта, сделанную в событии OnPreviewLostKeyboardFocus
			if (SelectedIndex >= 0)
			{
				m_lastValidSelectedIndex = SelectedIndex;
			}

			base.OnSelectionChanged(e);
		}

		/// <summary>
		/// Gives the control its own view of a list, as the default view and its filter are shared by every control bound to the list.
		/// </summary>
		/// <param name="obj">The combo box.</param>
		/// <param name="value">The new ItemsSource.</param>
		/// <returns>An own view of the list, or the value itself.</returns>
		private static object CoerceItemsSource(DependencyObject obj, object value)
		{
			IList list = value as IList;
			return list != null ? new ListCollectionView(list) : value;
		}

		/// <summary>
		/// Refreshes the filtered view with the respect to the new filter.
		/// </summary>
		private void RefreshFilter()
		{
			if (ItemsSource != null)
			{
				CollectionViewSource.GetDefaultView(ItemsSource).Refresh();
			}
		}

		/// <summary>
		/// Clears the filter and refreshes the view.
		/// </summary>
		private void ClearFilter()
		{
			m_currentFilter = string.Empty;
			RefreshFilter();
		}

		/// <summary>
		/// Filter predicate used to compare the value against the current filter text.
		/// </summary>
		/// <param name="value">Check if the value contains the filter text.</param>
		/// <returns>
		///   <c>true</c> if the specified value matches; otherwise, <c>false</c>.
		/// </returns>
		private bool FilterPredicate(object value)
		{
			// Null items never pass, even with an empty filter.
			if (value == null)
			{
				return false;
			}

			if (m_currentFilter.Length == 0)
			{
				return true;
			}

			// Case-insensitive substring match in the current culture: "Abc" passes the filter
			// "bC".
			return value.ToString().ToLower(CultureInfo.CurrentCulture).Contains(m_currentFilter.ToLower(CultureInfo.CurrentCulture));
		}
	}
}
