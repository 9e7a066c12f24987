/*
 * Runs a lookup of a group's child groups as a server async result. The constructor stores the
 * parent group, then registers Execute as the work and HandleError as the error path with the base
 * class.
 */
namespace Obvilix.Server.DiscoveryGroupsManager
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using Obvilix.Common.ServiceInfrastructure;
    using Obvilix.Common.Services;

    public class LdapChildrenAsyncResult : ServerAsyncResult<IEnumerable<LdapGroupData>>
    {
        public LdapChildrenAsyncResult(LdapGroupData parent, AsyncCallback callback, object state)
            : base(
            () => new List<LdapGroupData>(), callback, state)
        {
            Parent = parent;
            OnExecute(Execute);
            OnError(HandleError);
        }

        public LdapGroupData Parent { get; private set; }

        /// <summary>
        /// Never returns normally: it turns the exception into an LdapConnectionResult for Parent
        /// and throws that as a typed WCF fault.
        /// </summary>
        private IEnumerable<LdapGroupData> HandleError(Exception ex)
        {
            var discovery = new LdapDiscovery();
            var result = discovery.HandleExceptions(Parent, ex);
            throw new FaultException<LdapConnectionResult>(result);
        }

        private IEnumerable<LdapGroupData> Execute()
        {
            var discovery = new LdapDiscovery();
            var result = discovery.GetGroupChildren(Parent);
            return result;
        }
    }
}
