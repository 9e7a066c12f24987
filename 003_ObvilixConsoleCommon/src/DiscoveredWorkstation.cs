/*
 * Describes a workstation found during discovery and derives a workstation id for it. By default
 * the id is repeatable: the same server id, name and domain or workgroup always hash to the same
 * Guid, whatever the network address. When RandomizeWorkstationId is set, each call returns a
 * fresh random Guid instead.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Obvilix.Console.Common
{
	public class DiscoveredWorkstation
	{
        public DiscoveredWorkstation(String name, String domainOrWorkgroup, String networkAddress) 
        {
            Name = name;
            DomainOrWorkgroup = domainOrWorkgroup;
            NetworkAddress = networkAddress;
            RandomizeWorkstationId = false; 
        }

        public WorkstationId GenerateId(String serverId)
        {
            if (RandomizeWorkstationId)
                return new WorkstationId(Guid.NewGuid());

            // Combine the server ID with the scan name/domain/... to ensure 
            // we get the same ID for a Workstation, even if its IP changed.
            String serverIdAndName = (serverId + Name + DomainOrWorkgroup).ToLower();
            byte[] serverIdAndNameBytes = System.Text.Encoding.UTF8.GetBytes(serverIdAndName);
            SHA1 sha = new SHA1CryptoServiceProvider();
            byte[] hash = sha.ComputeHash(serverIdAndNameBytes); 

            // Use a fixed-length hash (20 bytes) as basis for the Guid (16 bytes).
            Array.Resize( ref hash, 16 );
            Guid guid = new Guid( hash ); 
            return new WorkstationId( guid ); 
        }

        public bool RandomizeWorkstationId { get; set; }
       #region getters and setter
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public String DomainOrWorkgroup
        {
            get { return m_domainOrWorkgroup; }
            set { m_domainOrWorkgroup = value; }
        }

        public String NetworkAddress
        {
            get { return m_networkAddress; }
            set { m_networkAddress = value; }
        }
       #endregion

       #region utility functions
        /// <summary>
        /// Compares name and domain with case-sensitive string equality, while GenerateId ignores
        /// case. Two workstations that differ only in case are therefore not equal here but do get
        /// the same id.
        /// </summary>
        public bool IsEqual( DiscoveredWorkstation other )
        {
            return Name==other.Name && DomainOrWorkgroup==other.DomainOrWorkgroup;
        }

        public bool IsNovellLdapWorkstation
        {
            // True whenever a non-empty network address was given, as
            // LdapSerializedGroupData.GetWorkstationsList passes on from each workstation entry.
            get { return NetworkAddress != null && NetworkAddress.Length > 0; }
        }

        #endregion

        // member data
        private String m_name;
        private String m_domainOrWorkgroup;
        private String m_networkAddress;
    }
}
