using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace NewUI.Controls
{
	/// <summary>
	/// RadioButton с возможностью перемещаться между кнопками с помощью стрелок
	/// Также вызывает событие фокуса по стрелке, внутри группы
	/// </summary>
	public class ArrowSelectedRadioButton : RadioButton
	{
		/// <summary>
		/// коллекции всех кнопок в группе
		/// </summary>
		private List<ArrowSelectedRadioButton> m_group;
		/// <summary>
		/// коллекции всех кнопок в группе.
		/// Если при вызове будет null - проводится поиск всех кнопок радиобоксов по родительским элементам (пока не найдено по крайней мере две кнопки)
		/// </summary>
		public List<ArrowSelectedRadioButton> GroupButtons
		{
			// Built on first use; the search also hands its list to every group member, so the
			// group shares one list and one order.
			get { return m_group ?? (m_group = GetRadioButtonsInGroup(this)); }
			set { m_group = value; }
		}

		/// <summary>
		/// Событие получение фокуса.
		/// Смещает фокус с одной кнопки радиобокса на другую
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			var newFocus = e.NewFocus as RadioButton;
			if (newFocus != null)
			{
				if (newFocus.IsChecked != true)
				{
					// A button that receives focus is always checked, and the button leaving focus
					// in the same group is unchecked.
					newFocus.IsChecked = true;
				}

				var oldFocus = e.OldFocus as RadioButton;
				if (oldFocus != null && oldFocus.GroupName.Equals(newFocus.GroupName))
				{
					if (oldFocus.IsChecked == true)
					{
						oldFocus.IsChecked = false;
					}
				}
			}
		}

		protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			var newFocus = e.NewFocus as RadioButton;
			if (newFocus == null)
				return;

			//Если элемент уже checked
			if (newFocus.IsChecked == true)
				return;

			//Клавишей Tab между радиоботтонами перемещаться не можем. Других фокусируемых элементов между ними нет.
			//(Tab / Shift+TAb)
			var oldFocus = e.OldFocus as RadioButton;
			if (oldFocus != null && oldFocus.GroupName.Equals(newFocus.GroupName))
				return;

			// Only Tab-driven focus is redirected. Clicks and the arrow handling in OnKeyDown
			// reach the unchecked button unchanged.
			if (!Keyboard.PrimaryDevice.IsKeyDown(Key.Tab))
				return;

			foreach (var radiobutton in GroupButtons)
			{
				if (radiobutton.IsChecked == true)
				{
					// Tab into the group lands on its checked button instead. With none checked,
					// focus stays on the requested button and OnGotKeyboardFocus checks it.
					radiobutton.Focus();
					e.Handled = true;
					return;
				}
			}
		}

		/// <summary>
		/// Событие KeyDown.
		/// Отслеживает нажатие клавиш-стрелок для фокусирования 
		/// на следующих радиобоксах в группе
		/// </summary>
		/// <param name="e"></param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			//отмечаем клавиши-стрелки влево и вправо как handled
			if (e.Key == Key.Left || e.Key == Key.Right)
			{
				// Marked handled so that handlers further along the route ignore Left and Right.
				// Only Up and Down move the selection.
				e.Handled = true;
			}

			if (e.Key == Key.Up || e.Key == Key.Down)
			{
				var checkedButton = GroupButtons.FirstOrDefault(b => b.IsChecked == true);
				if (checkedButton != null)
				{
					// Down walks the buttons after the checked one. Up walks those before it in
					// reverse, so the nearest comes first: in [A, B, C] with C checked, Up checks
					// B. At either end the sequence is empty and nothing changes.
					var indexCheckedButton = GroupButtons.IndexOf(checkedButton);

					//второй вариант с Reverse() из-за того, что выбранный элемент находился выше несмещенного
					//соответственно при считывании одного и того же первого элемента, второй вариант прыгал на первый элемент, а не второй относительно результата первого варианта
					foreach (var button in e.Key == Key.Down
						? GroupButtons.Where(c => GroupButtons.IndexOf(c) > indexCheckedButton)
						: GroupButtons.Where(c => GroupButtons.IndexOf(c) < indexCheckedButton)
						.Reverse())
					{
						if (button.IsChecked != true)
						{
							button.IsChecked = true;

							button.Focus();

							break;
						}
					}
				}
				else
				{
					// With nothing checked, Up and Down check the first button in list order
					// without moving focus.
					GroupButtons.FirstOrDefault().IsChecked = true;
				}

				e.Handled = true;
			}

			base.OnKeyDown(e);
		}

		/// <summary>
		/// Если у нас не задано поле группы кнопок, не заполняется -
		/// проводим поиск всех кнопок радиобоксов по родительским элементам (пока не найдено по крайней мере две кнопки)
		/// </summary>
		/// <param name="radioButton"></param>
		/// <returns></returns>
		private List<ArrowSelectedRadioButton> GetRadioButtonsInGroup(RadioButton radioButton)
		{
			if (m_group != null)
				return m_group;

			m_group = new List<ArrowSelectedRadioButton>();

			DependencyObject parent = radioButton;
			var level = 0;

			//Перебираем все элементы, либо пока не найдем 2 элемента радио баттоны
			//но не выходим выше объекта окна родителя
			do
			{
				// The climb stops at two buttons of any group name, at a Window, or at the tree
				// root. The group-name filter is applied only afterwards.
				parent = VisualTreeHelper.GetParent(parent);
				if (parent == null)
					break;

				// Each step climbs one parent and collects buttons exactly level steps below it,
				// which is this button's own depth, so the result includes this button. For
				// example, a button in a StackPanel inside a Grid first sees the StackPanel's
				// children, then the Grid's grandchildren.
				m_group = GetChildrenRadioButtons(parent, 1, ++level);
			} while (m_group.Count < 2 && !(parent is Window));

			//Группы делятся по группам имен (проверка учета регистра)
			m_group = m_group.FindAll(rb => rb.GroupName.Equals(radioButton.GroupName));

			//Заполняем для каждого объекта группу кнопок
			m_group.ForEach(opt => { opt.GroupButtons = m_group; });

			return m_group;
		}

		/// <summary>
		/// Получить все дочерние элементы ArrowSelectedRadioButton в параметре parent
		/// </summary>
		/// <param name="parent">Родительский элемент, в котором происходит поиск всех кнопок</param>
		/// <param name="level">Текущий уровень поиска всех кнопок</param>
		/// <param name="maxLevel">Необходимый (максимальный) уровень поиска всех кнопок</param>
		/// <returns></returns>
		private List<ArrowSelectedRadioButton> GetChildrenRadioButtons(DependencyObject parent, int level = 1, int maxLevel = 1)
		{
			if (level < 1) level = 1;
			if (maxLevel < 1) maxLevel = 1;

			var resultRadioButtons = new List<ArrowSelectedRadioButton>();
			// Only buttons exactly maxLevel levels down are collected. Deeper ones are not seen,
			// and a Window yields only its direct children.
			var count = VisualTreeHelper.GetChildrenCount(parent);

			for (var i = 0; i < count; ++i)
			{
				//Если мы не дошли до требуемого уровня, дальше идем глубоко 
				if (level == maxLevel || parent is Window)
				{
					var rb = VisualTreeHelper.GetChild(parent, i) as ArrowSelectedRadioButton;
					if (rb != null)
					{
						resultRadioButtons.Add(rb);
					}
				}
				else
				{
					resultRadioButtons.AddRange(
						GetChildrenRadioButtons(VisualTreeHelper.GetChild(parent, i), level + 1, maxLevel));
				}
			}

			return resultRadioButtons;
		}
	}
}
