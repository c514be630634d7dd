using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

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
                // Space toggles the submenu both open and closed. The event is marked handled
                // before the base MenuItem sees it.
                this.IsSubmenuOpen = !this.IsSubmenuOpen;
                e.Handled = true;

                // Focus moves only when the submenu has just opened and has at least one item to
                // focus.
                if (this.IsSubmenuOpen && !this.Items.IsEmpty)
                {
                    // The submenu's items get their containers once it opens, so the focus moves after that.
                    Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => (this.ItemContainerGenerator.ContainerFromItem(this.Items[0]) as UIElement)?.Focus()));
                }
            }
            base.OnKeyDown(e);
        }
    }
}
