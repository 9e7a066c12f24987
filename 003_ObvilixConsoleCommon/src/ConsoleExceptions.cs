/*
 * Defines two console exception types. One carries a Win32 error code next to the message and
 * optional inner exception, and the other only carries a message.
 */
using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Console exception with a win32 error code.
    /// </summary>
    ///
    [ Serializable ]
    public class ConsoleExceptionWin32Error : ConsoleException
    {
        public ConsoleExceptionWin32Error() : base()
        {
        }

        /// <summary>
        /// Uses the base class's parameterless constructor, so only the code is set and no message
        /// is given.
        /// </summary>
        public ConsoleExceptionWin32Error( int win32ErrorCode )
        {
            m_win32ErrorCode = win32ErrorCode;
        }

        public ConsoleExceptionWin32Error( String message, int win32ErrorCode )
                : base( message )
        {
            m_win32ErrorCode = win32ErrorCode;
        }

        public ConsoleExceptionWin32Error( String message, int win32ErrorCode, Exception inner )
            : base( message, inner )
        {
            m_win32ErrorCode = win32ErrorCode;
        }

        /// <summary>
        /// Stays 0 when the parameterless constructor is used.
        /// </summary>
        public Int32 Win32ErrorCode { get { return m_win32ErrorCode; } }

        #region Private Variables
        private int m_win32ErrorCode;
        #endregion
    }

    [Serializable]
    public class LoadinException : ConsoleException
    {
        public LoadinException( String message ) : base( message ) { }
    }
}
