/*
 * Exposes a SearchBoxPanel to UI Automation as a Custom control named "SearchBoxPanel" whose child
 * list is built once and then cached. The list comes from the panel's visual tree when it has
 * visual children, and from its logical tree otherwise. Every TabControl found gets a
 * CustomTabControlAutomationPeer, which in turn gives its tab items CustomTabItemAutomationPeer
 * children. Any other element uses its own peer. An element that has no peer is replaced by its
 * descendants' peers, so they appear as direct children of the panel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;

namespace NewUI.Controls.AutomationPeers
{
    /// <summary>
    /// Custom class for creating automation peers to enable extraction
    /// of searchbox panel children. Do this instead of dynamically inserting additional
    /// properties in the ElementProperties collection that result in flooding the
    /// log file. This better supports SDIV/LDLT.
    /// </summary>
    public class SearchBoxPanelAutomationPeer : FrameworkElementAutomationPeer
    {
        #region Fields

        private readonly SearchBoxPanel m_owner;

        /// <summary>
        /// Null until the first GetChildrenCore call. Nothing in this class clears it, so children
        /// added to the panel later are not picked up by this peer.
        /// </summary>
        private List<AutomationPeer> m_childrenAutomationPeers;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">(SearchBoxPanel) The SearchBoxPanel element.</param>
        public SearchBoxPanelAutomationPeer(SearchBoxPanel owner) : base(owner)
        {
            m_owner = owner;
        }

        #endregion // Constructor

        #region Public Methods

        protected override string GetClassNameCore()
        {
            return "SearchBoxPanel";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Custom;
        }

        protected override List<AutomationPeer> GetChildrenCore()
        {
            // The assignment inside the null-coalescing expression fills the cache, so the tree
            // walk runs only on the first call.
            return m_childrenAutomationPeers ?? (m_childrenAutomationPeers = GetChildrenAutomationPeers(m_owner));
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Used both for the panel and, recursively, for any peerless descendant, so each level
        /// chooses its own tree: a child whose template is not yet applied falls back to its
        /// logical children.
        /// </summary>
        private List<AutomationPeer> GetChildrenAutomationPeers(FrameworkElement parent)
        {
            var children = new List<AutomationPeer>();

            // If the visual tree of the parent has been built, get the children 
            // from there. Otherwise, get the logical children.
            children.AddRange(VisualTreeHelper.GetChildrenCount(parent) > 0 ? ProcessVisualChildren(parent) : ProcessLogicalChildren(parent));
            
            return children;
        }

        private List<AutomationPeer> ProcessLogicalChildren(FrameworkElement parent)
        {
            var value = new List<AutomationPeer>();
            // Logical children that are not FrameworkElements, such as plain strings or data
            // objects, are dropped here and contribute nothing.
            var children = LogicalTreeHelper.GetChildren(parent).OfType<FrameworkElement>();
            foreach (var child in children)
            {
                AutomationPeer peer;
                // A TabControl gets a new custom peer instead of the one CreatePeerForElement
                // would return, so its tab items are walked by the custom tab peers.
                var tabControl = child as TabControl;
                if (tabControl != null)
                {
                    peer = new CustomTabControlAutomationPeer(tabControl);
                }
                else
                {
                    peer = UIElementAutomationPeer.CreatePeerForElement(child);
                }
                // A peerless child is flattened. For example, a peerless container holding a
                // Button and a TextBox adds those two peers directly at this level.
                if (peer == null)
                {
                    value.AddRange(GetChildrenAutomationPeers(child));
                }
                else
                {
                    value.Add(peer);
                }
            }
            return value;
        }

        private List<AutomationPeer> ProcessVisualChildren(FrameworkElement parent)
        {
            var value = new List<AutomationPeer>();
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i) as FrameworkElement;
                // Such a child's whole subtree is skipped, including any FrameworkElements below
                // it.
                if (child != null) // Don't create peers for non-FrameworkElement controls.
                {
                    AutomationPeer peer;
                    var tabControl = child as TabControl;
                    if (tabControl != null)
                    {
                        peer = new CustomTabControlAutomationPeer(tabControl);
                    }
                    else
                    {
                        peer = UIElementAutomationPeer.CreatePeerForElement(child);
                    }
                    if (peer == null)
                    {
                        value.AddRange(GetChildrenAutomationPeers(child));
                    }
                    else
                    {
                        value.Add(peer);
                    }
                }
            }
            return value;
        }

        #endregion // Private Methods
    }
}
