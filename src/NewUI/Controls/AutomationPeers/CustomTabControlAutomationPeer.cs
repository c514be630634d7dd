using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace NewUI.Controls.AutomationPeers
{
    /// <summary>
    /// Custom class for creating tab control automation peers to enable extraction
    /// of tab control children. Do this instead of dynamically inserting additional
    /// properties in the ElementProperties collection that result in flooding the
    /// log file. This better supports SDIV/LDLT.
    /// </summary>
    public class CustomTabControlAutomationPeer : TabControlAutomationPeer
    {
        #region Fields

        private readonly TabControl m_owner;

        /// <summary>
        /// Cached child peers. Null means either not built yet or invalidated by an Items change.
        /// </summary>
        private List<AutomationPeer> m_childrenAutomationPeers;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">(TabControl) The TabControl element.</param>
        public CustomTabControlAutomationPeer(TabControl owner) : base(owner)
        {
            // Any change to Items clears the cached peer list, so the next GetChildrenCore
            // rebuilds it from the current tabs.
            m_owner = owner;
            ((INotifyCollectionChanged)owner.Items).CollectionChanged += (s, e) => m_childrenAutomationPeers = null;
        }

        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Builds the child peers once and reuses them until Items changes. Only TabItem entries
        /// get a peer; any other item object is skipped.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            if (m_childrenAutomationPeers == null &&
                m_owner.HasItems)
            {
                m_childrenAutomationPeers = new List<AutomationPeer>();
                foreach (var item in m_owner.Items.OfType<TabItem>())
                {
                    m_childrenAutomationPeers.Add(new CustomTabItemAutomationPeer(item, this));
                }
            }
            // With no items the cache stays null and a new empty list is returned on each call, so
            // the first added tab still triggers a build.
            return m_childrenAutomationPeers ?? new List<AutomationPeer>();
        }

        #endregion // Public Methods
    }
}
