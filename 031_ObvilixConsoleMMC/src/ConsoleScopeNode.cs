using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// A node of the console's scope tree, of one ConsoleNode kind; each of its actions runs the
    /// handler it was added with.
    /// </summary>
    public class ConsoleScopeNode : ScopeNode, IConsoleScopeNode
    {
        private readonly CoreConsoleHost m_Host;

        public ConsoleScopeNode(CoreConsoleHost host, ConsoleNode kind, string displayName)
        {
            m_Host = host;
            Kind = kind;
            DisplayName = displayName;
            ScopeNodeId = new ScopeNodeId();
        }

        public ConsoleNode Kind { get; private set; }

        public ScopeNodeId ScopeNodeId { get; private set; }

        public List<IConsoleScopeNode> ScopeNodeChildren
        {
            get { return Children.OfType<IConsoleScopeNode>().ToList(); }
        }

        public IConsoleScopeNode ScopeNodeParent
        {
            get { return Parent as IConsoleScopeNode; }
        }

        public bool HasGroupInfo
        {
            get { return m_GroupInfo != null; }
        }

        private GroupInfo m_GroupInfo;

        public GroupInfo GroupInfo
        {
            get { return m_GroupInfo ?? new GroupInfo(); }
            set { m_GroupInfo = value; }
        }

        /// <summary>
        /// Offers the loadin's actions (none when it gives null) on this node.
        /// </summary>
        public void AddActions(IEnumerable<ActionInfo> actions, Action<ActionInfo> handler)
        {
            if (actions == null)
                return;
            foreach (ActionInfo action in actions)
            {
                ActionInfo chosen = action;
                ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action(action.DisplayName, action.Description, -1, (System.Action)(() => handler(chosen))));
            }
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            try
            {
                ((System.Action)action.Tag)();
            }
            catch (Exception ex)
            {
                m_Host.ShowError(DisplayName + ": " + action.DisplayName, ex);
            }
        }
    }
}
