using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A computer found in a container of the network neighbourhood.
    /// </summary>
    [DataContract]
    public class NetNeighbourhoodWorkstationData
    {
        public NetNeighbourhoodWorkstationData(NetResource resource)
        {
            NetResource = resource;
        }

        [DataMember]
        public NetResource NetResource { get; set; }

        /// <summary>
        /// The computer's name, without the leading backslashes of its remote name.
        /// </summary>
        public string Name
        {
            get { return NetNeighbourhoodGroupData.RemoveLeadingBackslashes(NetResource == null ? null : NetResource.RemoteName); }
        }
    }
}
