/*
 * Data contract describing an installed application by id, name, publisher, version and install
 * date, with every field exchanged through serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class PlatformApplication
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Publisher { get; set; }
        [DataMember]
        public string Version { get; set; }
        [DataMember]
        public DateTime InstallDate { get; set; }
    }
}
