using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Talking to a workstation or service failed. FailureCode carries the remote failure code
    /// (for example a WMI HRESULT) where the other side gave one, otherwise 0.
    /// </summary>
    [Serializable]
    public class ConsoleCommunicationException : ConsoleException
    {
        public ConsoleCommunicationException( String message ) : base( message )
        {
        }

        public ConsoleCommunicationException( String message, int failureCode ) : base( message )
        {
            m_failureCode = failureCode;
        }

        public Int32 FailureCode { get { return m_failureCode; } }

        #region Private Variables
        private int m_failureCode;
        #endregion
    }
}
