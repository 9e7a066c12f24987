/*
 * Failure codes for task processor actions, each tagged with a Description holding a resource tag
 * rather than display text. RunActionProcessor in the workstation thread produces
 * endpointNotFound, communicationTimeout, communicationError and sessionNegotiationError when the
 * matching exception reaches it.
 */
using System.ComponentModel;

namespace Obvilix.Server.TaskProcessor
{
    public enum ETaskProcessorActionFailureCode
    {
        /// <summary>
        /// Being 0, invalid is the value an uninitialised field of this enum holds.
        /// </summary>
        [Description("tag_tar_invalid")]
        invalid = 0,
        /// <summary>
        /// no_failure is 1, so a zero value does not mean success.
        /// </summary>
        [Description("tag_tar_no_failure")]
        no_failure = 1,
        [Description("tag_tar_failed")]
        failed = 2, // The task did not succeed
        [Description("tag_fcs_taskExecuteAccessDenied")]
        taskExecuteAccessDenied = 3,
        [Description("tag_fcs_taskExecuteAccessGranted")]
        taskExecuteAccessGranted = 4,
        [Description("tag_fcs_endpointNotFound")]
        endpointNotFound = 5, // Missing workstation/service or communication blocked by firewall
        [Description("tag_fcs_communicationError")]
        communicationError = 6,
        [Description("tag_tar_rpcTimeout")]
        communicationTimeout = 7,
        [Description("tag_tar_AeProtectionMustBeDisabled")]
        AEProtectionMustBeDisabled = 8,
        [Description("tag_tar_DfWorkstationMustBeThawed")]
        DFWorkstationMustBeThawed = 9,
        [Description("tag_tar_WsProtectionMustBeDisabled")]
        WSProtectionMustBeDisabled = 10,
        [Description("tag_tar_sessionNegotiationError")]
        sessionNegotiationError = 11,
    }
}
