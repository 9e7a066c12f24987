using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core status items that every workstation has, and typed reads of status values that
    /// fall back to a default when a workstation or item is missing or its value cannot be read.
    /// </summary>
    public static class WorkstationStatusExtensions
    {
        public static class StatusItems
        {
            /// <summary>
            /// The online/offline column, stored as the integer value of StatusColumnValues.
            /// </summary>
            public static readonly StatusItemId onlineOfflineStatusItemId = CoreItem(ConsoleConstants.coreStatusItemName_WorkstationStatus);
            public static readonly StatusItemId LastStatusChangeTime = CoreItem(ConsoleConstants.coreStatusItemName_LastStatusChangedTime);
            public static readonly StatusItemId lastOnlineUpdatedTime = CoreItem(ConsoleConstants.coreStatusItemName_LastOnlineUpdatedTime);
            public static readonly StatusItemId ServerId = CoreItem(ConsoleConstants.coreStatusItemName_ServerId);
            public static readonly StatusItemId Version = CoreItem(ConsoleConstants.coreStatusItemName_Version);

            private static StatusItemId CoreItem(string name)
            {
                return new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, name);
            }
        }

        /// <summary>
        /// The agent version of a workstation that reports none.
        /// </summary>
        public static readonly VersionNumber DefaultVersionNumber = new VersionNumber(0, 0, 0, 0, 0);

        public static VersionNumber GetAgentVersion(this WorkstationStatus status)
        {
            string version = status.SafeGetValue(StatusItems.Version, string.Empty);
            return version == string.Empty ? DefaultVersionNumber : new VersionNumber(version);
        }

        public static T SafeGet<T>(this Dictionary<WorkstationId, WorkstationStatus> statuses, WorkstationId workstation, StatusItemId item, T defaultValue)
        {
            WorkstationStatus status;
            if (statuses == null || !statuses.TryGetValue(workstation, out status) || status == null)
            {
                return defaultValue;
            }
            return status.SafeGetValue(item, defaultValue);
        }

        /// <summary>
        /// Enum values are read from their stored integer; strings from any value's text.
        /// </summary>
        public static T SafeGetValue<T>(this WorkstationStatus status, StatusItemId item, T defaultValue)
        {
            StatusItem statusItem = status[item];
            if (statusItem == null || statusItem.IsNull())
            {
                return defaultValue;
            }

            object value = statusItem.Value;
            try
            {
                if (value is T)
                {
                    return (T)value;
                }
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.ToObject(typeof(T), Convert.ToInt32(value));
                }
                if (typeof(T) == typeof(string))
                {
                    return (T)(object)value.ToString();
                }
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidCastException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }
    }
}
