using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// What a discovery found in one container of the network neighbourhood (a domain or
    /// workgroup): the container itself, the groups under it and the workstations in it.
    /// </summary>
    [DataContract]
    public class NetNeighbourhoodGroupData
    {
        public NetNeighbourhoodGroupData(NetResource resource)
        {
            NetResource = resource;
            Groups = new List<NetNeighbourhoodGroupData>();
            Workstations = new List<NetNeighbourhoodWorkstationData>();
        }

        [DataMember]
        public NetResource NetResource { get; set; }

        [DataMember]
        public List<NetNeighbourhoodGroupData> Groups { get; set; }

        [DataMember]
        public List<NetNeighbourhoodWorkstationData> Workstations { get; set; }

        /// <summary>
        /// The container's remote name, e.g. "WORKGROUP" (empty for the root).
        /// </summary>
        public string DisplayName
        {
            get { return NetResource == null ? string.Empty : NetResource.RemoteName ?? string.Empty; }
        }

        /// <summary>
        /// The workstations found, each with this container as its domain or workgroup.
        /// </summary>
        public IEnumerable<DiscoveredWorkstation> GetDiscoveredWorkstations()
        {
            string domain = RemoveLeadingBackslashes(DisplayName);
            return Workstations.Select(w => new DiscoveredWorkstation(w.Name, domain, w.Name)).ToList();
        }

        /// <summary>
        /// "\\HOST" becomes "HOST".
        /// </summary>
        public static string RemoveLeadingBackslashes(string name)
        {
            return name == null ? string.Empty : name.TrimStart('\\');
        }
    }
}
