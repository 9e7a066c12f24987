/*
 * Data contract form of UniqueId for security sessions, adding no members of its own.
 */
using Obvilix.Console.Common;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class SecuritySessionId : UniqueId
    {
        public SecuritySessionId()
        {
        }
    }
}
