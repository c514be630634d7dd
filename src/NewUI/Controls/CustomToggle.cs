using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace NewUI.Controls
{
    /// <summary>
    /// A ToggleButton that filter the arrows to don't change the focus.
    /// </summary>
    public class CustomToggle
        : ToggleButton
    {
        /// <summary>
        /// Invoked before the System.Windows.UIElement.KeyDown event occurs.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Marking arrow keys handled in the preview phase keeps them from reaching keyboard
            // navigation, so focus stays on this toggle.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
    }
}
