/*
 * Exception raised by the secure-communication code that carries an ESecureCommReason along with
 * the usual message and inner exception. This lets callers tell key mismatches apart from
 * encryption or decryption failures. The reason is written to and read back from serialization
 * data under the name "Reason".
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Server.Security
{
    [Serializable]
    public class SecureCommException : Exception
    {
        public enum ESecureCommReason
        {
            PrivatePublicKeyMismatch,
            SessionKeyMismatch,
            ErrorRetrievingSessionKeyResponse,
            ErrorEncryptingData,
            ErrorDecryptingData,
            ErrorRetrievingPublicKey
        };

        private ESecureCommReason m_Reason;

        public ESecureCommReason Reason { get { return m_Reason; } }

        /// <summary>
        /// Leaves the message at the Exception default.
        /// </summary>
        public SecureCommException(ESecureCommReason eSecureCommReason)
        {
            m_Reason = eSecureCommReason;
        }

        public SecureCommException(ESecureCommReason eSecureCommReason , string message)
            : base(message)
        {
            m_Reason = eSecureCommReason;
        }

        public SecureCommException(ESecureCommReason eSecureCommReason , string message, Exception innerException)
            : base(message, innerException)
        {
            m_Reason = eSecureCommReason;
        }

        public SecureCommException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Throws SerializationException when the data has no "Reason" entry, so it needs data
            // written by GetObjectData below.
            m_Reason = (ESecureCommReason)info.GetValue("Reason", typeof(ESecureCommReason));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Reason", m_Reason, typeof(ESecureCommReason));
        }
    }
}
