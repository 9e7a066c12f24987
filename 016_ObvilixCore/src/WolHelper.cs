/*
 * Wakes workstations by sending wake-on-LAN magic packets over UDP to a set of destination
 * addresses chosen by configuration flags. WakeupWorkstation builds one packet per target adapter
 * from its MAC address. For each enabled technique it derives destination addresses and hands them
 * to the repeating send. That send calls the single-pass send once per resend and folds the
 * results into one EWolSendSuccess. The numeric values of those results are summed to decide
 * overall success. Local subnet addresses come from the Win32 GetAdaptersInfo call, whose linked
 * adapter list is walked in unmanaged memory that the same method allocates and frees.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Obvilix.Console.Common;

namespace Obvilix.Core
{
    public class WolHelper
    {
        #region win32 iphlpapi stuff

        /// <summary>
        /// These constants mirror iphlpapi values. ERROR_BUFFER_OVERFLOW is the return code meaning
        /// the buffer was too small and the needed size was written back. MIB_IF_TYPE_ETHERNET is
        /// the only adapter type the adapter scans accept.
        /// </summary>
        private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        private const int ERROR_BUFFER_OVERFLOW = 111;
        private const int MAX_ADAPTER_NAME_LENGTH = 256;
        private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        private const int MIB_IF_TYPE_OTHER = 1;
        private const int MIB_IF_TYPE_ETHERNET = 6;
        private const int MIB_IF_TYPE_TOKENRING = 9;
        private const int MIB_IF_TYPE_FDDI = 15;
        private const int MIB_IF_TYPE_PPP = 23;
        private const int MIB_IF_TYPE_LOOPBACK = 24;
        private const int MIB_IF_TYPE_SLIP = 28;

        /// <summary>
        /// The ANSI charset matches the narrow char arrays of the native structure. The length is
        /// passed by reference so the call can report the size it needs.
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Ansi)]
        public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref Int64 pBufOutLen);

        public struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Address;
        }

        /// <summary>
        /// One node of a native linked list of address/mask pairs. Next is zero on the last node,
        /// which is how the address loops in the scans stop.
        /// </summary>
        public struct IP_ADDR_STRING
        {
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING Mask;
            public Int32 Context;
        }

        /// <summary>
        /// Field order and fixed sizes must match the native structure byte for byte, because
        /// Marshal.PtrToStructure reads it sequentially. The 260 and 132 sizes are the name and
        /// description lengths plus four.
        /// </summary>
        public struct IP_ADAPTER_INFO
        {
            public IntPtr Next;
            public Int32 ComboIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string AdapterName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string AdapterDescription;
            public UInt32 AddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Address;
            public Int32 Index;
            public UInt32 Type;
            public UInt32 DhcpEnabled;
            public IntPtr CurrentIpAddress;
            /// <summary>
            /// The embedded first node of the adapter's address list; any further addresses hang
            /// off its Next pointer.
            /// </summary>
            public IP_ADDR_STRING IpAddressList;
            public IP_ADDR_STRING GatewayList;
            public IP_ADDR_STRING DhcpServer;
            public bool HaveWins;
            public IP_ADDR_STRING PrimaryWinsServer;
            public IP_ADDR_STRING SecondaryWinsServer;
            public Int32 LeaseObtained;
            public Int32 LeaseExpires;
        }

        #endregion

        #region WOL network packet single and multiple send

        /// <summary>
        /// Builds the 102-byte packet: bytes 0-5 are 0xFF and bytes 6-101 hold sixteen copies of
        /// the first six MAC bytes. MacBytes needs at least six entries or the copy loop throws.
        /// </summary>
        private static byte[] CreateMagicPacket(MACAddress address)
        {
            byte[] macAddr = address.MacBytes;

            // Magic Packet is 6 FF (255) then 102 MAC bytes
            byte[] magicPacket = new byte[102];

            // first six bytes are 255
            for (int ii = 0; ii < 6; ii += 1)
            {
                magicPacket[ii] = 255;
            }

            // Starting at ii = 1 skips the 0xFF header: copy 1 lands at offset 6 and copy 16 at
            // offset 96, ending at byte 101.
            for (int ii = 1; ii <= 16; ii += 1)
            {
                for (int jj = 0; jj < 6; jj += 1)
                {
                    magicPacket[ii * 6 + jj] = macAddr[jj];
                }
            }

            return magicPacket;
        }

        /// <summary>
        /// Sends to every port numRepeats times and merges the per-pass results. The result stays
        /// AllSucceeded or AllFailed only if every pass agreed; any mix becomes SomeSucceeded.
        /// Example: passes All, Failed, All give All, then Some, then Some. With numRepeats zero or
        /// less the loop never runs and invalid (-1) is returned.
        /// </summary>
        private static EWolSendSuccess SendWolPackets(byte[] magicPacket, IPAddress targetIp, int[] portNumbers, int numRepeats)
        {
            EWolSendSuccess returnResult = EWolSendSuccess.invalid;

            // What we do here brings about the possibility of returnResult taking 
            // on all 3 possible values: AllFailed, SomeSucceeded and AllSucceeded
            for (int ii = 0; ii < numRepeats; ++ii)
            {
                EWolSendSuccess sendSuccess = SendWolPackets(magicPacket, targetIp, portNumbers);
                // In the code shown here, the single-pass send never returns invalid. Mapping it
                // to AllFailed keeps the merge below within its three cases.
                if (sendSuccess == EWolSendSuccess.invalid)
                {
                    Tracing m_Tracer = new Tracing("CoreConsole", "CoreLoadin");
                    m_Tracer.Error("In SendWolPackets() got 'invalid' success code calling SendWolPackets");
                    sendSuccess = EWolSendSuccess.AllFailed;
                }

                // The first pass seeds the result, so later passes have a value to compare
                // against.
                if (ii == 0)
                {
                    // Save the first send success code in the return result
                    returnResult = sendSuccess;
                }
                else
                {
                    // compare current send success code with what is in the return result 
                    switch (sendSuccess)
                    {
                        case EWolSendSuccess.SomeSucceeded:
                            // in all cases we count SomeSucceeded as being the result
                            returnResult = EWolSendSuccess.SomeSucceeded;
                            break;

                        case EWolSendSuccess.AllSucceeded:
                            if (returnResult != EWolSendSuccess.AllSucceeded)
                            {
                                // if send result overall ends up being 'AllSucceeded'
                                // but previous was not 'AllSucceeded' then result
                                // bumps up to 'SomeSucceeded'
                                returnResult = EWolSendSuccess.SomeSucceeded;
                            }
                            break;

                        case EWolSendSuccess.AllFailed:
                            if (returnResult != EWolSendSuccess.AllFailed)
                            {
                                // if send result ends up being 'AllFailed'
                                // but previous was not 'AllFailed' then result
                                // becomes 'SomeSucceeded'
                                returnResult = EWolSendSuccess.SomeSucceeded;
                            }
                            break;

                        default:
                            Tracing m_Tracer = new Tracing("CoreConsole", "CoreLoadin");
                            m_Tracer.Error("In SendWolPackets() got enexpected EWolSendSuccess value: " + sendSuccess.ToString());
                            break;
                    }
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Sends one copy to each port through a single UdpClient. A port counts as failed if Send
        /// throws or reports fewer bytes than the packet length. No failures gives AllSucceeded,
        /// some gives SomeSucceeded, and all gives AllFailed, so an empty port array yields
        /// AllSucceeded.
        /// </summary>
        private static EWolSendSuccess SendWolPackets(byte[] magicPacket, IPAddress targetIp, int[] portNumbers)
        {
            int numFailedConnects = 0;
            EWolSendSuccess returnResult = EWolSendSuccess.invalid;

            UdpClient udp = new UdpClient();
            // Broadcast has to be enabled, or the socket refuses sends to broadcast destinations
            // such as 255.255.255.255.
            udp.EnableBroadcast = true;
            foreach (int portNum in portNumbers)
            {
                try
                {
                    // On UDP, Connect only sets the default destination, so calling it again for
                    // each port re-targets the same socket without any handshake.
                    udp.Connect(targetIp, portNum);

                    int packetSendResult = udp.Send(magicPacket, magicPacket.Length);
                    if (packetSendResult != magicPacket.Length)
                    {
                        // here we are assuming that no resend is made when length differs
                        numFailedConnects += 1;
                    }
                }
                catch (Exception)
                {
                    // Any exception from Connect or Send counts as one failed port, and the loop
                    // carries on with the next port.
                    numFailedConnects += 1;
                }
            }

            if (numFailedConnects == 0)
            {
                returnResult = EWolSendSuccess.AllSucceeded;
            }
            else if (numFailedConnects < portNumbers.Length)
            {
                returnResult = EWolSendSuccess.SomeSucceeded;
            }
            else
            {
                returnResult = EWolSendSuccess.AllFailed;
            }

            return returnResult;
        }
        #endregion

        #region public interface
        /// <summary>
        /// Returns no_failure when the summed send results are positive and failed otherwise,
        /// including for an empty target list or when any step throws. Each send adds its
        /// EWolSendSuccess value: AllFailed 0, SomeSucceeded 1, AllSucceeded 2, invalid -1.
        /// Example: Basic_255 giving AllFailed and SendToTargetIP giving SomeSucceeded sum to 1, so
        /// the result is no_failure. A thrown exception abandons all remaining targets and
        /// techniques. A null tracer just skips tracing.
        /// </summary>
        public static WolActionFailureCode WakeupWorkstation(List<IpAdapter> targetWksAddresses, SWolConfig wolConfigParams, Tracing tracer)
        {
            WolActionFailureCode fc = WolActionFailureCode.invalid;
            int numSuccesses = 0; // each successful send bumps this up

            try
            {
                foreach (IpAdapter ipa in targetWksAddresses)
                {
                    // Compose the magic packet itself
                    byte[] magicPacket = CreateMagicPacket(ipa.MACAddress);

                    // Each flag is tested on its own, so any combination of techniques runs,
                    // always in this fixed order.
                    if ((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.Basic_0) == EWolTechnique.Basic_0)
                    {
                        IPAddress msgTarget = IPAddress.Parse("255.255.255.0");
                        EWolSendSuccess sendSuccess = SendWolPackets(magicPacket, msgTarget, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

                        if (tracer != null)
                        {
                            tracer.Trace(String.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = BASIC_0)", msgTarget.ToString(), sendSuccess.ToString()));
                        }

                        numSuccesses += (int)sendSuccess;
                    }

                    if ((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.Basic_255) == EWolTechnique.Basic_255)
                    {
                        IPAddress msgTarget = IPAddress.Parse("255.255.255.255");
                        EWolSendSuccess sendSuccess = SendWolPackets(magicPacket, msgTarget, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

                        if (tracer != null)
                        {
                            tracer.Trace(String.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = BASIC_255)", msgTarget.ToString(), sendSuccess.ToString()));
                        }

                        numSuccesses += (int)sendSuccess;
                    }

                    if ((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.SendToTargetIP) == EWolTechnique.SendToTargetIP)
                    {
                        // This technique sends straight to the adapter's own address and, unlike
                        // the others, writes no trace line.
                        numSuccesses += (int)SendWolPackets(magicPacket, ipa.IPAddress, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);
                    }

                    if ((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.SendToIPs) == EWolTechnique.SendToIPs)
                    {
                        string[] targetIpNums = ipa.IPAddress.ToString().Split(new char[] { '.' });

                        foreach (int finalIpNumber in wolConfigParams.m_WolIps)
                        {
                            // The same array is overwritten on each pass; only index 3 changes.
                            targetIpNums[3] = finalIpNumber.ToString();
                            string wolIpToUse = targetIpNums[0] + "." + targetIpNums[1] + "." + targetIpNums[2] + "." + targetIpNums[3];
                            IPAddress msgTarget = IPAddress.Parse(wolIpToUse);
                            EWolSendSuccess sendSuccess = SendWolPackets(magicPacket, msgTarget, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

                            if (tracer != null)
                            {
                                tracer.Trace(String.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = SPECIFIED IPs)", msgTarget.ToString(), sendSuccess.ToString()));
                            }

                            numSuccesses += (int)sendSuccess;
                        }
                    }

                    if ((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.UseLocalNetmask) == EWolTechnique.UseLocalNetmask)
                    {
                        // The local adapter scan runs again for every target. Each local subnet's
                        // broadcast address gets the packet, whichever target is being woken.
                        List<IPAddress> msgTargets = GetTargetIpsFromAdapterInfo();
                        foreach (IPAddress msgTarget in msgTargets)
                        {
                            EWolSendSuccess sendSuccess = SendWolPackets(magicPacket, msgTarget, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

                            if (tracer != null)
                            {
                                tracer.Trace(String.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = LOCAL NETMASK)", msgTarget.ToString(), sendSuccess.ToString()));
                            }

                            numSuccesses += (int)sendSuccess;
                        }
                    }

                    if ((wolConfigParams.m_WolTechniquesToUse & EWolTechnique.UseTargetNetmask) == EWolTechnique.UseTargetNetmask)
                    {
                        ulong wksAddr = (ulong)ipa.IPAddress.Address;
                        ulong wksMask = (ulong)ipa.IPMask.Address;
                        ulong ANDING = wksAddr & wksMask;
                        ulong BCAST = ~wksMask;
                        // ~ on the 64-bit value also sets the upper 32 bits. Clearing them keeps
                        // the value within the IPv4 range the IPAddress(long) constructor accepts.
                        BCAST = BCAST & 0xffffffff;
                        ulong IPMARK = ANDING | BCAST;

                        IPAddress msgTarget = new IPAddress((long)IPMARK);
                        EWolSendSuccess sendSuccess = SendWolPackets(magicPacket, msgTarget, wolConfigParams.m_WolPorts, wolConfigParams.m_WolResends);

                        if (tracer != null)
                        {
                            tracer.Trace(String.Format("Result of sending WOL packet to '{0}' is '{1}' (technique = TARGET'S NETMASK)", msgTarget.ToString(), sendSuccess.ToString()));
                        }

                        numSuccesses += (int)sendSuccess;
                    }
                }

                // Zero means every send returned AllFailed or no send ran at all; a negative sum
                // comes from invalid results.
                if (numSuccesses <= 0)
                {
                    fc = WolActionFailureCode.failed;
                }
                else
                {
                    fc = WolActionFailureCode.no_failure;
                }
            }
            catch (Exception)
            {
                fc = WolActionFailureCode.failed;
            }

            return fc;
        }

        public static List<IPAddress> GetTargetIpsFromAdapterInfo()
        {
            List<IPAddress> addrs = new List<IPAddress>();

            // The first buffer fits one adapter. When more data is needed, GetAdaptersInfo reports
            // the real size through structSize.
            Int64 structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
            IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(structSize));

            try
            {
                int ret = GetAdaptersInfo(pArray, ref structSize);

                if (ret == ERROR_BUFFER_OVERFLOW) // ERROR_BUFFER_OVERFLOW == 111
                {
                    // Buffer was too small, reallocate the correct size for the buffer.
                    pArray = Marshal.ReAllocHGlobal(pArray, new IntPtr(structSize));

                    // The second call uses the size the first call reported. pArray now holds the
                    // reallocated block, so the finally block frees the right memory.
                    ret = GetAdaptersInfo(pArray, ref structSize);
                }

                // Zero is the API's success code; any other result leaves the list empty.
                if (ret == 0)
                {
                    // Call Succeeded
                    IntPtr pEntry = pArray;

                    // Adapters form a native linked list inside the buffer. Each Next pointer is
                    // read from the copied entry until it is zero.
                    do
                    {
                        // Retrieve the adapter info 
                        //from the memory address
                        IP_ADAPTER_INFO entry =
                        (IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry,
                        typeof(IP_ADAPTER_INFO));

                        // If it contains an IP address, add it to the list
                        if (entry.Type == MIB_IF_TYPE_ETHERNET)
                        {
                            // Starts from a copy of the embedded first node; later nodes are
                            // marshalled from Next into the same variable.
                            IP_ADDR_STRING hack = entry.IpAddressList;
                            bool moreAddresses;

                            do
                            {
                                IP_ADDRESS_STRING ipHack = hack.IpAddress;
                                IP_ADDRESS_STRING maskHack = hack.Mask;
                                // Parse throws on a malformed string, and the catch below then
                                // ends the whole scan.
                                IPAddress wksIPa = IPAddress.Parse(ipHack.Address);
                                IPAddress wksMask = IPAddress.Parse(maskHack.Address);
                                ulong wksMaskUl = (ulong)wksMask.Address;
                                ulong wksIPUl = (ulong)wksIPa.Address;
                                // Here the upper 32 bits set by ~ are cleared after the OR rather
                                // than before. The low 32 bits come out the same as in the
                                // target-netmask branch of WakeupWorkstation.
                                ulong BCAST = ~wksMaskUl;
                                ulong ANDING = wksMaskUl & wksIPUl;
                                ulong IPMARK = ANDING | BCAST;
                                IPMARK = IPMARK & 0xffffffff;

                                IPAddress targetIp = new IPAddress((long)IPMARK);
                                addrs.Add(targetIp);

                                moreAddresses = hack.Next != IntPtr.Zero;
                                if (moreAddresses)
                                {
                                    hack = (IP_ADDR_STRING)Marshal.PtrToStructure(
                                    hack.Next, typeof(IP_ADDR_STRING));
                                }
                            } while (moreAddresses);
                        }

                        // Get next adapter (if any)
                        pEntry = entry.Next;

                    } while (pEntry != IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
            finally
            {
                // Free the Memory
                Marshal.FreeHGlobal(pArray);
            }

            return addrs;
        }

        public static List<IPAddress> GetLocalNetworkAddressesFromAdapterInfo()
        {
            List<IPAddress> addrs = new List<IPAddress>();

            Int64 structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
            IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(structSize));

            try
            {
                int ret = GetAdaptersInfo(pArray, ref structSize);

                if (ret == ERROR_BUFFER_OVERFLOW)
                {
                    // Buffer was too small, reallocate the correct size for the buffer.
                    pArray = Marshal.ReAllocHGlobal(pArray, new IntPtr(structSize));

                    ret = GetAdaptersInfo(pArray, ref structSize);
                }

                if (ret == 0)
                {
                    // Call Succeeded
                    IntPtr pEntry = pArray;

                    do
                    {
                        // Retrieve the adapter info from the memory address
                        IP_ADAPTER_INFO entry = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry, typeof(IP_ADAPTER_INFO));

                        // If it contains an IP address, add it to the list
                        if (entry.Type == MIB_IF_TYPE_ETHERNET)
                        {
                            IP_ADDR_STRING hack = entry.IpAddressList;
                            // This flag becomes true when a masked octet is non-zero. It is set
                            // once per adapter and is not reset between addresses.
                            bool nonZeroOctetPresent = false;
                            bool moreAddresses;
                            do
                            {
                                IP_ADDRESS_STRING ipHack = hack.IpAddress;
                                IP_ADDRESS_STRING maskHack = hack.Mask;
                                IPAddress wksIPa = IPAddress.Parse(ipHack.Address);
                                IPAddress wksMask = IPAddress.Parse(maskHack.Address);

                                byte[] maskOctets = wksMask.GetAddressBytes();
                                byte[] ipOctets = wksIPa.GetAddressBytes();

                                // Masking works octet by octet on byte arrays, so the byte order
                                // of the long form never comes into play.
                                for (int i = 0; i < maskOctets.Length; i++)
                                {
                                    ipOctets[i] = (byte)(ipOctets[i] & maskOctets[i]);
                                    if (ipOctets[i] > 0)
                                    {
                                        nonZeroOctetPresent = true;
                                    }
                                }
                                IPAddress targetIp = new IPAddress(ipOctets);
                                if (nonZeroOctetPresent)
                                {
                                    addrs.Add(targetIp);
                                }

                                moreAddresses = hack.Next != IntPtr.Zero;
                                if (moreAddresses)
                                {
                                    hack = (IP_ADDR_STRING)Marshal.PtrToStructure(
                                    hack.Next, typeof(IP_ADDR_STRING));
                                }
                            } while (moreAddresses);
                        }

                        // Get next adapter (if any)
                        pEntry = entry.Next;

                    } while (pEntry != IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
            finally
            {
                // Freeing in finally releases the unmanaged buffer whether the scan succeeds,
                // fails or throws.
                Marshal.FreeHGlobal(pArray);
            }

            return addrs;
        }
        #endregion
    }

    /// <summary>
    /// WakeupWorkstation sums these numeric values. AllFailed has to stay 0 and the success values
    /// positive for its failed/no_failure decision to hold.
    /// </summary>
    internal enum EWolSendSuccess
    {
        invalid = -1,
        AllFailed = 0,
        SomeSucceeded = 1,
        AllSucceeded = 2
    }
}
