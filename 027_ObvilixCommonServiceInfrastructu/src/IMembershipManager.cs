/*
 * WCF contracts for user membership, split in two: IMembershipManagerBase holds three lookups by
 * user name, and IMembershipManager extends it with create, delete, update, password, approval,
 * lock-out and activity operations. Every operation is request-reply (IsOneWay = false), so the
 * caller waits for a result or a fault. Each operation also lets a caller's transaction flow with
 * the call where the binding supports it. Each Name fixes the operation's name on the wire, so
 * renaming a C# method leaves the wire name unchanged.
 */
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// Both contracts share one namespace but have different names, so a host can expose the
    /// lookups alone; WcfObjectFactory.GetServiceContract picks IMembershipManager over this base
    /// when a service implements both.
    /// </summary>
    [ServiceContract( Name = "MembershipManagerBase", Namespace = "Obvilix.Services.Security" )]
    public interface IMembershipManagerBase {
        //
        // MembershipProvider.GetAllUsers method.
        //
        [OperationContract( IsOneWay = false, Name = "GetAllUsers" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        string[] GetAllUsers();

        //
        // Custom membership methods
        //
        [OperationContract( IsOneWay = false, Name = "GetUserInfo" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        UserInfo GetUserInfo( string userName );

        [OperationContract( IsOneWay = false, Name = "UserExists" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool UserExists( string userName );
    }


    /// <summary>
    /// As a derived contract, its channel also carries the three base operations, because a WCF
    /// contract includes the operations of the contracts it inherits.
    /// </summary>
    [ServiceContract(Name = "MembershipManager", Namespace = "Obvilix.Services.Security")]
    public interface IMembershipManager : IMembershipManagerBase {
        //
        // MembershipProvider.CreateUser method.
        //

        [OperationContract( IsOneWay = false, Name = "CreateUser" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        void CreateUser (
            string userName,
            string password,
            string email,
            string passwordQuestion,
            string passwordAnswer,
            bool isApproved );

        //
        // MembershipProvider.DeleteUser method.
        //

        [OperationContract( IsOneWay = false, Name = "DeleteUser" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool DeleteUser( string userName, bool deleteAllRelatedData );

        /// <summary>
        /// This shares the deleteAllRelatedData flag with DeleteUser, but only DeleteUser returns a
        /// result, so a caller of DeleteAllUsers learns of a failure only through a fault.
        /// </summary>
        [OperationContract( IsOneWay = false, Name = "DeleteAllUsers" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        void DeleteAllUsers( bool deleteAllRelatedData );

        //
        // MembershipProvider.GetUserNameByEmail method.
        //
        [OperationContract( IsOneWay = false, Name = "GetUserNameByEmail" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        string GetUserNameByEmail( string email );

        //
        // MembershipProvider.GetNumberOfUsersOnline method.
        //
        [OperationContract( IsOneWay = false, Name = "GetNumberOfUsersOnline" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        int GetNumberOfUsersOnline();

        //
        // MembershipProvider.UpdateUser method.
        //

        [OperationContract( IsOneWay = false, Name = "UpdateUser" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        void UpdateUser (
            string userName,
            string email,
            string oldAnswer,
            string newQuestion,
            string newAnswer,
            bool isApproved,
            bool isLockedOut );

        //
        // MembershipProvider.ChangePassword method.
        //
        [OperationContract( IsOneWay = false, Name = "ChangePassword" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool ChangePassword(string userName, string oldPassword, string newPassword);

        [OperationContract( IsOneWay = false, Name = "IsApproved" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool IsApproved( string userName );

        /// <summary>
        /// ApproveUser returns bool, like SetActive, UnLockUser and ChangePassword, while
        /// CreateUser, UpdateUser and DeleteAllUsers return nothing.
        /// </summary>
        [OperationContract( IsOneWay = false, Name = "ApproveUser" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool ApproveUser( string userName, bool approveFlag );

        [OperationContract( IsOneWay = false, Name = "IsLockedOut" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool IsLockedOut( string userName );

        //
        // MembershipProvider.UnlockUser method.
        //
        [OperationContract( IsOneWay = false, Name = "UnLockUser" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool UnLockUser( string userName );

        //
        // Custom Membership methods
        //
        [OperationContract( IsOneWay = false, Name = "IsActive" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool IsActive( string userName );

        [OperationContract( IsOneWay = false, Name = "SetActive" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool SetActive( string userName, bool active );

        [OperationContract( IsOneWay = false, Name = "GetLoggedInServiceUserName" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        string GetLoggedInServiceUserName();
    }
}
