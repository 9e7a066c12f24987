/*
 * Wraps an ESecureCommunicationError as the integer result code of the shared CommunicationResult
 * base, so security outcomes report success, failure and a message through the same members as
 * other results.
 */
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System;

namespace Obvilix.Server.SoapComm
{
    [Serializable]
    public class SecurityCommunicationResult : CommunicationResult
    {
        public SecurityCommunicationResult(ESecureCommunicationError resultCode) : base((int)resultCode) { }

        protected SecurityCommunicationResult(SecurityCommunicationResult result) : base(result) { }

        /// <summary>
        /// Copies through the protected constructor so the clone stays a
        /// SecurityCommunicationResult and keeps these security-specific rules.
        /// </summary>
        public override Console.SDK.CommunicationResult Clone()
        {
            return new SecurityCommunicationResult(this);
        }

        public override bool Succeeded
        {
            // None is the only passing code; any other value, including one outside the enum,
            // counts as failed.
            get { return (ResultCode == (int)ESecureCommunicationError.None); }
        }

        public override bool Failed
        {
            // Always the exact opposite of Succeeded.
            get { return (ResultCode != (int)ESecureCommunicationError.None); }
        }

        public override string FailureMessage
        {
            get
            {
                // The cast does not check that the code is a defined enum member.
                string retVal = ((ESecureCommunicationError)ResultCode).GetDescription();
                return retVal;
            }
        }
    }
}
