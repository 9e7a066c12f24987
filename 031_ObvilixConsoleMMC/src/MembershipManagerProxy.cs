/*
 * Client-side proxy for a remote membership service. Each public method wraps one service
 * operation in RemoteCall and runs it with Execute, and most supply an OnError fallback value for
 * when the call fails. The logged-in service user name is cached after its first successful
 * lookup. A published "MembershipManager" service event clears that cache and is re-raised to
 * local subscribers through SynchronizedInvoke.
 */
using System;
using Obvilix.Common;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{
    public class MembershipManagerProxy : WcfDuplexClient<IMembershipManager>
    {
        private string m_currentUser;
        /// <summary>
        /// Backing delegate for OnMembershipManagerUpdated, read by HandleServiceEvent when an
        /// event arrives.
        /// </summary>
        private MembershipManagerEventHandler OnMembershipManagerUpdatedEvent;


        public event MembershipManagerEventHandler OnMembershipManagerUpdated
        {
            add { OnMembershipManagerUpdatedEvent += value; }
            remove { OnMembershipManagerUpdatedEvent -= value; }
        }

        /// <summary>
        /// Subscribes to the service's "MembershipManager" events for the lifetime of the proxy.
        /// The current user starts unset, so the first GetLoggedInServiceUserName call asks the
        /// service.
        /// </summary>
        public MembershipManagerProxy(CoreServiceClient coreClient) : base(coreClient, "MembershipManager.svc")
        {
            m_currentUser = null;
            coreClient.ServiceEvents.Subscribe("MembershipManager", HandleServiceEvent);
        }

        /// <summary>
        /// No OnError fallback is given here, unlike the query methods, so failures follow whatever
        /// RemoteCall does by default.
        /// </summary>
        public void CreateUser(string userName, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved)
        {
            RemoteCall(service => service.CreateUser(userName, password, email, passwordQuestion, passwordAnswer, isApproved)).Execute();
        }

        public void UpdateUser(string userName, string email, string oldAnswer, string newQuestion, string newAnswer, bool isApproved, bool isLockedOut)
        {
            RemoteCall(service => service.UpdateUser(userName, email, oldAnswer, newQuestion, newAnswer, isApproved, isLockedOut)).Execute();
        }

        /// <summary>
        /// Shorter overload: the answer and question fields are sent as the fixed text "Reserved".
        /// </summary>
        public void UpdateUser(string userName, string email, bool isApproved, bool isLockedOut)
        {
            RemoteCall(service => service.UpdateUser(userName, email, "Reserved", 
                "Reserved", "Reserved", isApproved, isLockedOut)).Execute();
        }

        /// <summary>
        /// On failure, returns a UserInfo built from empty strings instead of no result.
        /// </summary>
        public UserInfo GetUserInfo(string userName)
        {
            return RemoteCall(service => service.GetUserInfo(userName))
                .OnError(() => new UserInfo(string.Empty, string.Empty, string.Empty, false, true))
                .Execute();
        }

        public bool DeleteUser(string userName, bool deleteAllRelatedData)
        {
            return RemoteCall(service => service.DeleteUser(userName, deleteAllRelatedData)).OnError(() => false).Execute();
        }

        public bool ApproveUser(string userName, bool approveFlag)
        {
            return RemoteCall(service => service.ApproveUser(userName, approveFlag)).OnError(() => false).Execute();

        }

        public bool IsActive(string userName)
        {
            return RemoteCall(service => service.IsActive(userName)).OnError(() => false).Execute();
        }

        public bool IsApproved(string userName)
        {
            return RemoteCall(service => service.IsApproved(userName)).OnError(() => false).Execute();
        }

        /// <summary>
        /// The fallback here is true, so a failed check reports the user as locked out. The other
        /// boolean queries fall back to false.
        /// </summary>
        public bool IsLockedOut(string userName)
        {
            return RemoteCall(service => service.IsLockedOut(userName)).OnError(() => true).Execute();
        }

        public bool SetActive(string userName, bool active)
        {
            return RemoteCall(service => service.SetActive(userName, active)).OnError(() => false).Execute();
        }

        public bool UnLockUser(string userName)
        {
            return RemoteCall(service => service.UnLockUser(userName)).OnError(() => false).Execute();
        }

        public bool UserExists(string userName)
        {
            return RemoteCall(service => service.UserExists(userName)).OnError(() => false).Execute();
        }

        /// <summary>
        /// On failure, returns an empty array rather than null.
        /// </summary>
        public string[] GetAllUsers()
        {
            return RemoteCall(service => service.GetAllUsers()).OnError(() => new string[0]).Execute();
        }

        public bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            return RemoteCall(service => service.ChangePassword(userName, oldPassword, newPassword)).OnError(() => false).Execute();
        }

        /// <summary>
        /// An empty result, including the OnError fallback, is not treated as cached, so the next
        /// call asks the service again.
        /// </summary>
        public string GetLoggedInServiceUserName()
        {
            if (string.IsNullOrEmpty(m_currentUser))
            {
                m_currentUser = RemoteCall(service => service.GetLoggedInServiceUserName()).OnError(() => string.Empty).Execute();
            }
            return m_currentUser;
        }

        /// <summary>
        /// Any membership event clears the cached user name before the "user" and "type" details
        /// are read, so the next lookup fetches it anew.
        /// </summary>
        private void HandleServiceEvent(Object sender, PublishedEventArgs args)
        {
            m_currentUser = null;
            string user = args.Details.Get<string>("user");
            var type = args.Details.Get<EMembershipEventType>("type");

            var membershipArgs = new MembershipManagerEventArgs(user, type);
            // Invoked only when there is at least one subscriber at the time the event is
            // dispatched.
            SynchronizedInvoke(() =>
            {
                // Copying the delegate first means an unsubscribe that happens after the null
                // check cannot leave a null handler to be invoked.
                var handler = OnMembershipManagerUpdatedEvent;
                if (handler != null)
                    handler(this, membershipArgs);
            });
        }

    }
}
