/*
 * Wraps the remote RoleManager.svc duplex service for the console. Role queries and changes are
 * forwarded to it, and only the roles of the logged-in service user are cached. Every change made
 * through this proxy except CreateRole clears that cache, and so does every RoleManager event
 * published by the server, so the next GetRolesForUser call for that user goes back to the
 * service. Server events are also turned into RoleManagerEventArgs and passed to UserRoleUpdated
 * subscribers through SynchronizedInvoke.
 */
using System;
using System.ServiceModel;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// This class is thread-safe.
    /// </summary>
    public class RoleManagerProxy : WcfDuplexClient<IRoleManager>
    {
        public event RoleManagerEventHandler UserRoleUpdated;

        /// <summary>
        /// Holds the roles of the logged-in service user. A null value means nothing is cached and
        /// forces a remote lookup.
        /// </summary>
        private string[] CurrentUserRoleCache { get; set; }

        private CoreServiceClient CoreClient { get; set; }

        public RoleManagerProxy (CoreServiceClient coreClient) :
            base (coreClient, "RoleManager.svc")
        {
            this.CoreClient = coreClient;
            // Any event published under the "RoleManager" key reaches HandleServiceEvent, so role
            // changes made outside this proxy also empty the cache.
            coreClient.ServiceEvents.Subscribe ("RoleManager", HandleServiceEvent);

            this.CurrentUserRoleCache = null;
        }

        public void AddUserToRole (string userName, string role)
        {
            // The cache is cleared only after the service call returns, so a failed change leaves
            // it as it was. A FaultException<ExceptionDetail> is rethrown as a plain Exception
            // that carries only the server's detail message; the other mutating methods below
            // follow the same pattern.
            RemoteCall (service => {
                service.AddUserToRole (userName, role);
                ClearRoleCache ();
            }).Catch <FaultException <ExceptionDetail>> (ex => {
                string message = ex.Detail.Message;
                throw new Exception (message);
            }).Execute ();
        }

        public string[] GetRolesForUser (string userName)
        {
            // The cache lookup returns null for any user other than the logged-in one, and also
            // for that user while nothing is cached, so both cases fall through to the remote
            // call.
            string[] roles = GetRolesFromCache (userName);

            if (roles == null)
            {
                roles = RemoteCall <string[]> (service => {
                    string[] serviceRoles = service.GetRolesForUser (userName);
                    // Roles are stored only when the call succeeds. The empty array from the
                    // OnError fallback is not cached, so a later call tries the service again.
                    UpdateRoleCache (userName, serviceRoles);
                    return serviceRoles;
                }).OnError(() => {
                    return new String[] {};
                   }).Execute ();
            }

            return roles;
        }

        public void AddUserToRoles (string userName, string[] roles)
        {
            RemoteCall (service => {
                service.AddUserToRoles (userName, roles);
                ClearRoleCache ();
            }).Catch <FaultException<ExceptionDetail>> (ex => {
                string message = ex.Detail.Message;
                throw new Exception (message);
            }).Execute ();
        }

        public void CreateRole (string role)
        {
            RemoteCall (service => {
                // Unlike the other changes, this call leaves the cached roles in place.
                service.CreateRole (role);
            }).Catch <FaultException <ExceptionDetail>> (ex => {
                string message = ex.Detail.Message;
                throw new Exception (message);
            }).Execute ();
        }

        public void RemoveUserFromRole (string userName, string roleName)
        {
            RemoteCall (service => {
                service.RemoveUserFromRole (userName, roleName);
                ClearRoleCache ();
            }).Catch <FaultException <ExceptionDetail>> (ex => {
                string message = ex.Detail.Message;
                throw new Exception (message);
            }).Execute ();
        }

        public void RemoveUserFromRoles (string userName, string[] roleNames)
        {
            RemoteCall (service => {
                service.RemoveUserFromRoles (userName, roleNames);
                ClearRoleCache ();
            }).Catch <FaultException <ExceptionDetail>> (ex => {
                string message = ex.Detail.Message;
                throw new Exception (message);
            }).Execute ();
        }

        public bool RoleExists (string role)
        {
            // Failures are reported as false, so callers cannot tell a missing role from a failed
            // call. IsUserInRole does the same, and GetUsersInRole returns an empty array on
            // failure.
            return RemoteCall <bool> (service => {
                return service.RoleExists (role);
            }).OnError (() => {
                return false;
            }).Execute ();
        }

        public bool IsUserInRole (string userName, string roleName)
        {
            return RemoteCall <bool> (service => {
                return service.IsUserInRole (userName, roleName);
            }).OnError (() => {
                return false;
            }).Execute ();
        }

        public string[] GetUsersInRole (string roleName)
        {
            return RemoteCall <string[]> (service => {
                return service.GetUsersInRole (roleName);
            }).OnError (() => {
                return new string[] {};
            }).Execute ();
        }

        private void ClearRoleCache ()
        {
            this.CurrentUserRoleCache = null;
        }

        private string[] GetRolesFromCache (string user)
        {
            // We only cache for the current user.
            string currentUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            // This is an ordinal, case-sensitive string comparison, so a name that differs only in
            // letter case is neither served from nor stored in the cache.
            if (user == currentUser)
            {
                return this.CurrentUserRoleCache;
            }

            return null;            
        }

        private void UpdateRoleCache (string user, string[] roles)
        {
            // We only cache for the current user.
            string currentUser = CoreClient.MembershipManagerProxy.GetLoggedInServiceUserName();
            if (user == currentUser)
            {
                this.CurrentUserRoleCache = roles;
            }
        }

        private void HandleServiceEvent (object sender, PublishedEventArgs args)
        {
            // The cache is cleared on every event, whatever its type, and even when nobody
            // subscribes to UserRoleUpdated.
            ClearRoleCache ();

            RoleManagerEventHandler callback = UserRoleUpdated;     // Local anonymous copy

            if (callback != null)
            {
                // Event details are read by the keys "user", "role" and "type", and the built
                // arguments are delivered to subscribers through SynchronizedInvoke.
                string user = args.Details.Get <string>("user");
                string role = args.Details.Get <string>("role");
                ERoleEventType type = args.Details.Get <ERoleEventType>("type");

                RoleManagerEventArgs roleArgs = new RoleManagerEventArgs(user, role, type);
                SynchronizedInvoke(() => callback(this, roleArgs));
            }
        }
    }
}
