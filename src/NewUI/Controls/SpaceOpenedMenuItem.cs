using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// A MenuItem that opens the submenu when user presses the space.
    /// </summary>
    public class SpaceOpenedMenuItem
        : MenuItem
    {
        /// <summary>
        /// Raises the System.Windows.UIElement.KeyDown routed event.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                this.IsSubmenuOpen = !this.IsSubmenuOpen;
                e.Handled = true;

                if (this.IsSubmenuOpen && !this.Items.IsEmpty)
                {
                    (this.ItemContainerGenerator.ContainerFromItem(this.Items[0]) as UIElement)?.Focus();
                }
            }
            base.OnKeyDown(e);
        }
    }
}
