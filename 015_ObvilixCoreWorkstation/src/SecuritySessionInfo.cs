using Obvilix.Console.Common;
using System;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// This class can be serialized to shuttle session parameters
    /// between Core and server.
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class SecuritySessionInfo
    {
        /// <summary>
        /// Maximum uses is the # of times the created session may be used
        /// after creation
        /// </summary>
        [DataMember]
        public Int32 MaximumUses { get; set; }

        /// <summary>
        /// Expiry time of session
        /// </summary>
        [DataMember]
        public DateTime Expiry { get; set; }

        /// <summary>
        /// Returns whether current session's expiration date
        /// has been passed
        /// </summary>
        public bool TimeExpired
        {
            get
            {
                bool result = DateTime.Now > Expiry;
                return result;
            }
        }

        public SecuritySessionInfo()
        {
            MaximumUses = 0;
            Expiry = DateTime.Now;
        }
    }
}
