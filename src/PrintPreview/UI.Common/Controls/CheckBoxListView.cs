using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace NewUI.Controls
{
    /// <summary>
    /// Represents a ListView that displays items that can be marked as selected with a checkbox.
    /// Lays the items out in two columns.
    /// </summary>
    public class CheckBoxListView : ListViewRightButtonControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether the user can mark all items as unselected
        /// </summary>
        public bool MinimumOneSelected
        {
            get { return (bool)GetValue(MinimumOneSelectedProperty); }
            set { SetValue(MinimumOneSelectedProperty, value); }
        }
        
        /// <summary>
        /// Defines the control that determines whether the user can mark all items as unselected
        /// </summary>
        public static readonly DependencyProperty MinimumOneSelectedProperty =
            DependencyProperty.Register("MinimumOneSelected", typeof(bool), typeof(CheckBoxListView), new UIPropertyMetadata(false));

        /// <summary>
        /// Determines how many columns will our listView have
        /// </summary>
        private readonly int m_columnsNumber = 2;        

        /// <summary>
        /// Constructor for the CheckBoxListView class
        /// </summary>
        public CheckBoxListView()
        {            
        }

        /// <summary>
        /// Called when the control is rendered.
        /// </summary>
        /// <param name="drawingContext">The drawing instructions for the control.</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Places item i in column i % 2 and row i / 2; for example item 5 goes to column 1,
            // row 2. This runs on every render.
            for (int i = 0; i < Items.Count; i++)
            {
                // For duplicate items IndexOf returns the first occurrence, so they resolve to the
                // same container.
                ListViewItem item = ItemContainerGenerator.ContainerFromIndex(Items.IndexOf(Items[i])) as ListViewItem;
                item.SetValue(Grid.ColumnProperty, i % m_columnsNumber);
                item.SetValue(Grid.RowProperty, i / m_columnsNumber);
            }           
            
            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Records whether the last remaining selected item's container was disabled, so it is
        /// re-enabled only once.
        /// </summary>
        private bool m_elementNotEnabled;

        /// <summary>
        /// Called when from the ListView changes, preventing the case of all elements being deselected
        /// when the Property to check if of said case is true
        /// </summary>
        /// <param name="e">Contains information about the Event that has triggered the function call</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // With exactly one item selected, its container is disabled so it cannot be
            // deselected. Selecting a second item enables it again.
            if (MinimumOneSelected && SelectedItems.Count > 0)
            {
                ListViewItem notSelectableItem = ItemContainerGenerator.ContainerFromIndex(Items.IndexOf(SelectedItems[0])) as ListViewItem;
                if (SelectedItems.Count == 1)
                {
                    notSelectableItem.IsEnabled = false;
                    m_elementNotEnabled = true;
                }
                else
                {
                    if (m_elementNotEnabled)
                    {
                        notSelectableItem.IsEnabled = true;
                        m_elementNotEnabled = false;
                    }
                }
            }
        }
    }
}
