using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A data store failure. DESCRIPTION holds the data store's own message; ORIGINALDESCRIPTION
    /// and ORIGINALEXCEPTIONCLASS describe the exception it wraps (without one, the original
    /// description is the message itself). FILENAME and FUNCTION name where it arose, when known.
    /// </summary>
    [Serializable]
    public class DataStoreException : ConsoleException
    {
        public DataStoreException( String message ) : base( message )
        {
            DESCRIPTION = message;
            ORIGINALDESCRIPTION = message;
        }

        public DataStoreException( String message, Exception inner ) : base( message, inner )
        {
            DESCRIPTION = message;
            if ( inner != null )
            {
                ORIGINALDESCRIPTION = inner.Message;
                ORIGINALEXCEPTIONCLASS = inner.GetType().ToString();
            }
        }

        public String DESCRIPTION { get; set; }
        public String FILENAME { get; set; }
        public String FUNCTION { get; set; }
        public String ORIGINALDESCRIPTION { get; set; }
        public String ORIGINALEXCEPTIONCLASS { get; set; }
    }
}
