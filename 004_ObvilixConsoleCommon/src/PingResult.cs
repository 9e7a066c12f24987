/*
 * Wraps the outcome of a ping to a workstation as a communication result. The public constructor
 * maps the ping's error enum onto an integer result code, and the protected one takes a code
 * directly so Clone can copy it. Success is judged against ErrorNone, and the failure text is the
 * description of the code read as a task manager failure code.
 */
namespace Obvilix.Console.Common
{
    using System;
    using SDK;

    [Serializable]
    public class PingResult : CommunicationResult
    {
        public PingResult(PingResp pingResponse)
            : base(ToActionResult(pingResponse.eError))
        {
        }

        protected PingResult(int resultCode)
            : base(resultCode)
        {
        }

        /// <summary>
        /// Five errors map to fixed numeric codes and three to DigitalSigningVerificationFailed;
        /// every other error, including any added later, gives 0.
        /// </summary>
        private static int ToActionResult(PingResp.PingError pingResponse)
        {
            switch (pingResponse)
            {
                case PingResp.PingError.eHasRemovalPassword:
                    return 1;
                case PingResp.PingError.ePendingReboot:
                    return 9;
                case PingResp.PingError.eDFNeedRoomForKernel:
                    return 10;
                case PingResp.PingError.eDFNeedRoomForBoot:
                    return 11;
                case PingResp.PingError.eDFBootRestoreNeedRoomForOS:
                    return 23;
                case PingResp.PingError.eOSException:
                case PingResp.PingError.eConsoleIsNotTrusted:
                case PingResp.PingError.eFailedCredentialsCheck:
                    return (int)ETaskManagerActionFailureCode.DigitalSigningVerificationFailed;
                default:
                    return 0;
            }
        }

        public override CommunicationResult Clone()
        {
            // Only the result code is carried over, which is the object's whole state here.
            return new PingResult(ResultCode);
        }

        public override bool Succeeded
        {
            get { return ResultCode == (int)ETaskManagerActionFailureCode.ErrorNone;  }
        }

        public override bool Failed
        {
            // Always the opposite of Succeeded, since both compare the same code with ErrorNone.
            get { return ResultCode != (int)ETaskManagerActionFailureCode.ErrorNone; }
        }

        public override string FailureMessage
        {
            get
            {
                var failureCode = (ETaskManagerActionFailureCode)ResultCode;
                // A code with no named value gets the generic error text from GetDescription.
                var conversionValue = failureCode.GetDescription();
                return conversionValue;
            }
        }
    }
}
