// Stand-in for the MMC snap-in host (Microsoft.ManagementConsole): the snap-in base, its settings
// attribute, scope nodes and their actions, as the console's snap-in uses them. MMC creates the
// SnapIn subclass registered under the settings attribute's Guid, calls OnInitialize, shows
// RootNode's tree, offers the selected node's ActionsPaneItems and calls the node's OnAction with
// the one picked; OnShutdown runs as the console closes. stubs/MmcHost does that part here.
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("mmc")]

namespace Microsoft.ManagementConsole
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public Guid Guid { get; private set; }

        public string DisplayName { get; set; }
    }

    public sealed class AsyncStatus
    {
    }

    public abstract class SnapIn
    {
        // Calls from other threads run on the thread that created the snap-in, as in MMC.
        private readonly Control m_Invoker = new Control();

        protected SnapIn()
        {
            m_Invoker.CreateControl();
        }

        public ScopeNode RootNode { get; set; }

        public bool InvokeRequired
        {
            get { return m_Invoker.InvokeRequired; }
        }

        public object Invoke(Delegate method, object[] args)
        {
            return m_Invoker.Invoke(method, args);
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return m_Invoker.BeginInvoke(method, args);
        }

        public object EndInvoke(IAsyncResult result)
        {
            return m_Invoker.EndInvoke(result);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnShutdown(AsyncStatus status)
        {
        }

        internal void Initialize()
        {
            OnInitialize();
        }

        internal void Shutdown()
        {
            OnShutdown(new AsyncStatus());
        }
    }

    public class ScopeNode
    {
        public ScopeNode()
        {
            Children = new ScopeNodeCollection(this);
            ActionsPaneItems = new ActionsPaneItemCollection();
        }

        public string DisplayName { get; set; }

        public object Tag { get; set; }

        public ScopeNode Parent { get; internal set; }

        public ScopeNodeCollection Children { get; private set; }

        /// <summary>
        /// The actions offered while the node has focus.
        /// </summary>
        public ActionsPaneItemCollection ActionsPaneItems { get; private set; }

        protected virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        internal void DoAction(Action action)
        {
            OnAction(action, new AsyncStatus());
        }
    }

    public sealed class ScopeNodeCollection : Collection<ScopeNode>
    {
        private readonly ScopeNode m_Owner;

        internal ScopeNodeCollection(ScopeNode owner)
        {
            m_Owner = owner;
        }

        protected override void InsertItem(int index, ScopeNode item)
        {
            item.Parent = m_Owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (ScopeNode node in this)
                node.Parent = null;
            base.ClearItems();
        }
    }

    public abstract class ActionsPaneItem
    {
    }

    public sealed class Action : ActionsPaneItem
    {
        public Action(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Tag = tag;
        }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public int ImageIndex { get; set; }

        public object Tag { get; set; }
    }

    public sealed class ActionsPaneItemCollection : Collection<ActionsPaneItem>
    {
    }
}
