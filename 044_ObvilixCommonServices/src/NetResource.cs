using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// One resource of the Windows network neighbourhood (a network, domain, workgroup or
    /// computer), laid out as the NETRESOURCE the WNet enumeration functions fill and take as the
    /// container to enumerate. A new instance, with no remote name, stands for the root of the
    /// neighbourhood.
    /// </summary>
    [DataContract]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class NetResource
    {
        [DataMember]
        public int Scope;
        [DataMember]
        public int Type;
        [DataMember]
        public int DisplayType;
        [DataMember]
        public int Usage;
        [DataMember]
        public string LocalName;
        [DataMember]
        public string RemoteName;
        [DataMember]
        public string Comment;
        [DataMember]
        public string Provider;
    }
}
