using System;
using System.ServiceModel;
using System.ComponentModel;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Errors regarding to file the file transfer communication request.
    /// </summary>
    public enum EFileTransferCommunicationError
    {
        /// <summary>
        /// Codes are offset from None, so each enum owns a separate block (10000s here, 11000s and
        /// 12000s below) and a bare number identifies its enum; inserting a member changes every
        /// later value, so new members go at the end.
        /// </summary>
        [Description("tag_tar_no_failure")]
        None = 10000,

        /// <summary>
        /// The Description value is a lookup key for display text, not the text itself, so renaming
        /// it needs a matching resource entry.
        /// </summary>
        [Description("tag_ftcr_FileNotFound")]
        FileNotFound = None + 1,

        [Description("tag_ftcr_CannotCreateDestinationFile")]
        CannotCreateDestinationFile = None + 2,

        [Description("tag_ftcr_CommunicationChannelError")]
        CommunicationChannelError = None + 3,

        [Description("tag_ftcr_DestinationFileExists")]
        DestinationFileExists = None + 4,

        [Description("tag_ftcr_SourceFileAccessError")]
        SourceFileAccessError = None + 5,

        /// <summary>
        /// Error is None + 6, so it is 10006 on the wire; Error_Send and Error_Delete follow as
        /// 10007 and 10008.
        /// </summary>
        [Description("tag_ftcr_GeneralError")]
        Error = None + 6,

        [Description("tag_ftcr_GeneralSendError")]
        Error_Send = None + 7,

        [Description("tag_ftcr_GeneralDeleteError")]
        Error_Delete = None + 8
    }

    /// <summary>
    /// Errors regarding to the security communication request.
    /// </summary>
    public enum ESecureCommunicationError
    {
        /// <summary>
        /// The same text key is shared by the None member of all three enums, so success shows the
        /// same text whatever the request type.
        /// </summary>
        [Description("tag_tar_no_failure")]
        None = 11000,

        [Description("tag_securityCommRes_InvalidSession")]
        InvalidSession = None + 1,

        [Description("tag_securityCommRes_InvalidSession_TimeExpired")]
        InvalidSession_TimeExpired = None + 2,

        [Description("tag_securityCommRes_InvalidSession_ExceededNumUses")]
        InvalidSession_ExceededNumUses = None + 3,

        [Description("tag_securityCommRes_UnknownPublicKey")]
        UnknownPublicKey = None + 4,

        [Description("tag_securityCommRes_UnknownPrivateKey")]
        UnknownPrivateKey = None + 5,

        [Description("tag_securityCommRes_InvalidSecurityProperties")]
        InvalidSecurityProperties = None + 6,

        /// <summary>
        /// Error sits between the session and key codes, so PrivatePublicKeyMismatch ends at 11008.
        /// </summary>
        [Description("tag_securityCommRes_Error")]
        Error = None + 7,

        [Description("tag_securityCommRes_PrivatePublicKeyMismatch")]
        PrivatePublicKeyMismatch = None + 8,

        /// <summary>
        /// The session key an agent sent could not be decrypted with the server certificate; it
        /// shows the key mismatch text.
        /// </summary>
        [Description("tag_securityCommRes_PrivatePublicKeyMismatch")]
        CorruptedSymmetricKey = None + 9
    }

    /// <summary>
    /// Errors regarding to the soap communication request
    /// </summary>
    public enum ESoapCommunicationError
    {
        /// <summary>
        /// Base 12000 keeps these codes apart from the file transfer and secure session ranges; the
        /// next value after UnencryptedFileTransferCommandError is 12006.
        /// </summary>
        [Description("tag_tar_no_failure")]
        None = 12000,
        [Description("tag_scr_InvalidSession")]
        InvalidSession = None + 1,
        [Description("tag_scr_InvokeMethodError")]
        InvokeMethodError = None + 2,
        [Description("tag_scr_InvokedMethodFailed")]
        InvokedMethodFailed = None + 3,
        [Description("tag_scr_InvokeUnencryptedFileTransferError")]
        InvokeUnencryptedFileTransferError = None + 4,
        [Description("tag_scr_InvokedUnencryptedFileTransferCommandError")]
        UnencryptedFileTransferCommandError = None + 5
    }

    /// <summary>
    /// Our embedded soap service will follow this specification (no WSDL description available at this time).
    /// </summary>
    [ServiceContract(Name = "EmbeddedSoapMethodHandlers", Namespace = "")]
    public interface ISoapMethods
    {
        /// <summary>
        /// Same as the MethodInvoke, but the encodedMethod should be base64encoded to avoid hassles regarding spaces.
        /// </summary>
        /// <param name="encodedMethod">
        /// String base64encoded, the equivalent of the tag_MethodInvoke `methodXML` parameter.        
        /// </param>
        /// <returns>Base64encoded response.</returns>
        [FaultContract(typeof(System.Exception))]
        [OperationContract(Name = "Base64EncodedInvoke", IsOneWay = false)]
        string Base64EncodedInvoke(string encodedMethod);

        /// <summary>
        /// Request for a session key.
        /// </summary>
        [OperationContract(Name = "NegotiateSessionKey", IsOneWay = false)]
        [FaultContract(typeof(System.Exception))]
        string NegotiateSessionKey(long clientTime_secsSinceEpoch);

        /// <summary>
        /// Same as the standard MethodInvoke, but the methodXML part has no encoding.
        /// </summary>
        /// <param name="methodXML">
        /// String unencoded, the equivalent of tag_MethodInvoke `methodXML` parameter.        
        /// </param>
        /// <returns>Unencoded response.</returns>
        [OperationContract(Name = "UnencryptedMethodInvoke", IsOneWay = false)]
        [FaultContract(typeof(System.Exception))]
        string UnencryptedMethodInvoke(string methodXML);
    }
}
