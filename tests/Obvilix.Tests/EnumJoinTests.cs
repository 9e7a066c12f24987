using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Obvilix.Common.Groups;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Core.Server;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// Enum members that one part writes and another reads under another name, followed through
    /// the code that raises them and the code that handles them.
    /// </summary>
    public class EnumJoinTests
    {
        static readonly ProductId Product = new ProductId(new Guid("{7e1d2c3b-4a59-4687-9a1b-2c3d4e5f6a7b}"));
        static readonly StatusItemId Count = new StatusItemId(Product, "Count", true);
        static readonly WorkstationId W1 = new WorkstationId(new Guid("{a1111111-1111-1111-1111-111111111111}"));
        static readonly WorkstationId W2 = new WorkstationId(new Guid("{a2222222-2222-2222-2222-222222222222}"));

        /// <summary>
        /// A computed store that takes every subscription; it raises only status changes.
        /// </summary>
        class Store : ComputedStatusDataStoreAccess
        {
            readonly Dictionary<EnterpiseNotification, DBChanged> m_Others = new Dictionary<EnterpiseNotification, DBChanged>();

            public Store() : base(false) { }

            public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType)
            {
                if (notifType == EnterpiseNotification.LKSInsertUpdate)
                    base.SubscribeToLksNotifications(delegateChanged, notifType);
                else
                    m_Others[notifType] = delegateChanged;
            }

            /// <summary>
            /// What the database store raises when its workstation switch log moves on.
            /// </summary>
            public void RaiseWorkstationIdChanged()
            {
                m_Others[EnterpiseNotification.WorkstationIdChanged](this, new ChangeEventArgs(EnterpiseNotification.WorkstationIdChanged));
            }
        }

        /// <summary>
        /// The filtered store the console and the server put over the database store.
        /// </summary>
        class Filtered : ConsoleDataStoreAccessEx_Filter
        {
            public Filtered(DataStoreAccessHelper store)
                : base(true, new GroupManagerFactoryBase(null, null, null).CreateFilter(), store) { }
        }

        /// <summary>
        /// A task processor with no tasks: every call does nothing.
        /// </summary>
        class NoTasks : RealProxy
        {
            public NoTasks() : base(typeof(ITaskProcessor)) { }

            public override IMessage Invoke(IMessage msg)
            {
                return new ReturnMessage(null, null, 0, ((IMethodCallMessage)msg).LogicalCallContext, (IMethodCallMessage)msg);
            }
        }

        /// <summary>
        /// The core server the groups manager and its content managers are handed: the groups
        /// manager itself, the status of the given store, and fresh computed stores.
        /// </summary>
        class CoreServer : RealProxy
        {
            public IWorkstationGroupsManager Groups;
            public IWorkstationStatusProvider Status;

            public CoreServer() : base(typeof(ICoreServer)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                switch (call.MethodName)
                {
                    case "get_GroupsManager": result = Groups; break;
                    case "get_WorkstationStatus": result = Status; break;
                    case "get_TaskProcessor": result = new NoTasks().GetTransparentProxy(); break;
                    case "CreateDataStoreAccessHelper": result = new Store(); break;
                    case "get_ServerId": result = new ServerId(); break;
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        static WorkstationFilter CountFilter(GroupManagerFactory factory, EClauseOperations operation)
        {
            WorkstationFilter filter = factory.CreateFilter();
            Rule rule = factory.CreateRule();
            rule.Add(factory.CreateIntClause(Count, operation, 5));
            filter.AddRule(rule);
            return filter;
        }

        static WorkstationId[] Members(WorkstationGroupsManagerServer manager, GroupId group)
        {
            return manager.GetGroupContents(group).Workstations.ToArray();
        }

        [Fact]
        public void ChangingAGroupsFilterReappliesItToTheGroupsContents()
        {
            // The server host loads the resources before the groups manager names its groups.
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            var store = new Store();
            store.UpdateStatus(new WorkstationStatus(W1, new List<StatusItem> { new StatusItem(Count, StatusItemType._Int64, 7L) }));
            store.UpdateStatus(new WorkstationStatus(W2, new List<StatusItem> { new StatusItem(Count, StatusItemType._Int64, 1L) }));
            var core = new CoreServer { Status = new PersistedStatusProvider(store, store) };
            var manager = new WorkstationGroupsManagerServer((ICoreServer)core.GetTransparentProxy(), null);
            core.Groups = manager;
            manager.Initialize(new List<Loadin>());
            manager.StartContentManager();
            try
            {
                var group = new GroupId(Guid.NewGuid());
                Assert.True(manager.AddGroup(new GroupInfo(group, null, "EnumJoinTests", CountFilter(manager.Factory, EClauseOperations.GreaterThan))));
                Assert.Equal(new[] { W1 }, Members(manager, group));

                LockId key = manager.Lock(group);
                // The groups manager tells its subscribers at once, and the group's contents
                // manager applies the new filter there.
                Assert.True(manager.SetGroupInfo(key, group, new GroupInfo(group, null, "EnumJoinTests", CountFilter(manager.Factory, EClauseOperations.LessThan))));

                Assert.Equal(new[] { W2 }, Members(manager, group));
            }
            finally
            {
                manager.StopContentManager();
            }
        }
    
        static string NotConfiguredMessage(EDatabaseStatus enterprise)
        {
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            // The status as the core host stores what DatabaseManager.GetDatabaseStatus returned
            // and the status server hands it to the console.
            var status = new CoreStatus
            {
                IsDatabaseConnectionConfigured = true,
                SqlServerStatus = ESqlServerStatus.Online,
                EnterpriceDatabaseStatus = enterprise,
                MembershipDatabaseStatus = EDatabaseStatus.Installed,
                ReportingDatabaseStatus = EDatabaseStatus.Installed,
                CoreDatabaseVersion = EDatabaseVersion.Current,
                ServerId = new ServerId()
            };
            status.CertificateName = "server";
            status.CertificateThumbprint = "01";
            return new Obvilix.Console.MMC.ServerNotConfiguredException("host", status, "tag_sncex_ServerCannotAcceptRemoteConnections").Message;
        }

        [Fact]
        public void TheConsoleTakesAnInstalledDatabaseAsConfiguredAndAMissingOneAsNot()
        {
            // Past every database check, the console stops at the empty server id.
            Assert.Equal(string.Format(ConsoleResourceMgr.GetString("tag_sncex_InvalidServerId"), "host"), NotConfiguredMessage(EDatabaseStatus.Installed));
            Assert.Equal(string.Format(ConsoleResourceMgr.GetString("tag_sncex_ServerEnterpriseDBNotConfigured"), "host"), NotConfiguredMessage(EDatabaseStatus.NotInstalled));
        }
    
        [Fact]
        public void AWorkstationIdChangeReachesTheSubscribersOfTheTaskProcessorAndTheConsole()
        {
            var store = new Store();
            var filtered = new Filtered(store);
            var received = new List<EnterpiseNotification>();
            var done = new CountdownEvent(2);
            DataStoreAccessHelper.DBChanged handler = (sender, args) => { lock (received) received.Add(args.EventType); done.Signal(); };
            // The names TaskProcessorBase and the console's WorkstationManager subscribe with.
            filtered.SubscribeToLksNotifications(handler, EnterpiseNotification.Table);
            filtered.SubscribeToLksNotifications((sender, args) => handler(sender, args), EnterpiseNotification.WkSwitchIdChangedTableChange);

            store.RaiseWorkstationIdChanged();

            Assert.True(done.Wait(5000));
            Assert.Equal(new[] { EnterpiseNotification.WorkstationIdChanged, EnterpiseNotification.WorkstationIdChanged }, received.ToArray());
        }
}
}
