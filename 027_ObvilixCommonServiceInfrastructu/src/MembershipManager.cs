/*
 * Exposes user-account operations over WCF on top of the ASP.NET Membership API. These cover
 * creating, listing and deleting users, reading and updating profile fields, changing passwords,
 * and approving, locking and unlocking accounts. Most public operations validate their arguments,
 * call the static Membership class, and on any exception log through Tracer and throw the
 * exception returned by the inherited GetFaultException with the operation name. Creating,
 * deleting and changing activation raise OnEvent through NotifySubscribers with the user name and
 * an event type. One instance serves all calls, so Tracer and the OnEvent subscriber list are
 * shared by every client.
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
using Obvilix.Console.SDK;

namespace Obvilix.Common.ServiceInfrastructure
{
    /// <summary>
    /// Single means one service object handles every request, and Reentrant lets other calls enter
    /// while this one calls out. Exception details are withheld from faults sent to clients.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Reentrant,
        IncludeExceptionDetailInFaults = false
        )]
    public class MembershipManager : CoreErrorWrapper, IMembershipManager, IMembershipManagerBase, IEventPublisher
    {
        /// <summary>
        /// Created once in the constructor and used by every operation for errors, warnings and
        /// traces; because the service is a singleton, this one tracer serves all calls.
        /// </summary>
        private Tracing Tracer { get; set; }

        #region constructors

        public MembershipManager()
        {
            Tracer = new Tracing("ServiceInfrastructure", "MembershipManager");
        }
        #endregion

        #region IMembershipManager Members

        /// <summary>
        /// Convenience overload that turns an empty email into null. It fills the question and
        /// answer with the fixed text "Reserved" and approves the account at once, so a provider
        /// that requires a question and answer still accepts the call.
        /// </summary>
        public void CreateUser(string userName, string password, string email)
        {
            if (string.IsNullOrEmpty(email))
                email = null;

            CreateUser(userName, password, email, "Reserved", "Reserved", true);
        }

        /// <summary>
        /// Rejects an empty name or password before touching the store, then reads the outcome of
        /// Membership.CreateUser from status. Subscribers are notified only after a successful
        /// create.
        /// </summary>
        public void CreateUser(string userName, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is missing.");

                if (string.IsNullOrEmpty(password))
                    throw new Exception("User password is missing.");

                // Empty text is passed on as null, the same rule the convenience overload applies.
                if (string.IsNullOrEmpty(email))
                    email = null;

                MembershipCreateStatus status;
                Membership.CreateUser(userName, password, email, passwordQuestion, passwordAnswer, isApproved, out status);
                // Any status other than Success becomes an exception whose message is the enum
                // name, for example DuplicateUserName or InvalidPassword, which the catch below
                // turns into a fault.
                if (status != MembershipCreateStatus.Success)
                {
                    throw new Exception(status.ToString());
                }
                
                // This runs inside the try, so an exception thrown by a subscriber reaches the
                // client as a CreateUser fault even though the user is already stored.
                NotifySubscribers(userName, EMembershipEventType.UserCreated);
            }
            catch (Exception ex)
            {
                Tracer.Error("Exception in CreateUser", ex);

                // The exception is handed to the inherited GetFaultException with the operation
                // name, and the exception it returns is what the caller receives.
                throw base.GetFaultException<Exception>(ex, "CreateUser");
            }
        }

        
        /// <summary>
        /// Returns the user names in the order Membership.GetAllUsers yields them.
        /// </summary>
        public string[] GetAllUsers()
        {
            string[] allUsers = new string[2];

            try
            {
                Converter<object, string[]> converter = (object obj) =>
                {
                    MembershipUserCollection memColl = obj as MembershipUserCollection;
                    // An empty store yields a one-element array whose only entry is null, not an
                    // empty array, so callers iterating the result see one null name.
                    if (memColl.Count < 1)
                        return new string[1];

                    // Sized from Count and filled by index; with three users the loop writes
                    // indexes 0, 1 and 2.
                    string[] allUsersLocal = new string[memColl.Count];

                    int i = 0;
                    foreach (MembershipUser user in memColl)
                    {
                        allUsersLocal[i] = user.UserName;
                        ++i;
                    }
                    return allUsersLocal;
                };
                allUsers = converter(Membership.GetAllUsers());
                return allUsers;
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetAllUsers()", ex);

                throw base.GetFaultException<Exception>(ex, "GetAllUsers");
            }            
        }



        /// <summary>
        /// Returns false without deleting when the name is the caller's own account. Otherwise it
        /// returns the provider's result and raises UserDeleted only when that result is true.
        /// </summary>
        public bool DeleteUser(string userName, bool deleteAllRelatedData)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("User name is missing.");
                                
                // block if the current user tries to delete his own account
                if (userName.Equals(GetLoggedInServiceUserName()))
                {
                    Tracer.Warning("Can not delete the current user.");
                    return false;
                }

                // GetLoggedInServiceUserName, called in the check above, throws when there is no
                // current membership user, so with no logged-in caller the delete ends as a fault
                // before reaching the store.
                bool success = Membership.DeleteUser(userName, deleteAllRelatedData);
                if (success)
                    NotifySubscribers(userName, EMembershipEventType.UserDeleted);
        
                return success;
            }
            catch (Exception ex)
            {
                Tracer.Error("in DeleteUser()", ex);

                throw base.GetFaultException<Exception>(ex, "DeleteUser");
            }
        }

        /// <summary>
        /// Deletes every listed user except the caller, one at a time through the interface, so
        /// each delete runs its own checks and raises its own event. A fault on one user stops the
        /// loop: later users remain, and users already deleted stay deleted.
        /// </summary>
        public void DeleteAllUsers(bool deleteAllRelatedData)
        {
            try
            {
                IMembershipManager i = this;
                string[] allUsers = i.GetAllUsers();
                Action<string> action = (string user) =>
                {
                    // The caller's name is looked up again for every entry, so each iteration
                    // needs a current membership user.
                    if (!user.Equals(GetLoggedInServiceUserName()))
                        i.DeleteUser(user, deleteAllRelatedData);
                };
                Array.ForEach(allUsers, action);
            }
            catch (Exception ex)
            {
                Tracer.Error("In DeleteAllUsers() Related data: " + deleteAllRelatedData.ToString(), ex);

                throw base.GetFaultException<Exception>(ex, "DeleteAllUsers");
            }
        }

        /// <summary>
        /// A null or empty value returns an empty string instead of querying the store.
        /// </summary>
        public string GetUserNameByEmail(string email)
        {
            try
            {
                if (string.IsNullOrEmpty(email))
                    return string.Empty;

                return Membership.GetUserNameByEmail(email);
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetUserNameByEmail() email: "+email, ex);

                throw base.GetFaultException<Exception>(ex, "GetUserNameByEmail");
            }
        }


        /// <summary>
        /// Counts users whose last activity falls within the provider's online time window; nothing
        /// here changes that window.
        /// </summary>
        public int GetNumberOfUsersOnline()
        {
            try
            {
                return Membership.GetNumberOfUsersOnline();
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetNumberOfUsersOnline", ex);

                throw base.GetFaultException<Exception>(ex, "GetNumberOfUsersOnline");
            }
        }

        /// <summary>
        /// Collects changes on one MembershipUser and saves email and approval with a single
        /// Membership.UpdateUser at the end. UnlockUser and ChangePasswordQuestionAndAnswer write
        /// on their own, so those changes stay stored even if a later step throws.
        /// </summary>
        public void UpdateUser(string userName, string email, string oldAnswer, string newQuestion, string newAnswer, bool isApproved, bool isLockedOut)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name or E-mail address.");

                MembershipUser mu = Membership.GetUser(userName);
                // False unlocks the account at once; true leaves the current lock state as it is,
                // since nothing here locks an account.
                if (!isLockedOut)
                    mu.UnlockUser();

                #region for passwordRetrieve
                // This block runs only when the provider allows password retrieval: the stored
                // password is fetched with the old answer and used to replace the question and
                // answer. With the settings from MySqlMembershipProvider.GetSettings, retrieval is
                // off, so oldAnswer, newQuestion and newAnswer have no effect.
                if (Membership.EnablePasswordRetrieval)
                {
                    string password = mu.GetPassword(oldAnswer);
                    mu.ChangePasswordQuestionAndAnswer(password, newQuestion, newAnswer);
                }
                #endregion

                mu.Email = email; // Update E-mail field on user's profile.  
                mu.IsApproved = isApproved;  // Update Approve field on user's profile.

                // Saves email and approval in one write.
                Membership.UpdateUser(mu);
            }
            catch (Exception ex)
            {
                Tracer.Error("In UpdateUser()", ex);

                throw base.GetFaultException<Exception>(ex, "UpdateUser");
            }
        }

        /// <summary>
        /// Unlike the other lookups, this one checks for a missing user and throws, so the client
        /// gets a fault rather than a null result. It copies the password question but no password
        /// or answer.
        /// </summary>
        public UserInfo GetUserInfo(string userName)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
                if (mu == null)
                    throw new Exception("Information is requested for a non-existent user.");

                UserInfo UserInfo = new UserInfo(mu.UserName, mu.Email, mu.PasswordQuestion , mu.IsApproved, mu.IsLockedOut);
                return UserInfo;
            }
            catch (Exception ex)
            {
                Tracer.Error("In GetUserInfo()", ex);

                throw base.GetFaultException<Exception>(ex, "GetUserInfo");
            }
        }

        /// <summary>
        /// Returns the provider's result, which is false when the old password does not match; an
        /// empty name or a store exception becomes a fault instead.
        /// </summary>
        public bool ChangePassword(string userName, string oldPassword, string newPassword)
        {
            bool isSuccess = false;

            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
                isSuccess = mu.ChangePassword(oldPassword, newPassword); // change the users current password to valueOf 'newpassword'
            }
            catch (Exception ex)
            {
                Tracer.Error("In ChangePassword()", ex);

                throw base.GetFaultException<Exception>(ex, "ChangePassword");
            }

            return isSuccess;    
        }

        /// <summary>
        /// An empty name is an error rather than a "no"; only a provider lookup that returns null
        /// gives false.
        /// </summary>
        public bool UserExists(string userName)
        {            
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
 
                return (mu==null) ? false:true;
            }
            catch (Exception ex)
            {
                Tracer.Error("In UserExists()", ex);

                throw base.GetFaultException<Exception>(ex, "UserExists");
            }
        }

        /// <summary>
        /// Reads the user tied to the current request with userIsOnline false, so the lookup does
        /// not refresh that user's last-activity time. There is no try/catch: with no current user
        /// it throws a plain exception, which the calling operations catch and turn into their own
        /// fault.
        /// </summary>
        public string GetLoggedInServiceUserName()
        {
            MembershipUser currentUser = Membership.GetUser(false); // get the current user
            Tracer.Assert(null != currentUser, "in MembershipManager.cs GetLoggedInServiceUserName(), mu is null");
            if (null != currentUser)
                return currentUser.UserName;
            else
                throw new Exception("in MembershipManager.cs GetLoggedInServiceUserName(), mu is null");

        }

        /// <summary>
        /// Wraps the same name in a User and fails the same way when no one is logged in.
        /// </summary>
        public User GetLoggedInServiceUser()
        {
            return new User(GetLoggedInServiceUserName());
        }

        public bool IsApproved(string userName)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
                bool retValue = mu.IsApproved;
                return retValue;
            }
            catch (Exception ex)
            {
                Tracer.Error("In IsApproved()", ex);

                throw base.GetFaultException<Exception>(ex, "IsApproved");
            }
        }

        /// <summary>
        /// Writes the flag and saves it. The return value is true whenever no exception occurs, so
        /// failure is reported only as a fault.
        /// </summary>
        public bool ApproveUser(string userName, bool approveFlag)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
                mu.IsApproved = approveFlag;                         // approveFlag has value true or false. Based on that this will accept or reject the USER. 
                Membership.UpdateUser(mu);

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error("In ApproveUser()", ex);

                throw base.GetFaultException<Exception>(ex, "ApproveUser");
            }        
        }

        public bool IsLockedOut(string userName)// return true if userName is LockedOut
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
                // Reads the flag as stored by the provider; approval is not consulted here.
                bool retValue = mu.IsLockedOut;
                return retValue;
        }
            catch (Exception ex)
            {
                Tracer.Error("In IsLockedOut", ex);

                throw base.GetFaultException<Exception>(ex, "IsLockedOut");
            }
        }

        public bool UnLockUser(string userName)// unLock the USER, and return true if userName is unLocked.
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                MembershipUser mu = Membership.GetUser(userName);
                // Returns the provider's UnlockUser result, so false can come back without a
                // fault.
                bool retValue = mu.UnlockUser();
                return retValue;
            }
            catch (Exception ex)
            {
                Tracer.Error("In UnLockUser()", ex);

                throw base.GetFaultException<Exception>(ex, "UnLockUser");
            }
        }

        /// <summary>
        /// Active means approved and not locked out. An approved but locked-out user gives true and
        /// true and returns false. An unapproved user returns false without the lock state being
        /// read.
        /// </summary>
        public bool IsActive(string userName)
        {
            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                // Starts as true so that an unapproved user counts as locked and the final test
                // fails.
                bool retValueLocked = true;
                bool retValueApproved = IsApproved(userName);
                if (retValueApproved == true)
                    retValueLocked = IsLockedOut(userName);

                return (retValueApproved == true && retValueLocked == false);
            }
            catch (Exception ex)
            {
                Tracer.Error("In IsActive()", ex);

                throw base.GetFaultException<Exception>(ex, "IsActive");
            }
        }

        // Based on the value of 'active' , it will(active == true) activate the userName or(active == false) deactivate the userName 
        public bool SetActive(string userName, bool active)
        {
            bool isSuccss = false;

            try
            {
                if (string.IsNullOrEmpty(userName))
                    throw new Exception("Missing user name.");

                // Activation approves the user and unlocks only if the account is locked, so an
                // already unlocked user still counts as success. Deactivation only clears approval
                // and leaves the lock state unchanged.
                if (active)
                {
                    isSuccss = ApproveUser(userName, true);
                    if (isSuccss && IsLockedOut(userName))
                        isSuccss = UnLockUser(userName);
                }
                else
                {
                    isSuccss = ApproveUser(userName, false);
                }

                // The event type follows the requested state, UserActivated or UserDeactivated,
                // and is raised only when every step above reported success.
                if (isSuccss)
                    NotifySubscribers(userName, active ? EMembershipEventType.UserActivated : EMembershipEventType.UserDeactivated);

                return isSuccss;
            }
            catch (Exception ex)
            {
                Tracer.Error("In SetActive()", ex);

                throw base.GetFaultException<Exception>(ex, "SetActive");
            }
        }

        #endregion

        #region IEventPublisher Members

        /// <summary>
        /// Raised synchronously by NotifySubscribers on the thread handling the request; because
        /// the service is a singleton, subscriptions persist across all clients' calls.
        /// </summary>
        public event Action<object, PublishedEventArgs> OnEvent;

        #endregion

        #region private methods

        /// <summary>
        /// Always traces the event type, but builds and sends the payload only when there are
        /// subscribers. The payload holds the user name under "user" and the enum as an int under
        /// "type", sent with the source name "MembershipManager".
        /// </summary>
        private void NotifySubscribers(string user, EMembershipEventType eventFlags)
        {
            Tracer.Trace(string.Format("Notifying that a MembershipManager event occurred: {0}", eventFlags));
            if (this.OnEvent != null)
            {
                ServerEventInfo eventInfo = new ServerEventInfo();
                eventInfo["user"] = user;
                eventInfo["type"] = (int)eventFlags;

                PublishedEventArgs args = new PublishedEventArgs("MembershipManager", eventInfo);
                this.OnEvent(this, args);
            }
        }

        #endregion


    }
}
