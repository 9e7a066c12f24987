/*
 * Runs a lookup of the workstations in a group as a server async result, in the same way as the
 * child-group lookup. The constructor stores the parent group and registers HandleError and
 * Execute with the base class, which is given a factory for an empty list.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;

    public class LdapContentsAsyncResult : ServerAsyncResult<IEnumerable<SerializedWorkstationData>>
    {
        public LdapContentsAsyncResult(LdapGroupData parent, AsyncCallback callback, object state)
            : base(() => new List<SerializedWorkstationData>(), callback, state)
        {
            Parent = parent;
            OnError(HandleError);
            OnExecute(Execute);
        }

        public LdapGroupData Parent { get; private set; }

        private IEnumerable<SerializedWorkstationData> HandleError(Exception ex)
        {
            var discovery = new LdapDiscovery();
            var result = discovery.HandleExceptions(Parent, ex);
            throw new FaultException<LdapConnectionResult>(result);
        }

        /// <summary>
        /// Each run builds its own LdapDiscovery and queries the contents of Parent.
        /// </summary>
        private IEnumerable<SerializedWorkstationData> Execute()
        {
            var discovery = new LdapDiscovery();
            var result = discovery.GetGroupContents(Parent);
            return result;
        }
    }
}
