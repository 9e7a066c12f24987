/*
 * Holds one adapter's MAC address, IP address and subnet mask as a value type. The subnet address
 * is computed on first read and cached in the struct.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Basic information about an IP adapter.
    /// </summary>
    [Serializable]
    public struct IpAdapter
    {
        public MACAddress MACAddress;
        public IPAddress IPAddress;
        public IPAddress IPMask;

        private IPAddress m_SubnetAddress;

        public IPAddress SubnetAddress
        {
            get
            {
                // The cache lives in whichever copy of the struct runs the getter, so reading it
                // through a copy does not fill the original. Once computed, later changes to
                // IPAddress or IPMask are not reflected in that copy.
                if (m_SubnetAddress == null)
                {
                    // Deduce from the IP Address and Subnet Mask
                    byte[] ipMaskBytes = IPMask.GetAddressBytes();
                    byte[] subnetBytes = IPAddress.GetAddressBytes();
                    for (int i = 0; i < ipMaskBytes.Length; i++)
                    {
                        subnetBytes[i] = (byte)(subnetBytes[i] & ipMaskBytes[i]);
                    }
                    
                    m_SubnetAddress = new IPAddress(subnetBytes);
                }
                return m_SubnetAddress;
            }
        }
    }
}
