using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using NewUI.Controls.AutomationPeers;

namespace NewUI.Controls
{
    /// <summary>
    /// Base class for buttons that come without the underlining of the content defined for the keyboard access.
    /// </summary>
    public class ButtonBaseNoUnderline : ButtonBase
    {
        /// <summary>
        /// Check if pressed key is a navigation one.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Arrow keys are marked handled before the base handler runs, so they don't move focus
            // away from the button.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Creating AutomationPeer class. This method is called by WPF framework (with reflection).
        /// </summary>
        /// <returns>New instance of this control's AutomationPeer.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Uses the control's own automation peer instead of the ButtonBase default.
            return new ButtonBaseNoUnderlineAutomationPeer(this);
        }
    }
}
