/*
 * Carries a SOAP call outcome as an integer code in the CommunicationResult base, built from
 * either a raw HRESULT or an ESoapCommunicationError; success means the code equals
 * ESoapCommunicationError.None, and the failure text is the description of the code read as that
 * enum.
 */
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System;

namespace Obvilix.Server.SoapComm
{
    [Serializable]
    public class SoapCommunicationResult : CommunicationResult
    {
        /// <summary>
        /// Stores the HRESULT unchanged; Succeeded is then true only if it equals the None value
        /// of ESoapCommunicationError.
        /// </summary>
        public SoapCommunicationResult(int wmiHResult) : base(wmiHResult) { }

        public SoapCommunicationResult(ESoapCommunicationError resultCode) : base((int)resultCode) { }

        public override Console.SDK.CommunicationResult Clone()
        {
            // Rebuilds from the stored code through the enum constructor; both constructors pass
            // the integer straight to the base, so a clone of an HRESULT-based result holds the
            // same number.
            return new SoapCommunicationResult((ESoapCommunicationError)this.ResultCode);
        }

        public override bool Succeeded
        {
            get { return (ResultCode == (int)ESoapCommunicationError.None); }
        }

        public override bool Failed
        {
            get { return (ResultCode != (int)ESoapCommunicationError.None); }
        }

        public override string FailureMessage
        {
            get 
            {
                // An HRESULT with no matching enum member still casts without error.
                ESoapCommunicationError resultCode = (ESoapCommunicationError)ResultCode;
                string error = resultCode.GetDescription();
                return error;
            }
        }
    }
}
