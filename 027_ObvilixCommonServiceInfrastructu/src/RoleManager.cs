/*
 * Exposes role management over WCF on top of the ASP.NET Roles API: creating and listing roles,
 * adding and removing users singly or in batches, and membership queries. Each operation checks
 * its arguments and calls the static Roles class. On any exception it logs and throws the fault
 * built by the inherited GetFaultException. Add and remove operations raise OnEvent once per user
 * and role pair after the Roles call returns. Removals first read the caller's name through a new
 * MembershipManager and refuse changes that would take the caller out of the administrator role.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Diagnostics;
using System.ServiceModel.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Web.Security;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Same hosting as MembershipManager: one instance for all calls, reentrant, with exception
    /// details withheld from faults.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IncludeExceptionDetailInFaults = false
        )]

    public class RoleManager : CoreErrorWrapper, IRoleManager, IRoleManagerBase, IEventPublisher
    {
        #region private variable        
        /// <summary>
        /// Shared by every call because the service is a singleton.
        /// </summary>
        private Tracing Tracer { get; set; }

        #endregion

        #region constructor

        public RoleManager()
        {
            Tracer = new Tracing("ServiceInfrastructure", "RoleManager");
        }
        #endregion

        /// <summary>
        /// Creates the role without raising an event; only changes between users and roles are
        /// published.
        /// </summary>
        public void CreateRole(string role)
        {
            try
            {
                if (string.IsNullOrEmpty(role))
                    throw new Exception("The role name is missing.");

                Roles.CreateRole(role);// will create the specified role.
            }
            catch (Exception ex)
            {
                Tracer.Error("in CreateRole()", ex);

                throw base.GetFaultException<Exception>(ex, "CreateRole");
            }
        }

        public void AddUserToRole(string userName, string role)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("The user name is missing.");

                if (string.IsNullOrEmpty(role))
                    throw new Exception("The role name is missing.");

                // The event is sent only after the Roles call returns, so a failed add produces a
                // fault and no event.
                Roles.AddUserToRole(userName, role);// will Add a single user to a specified single Role.

                NotifySubscribers(new RoleManagerEventArgs(userName, role, ERoleEventType.UserAddedToRole));
            }
            catch (Exception ex)
            {
                Tracer.Error("In AddUserToRole()", ex);

                throw base.GetFaultException<Exception>(ex, "AddUserToRole");
            }
        }

       /// <summary>
       /// Rejects a null array or an empty role name; the individual names in the array are left
       /// for Roles to check.
       /// </summary>
       public void AddUsersToRole(string[] userNames, string role)
        {
            try
            {
                if (string.IsNullOrEmpty(role) || userNames == null)
                    throw new Exception("Invalid parameter.");

                Roles.AddUsersToRole(userNames, role);// add list of Users to a specified single Role 

                // Sends one UserAddedToRole event per user, all after the whole batch is stored;
                // if Roles throws, none are sent.
                foreach (string userName in userNames)
                    NotifySubscribers(new RoleManagerEventArgs(userName, role, ERoleEventType.UserAddedToRole));
            }
            catch (Exception ex)
            {
                Tracer.Error("In AddUsersToRole, userNames: " + SecurityHelper.ArrToCsl(userNames) + "role= " + role, ex);

                throw base.GetFaultException<Exception>(ex, "AddUsersToRole");
            }
        }

        public void AddUsersToRoles(string[] userNames, string[] roles)
        {
            try
            {
                if (userNames == null || roles == null)
                    throw new Exception("Invalid parameter.");

                Roles.AddUsersToRoles(userNames, roles); // Add list of Users to a list of Roles

                // Events cover every pair, so two users and three roles give six events.
                foreach (string userName in userNames)
                    foreach (string role in roles)
                        NotifySubscribers(new RoleManagerEventArgs(userName, role, ERoleEventType.UserAddedToRole));

            }
            catch (Exception ex)
            {
                Tracer.Error("In AddUsersToRole, userNames: " + SecurityHelper.ArrToCsl(userNames) + "role= " + roles, ex);

                throw base.GetFaultException<Exception>(ex, "AddUsersToRoles");
            }
        }

        public void AddUserToRoles(string userName, string[] roles)
        {
            try
            {
                if (string.IsNullOrEmpty(userName) || roles == null)
                    throw new Exception("Invalid parameter.");

                Roles.AddUserToRoles(userName, roles); // add user to multipale Roles.

                // One event per role, in the order the roles were given.
                foreach (string role in roles)
                    NotifySubscribers(new RoleManagerEventArgs(userName, role, ERoleEventType.UserAddedToRole));

            }
            catch (Exception ex)
            {
                Tracer.Error("In AddUserToRoles(), Username: " + userName + "roles= " + roles, ex);

                throw base.GetFaultException<Exception>(ex, "AddUserToRoles");
            }
        }

        public string[] GetAllRoles()
        {
            try
            {
                // Returns the provider's array directly.
                string[] rolesArr = Roles.GetAllRoles(); // gets a list of all the roles for the application.

                return rolesArr;
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetAllRoles()", ex);

                throw base.GetFaultException<Exception>(ex, "GetAllRoles");
            }          
        }

        public bool IsRoleManagementEnabled()
        {
            try
            {
                // Reports whether role management is switched on for the application; nothing here
                // changes it.
                bool retValue = Roles.Enabled; // gets a bool value indicating whether role are enabled for this application.
                return retValue;
            }
            catch (Exception ex)
            {
                Tracer.Error("In IsRoleManagementEnabled()", ex);

                throw base.GetFaultException<Exception>(ex, "IsRoleManagementEnabled");
            }
        }

        public bool RoleExists(string role)
        {
            try
            {
                if (string.IsNullOrEmpty(role))
                    throw new Exception("Missing the role name.");

                bool retValue = Roles.RoleExists(role);
                return retValue;
            }
            catch (Exception ex)
            {
                Tracer.Error("In RoleExists()", ex);

                throw base.GetFaultException<Exception>(ex, "RoleExists");
            }
        }

        /// <summary>
        /// Blocks only the caller removing themselves from the administrator role. Removing another
        /// user from that role, or the caller from any other role, goes through.
        /// </summary>
        public void RemoveUserFromRole(string userName, string roleName)
        {
            try
            {
                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(roleName))
                    throw new Exception("Missing the user- or role- name.");

                // A fresh MembershipManager is created only to read the caller's name and has no
                // subscribers of its own. With no current membership user this call throws, and
                // the removal fails as a fault before touching the store.
                MembershipManager mManager = new MembershipManager();
                string currentUser = mManager.GetLoggedInServiceUserName();
                // prevent Removing self from Admin role
                bool isPrivileged = roleName.Equals("{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", StringComparison.CurrentCultureIgnoreCase);
                // The role name is matched ignoring case, but the user name uses the default
                // ordinal, case-sensitive Equals, so only an exact match with the caller's name is
                // blocked.
                if (userName.Equals(currentUser))
                {
                    if (isPrivileged)
                        throw new Exception("Current user can not be removed from core admin role.");
                }

                Roles.RemoveUserFromRole(userName, roleName);//clear roles by user

                NotifySubscribers(new RoleManagerEventArgs(userName, roleName, ERoleEventType.UserRemovedFromRole));
            }
            catch (Exception ex)
            {
                Tracer.Error("In RemoveUserFromRole User: " + userName + " Role: " + roleName, ex);

                throw base.GetFaultException<Exception>(ex, "RemoveUserFromRole");
            }
        }

        public void RemoveUsersFromRole(string[] userNames, string roleName)
        {
            try
            {
                if (userNames == null || string.IsNullOrEmpty(roleName))
                    throw new Exception("Missing the user- or role- name.");

                MembershipManager mManager = new MembershipManager();
                string currentUser = mManager.GetLoggedInServiceUserName();
                // prevent Removing self from Admin role
                bool isPrivileged = roleName.Equals("{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", StringComparison.CurrentCultureIgnoreCase);
                // Every name is checked before anything is removed, so a single match with the
                // caller aborts the whole batch and no user is removed.
                foreach (string userName in userNames)
                {
                    if (userName.Equals(currentUser))
                    {
                        if (isPrivileged)
                            throw new Exception("Current user can not be removed from core admin role.");
                    }
                }

                Roles.RemoveUsersFromRole(userNames, roleName);//clear roles by user

                foreach (string userName in userNames)            
                    NotifySubscribers(new RoleManagerEventArgs(userName, roleName, ERoleEventType.UserRemovedFromRole));
            }
            catch (Exception ex)
            {
                Tracer.Error("In RemoveUsersFromRole() Users: " + SecurityHelper.ArrToCsl(userNames) + " Role: " + roleName, ex);
                
                throw base.GetFaultException<Exception>(ex, "RemoveUsersFromRole");
            }
        }

        public void RemoveUserFromRoles(string userName, string[] roleNames)
        {
            try
            {
                if (string.IsNullOrEmpty(userName) || roleNames == null)
                    throw new Exception("Missing the user- or role- name.");

                MembershipManager mManager = new MembershipManager();
                string currentUser = mManager.GetLoggedInServiceUserName();
                // check privileges:
                bool isPrivileged = (roleNames.Where(role => role.Equals("{b6267655-c0de-4057-b801-f9ff8612a9c9}:Administrator", StringComparison.CurrentCultureIgnoreCase))).Count() > 0;
                // The guard applies if any role in the list matches the administrator role name,
                // ignoring case; otherwise the caller may drop their own roles.
                if (userName.Equals(currentUser))
                {
                    if (isPrivileged)
                        throw new Exception("Current user can not be removed from core admin role.");
                }

                Roles.RemoveUserFromRoles(userName, roleNames);//clear roles by user

                foreach (string role in roleNames)
                    NotifySubscribers(new RoleManagerEventArgs(userName, role, ERoleEventType.UserRemovedFromRole));
            }
            catch (Exception ex)
            {
                Tracer.Error("In RemoveUsersFromRole() User: " + userName + " Roles: " + SecurityHelper.ArrToCsl(roleNames), ex);
                
                throw base.GetFaultException<Exception>(ex, "RemoveUsersFromRole");
            }
        }

        /// <summary>
        /// Stricter than the other removals: if the caller appears anywhere in the user list, the
        /// call is aborted whatever the roles, and no user is removed.
        /// </summary>
        public void RemoveUsersFromRoles(string[] userNames, string[] roleNames)
        {
            try
            {
                if (userNames == null || roleNames == null)
                    throw new Exception("Missing the user- or role- name.");

                MembershipManager mManager = new MembershipManager();
                string currentUser = mManager.GetLoggedInServiceUserName();
                foreach (string userName in userNames)
                {
                    if (userName.Equals(currentUser))
                        throw new Exception("Current user can not be removed.");
                }

                Roles.RemoveUsersFromRoles(userNames, roleNames);//clear roles by user

                // Events cover every user and role pair, so two users and two roles give four
                // events.
                foreach (string userName in userNames)
                    foreach (string roleName in roleNames)
                        NotifySubscribers(new RoleManagerEventArgs(userName, roleName, ERoleEventType.UserRemovedFromRole));
            }
            catch (Exception ex)
            {
                Tracer.Error("In RemoveUsersFromRoles() Users: " + SecurityHelper.ArrToCsl(userNames) + " Roles: " + SecurityHelper.ArrToCsl(roleNames), ex);
                
                throw base.GetFaultException<Exception>(ex , "RemoveUsersFromRoles");
            }
        }

        public string[] GetRolesForUser(string userName)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("The user name is missing.");
                
                // Returns the provider's array for the named user.
                return Roles.GetRolesForUser(userName);
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetRolesForUser(). username: " + userName, ex);

                throw base.GetFaultException<Exception>(ex, "GetRolesForUser");
            }
        }

        public bool IsUserInRole(string userName, string roleName)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("The user name is missing.");
                if (string.IsNullOrEmpty(roleName))
                    throw new Exception("The role name is missing.");

                return Roles.IsUserInRole(userName, roleName);
            }
            catch (Exception ex)
            {
                Tracer.Error("In IsUserInRole() User: " + userName + " Role: " + roleName, ex);
                
                throw base.GetFaultException<Exception>(ex, "IsUserInRole");
            }
        }

        /// <summary>
        /// Takes the caller from Thread.CurrentPrincipal rather than from Membership.GetUser as the
        /// removal guards do, so the result depends on the principal set on the current thread.
        /// </summary>
        public bool IsCurrentUserInRole(string roleName)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                    throw new Exception("The role name is missing.");

                string currentUserName = System.Threading.Thread.CurrentPrincipal.Identity.Name;// will gets the name of the user. (CurrentPrincipal) 
                bool retValue = Roles.IsUserInRole(currentUserName, roleName); // will gets value of True if the user is currently in the role, otherwise, this method gets value false
                
                return retValue;
            }
            catch (Exception ex)
            {
                Tracer.Error("In IsCurrentUserInRole() roleName: " + roleName, ex);

                throw base.GetFaultException<Exception>(ex, "IsCurrentUserInRole");
            }
        }

        public string[] GetUsersInRole(string roleName)
        {
            try
            {
                if (string.IsNullOrEmpty(roleName))
                    throw new Exception("The role name is missing.");

               // Returns the user names the provider lists for the role.
               string[] userList = Roles.GetUsersInRole(roleName);

                return userList;
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetUsersInRole", ex);

                throw base.GetFaultException<Exception>(ex, "GetUsersInRole");
            }
        }

        #region IEventPublisher Members

        /// <summary>
        /// Raised synchronously on the request thread; subscriptions last as long as the singleton.
        /// </summary>
        public event Action<object, PublishedEventArgs> OnEvent;

        #endregion

        #region private methods

        /// <summary>
        /// Always traces the event type, then, only if there are subscribers, sends the user, the
        /// role and the event type as an int under "user", "role" and "type", with "RoleManager" as
        /// the source. Every caller invokes this inside its try block, so an exception from a
        /// subscriber becomes a fault even after the Roles change was stored.
        /// </summary>
        private void NotifySubscribers(RoleManagerEventArgs eventArgs)
        {
            Tracer.Trace(string.Format("Notifying that a RoleManager event occurred: {0}", eventArgs.EventType));
            if (this.OnEvent != null)
            {
                ServerEventInfo eventInfo = new ServerEventInfo();
                eventInfo["user"] = eventArgs.User;
                eventInfo["role"] = eventArgs.Role;
                eventInfo["type"] = (int)eventArgs.EventType;

                PublishedEventArgs args = new PublishedEventArgs("RoleManager", eventInfo);
                this.OnEvent(this, args);
            }
        }

        #endregion
    }
}
