/*
 * Data contract carrying a user's name and id for serialization, with a parameterless constructor.
 */
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace="http://www.obvilix.com")]
    public class PlatformUser
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Id { get; set; }

        public PlatformUser()
        {
        }
    }
}
