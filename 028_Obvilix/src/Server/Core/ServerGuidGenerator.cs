/*
 * Derives a server id from one network adapter's MAC address using WMI. GetMachineId runs three
 * steps in order: it collects the MACs of IP-enabled adapter configurations, looks up each MAC's
 * PNPDeviceID to choose one adapter by its bus prefix, and formats the chosen MAC as a GUID-shaped
 * string. Every step reports failure by returning null, and a null from any step makes
 * GetMachineId return null, so callers must handle a missing id. The static Tracer is shared by
 * all instances.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Obvilix.Console.Common;
using Obvilix.Server.Core.Utils;

namespace Obvilix.Server.Core
{
    class ServerGuidGenerator
    {
        private static Tracing Tracer { get; set; }

        static ServerGuidGenerator()
        {
            Tracer = new Tracing("CoreServer", "GenServerId");
        }

        public string GetMachineId()
        {
            return GetHardwareMacAddressGuid();
        }

        private string GetHardwareMacAddressGuid()
        {
            // A null list means the WMI query failed. An empty list still goes on to
            // PickBestMacAddress.
            List<string> macs = GetMacAddresses();
            if (macs == null)
            {
                return null;
            }

            string bestMac = PickBestMacAddress(macs);
            if (bestMac == null)
            {
                return null;
            }

            string retVal = GetMacMachineIdGuid(bestMac);
            if (retVal == null)
            {
                return null;
            }

            Tracer.Trace("Generated server id: " + retVal);
            return retVal;
        }

        /// <summary>
        /// Returns the non-empty MACAddress values in WMI enumeration order, possibly with
        /// duplicates. Any exception is logged and turned into null.
        /// </summary>
        private List<string> GetMacAddresses()
        {
            Tracer.Trace("Getting all mac addresses");
            try
            {
                // Get all network interface cards that are currently configured 
                List<string> macs = new List<string>();
                string query = "SELECT MACAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True";
                var objQuery = new ObjectQuery(query);
                using (var searcher = new ManagementObjectSearcher(objQuery))
                {
                    var instances = searcher.Get();
                    foreach (ManagementBaseObject instance in instances)
                    {
                        // A null MACAddress is mapped to empty and skipped, so only adapters that
                        // report a MAC are kept.
                        string currentMac = (string)(instance["MACAddress"] ?? string.Empty);
                        if (!string.IsNullOrEmpty(currentMac))
                        {
                            macs.Add(currentMac);
                            Tracer.Trace("Adding mac address " + currentMac);
                        }
                    }
                }

                return macs;
            }
            catch (Exception ex)
            {
                Tracer.Error("Error retrieving MAC addresses", ex);
                return null;
            }
        }

        /// <summary>
        /// Groups the given MACs by PNP device prefix, then picks one. If there is a single group,
        /// its first MAC wins, even for a prefix not in the pick order. Otherwise the first prefix
        /// in the fixed pick order that has a group supplies its first MAC. The result is null when
        /// no group matches or WMI throws.
        /// </summary>
        private string PickBestMacAddress(List<string> macs)
        {
            Tracer.Trace("Picking the best mac address");
            // The loop ORs one MACAddress clause per entry. For example, two MACs give WHERE
            // MACAddress = "a" OR MACAddress = "b".
            string query = "SELECT PNPDeviceID, MACAddress FROM Win32_NetworkAdapter WHERE";
            for (int i = 0; i < macs.Count; i++)
            {
                if (i > 0)
                {
                    query += " OR";
                }

                query += string.Format(" MACAddress = \"{0}\"", macs[i]);
            }
            
            try
            {
                Dictionary<string, List<string>> pnpDeviceIdsToMacAddresses = new Dictionary<string, List<string>>();
                var objQuery = new ObjectQuery(query);
                using (var searcher = new ManagementObjectSearcher(objQuery))
                {
                    var instances = searcher.Get();
                    foreach (ManagementBaseObject instance in instances)
                    {
                        string pnpDeviceId = (string)(instance["PNPDeviceID"] ?? string.Empty);
                        if (!string.IsNullOrEmpty(pnpDeviceId))
                        {
                            // Throws if the ID has no backslash, or too few characters after it in
                            // the brace case. The catch below then makes the whole pick return
                            // null.
                            pnpDeviceId = GetPnpDevicePrefix(pnpDeviceId);
                            Tracer.Trace("Found PNPDeviceID address " + pnpDeviceId);
                        }
                        else
                        {
                            Tracer.Trace("PNP Device Prefix is empty string?!  Moving to next item");
                            continue;
                        }

                        string macAddress = (string)(instance["MACAddress"] ?? string.Empty);
                        if (!string.IsNullOrEmpty(macAddress))
                        {
                            Tracer.Trace("Found mac address " + macAddress);
                        }
                        else
                        {
                            Tracer.Trace("MAC address is empty string?!  Moving to next item");
                            continue;
                        }

                        Tracer.Trace(string.Format("Mapping {0} -> {1}", pnpDeviceId, macAddress));
                        if (!pnpDeviceIdsToMacAddresses.ContainsKey(pnpDeviceId))
                        {
                            Tracer.Trace("Adding new prefix type: " + pnpDeviceId);
                            pnpDeviceIdsToMacAddresses[pnpDeviceId] = new List<string>();
                        }

                        pnpDeviceIdsToMacAddresses[pnpDeviceId].Add(macAddress);
                    }
                }

               
                string bestMac = null;
				
				// With exactly one prefix group, the pick order is bypassed entirely.
				if (pnpDeviceIdsToMacAddresses.Count == 1)
				{
					var enumerator = pnpDeviceIdsToMacAddresses.GetEnumerator();
					enumerator.MoveNext();
					var pnpKey = enumerator.Current.Key;
					bestMac = enumerator.Current.Value[0];
					Tracer.Trace(string.Format("Using only mac address as server guid: {0} from pnp device: {1}", bestMac, pnpKey));
				}
				else
				{
                    // Order matters: earlier prefixes take priority over later ones when several
                    // are present.
                    string[] pnpDeviceIdPickOrder = new[] { "B06BDRV", "PCI", "ISAPNP", "EISA", "SERIAL", "PCMCIA", "SBP2", "1394", "USB", "NVNET", "XEN", "VMBUS" };
                    foreach (var pnpDeviceId in pnpDeviceIdPickOrder)
                    {
                        List<string> candidateMacs;
                        if (pnpDeviceIdsToMacAddresses.TryGetValue(pnpDeviceId, out candidateMacs))
                        {
                            Tracer.Trace(string.Format("Selected mac address: {0} from pnp device: {1}", candidateMacs[0], pnpDeviceId));
                            bestMac = candidateMacs[0];
                            break;
                        }
                    }
				}

                if (bestMac == null)
                {
                    Tracer.Error("Cannot find a best MAC address");
                }

                return bestMac;
            }
            catch (Exception ex)
            {
                Tracer.Error("Error picking best MAC address", ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the text before the first backslash. For example, "PCI\VEN_X\1" gives "PCI".
        /// When that text starts with "{" and contains "}", the five characters after the backslash
        /// are used instead, so "{X}\ABCDE\1" gives "ABCDE".
        /// </summary>
        private string GetPnpDevicePrefix(string pnpDeviceId)
        {
            Tracer.Trace("pnpDevice: " + pnpDeviceId);
            int index = pnpDeviceId.IndexOf(@"\");
            string prefix = pnpDeviceId.Substring(0, index);
            if (prefix.IndexOf(@"{") == 0 && prefix.IndexOf("}") > 0)
            {
                prefix = pnpDeviceId.Substring(index + 1, 5);
            }

            return prefix;
        }

        private string GetMacMachineIdGuid(string mac)
        {
            // Drops the colons and uppercases the MAC to fill the last GUID group. For example,
            // "00:1a:2B:3c:4D:5e" gives "00000000-0000-0000-0000-001A2B3C4D5E".
            return "00000000-0000-0000-0000-" + mac.Replace(":", "").ToUpper();
        }
    }
}
