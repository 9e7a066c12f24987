/*
 * Builds the column names under which machine status values are stored, as read-only strings set
 * once when the type is initialized. Every name except MachineId is a fixed prefix plus a short
 * name. That short name matches the item name of the same-named field in StatusItemIdConstants.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    public static class StatusColumnName
    {
        /// <summary>
        /// Joins the fixed prefix and the short name with no checks, so "Note" gives the prefix
        /// followed by "Note". A null short name gives just the prefix.
        /// </summary>
        static string GetColumnName(string colShortName)
        {
            string colName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_" + colShortName; // #StatusItemIdAccess#
            return colName;
        }

        /// <summary>
        /// Unlike every other field here, this one has no prefix.
        /// </summary>
        public static readonly string MachineId = "MachineId";
        // When changing any of the names below, check for #StatusItemIdAccess#
        public static readonly string Name = GetColumnName("MachineName");
        public static readonly string NetBiosName = GetColumnName("MachineNetBiosName");
        public static readonly string WorkgroupNetBios = GetColumnName("WorkgroupNetBios");
        public static readonly string DomainDns = GetColumnName("DomainDns");
        public static readonly string IsDiscovered = GetColumnName("IsDiscovered");
        public static readonly string WksAgentLastEvent = GetColumnName("LastCoreEvent");
        public static readonly string IpAddresses = GetColumnName("IpAddresses");
        public static readonly string WksPortNo = GetColumnName("WorkstationPort");
        public static readonly string ServerId = GetColumnName("ServerId");
        public static readonly string Note = GetColumnName("Note");
        public static readonly string DateNoteCreated = GetColumnName("DateNoteCreated");
    }
}
