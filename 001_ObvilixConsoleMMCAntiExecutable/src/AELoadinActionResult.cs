/*
 * Holds the integer result code of an anti-executable load-in task, so the SDK can ask whether it
 * succeeded and get a localized failure text. Clone goes through the copy constructor, so derived
 * results keep their code.
 */
using System;
using System.ComponentModel;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Utility;
using Obvilix.Console.SDK;


namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable()]
    public class AELoadinActionResult : TaskActionResult
    {
        private int m_resultCode;
        readonly Tracing m_tracer = new Tracing("AntiExecutableLoadin", "AELoadinActionResult");

        public AELoadinActionResult() : base() { m_resultCode = 0; }
        public AELoadinActionResult(AELoadinActionResult src) { m_resultCode = src.m_resultCode; }

        public AELoadinActionResult(EAELoadinActionFailureCode resultCode) { m_resultCode = (int)resultCode; }

        public override TaskActionResult Clone()
        { return new AELoadinActionResult(this); }

        public override string FailureMessage
        {
            get
            {
                string returnValue = null;

                try
                {
                    // Only 7000 through 7038 are translated: 7005 passes, while 7039 and the
                    // default 0 return null.
                    if (m_resultCode > 6999 && m_resultCode < 7039)
                    {
                        var aeResultCode = (EAELoadinActionFailureCode)m_resultCode;
                        // The field is looked up by the member's name; a value with no named
                        // member makes GetField return null, and the exception that follows lands
                        // in the catch, so null is returned.
                        var descriptions = (DescriptionAttribute[])
                            (aeResultCode.GetType()
                                .GetField(aeResultCode.ToString())
                                .GetCustomAttributes(typeof(DescriptionAttribute), false));

                        // The Description text is used as a resource key rather than shown
                        // directly; without the attribute, the member name is returned.
                        returnValue = descriptions.Length > 0 ? AEResourceManager.GetString(descriptions[0].Description) : aeResultCode.ToString();
                    }
                }
                catch (Exception exc)
                {
                    // Failures are only traced, so callers must handle a null message.
                    m_tracer.Trace("AELoadinActionResult::FailureMessage. Unhandled Exception. Message : " + exc.Message);
                }

                return returnValue;
            }
        }

        public override bool Succeeded
        {
            get
            {
                bool returnValue = (m_resultCode == (int)EAELoadinActionFailureCode.no_failure);

                return returnValue;
            }
        }

        public override int ResultCode
        {
            get
            {
                return (int)m_resultCode;
            }
        }

    }
}
