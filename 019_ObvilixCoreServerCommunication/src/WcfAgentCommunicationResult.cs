/*
 * Wraps an integer result code as a serializable CommunicationResult in which zero means success
 * and any other value means failure. Clone goes through the protected copy constructor, so the
 * copy reports the same code.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.CoreServer.Communication
{
    /// <summary>
    /// Implementation of the CommunicationResult class.
    /// </summary>
    [Serializable]
    public class WcfAgentCommunicationResult : CommunicationResult
    {
        public WcfAgentCommunicationResult(int resultCode)
            : base(resultCode)
        {
            ResultCode = resultCode;
        }

        protected WcfAgentCommunicationResult(WcfAgentCommunicationResult result)
            : base(result)
        {
            ResultCode = result.ResultCode;
        }

        public override CommunicationResult Clone()
        {
            return new WcfAgentCommunicationResult(this);
        }

        public override bool Succeeded
        {
            get { return ResultCode == 0; }
        }

        public override bool Failed
        {
            get { return !Succeeded; }
        }

        public override string FailureMessage
        {
            // The text is fixed, with the code appended; for example, ResultCode 5 yields a
            // message ending in "ResultCode=5", and no per-code text is looked up.
            get { return "Internal program error - WcfAgentCommunicationResult Failure Message has not been set. ResultCode=" + ResultCode; }
        }
    }
}
