/*
 * A task action result whose outcome is an integer failure code, whose failure text is the code's
 * description with optional string parameters substituted into it. Success means the code equals
 * ErrorNone, and Convert turns the result into a log entry. Cloning goes through a copy
 * constructor that copies the parameter array. Custom serialization writes the code, plus the
 * parameters when present, and the deserializing constructor uses the member count to choose which
 * fields to read back.
 */
namespace Obvilix.Console.Common
{
    using System;
    using Obvilix.Console.SDK;
    using System.Linq;
    using System.Security.Permissions;
    using System.Runtime.Serialization;

    [ProductAttribute("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
    [Serializable]
    public class ParameterizedTaskManagerActionResult : TaskActionResult, ISerializable, IActionResultConverter
    {
        private int m_ResultCode;

        #region IActionResultConverter Members

        /// <summary>
        /// A failure logs the code with its formatted message; a success logs the ActivityCompleted
        /// state code in its place.
        /// </summary>
        public TaskActionLogEntry Convert()
        {
            if (!Succeeded)
                return new TaskActionLogEntry(ResultCode, FailureMessage);
            else
                return new TaskActionLogEntry((int)ETaskManagerState.ActivityCompleted);
        }
        #endregion

        public override int ResultCode
        {
            get { return m_ResultCode; }
        }

        public string[] FormattingParams { get; private set; }

        // here we check to see if we succeeded
        public override bool Succeeded
        {
            get { return ResultCode == (int)ETaskManagerActionFailureCode.ErrorNone; }
        }

        // here we return a proper failure message based on the failure code
        public override string FailureMessage
        {
            get
            {
                var trace = new Tracing("CoreConsole", "TaskManager");
                var failureCode = (ETaskManagerActionFailureCode)ResultCode;

                // GetDescription returns the enum name when the value has no Description, and a
                // generic error text when the code matches no named value.
                var conversionValue = failureCode.GetDescription();

                if (FormattingParams != null)
                {
                    // Every brace counts here, so the check is on brace pairs, not on distinct
                    // placeholders. For "Failed on {0} after {1}" it finds 4 braces, or 2 pairs,
                    // and formats only if exactly 2 parameters were given.
                    int numOfCurlyBrackets = conversionValue.ToCharArray().Where(c => c == '{' || c == '}').Count();
                    bool brackets_pairs_is_even = (numOfCurlyBrackets % 2 == 0) ? true : false;
                    bool brackets_pairs_equals_to_num_of_formatting_params = false;
                    if(brackets_pairs_is_even)
                    {
                        brackets_pairs_equals_to_num_of_formatting_params = (numOfCurlyBrackets / 2 == FormattingParams.Length) ? true : false;
                        if(brackets_pairs_equals_to_num_of_formatting_params)
                        {
                            conversionValue = string.Format(conversionValue, FormattingParams);
                        }
                        else
                        {
                            // A count mismatch leaves the text unformatted and only traces it, so
                            // string.Format never runs with too few arguments.
                            trace.Trace(string.Format("WARNING: Expected formatting params [Count:{0}] in string are not equal to given parameters [Count:{1}]", numOfCurlyBrackets / 2, FormattingParams.Length));
                        }
                    }
                    else
                    {
                        // An odd brace count, such as 3, also returns the raw text.
                        trace.Trace("WARNING: Got invalid formatting params [uneven number of curley brackets] for string: " + conversionValue);
                    }

                }
                else
                {
                    // Without parameters the description is returned as is, with a trace line.
                    trace.Trace("WARNING: Got formatting params == null for string: " + conversionValue);
                }

                return conversionValue;
            }
        }

        public ParameterizedTaskManagerActionResult(ETaskManagerActionFailureCode resultCode, string[] formattingParams)
        {
            m_ResultCode = (int)resultCode;
            this.FormattingParams = formattingParams;
        }

        /// <summary>
        /// The parameter array is copied element by element, so a clone shares no array with its
        /// source; a null array stays null.
        /// </summary>
        public ParameterizedTaskManagerActionResult(ParameterizedTaskManagerActionResult src)
        {
            if (src.FormattingParams != null)
            {
                this.FormattingParams = new string[src.FormattingParams.Length];
                for (int i = 0; i < src.FormattingParams.Length; i++)
                {
                    this.FormattingParams[i] = src.FormattingParams[i];
                }
            }
            m_ResultCode = src.ResultCode;
        }

        public override TaskActionResult Clone()
        {
            ParameterizedTaskManagerActionResult clone = new ParameterizedTaskManagerActionResult(this);
            return clone;
        }


        #region ISerializable Members

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_ResultCode", m_ResultCode);
            // Null parameters are left out, so the stream holds one member or two, which the
            // deserializing constructor relies on.
            if (FormattingParams != null)
            {
                info.AddValue("FormattingParams", FormattingParams);
            }
        }
        #endregion

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private ParameterizedTaskManagerActionResult(SerializationInfo info, StreamingContext context)
        {
            // One member means the code alone and two mean code plus parameters; any other count
            // falls through to reading the lowercase "m_resultCode" key.
            if (info.MemberCount == 1)
            {
                m_ResultCode = info.GetInt32("m_ResultCode");
                return;
            }

            if (info.MemberCount == 2)
            {
                m_ResultCode = info.GetInt32("m_ResultCode");
                FormattingParams = (string[])info.GetValue("FormattingParams", typeof(string[]));
                return;
            }

            // legacy case
            m_ResultCode = info.GetInt32("m_resultCode");
        }
    }
}
