namespace Obvilix.Server.DiscoveryGroupsManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK.LdapGroups;
    using Obvilix.Server.Common;

    /// <summary>
    /// The server's LDAP groups manager (LdapGroupsManager.svc): keeps the directory connection
    /// roots in the LDAP groups file, browses their groups and computers through LdapDiscovery,
    /// locks roots for editing and publishes each change as an "LdapManager" event.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class LdapGroupsServer : ILdapGroupsManagerContract, ILockableContract<LdapGroupId>, IRemoteLock, IEventPublisher
    {
        private readonly object m_SyncLock = new object();

        static LdapGroupsServer()
        {
            Tracer = new Tracing("CoreServer", "LdapGroupsServer");
        }

        public LdapGroupsServer()
        {
            Roots = new List<LdapGroupId>();
            KnownGroups = new Dictionary<LdapGroupId, LdapGroupData>();
            Locks = new RemoteLockManager<LdapGroupId>(ServerConfig.Instance.GroupsManager.LockKeepAlivePeriod);
        }

        private static Tracing Tracer { get; set; }

        /// <summary>
        /// The connection roots, in the order they were added.
        /// </summary>
        private List<LdapGroupId> Roots { get; set; }

        /// <summary>
        /// Every group known by id: the roots and the children browsed so far.
        /// </summary>
        private Dictionary<LdapGroupId, LdapGroupData> KnownGroups { get; set; }

        private RemoteLockManager<LdapGroupId> Locks { get; set; }

        public event Action<object, PublishedEventArgs> OnEvent;

        /// <summary>
        /// Reads the connection roots from the LDAP groups file.
        /// </summary>
        public void LoadLdapGroups()
        {
            var store = new WorkstationGroups<LdapSerializedGroupData>(GroupCategory.LDAP);
            LdapSerializedGroupData saved = store.LoadGroup(store.SerializationFileName);

            lock (m_SyncLock)
            {
                Roots.Clear();
                KnownGroups.Clear();
                if (saved == null)
                {
                    return;
                }
                foreach (LdapSerializedGroupData root in saved.Groups.OfType<LdapSerializedGroupData>())
                {
                    if (root.Id == null)
                    {
                        root.Id = new LdapGroupId();
                    }
                    var data = new LdapGroupData(root.m_LdapConnInfo, root.Id, root.DisplayName);
                    Roots.Add(data.Id);
                    KnownGroups[data.Id] = data;
                }
            }
            Tracer.Trace("Loaded " + Roots.Count + " LDAP connection roots");
        }

        public void Shutdown()
        {
            Locks.Dispose();
        }

        #region ILdapGroupsManagerContract

        public List<LdapGroupId> GetConnectionRoots()
        {
            lock (m_SyncLock)
            {
                return new List<LdapGroupId>(Roots);
            }
        }

        public LdapGroupData GetGroupData(LdapGroupId group)
        {
            lock (m_SyncLock)
            {
                LdapGroupData data;
                return KnownGroups.TryGetValue(group, out data) ? data : null;
            }
        }

        public void AddConnectionRoot(LdapGroupData group)
        {
            LdapConnectionResult result = TestConnection(group);
            if (result.Result != ELdapFailureCode.Success)
            {
                throw new FaultException<LdapConnectionResult>(result);
            }

            lock (m_SyncLock)
            {
                if (!Roots.Contains(group.Id))
                {
                    Roots.Add(group.Id);
                }
                KnownGroups[group.Id] = group;
                Save();
            }
            Publish(group.Id, ELdapGroupsEvents.Added, result);
        }

        public void UpdateConnectionRoot(LockId key, LdapGroupData group)
        {
            if (!Locks.IsLocked(key, group.Id))
            {
                Tracer.Error("UpdateConnectionRoot: the connection " + group.Id + " is not locked by the caller");
                return;
            }

            LdapConnectionResult result = TestConnection(group);
            if (result.Result != ELdapFailureCode.Success)
            {
                throw new FaultException<LdapConnectionResult>(result);
            }

            lock (m_SyncLock)
            {
                ForgetChildren(group.Id);
                KnownGroups[group.Id] = group;
                Save();
            }
            Publish(group.Id, ELdapGroupsEvents.Updated, result);
        }

        public void DeleteConnectionRoot(LockId key, LdapGroupData group)
        {
            if (!Locks.IsLocked(key, group.Id))
            {
                Tracer.Error("DeleteConnectionRoot: the connection " + group.Id + " is not locked by the caller");
                return;
            }

            lock (m_SyncLock)
            {
                ForgetChildren(group.Id);
                KnownGroups.Remove(group.Id);
                Roots.Remove(group.Id);
                Save();
            }
            Locks.Unlock(key, group.Id);
            Publish(group.Id, ELdapGroupsEvents.Deleted, Succeeded(group.Id));
        }

        /// <summary>
        /// Binds to the directory and reads the group's children; the outcome says why it failed.
        /// </summary>
        public LdapConnectionResult TestConnection(LdapGroupData group)
        {
            var discovery = new LdapDiscovery();
            try
            {
                discovery.GetGroupChildren(group);
                return Succeeded(group.Id);
            }
            catch (Exception ex)
            {
                return discovery.HandleExceptions(group, ex);
            }
        }

        /// <summary>
        /// Forgets the children browsed under the group, so they are read from the directory again.
        /// </summary>
        public void ClearCachedData(LdapGroupId group)
        {
            lock (m_SyncLock)
            {
                ForgetChildren(group);
            }
            Publish(group, ELdapGroupsEvents.Refreshed, Succeeded(group));
        }

        public IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state)
        {
            var asyncResult = new LdapChildrenAsyncResult(group, callback, state);
            asyncResult.Execute();
            return asyncResult;
        }

        public List<LdapGroupData> EndGetChildren(IAsyncResult asyncResult)
        {
            List<LdapGroupData> children = ((LdapChildrenAsyncResult)asyncResult).GetResult().ToList();
            lock (m_SyncLock)
            {
                foreach (LdapGroupData child in children)
                {
                    KnownGroups[child.Id] = child;
                }
            }
            return children;
        }

        public IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state)
        {
            var asyncResult = new LdapContentsAsyncResult(group, callback, state);
            asyncResult.Execute();
            return asyncResult;
        }

        public List<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult)
        {
            return ((LdapContentsAsyncResult)asyncResult).GetResult().ToList();
        }

        #endregion

        #region locking

        public LockId Lock(LdapGroupId group)
        {
            return Locks.Lock(group);
        }

        public bool IsLocked(LdapGroupId group)
        {
            return Locks.IsAnyPartLocked(group);
        }

        public bool Unlock(LockId key, LdapGroupId group)
        {
            return Locks.Unlock(key, group);
        }

        public bool RefreshLock(LockId key)
        {
            return Locks.RefreshLock(key);
        }

        #endregion

        #region helpers

        private static LdapConnectionResult Succeeded(LdapGroupId group)
        {
            return new LdapConnectionResult(group) { Result = ELdapFailureCode.Success };
        }

        /// <summary>
        /// Drops the browsed descendants of the group (the group itself stays). Called under
        /// m_SyncLock.
        /// </summary>
        private void ForgetChildren(LdapGroupId group)
        {
            List<LdapGroupId> children = KnownGroups.Values.Where(g => group.Equals(g.Parent)).Select(g => g.Id).ToList();
            foreach (LdapGroupId child in children)
            {
                ForgetChildren(child);
                KnownGroups.Remove(child);
            }
        }

        /// <summary>
        /// Writes the connection roots to the LDAP groups file. Called under m_SyncLock.
        /// </summary>
        private void Save()
        {
            var saved = new LdapSerializedGroupData();
            foreach (LdapGroupId id in Roots)
            {
                LdapGroupData root = KnownGroups[id];
                var entry = new LdapSerializedGroupData(root.DisplayName, root.Connection.GetNodeName(), root.Connection, false);
                entry.Id = root.Id;
                saved.AddGroup(entry);
            }
            new WorkstationGroups<LdapSerializedGroupData>(GroupCategory.LDAP).SaveGroup(saved);
        }

        private void Publish(LdapGroupId group, ELdapGroupsEvents type, LdapConnectionResult result)
        {
            Action<object, PublishedEventArgs> handler = OnEvent;
            if (handler == null)
            {
                return;
            }

            var resultInfo = new ServerEventInfo();
            resultInfo["group"] = result.GroupId.ToString();
            resultInfo["errorCode"] = result.ErrorCode;
            resultInfo["result"] = (int)result.Result;

            var details = new ServerEventInfo();
            details["group"] = group.ToString();
            details["type"] = (int)type;
            details["result"] = resultInfo;
            handler(this, new PublishedEventArgs("LdapManager", details));
        }

        #endregion
    }
}
