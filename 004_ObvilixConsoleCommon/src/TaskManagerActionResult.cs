/*
 * A task action result holding only an integer failure code. Success means the code equals
 * ErrorNone, the failure text is that code's description, and Convert turns the result into a log
 * entry. Clone goes through the copy constructor, and custom serialization stores the single code
 * under one key while still reading an older lowercase key.
 */
namespace Obvilix.Console.Common
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.Serialization;

    using Obvilix.Console.SDK;

    [ProductAttribute("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")]
    [Serializable]
    public class TaskManagerActionResult : TaskActionResult, ISerializable, IActionResultConverter
    {
        /// <summary>
        /// Kept as an int so it serializes as a plain Int32 and can hold codes that have no named
        /// value.
        /// </summary>
        private int m_ResultCode;

        #region IActionResultConverter Members

        /// <summary>
        /// A failure logs the code with its description; a success logs the ActivityCompleted state
        /// code.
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
                var failureCode = (ETaskManagerActionFailureCode)ResultCode;
                // If the enum value has no Description, its name is returned; if the code matches
                // no named value, a generic error text is.
                var conversionValue = failureCode.GetDescription();
                return conversionValue;
            }
        }

        public TaskManagerActionResult(ETaskManagerActionFailureCode resultCode)
        {
            m_ResultCode = (int)resultCode;
        }

        public TaskManagerActionResult(TaskManagerActionResult src)
        {
            m_ResultCode = src.ResultCode;
        }

        public override TaskActionResult Clone()
        {
            TaskManagerActionResult clone = new TaskManagerActionResult(this);
            return clone;
        }


        #region ISerializable Members

        /// <summary>
        /// Exactly one member is written, which is the count the deserializing constructor checks
        /// for.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("m_ResultCode", m_ResultCode);
        }
        #endregion

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        private TaskManagerActionResult(SerializationInfo info, StreamingContext context)
        {
            // Any other member count is read from the lowercase "m_resultCode" key.
            if (info.MemberCount == 1)
            {
                m_ResultCode = info.GetInt32("m_ResultCode");
                return;
            }

            // legacy case
            m_ResultCode = info.GetInt32("m_resultCode");
        }
    }
}
