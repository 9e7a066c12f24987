using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Base exception of the console and the server common layer.
    /// </summary>
    [Serializable]
    public class ConsoleException : Exception
    {
        public ConsoleException() : base()
        {
        }

        public ConsoleException( String message ) : base( message )
        {
        }

        public ConsoleException( String message, Exception inner ) : base( message, inner )
        {
        }
    }
}
