/*
 * Automation peer for ButtonBaseNoUnderline that adds nothing of its own, so it reports what the
 * base button peer reports.
 */
using System.Windows.Automation.Peers;

namespace NewUI.Controls.AutomationPeers
{
    public class ButtonBaseNoUnderlineAutomationPeer : ButtonBaseAutomationPeer
    {
        public ButtonBaseNoUnderlineAutomationPeer(ButtonBaseNoUnderline owner)
            : base(owner)
        {
        }
    }
}
