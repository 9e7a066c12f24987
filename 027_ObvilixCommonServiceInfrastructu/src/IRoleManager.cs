/*
 * WCF contract for role administration: create a role, list all roles, test whether one exists,
 * and ask whether role management is enabled.
 */
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {

    /// <summary>
    /// Because it extends IRoleManagerBase, its channel also carries any operations that contract
    /// declares; the four here are request-reply and allow a caller's transaction to flow.
    /// </summary>
    [ServiceContract(Name = "RoleManager", Namespace = "Obvilix.Services.Security")]
    public interface IRoleManager : IRoleManagerBase {

        //
        // RoleProvider.CreateRole method.
        //
        [OperationContract( IsOneWay = false, Name = "CreateRole" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        void CreateRole( string role );


        //
        // RoleProvider.GetAllRoles method.
        //
        [OperationContract( IsOneWay = false, Name = "GetAllRoles" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        string[] GetAllRoles();


        [OperationContract( IsOneWay = false, Name = "IsRoleManagementEnabled" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool IsRoleManagementEnabled();

        //
        // RoleProvider.RoleExists method.
        //
        [OperationContract( IsOneWay = false, Name = "RoleExists" )]
        [TransactionFlow( TransactionFlowOption.Allowed )]
        bool RoleExists( string role );

    }
}
