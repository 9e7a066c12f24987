/*
 * Defines the numeric codes for HTTP communication outcomes. None is 10000 and the failure kinds
 * run from 10001 to 10008. Each member carries a Description attribute string that can be read
 * back through System.ComponentModel.
 */
using System.ComponentModel;

namespace Obvilix.CoreServer.Communication
{
    /// <summary>
    /// EHttpCommunicationError is responsible to define all the http communication error messages (10000-10999).
    /// </summary>
    public enum EHttpCommunicationError
    {
        /// <summary>
        /// None marks the no-failure case, but its value is 10000 rather than the enum default of
        /// zero, so an uninitialized field of this type holds no named member.
        /// </summary>
        [Description("tag_tar_no_failure")]
        None = 10000,

        [Description("tag_ftcr_FileNotFound")]
        FileNotFound = 10001,

        [Description("tag_ftcr_CannotCreateDestinationFile")]
        CannotCreateDestinationFile = 10002,

        [Description("tag_ftcr_CommunicationChannelError")]
        CommunicationChannelError = 10003,

        [Description("tag_ftcr_DestinationFileExists")]
        DestinationFileExists = 10004,

        [Description("tag_ftcr_SourceFileAccessError")]
        SourceFileAccessError = 10005,

        [Description("tag_ftcr_GeneralError")]
        Error = 10006,

        [Description("tag_ftcr_GeneralSendError")]
        Error_Send = 10007,

        [Description("tag_ftcr_GeneralDeleteError")]
        Error_Delete = 10008
    }
}
