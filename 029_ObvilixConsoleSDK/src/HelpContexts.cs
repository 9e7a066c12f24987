using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A product's help topics by console node.
    /// </summary>
    [Serializable]
    public class HelpContexts
    {
        private Dictionary<ConsoleNode, string> m_contextMap = new Dictionary<ConsoleNode, string>();

        public Dictionary<ConsoleNode, string> ContextMap
        {
            get { return m_contextMap; }
        }

        /// <summary>
        /// The topic for a node, or null when the product has none for it.
        /// </summary>
        public string GetHelpContext(ConsoleNode node)
        {
            string context;
            return m_contextMap.TryGetValue(node, out context) ? context : null;
        }
    }
}
