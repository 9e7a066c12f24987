namespace Obvilix.Server.TaskProcessor
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Console.Common;
    using Obvilix.Console.SDK;

    /// <summary>
    /// Task processor action failure codes. <br />
    /// Specifiy all error conditions/exceptions that can arise in the Task Processor. <br />
    /// </summary>
    [Serializable]
    [Product("{B6267655-C0DE-4057-B801-F9FF8612A9C9}")] 
    internal class TaskProcessorActionResult : TaskActionResult
    {
        /// <summary>
        /// Private member variable to store result code of the action.
        /// </summary>
        private int m_resultCode;

        /// <summary>
        /// Succeeded flag - for the Task Processor.
        /// </summary>
        public override bool Succeeded
        {
            get
            {
                // Only a result code of exactly 1 counts as success; the default of 0 and every
                // other code read as failure.
                return ResultCode == 1;
            }
        }

        /// <summary>
        /// Result Code of Action Processor <see cref="ETaskProcessorActionFailureCode"/>
        /// </summary>
        public override int ResultCode
        {
            get
            {
                return m_resultCode;
            }
        }

        /// <summary>
        /// Error String Description for the result code.
        /// </summary> 
        public override string FailureMessage
        {
            get
            {
                // The stored int is cast back to the enum without a range check, so a code with no
                // named member still reaches GetResultString.
                return GetResultString((ETaskProcessorActionFailureCode)ResultCode);
            }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public TaskProcessorActionResult()
        {
            // Zero marks a result that was never set, and Succeeded reads it as a failure.
            m_resultCode = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resultCode">Result code - from <see cref="ETaskProcessorActionFailureCode"/></param>
        public TaskProcessorActionResult(ETaskProcessorActionFailureCode resultCode)
        {
            m_resultCode = (int)resultCode;
        }

        /// <summary>
        /// Copy Constructor.
        /// </summary>
        /// <param name="src">Source.</param>
        public TaskProcessorActionResult(TaskProcessorActionResult src)
            : base (src)
        {
            // The base copy constructor runs first, so only this class's own field has to be
            // copied here.
            m_resultCode = src.m_resultCode;
        }

        /// <summary>
        /// Function to clone the current TaskActionResult.
        /// </summary>
        /// <returns>Cloned object.</returns>
        public override TaskActionResult Clone()
        {
            return new TaskProcessorActionResult(this);
        }


        /// <summary>
        /// Returns the corresponding text description from the console resources, if description exists
        /// </summary>
        /// <param name="eError"></param>
        static public string GetResultString(ETaskProcessorActionFailureCode eError)
        {
            string strDescription = null;

            // An int with no named enum member gives a numeric ToString, so GetField finds no
            // field and returns null.
            FieldInfo oFi = eError.GetType().GetField(eError.ToString());
            if (oFi == null)
            {
                // With no field to read, the message is the plain enum text, such as the number
                // itself.
                strDescription = eError.ToString();
            }
            else
            {
                DescriptionAttribute[] oAttributes = (DescriptionAttribute[])oFi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // The Description attribute holds a resource key rather than display text; the
                // console resources turn that key into the message, and a member without the
                // attribute falls back to its enum name.
                strDescription = (oAttributes.Length > 0) ? ConsoleResourceMgr.GetString(oAttributes[0].Description) : eError.ToString();
            }
            return strDescription;
        }
    }
}
