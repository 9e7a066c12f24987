using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Outcome of one task action on one workstation. Each product's subclass says which codes
    /// count as success and how a code reads as a message.
    /// </summary>
    [Serializable]
    public abstract class TaskActionResult
    {
        protected TaskActionResult()
        {
        }

        protected TaskActionResult(TaskActionResult src)
        {
        }

        public abstract int ResultCode { get; }
        public abstract bool Succeeded { get; }
        public abstract string FailureMessage { get; }
        public abstract TaskActionResult Clone();

        public virtual bool Failed
        {
            get { return !Succeeded; }
        }

        /// <summary>
        /// The result of an action that ends because a call to the workstation did: its code,
        /// success and message are those of the communication result.
        /// </summary>
        public static TaskActionResult CreateTaskCommunicationResult(CommunicationResult communicationResult)
        {
            if (communicationResult == null)
                throw new ArgumentNullException("communicationResult");
            return new TaskCommunicationResult(communicationResult.Clone());
        }

        [Serializable]
        private sealed class TaskCommunicationResult : TaskActionResult
        {
            private readonly CommunicationResult m_result;

            internal TaskCommunicationResult(CommunicationResult result)
            {
                m_result = result;
            }

            public override int ResultCode
            {
                get { return m_result.ResultCode; }
            }

            public override bool Succeeded
            {
                get { return m_result.Succeeded; }
            }

            public override string FailureMessage
            {
                get { return m_result.FailureMessage; }
            }

            public override TaskActionResult Clone()
            {
                return new TaskCommunicationResult(m_result.Clone());
            }
        }
    }
}
