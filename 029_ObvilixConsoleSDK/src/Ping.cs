/*
 * Asks Windows Management Instrumentation (WMI) to ping hosts through the Win32_PingStatus class
 * and reports the outcome as a PingResp. PingHost queries one host and returns the status, the
 * round-trip time and the resolved address. GetOrderedAddressesByPinging sends a single query that
 * covers several addresses and returns only the addresses that answered, fastest first. Serialize
 * and checksum are static helpers that build and checksum a raw ICMP echo buffer from an
 * IcmpPacket. They share no state with the WMI methods.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Management;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A value-type result. Its fields start at their defaults (invalid, 0, null) until PingHost
    /// sets them.
    /// </summary>
    [Serializable]
    public struct PingResp
    {
        public enum PingError : int
        {
            invalid = 0x0,
            failed = 0x1,
            success = 0x2,
            hostNotFound = 0x3,
            errorCreatingPacket = 0x4,
            socketSendError = 0x5,
            hostNotResponding = 0x6,
            timeout = 0x7,
            failedForAll = 0x8,
            // The agent's own ping answers, which PingResult maps to action results.
            eHasRemovalPassword = 0x9,
            ePendingReboot = 0xA,
            eDFNeedRoomForKernel = 0xB,
            eDFNeedRoomForBoot = 0xC,
            eDFBootRestoreNeedRoomForOS = 0xD,
            eOSException = 0xE,
            eConsoleIsNotTrusted = 0xF,
            eFailedCredentialsCheck = 0x10
        }
        public PingError eError;
        /// <summary>
        /// Round-trip time in milliseconds, taken from the WMI ResponseTime property. It is set
        /// only when the ping succeeds and stays 0 otherwise.
        /// </summary>
        public UInt32 delayMs;
        /// <summary>
        /// Stays null unless the ping succeeded and ProtocolAddress parsed as an IP address.
        /// </summary>
        public IPAddress destIP;

        public override string ToString()
        {
            return "PingResult: " + this.eError + ", time: " + this.delayMs;
        }
    }

    /// <summary>
    /// Field-for-field source for Serialize. Type and SubCode each become one byte, the three
    /// UInt16 fields two bytes each, and Data supplies the payload.
    /// </summary>
    public class IcmpPacket  //copied from MSDN
    {
        public byte Type;
        public byte SubCode;
        public UInt16 CheckSum;
        public UInt16 Identifier;
        public UInt16 SequenceNumber;
        public byte[] Data;
    }

    public class Ping
    {
        Tracing m_tracer = new Tracing("CoreConsole", "Ping");

        private const Int32 SOCKET_ERROR = -1;
        private const Int32 ICMP_ECHO = 8;

        /// <summary>
        /// Doubles each backslash and then puts a backslash before each single quote, so the value
        /// cannot close the quoted WQL literal. For example, O'Neil becomes O\'Neil. A null input
        /// gives null.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Never throws. Any exception is traced and turned into PingError.failed.
        /// </summary>
        public PingResp PingHost(string host)
        {
            PingResp pingResp = new PingResp();
            pingResp.eError = PingResp.PingError.invalid;
            pingResp.delayMs = 0;

            m_tracer.Trace("Entering PingHost");
            
            try
            {
                // The host is embedded as a quoted WQL string, so it is escaped first.
                string strQuery = string.Format("SELECT * FROM Win32_PingStatus WHERE address = '{0}'", EscapeWqlString(host));
                ObjectQuery objectQuery = new ObjectQuery(strQuery);

                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(objectQuery))
                {
                    // A non-rewindable collection can be walked once, forward only. That is all
                    // this method needs, since it reads only the first result.
                    mos.Options.Rewindable = false;

                    m_tracer.Trace("about to call: ManagementObjectCollection moc = mos.Get();");
                    ManagementObjectCollection mocHandle = mos.Get();

                    m_tracer.Trace("about to call: moe = moc.GetEnumerator()");
                    ManagementObjectCollection.ManagementObjectEnumerator moe = mocHandle.GetEnumerator();

                    m_tracer.Trace("about to call: moe.MoveNext()");
                    moe.MoveNext();

                    using (ManagementObject mo = (ManagementObject)moe.Current)
                    {
                        // WMI StatusCode 0 means the echo was answered. A missing StatusCode leads
                        // to the failed result.
                        UInt32 pingStatusCode = (UInt32)(mo["StatusCode"] ?? 1);
                        m_tracer.Trace("pingStatusCode = " + pingStatusCode);

                        if (0 == pingStatusCode)
                        {
                            pingResp.eError = PingResp.PingError.success;
                            // ResponseTime is read only on success, because it is meaningful only
                            // when a reply came back.
                            pingResp.delayMs = (UInt32)mo["ResponseTime"];

                            // destIP is cleared first, so a ProtocolAddress that is null or does
                            // not parse leaves it null instead of holding a stale value.
                            IPAddress addr = null;
                            pingResp.destIP = addr;

                            //ResultAddress can sometimes be null. Should be rare, if ever, but...
                            if (IPAddress.TryParse((string)mo["ProtocolAddress"], out addr))
                            {
                                pingResp.destIP = addr;
                            }
                        }
                        else
                        {
                            pingResp.eError = PingResp.PingError.failed;
                        }
                    }   //using mo
                }   //using mos
            }
            catch (System.InvalidCastException ice)
            {
                // Raised when a WMI property is not boxed as the type the cast expects. It is
                // reported as failed like any other error.
                m_tracer.Trace("Got InvalidCastException in PingHost. Exception Message: " + ice.Message);
                pingResp.eError = PingResp.PingError.failed;
            }
            catch (Exception e)
            {
                m_tracer.Trace("Got Exception in PingHost", e);
                pingResp.eError = PingResp.PingError.failed;
            }

            return pingResp;
        }


        /// <summary>
        /// Orders pairs by response time in ascending order. Equal times compare as 0, and
        /// List.Sort is not stable, so tied addresses may come back in either order.
        /// </summary>
        private static int CompareAddressResponseTimePairs(KeyValuePair<string, UInt32> x, KeyValuePair<string, UInt32> y)
        {
            int result = x.Value.CompareTo(y.Value);
            return result;
        }

        //Inputs: List of machines we can ping
        //Outputs: Machines we can ping, ordered by increasing ping response time
        public List<string> GetOrderedAddressesByPinging(List<string> addressList)
        {
            // Holds only the addresses that answered, each paired with its response time in
            // milliseconds.
            List<KeyValuePair<string, UInt32>> addressesByResponseTime = new List<KeyValuePair<string, UInt32>>();

            Tracing tracer = new Tracing("CoreConsole", "CoreLoadin");
            // An empty list skips the query, so the method returns an empty list.
            if (addressList.Count > 0)
            {
                StringBuilder queryString = new StringBuilder("SELECT * FROM Win32_PingStatus WHERE ");
                bool firstTime = true;
                foreach (string addressToPing in addressList)
                {
                    if (firstTime)
                    {
                        firstTime = false;
                        // The first address opens the WHERE clause. Each later address is joined
                        // with OR, so one WMI call pings them all.
                        queryString.AppendFormat("address = '{0}'", EscapeWqlString(addressToPing));
                    }
                    else
                    {
                        queryString.AppendFormat("OR address = '{0}'", EscapeWqlString(addressToPing));
                    }
                }

                tracer.Trace(string.Format("Trying to get best ping time between {0} machines ({1})", addressList.Count, queryString.ToString()));
                try
                {
                    ObjectQuery objectQuery = new ObjectQuery(queryString.ToString());
                    ManagementObjectCollection pingObjects = null;

                    using(ManagementObjectSearcher mos = new ManagementObjectSearcher(objectQuery))
                    {
                        mos.Options.Rewindable = false;
                        // The query failing as a whole is caught below, traced, and gives back an
                        // empty or partial list rather than an exception.
                        pingObjects = mos.Get();
                    }

                    if (null != pingObjects)
                    {
                        foreach (ManagementObject result in pingObjects)
                        {
                            try
                            {
                                // Each result is checked on its own. A nonzero status or a bad
                                // cast drops just that address and leaves the others in place.
                                UInt32 statusCode = (UInt32)result["StatusCode"];
                                if (0 == statusCode)
                                {
                                    string addressPinged = (string)result["Address"];
                                    UInt32 responseTime = (UInt32)result["ResponseTime"];
                                    addressesByResponseTime.Add(
                                        new KeyValuePair<string, uint>(addressPinged, responseTime));
                                    tracer.Trace(string.Format("Added ping response for address '{0}' = {1} ms", addressPinged, responseTime));
                                }
                            }
                            catch (Exception)
                            {
                                //ignore
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    tracer.Trace(string.Format("Error trying to GetOrderedAddressesByPinging: {0}", e.Message));
                }
            }
            else
            {
                tracer.Trace("Can't GetOrderedAddressesByPinging because I was passed 0 machines to choose from.");
            }

            Comparison<KeyValuePair<string, UInt32>> comparison = new Comparison<KeyValuePair<string, UInt32>>(CompareAddressResponseTimePairs);
            // Example: a at 30 ms and b at 5 ms come back as [b, a]. Unreachable addresses are
            // absent, not placed at the end.
            addressesByResponseTime.Sort(comparison);

            List<string> acceptableAddresses = new List<string>(addressesByResponseTime.Count);
            foreach (KeyValuePair<string, UInt32> response in addressesByResponseTime)
            {
                acceptableAddresses.Add(response.Key);
            }
            return acceptableAddresses;
        }

        /// <summary>
        /// Writes an 8-byte header (type, code, checksum, identifier, sequence) and then PingData
        /// payload bytes into Buffer from offset 0. It returns the byte count, or -1 if that count
        /// differs from PacketSize. Example: PingData 32 gives 40, so PacketSize must be 40.
        /// </summary>
        public static Int32 Serialize(IcmpPacket packet, Byte[] Buffer, Int32 PacketSize, Int32 PingData)
        {
            Int32 cbBuffer = 0;
            Int32 Index = 0;

            Byte[] b_type = new Byte[1];
            b_type[0] = packet.Type;

            Byte[] b_code = new Byte[1];
            b_code[0] = packet.SubCode;

            // BitConverter emits the machine's byte order, so on little-endian hosts these UInt16
            // fields are written low byte first.
            Byte[] b_cksum = BitConverter.GetBytes(packet.CheckSum);
            Byte[] b_id = BitConverter.GetBytes(packet.Identifier);
            Byte[] b_seq = BitConverter.GetBytes(packet.SequenceNumber);

            Array.Copy(b_type, 0, Buffer, Index, b_type.Length);
            Index += b_type.Length;

            Array.Copy(b_code, 0, Buffer, Index, b_code.Length);
            Index += b_code.Length;

            Array.Copy(b_cksum, 0, Buffer, Index, b_cksum.Length);
            Index += b_cksum.Length;

            Array.Copy(b_id, 0, Buffer, Index, b_id.Length);
            Index += b_id.Length;

            Array.Copy(b_seq, 0, Buffer, Index, b_seq.Length);
            Index += b_seq.Length;

            // Buffer must hold at least 8 + PingData bytes, and packet.Data at least PingData
            // bytes, or Array.Copy throws.
            Array.Copy(packet.Data, 0, Buffer, Index, PingData);
            Index += PingData;

            if (Index != PacketSize) /* Apparently the data given above is wrong */
            {
                cbBuffer = -1;
                return cbBuffer;
            }

            cbBuffer = Index;
            return cbBuffer;
        }

        /// <summary>
        /// Adds the first size 16-bit words, folds the carries back into the low 16 bits and
        /// returns the one's complement of the result. Example: 0xFFFF plus 0x0002 is 0x10001,
        /// which folds to 0x0002 and returns 0xFFFD.
        /// </summary>
        public static UInt16 checksum(UInt16[] buffer, Int32 size)
        {
            Int32 cksum = 0;
            Int32 counter = 0;

            while (size > 0)
            {
                cksum += Convert.ToInt32(buffer[counter]);
                counter += 1;
                size--;
            }
            // The first fold adds the high half to the low half. The second catches any carry that
            // first addition produced.
            cksum = (cksum >> 16) + (cksum & 0xffff);
            cksum += (cksum >> 16);
            return (UInt16)(~cksum);
        }
    }
}
