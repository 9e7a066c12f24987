/*
 * Wraps an HTTP agent's integer result code, treating only the None member of
 * EHttpCommunicationError as success and reporting the enum member name as the failure message.
 */
using Obvilix.Console.SDK;
using System;

namespace Obvilix.CoreServer.Communication
{
    [Serializable]
    public class HttpAgentCommunicationResult : CommunicationResult
    {
        public HttpAgentCommunicationResult(int resultCode)
            : base(resultCode)
        {
            ResultCode = resultCode;
        }

        protected HttpAgentCommunicationResult(HttpAgentCommunicationResult result)
            : base(result)
        {
            ResultCode = result.ResultCode;
        }

        #region CommunicationResult Members

        public override CommunicationResult Clone()
        {
            // The copy constructor keeps the result code, so the clone reports the same outcome.
            return new HttpAgentCommunicationResult(this);
        }

        public override bool Succeeded
        {
            get
            {
                return ResultCode == (int)EHttpCommunicationError.None;
            }
        }

        public override bool Failed
        {
            get
            {
                return !Succeeded;
            }
        }

        public override string FailureMessage
        {
            get
            {
                // A code with no matching enum member prints as its number.
                EHttpCommunicationError error = (EHttpCommunicationError)ResultCode;

                return error.ToString();
            }
        }

        #endregion
    }
}
