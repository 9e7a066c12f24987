/*
 * Defines identifiers for machine status items, all under the core product id, as read-only fields
 * created once when the type is initialized. Each item name equals the short name that
 * StatusColumnName passes to GetColumnName for its like-named field. MachineId equals that class's
 * unprefixed column name. Renaming an item on one side therefore means renaming its pair on the
 * other, or the two will no longer line up.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    public static class StatusItemIdConstants
    {
        // When changing any of the items below, check for #StatusItemIdAccess#
        public static readonly StatusItemId MachineId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "MachineId");
        public static readonly StatusItemId Name = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "MachineName");
        /// <summary>
        /// CoreVersion, Macs, IpAdapters and StatusFlags have no counterpart in StatusColumnName.
        /// </summary>
        public static readonly StatusItemId CoreVersion = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "Version");
        public static readonly StatusItemId Macs = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "MacAddresses");
        public static readonly StatusItemId Ips = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IpAddresses");
        public static readonly StatusItemId IpAdapters = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IpAdapters");
        public static readonly StatusItemId StatusFlags = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags");
        /// <summary>
        /// The field names WksAgentLastEvent and WksPortNo differ from their item names,
        /// LastCoreEvent and WorkstationPort. StatusColumnName uses the same pairing, so match the
        /// two classes by item name, not field name.
        /// </summary>
        public static readonly StatusItemId WksAgentLastEvent = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "LastCoreEvent");
        public static readonly StatusItemId NetBiosName = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "MachineNetBiosName");
        public static readonly StatusItemId WorkgroupNetBios = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "WorkgroupNetBios");
        public static readonly StatusItemId DomainDns = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "DomainDns");
        public static readonly StatusItemId IsDiscovered = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered");
        public static readonly StatusItemId WksPortNo = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "WorkstationPort");
        public static readonly StatusItemId ServerId = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "ServerId");
        public static readonly StatusItemId Note = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "Note");
        public static readonly StatusItemId DateNoteCreated = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "DateNoteCreated");

    }
}
