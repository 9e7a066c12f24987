/*
 * Flag and value enums for membership, role and connection events, plus an internal contract that
 * turns an exception and a method name into a WCF fault.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure {
    [Flags]
    public enum EMembershipEventType {
        UserCreated = 0x1,
        UserDeleted = 0x2,
        UserActivated = 0x4,
        UserDeactivated = 0x8,
        ePasswordChangedByAdmin = 0x10,
        ePasswordExpired = 0x20,
        eAuthenticationResyncRequired = 0x40,

        /// <summary>
        /// The console's names for the changes the membership manager raises above.
        /// </summary>
        eDeletedByAdmin = UserDeleted,
        /// <summary>
        /// These aliases share their bits with UserDeleted and UserDeactivated, so each compares
        /// equal to its counterpart.
        /// </summary>
        eBlacklistedByAdmin = UserDeactivated
    }
    [Flags]
    public enum ERoleEventType {
        UserAddedToRole = 0x0,
        UserRemovedFromRole = 0x1
    }
    
    /// <summary>
    /// With no explicit values CallbackFault is 0, so a new ConnectionEventArgs reports
    /// CallbackFault until ErrorCode is set.
    /// </summary>
    public enum EConnectionError {
        CallbackFault,
        ContractFault,
        eNone
    }

    internal interface ICoreErrorWrapper {
        System.ServiceModel.FaultException<System.ServiceModel.ExceptionDetail> GetFaultException<T>(T ex, string methodName) where T : Exception;
    }
}
