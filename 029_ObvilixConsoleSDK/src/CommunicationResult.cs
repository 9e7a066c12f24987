using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Outcome of one call to a workstation. Each transport subclass says which codes count as
    /// success and how a code reads as a message.
    /// </summary>
    [Serializable]
    public abstract class CommunicationResult
    {
        private int m_resultCode;

        protected CommunicationResult(int resultCode)
        {
            m_resultCode = resultCode;
        }

        protected CommunicationResult(CommunicationResult src)
        {
            m_resultCode = src.m_resultCode;
        }

        public int ResultCode
        {
            get { return m_resultCode; }
            protected set { m_resultCode = value; }
        }

        public abstract CommunicationResult Clone();
        public abstract bool Succeeded { get; }
        public abstract bool Failed { get; }
        public abstract string FailureMessage { get; }
    }
}
