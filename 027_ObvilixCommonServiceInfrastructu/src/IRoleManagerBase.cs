/*
 * Declares a WCF service contract for managing role membership. It adds users to roles and removes
 * them, either singly or in batches, and it queries membership both by user and by role. Every
 * operation carries an explicit wire name and allows, but does not require, a client transaction
 * to flow in.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Obvilix.Common.ServiceInfrastructure
{                                
    /// <summary>
    /// Namespace and Name fix the contract's identity in metadata and messages, so clients keep
    /// matching even if the C# interface is renamed.
    /// </summary>
    [ServiceContract( Namespace = "Obvilix.Services.Security", Name = "RoleManagerBase")]
    public interface IRoleManagerBase
    {
        /// <summary>
        /// Allowed means a caller's transaction is joined when the binding flows one, and calls
        /// made without a transaction still succeed.
        /// </summary>
        [OperationContract(Name="AddUsersToRole")]    
        [TransactionFlow(TransactionFlowOption.Allowed)]      
        void AddUsersToRole(string[] userNames, string role);
        [OperationContract(Name="AddUsersToRoles")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]    
        void AddUsersToRoles(string[] userNames, string[] roles);
        [OperationContract(Name="AddUserToRole")]
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        void AddUserToRole(string userName, string role);
        [OperationContract(Name="AddUserToRoles")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        void AddUserToRoles(string userName, string[] roles);
        [OperationContract(Name="RemoveUserFromRole")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        void RemoveUserFromRole(string userName, string roleName);
        [OperationContract(Name="RemoveUsersFromRole")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        void RemoveUsersFromRole(string[] userNames, string roleName);
        [OperationContract(Name="RemoveUserFromRoles")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        void RemoveUserFromRoles(string userName, string[] roleNames);
        [OperationContract(Name="RemoveUsersFromRoles")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        void RemoveUsersFromRoles(string[] userNames, string[] roleNames);
        /// <summary>
        /// The wire name IsInRole differs from the method name, so generated clients and message
        /// actions see IsInRole rather than IsUserInRole.
        /// </summary>
        [OperationContract(Name="IsInRole")]                
        [TransactionFlow(TransactionFlowOption.Allowed)]
        bool IsUserInRole(string userName, string roleName);
        [OperationContract(Name="IsCurrentUserInRole")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        bool IsCurrentUserInRole(string roleName);
        [OperationContract(Name="GetRolesForUser")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        string[] GetRolesForUser(string userName);
        /// <summary>
        /// Read operations also allow transaction flow, so a query can run inside the same caller
        /// transaction as earlier membership changes.
        /// </summary>
        [OperationContract(Name="GetUsersInRole")]        
        [TransactionFlow(TransactionFlowOption.Allowed)]        
        string[] GetUsersInRole(string roleName);
    }
}
