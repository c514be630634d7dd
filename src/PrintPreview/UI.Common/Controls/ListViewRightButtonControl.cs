using System.Windows.Input;
using System.Windows.Controls;

namespace NewUI.Controls
{
    /// <summary>
    /// ListView guarded against right-button clicking.
    /// </summary>
    public class ListViewRightButtonControl : ListView
    {
        /// <summary>
        /// Initializes a new instance of the ListViewRightButtonControl class.
        /// </summary>
        public ListViewRightButtonControl()
        {
            // Handling the preview event keeps right clicks from reaching the items, so a right
            // click never changes the selection.
            PreviewMouseRightButtonDown += ListViewRightButtonControl_PreviewMouseRightButtonDown;
        }

        /// <summary>
        /// Handles right click events.
        /// Cancels subsequent event handling.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="e">Event information.</param>
        private void ListViewRightButtonControl_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The event does nothing on this custom list so we mark it as handled.
            e.Handled = true;
        }
    }
}
