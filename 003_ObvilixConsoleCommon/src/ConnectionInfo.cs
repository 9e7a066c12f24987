/*
 * Holds the account details and network adapters used to reach a workstation, and derives lookup
 * lists from them. The adapter list is the main shared state: SetAllIpAdaptersFromString fills it
 * from a comma-separated "MAC/IP/mask" string, GetAllIpAdaptersString writes it back in that form,
 * and the MACs, IPs and SubnetAddresses properties read it as de-duplicated lists. GetWmiUsername
 * builds a qualified account name from the connection type. FixupFieldsForDatabase replaces null
 * strings with empty ones before database use. The copy constructor and Clone give the copy its
 * own adapter list.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Obvilix.Console.Common
{
    [Serializable]
    public sealed class ConnectionInfo
    {
        /// <summary>
        /// Shared by all instances; ParseIpAdaptersString is static and uses it to record tuples it
        /// cannot parse.
        /// </summary>
        static private Tracing m_tracer = new Tracing("CoreConsole", "ConnectionInfo");

        #region Properties
        public ConnectionType ConnectionType
        {
            get { return m_connectionType; }
            set { m_connectionType = value; }
        }
        public String Username
        {
            get { return m_username; }
            set { m_username = value; }
        }
        public String Password
        {
            get { return m_password; }
            set { m_password = value; }
        }
        public String Domain
        {
            get { return m_domain; }
            set { m_domain = value; }
        }
        public Int32 WksPortNo
        {
            get { return m_soapWksPortNo; }
            set { m_soapWksPortNo = value; }
        }
        public String WorkstationName
        {
            get { return m_workstationName; }
            set { m_workstationName = value; }
        }
        /// <summary>
        /// Returns the live list, so callers that change it change this object; it is null until
        /// something assigns it.
        /// </summary>
        public List<IpAdapter> IpAdapters { get { return m_IpAdapters; } }
        public List<MACAddress> MACs
        {
            get
            {
                // Each MAC is added once, using List.Contains and therefore the MACAddress type's
                // own equality; a null or empty adapter list gives an empty result.
                List<MACAddress> ret = new List<MACAddress>(); if (m_IpAdapters != null && m_IpAdapters.Count > 0)
                {
                    foreach (IpAdapter ipa in m_IpAdapters)
                        if (!ret.Contains(ipa.MACAddress))
                            ret.Add(ipa.MACAddress);
                }
                return ret;
            }
        }

        public List<IPAddress> IPs
        {
            get
            {
                // IPAddress equality compares address values, so two adapters with the same IP
                // give a single entry.
                List<IPAddress> ret = new List<IPAddress>(); if (m_IpAdapters != null && m_IpAdapters.Count > 0)
                {
                    foreach (IpAdapter ipa in m_IpAdapters)
                        if (!ret.Contains(ipa.IPAddress))
                            ret.Add(ipa.IPAddress);
                }
                return ret;
            }
        }

        public List<IPAddress> SubnetAddresses
        {
            get
            {
                List<IPAddress> ret = new List<IPAddress>();
                if (m_IpAdapters != null && m_IpAdapters.Count > 0)
                {
                    foreach (IpAdapter ipa in m_IpAdapters)
                    {
                        // Deduce from the IP Address and Subnet Mask
                        byte[] address = ipa.IPAddress.GetAddressBytes();
                        // The mask must have at least as many bytes as the address, because the
                        // loop indexes it by the address length.
                        byte[] mask = ipa.IPMask.GetAddressBytes();
                        byte[] subnetBytes = new byte[address.Length];
                        for (int i = 0; i < address.Length; i++)
                        {
                            subnetBytes[i] = (byte)(address[i] & mask[i]);
                        }

                        IPAddress subnetAddress = new IPAddress(subnetBytes);
                        if (!ret.Contains(subnetAddress)) ret.Add(subnetAddress);
                    }
                }
                return ret;
            }
        }

        public string CoreAgentVersion
        {
            get { return m_WorkstationVersion; }
            set { m_WorkstationVersion = value; }
        }
        #endregion

        #region Construction/Destruction
        public ConnectionInfo()
        { }

        public ConnectionInfo(ConnectionType connType)
        {
            m_connectionType = connType;
        }

        /// <summary>
        /// Copies every field, and copies the adapter list element by element into a new list, so
        /// adding to or removing from one list does not affect the other. IpAdapter is a struct, so
        /// each element is copied by value, but the MACAddress and IPAddress objects inside are
        /// shared. A null source list stays null.
        /// </summary>
        public ConnectionInfo(ConnectionInfo src)
        {
            m_connectionType = src.m_connectionType;
            m_username = src.m_username;
            m_password = src.m_password;
            m_domain = src.m_domain;
            m_soapWksPortNo = src.m_soapWksPortNo;
            m_workstationName = src.m_workstationName;
            m_WorkstationVersion = src.m_WorkstationVersion;

            if (src.m_IpAdapters == null)
                m_IpAdapters = null;
            else
            {
                m_IpAdapters = new List<IpAdapter>();
                foreach (IpAdapter ipa in src.m_IpAdapters)
                    m_IpAdapters.Add(ipa);
            }
        }

        public ConnectionInfo Clone()
        {
            return new ConnectionInfo(this);
        }
        #endregion

        #region Database
        /// <summary>
        /// Run before writing to the database. The password is marked NonSerialized, so a
        /// deserialized instance has a null password, and this turns it into "" like the other
        /// string fields.
        /// </summary>
        public void FixupFieldsForDatabase()
        {
            // SQL needs non-null values
            if (m_username == null)
                m_username = "";
            if (m_password == null)
                m_password = "";
            if (m_domain == null)
                m_domain = "";
            if (m_workstationName == null)
                m_workstationName = "";
        }
        #endregion

        #region Utility Methods
        public String GetWmiUsername(String destMachine)
        {
            String wmiUserName = m_username;
            if (m_connectionType == ConnectionType.useLocalWorkstationAccount)
            {
                if (destMachine != null && destMachine.Length > 0)
                    wmiUserName = destMachine + "\\" + m_username;
                else
                    throw new ConsoleException("invalid destMachine in GetWmiUsername(): "
                                               + destMachine);
            }
            else if (m_connectionType == ConnectionType.useDomainAccount)
            {
                if (m_domain != null && m_domain.Length > 0)
                    wmiUserName = m_domain + "\\" + m_username;
            }
            else
                throw new ConsoleException("invalid connection type in GetWmiUsername(): "
                                               + destMachine);

            return wmiUserName;
        }

        /// <summary>
        /// Set all ip adapters from a string containing multiple tuples.
        /// </summary>
        /// <param name="ipAdapersString"> A string containing multiple tuples </param>
        public void SetAllIpAdaptersFromString(string ipAdapersString)
        {
            // Always replaces the list with a new, non-null one. Tuples that cannot be parsed are
            // dropped, so the result may hold fewer adapters than the string has.
            m_IpAdapters = ParseIpAdaptersString(ipAdapersString);
        }

        /// <summary>
        /// Return the ipAdapters string form all the ipAdapters
        /// </summary>
        /// <returns>ip adapters string formed by a string that contains all the ipAdapters</returns>
        public string GetAllIpAdaptersString()
        {
            // This array contains all the IpAdapters;
            string retString = "";
            bool firstTime = true;
            if (m_IpAdapters != null && m_IpAdapters.Count > 0)
            {
                foreach (IpAdapter adapter in m_IpAdapters)
                {
                    // The flag puts the separator only between entries, not before the first one.
                    if (!firstTime) retString += ",";
                    firstTime = false;
                    retString += adapter.MACAddress.ToString() + "/";
                    retString += adapter.IPAddress.ToString() + "/";
                    retString += adapter.IPMask.ToString();
                }
            }
            return retString;
        }

        /// <summary>
        /// Parse the string given as parameter to a list of IpAdapters
        /// </summary>
        /// <param name="ipAdapersString"> the string containg an array of IpAdapters  </param>
        /// <returns> a list of IpAdapters structure if parsed correctly</returns>
        public static List<IpAdapter> ParseIpAdaptersString(string ipAdapersString)
        {
            // This array contains all the IpAdapters;
            List<IpAdapter> ret = new List<IpAdapter>();
            // A null or empty input returns an empty list, never null.
            if (!string.IsNullOrEmpty(ipAdapersString))
            {
                string[] IpAdapters = ipAdapersString.Split(',');
                foreach (string currTuple in IpAdapters)
                {
                    try
                    {
                        IpAdapter ipAdapter = new IpAdapter();
                        // This array contains mac address, ip address and mask
                        string[] commaSeparatedFields = currTuple.Split('/');
                        // A tuple must split into exactly three "/" parts. Otherwise it throws,
                        // and the catch below skips that tuple.
                        if (commaSeparatedFields.Length != 3) throw new ConsoleException("Invalid IpAdapters string: " + ipAdapersString);
                        ipAdapter.MACAddress = new MACAddress(commaSeparatedFields[0]);
                        ipAdapter.IPAddress = IPAddress.Parse(commaSeparatedFields[1]);
                        ipAdapter.IPMask = IPAddress.Parse(commaSeparatedFields[2]);
                        ret.Add(ipAdapter);
                    }

                    catch (Exception e)
                    {
                        // Failures are caught per tuple, so one bad entry is traced and skipped
                        // while the remaining tuples are still parsed.
                        m_tracer.Trace("ERROR: Got exception in ConnectionInfo.ParseIpAdaptersString() for IpAdapters string:" + ipAdapersString + " and currTuple: " + currTuple, e);
                    }
                }
            }
            return ret;
        }
        #endregion

        #region Member Variables
        private ConnectionType m_connectionType;
        private String m_username;
        [NonSerialized] // SECURITY: Don't serialize the password
        private String m_password;
        private String m_domain;
        private Int32 m_soapWksPortNo;
        private String m_workstationName;
        private List<IpAdapter> m_IpAdapters;
        private string m_WorkstationVersion;
        #endregion
    }
}
