using System.Collections.Generic;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// This class encapsulates all the retrieved objects ,both workstations and grpups from an LDAP context
    /// </summary>
    [System.Serializable()]
    public class LdapSerializedGroupData : SerializedGroupData
    {
        /// <summary>
        /// Default constructor needed for serialization
        /// </summary>
        public LdapSerializedGroupData()
        {

        }

        /// <summary>
        /// Constructor  used to initialize the object
        /// </summary>
        /// <param name="sDisplay">Display name</param>
        /// <param name="sName">The common name</param>
        /// <param name="connInfo">Connection information</param>
        /// <param name="bContainerIsLdapGroup"> A flag that specifies whether the container is an LDAP container or not.
        /// It can be true if the LDAP server is using groups
        /// </param>
        public LdapSerializedGroupData(string sDisplay, string sName, LdapConnectionInfo connInfo, bool bContainerIsLdapGroup)
        {
            // Only this constructor marks the group as a server; the serialization constructor
            // leaves m_bServer false.
            m_bServer = true;
            m_sGroupName = sName;
            m_sDisplayName = sDisplay;
            m_LdapConnInfo = connInfo;
            m_bContainerIsLdapGroup = bContainerIsLdapGroup;
            // Each constructed group gets a new Id. The parameterless constructor leaves Id null.
            Id = new LdapGroupId();
        }

        /// <summary>
        /// Replaces the contents rather than the list objects, so holders of these lists see the
        /// new entries. The entries are the same references as in groupData. Passing this object
        /// empties both lists, because Clear runs before AddRange.
        /// </summary>
        public void ResetLists(LdapSerializedGroupData groupData)
        {
            lock (m_syncObj)
            {

                this.m_GroupsList.Clear(); 
                this.m_WorkstationsList.Clear();
                this.m_GroupsList.AddRange(groupData.m_GroupsList);
                this.m_WorkstationsList.AddRange(groupData.m_WorkstationsList);
            }
        }
        
        /// <summary>
        /// Discover if two LDAP workstations are equal
        /// </summary>
        /// <param name="data">Workstation which has to be compared with the current workstation</param>
        /// <returns>True if display name and distinguished name are equal. False otherwise</returns>
        public override bool Equals( object other )
        {
            // Compares the names, the connection info and only the counts of subgroups and
            // workstations, not their contents.
            if( other == null || !(other is LdapSerializedGroupData) )
                return false;
           
            LdapSerializedGroupData otherGroup = (LdapSerializedGroupData)other; 

            return object.Equals(m_sDisplayName, otherGroup.m_sDisplayName) &&
                   object.Equals(m_sGroupName, otherGroup.m_sGroupName) &&
                   m_GroupsList.Count == otherGroup.m_GroupsList.Count &&
                   m_WorkstationsList.Count == otherGroup.m_WorkstationsList.Count &&
                   object.Equals(m_LdapConnInfo, otherGroup.m_LdapConnInfo);

        }

        public override int GetHashCode()
        {
            return (m_sDisplayName == null ? 0 : m_sDisplayName.GetHashCode()) ^
                   (m_sGroupName == null ? 0 : m_sGroupName.GetHashCode());
        }

        public bool ContainerIsLdapGroup
        {
            get { return this.m_bContainerIsLdapGroup;  }
        }

        /// <summary>
        /// A container that is an LDAP group silently drops subgroups and keeps only workstations.
        /// </summary>
        public override void AddGroup(SerializedGroupData group)
        {
            if (!m_bContainerIsLdapGroup) 
                base.AddGroup(group); 

        }

        public LdapGroupId Id { get; set; }
        
        /// <summary>
        /// Runs without taking m_syncObj, so concurrent ResetLists or Empty calls are not excluded.
        /// </summary>
        public List<DiscoveredWorkstation> GetWorkstationsList()
        {
            // commonname.LdapServername.LdapDomain
            List<DiscoveredWorkstation> workstationsList = new List<DiscoveredWorkstation>();
            foreach (SerializedWorkstationData workstation in this.m_WorkstationsList)
            {
                string sWksMachineName = workstation.m_sName;
                // Every workstation gets the connection's LDAP domain, so the IDs it generates
                // depend on that domain and not on the entry.
                string sWksDomainOrWorkgrpName = m_LdapConnInfo.m_sLdapDomain; 
                string sWksNetworkAddress = workstation.m_sNetworkAddress;
                DiscoveredWorkstation discoveryResult = 
                    new DiscoveredWorkstation(sWksMachineName, 
                                              sWksDomainOrWorkgrpName,
                                              sWksNetworkAddress);
                workstationsList.Add(discoveryResult);
            }
            return workstationsList;
        }
        
        public bool m_bServer;
        public LdapConnectionInfo m_LdapConnInfo;
        public bool m_bContainerIsLdapGroup; 
    }
}
