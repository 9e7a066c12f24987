/*
 * Rewrites the assembly and type names recorded in a serialized stream so that older type
 * references resolve to types in GroupsManager and in this upgrade namespace, then looks the
 * result up with Type.GetType. The rewrites run as an ordered chain of substring replacements, and
 * each one sees the output of those before it, so the renames of specific types must run before
 * the general namespace move.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Obvilix.Common.Groups.Upgrade
{
    sealed class DeserializationBinder : SerializationBinder 
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // If the assembly is ObvilixConsoleSnapin, replace with GroupsManager
            if (assemblyName.Contains("ObvilixConsoleSnapin"))
            {
                assemblyName = assemblyName.Replace("ObvilixConsoleSnapin", "GroupsManager");
            }

            // If the type is from ObvilixConsoleSnapin, replace with GroupsManager
            if (typeName.Contains("ObvilixConsoleSnapin"))
            {
                typeName = typeName.Replace("ObvilixConsoleSnapin", "GroupsManager");
            }

            // Fix WorkstationFilter
            if (typeName.Contains("Obvilix.Console.DataStore.WorkstationStatusFilter"))
            {
                // This runs before the general namespace rewrite below, and afterwards the name no
                // longer contains the old namespace, so that rewrite leaves it alone.
                typeName = typeName.Replace("Obvilix.Console.DataStore.WorkstationStatusFilter", "Obvilix.Common.Groups.Upgrade.MoroccoWorkstationFilter");
                assemblyName = assemblyName.Replace("DataStoreAccess", "GroupsManager");
            }

            // Fix RuleDefinition
            if (typeName.Contains("RuleDefinition"))
            {
                // For example, "Obvilix.Console.DataStore.RuleDefinition" becomes
                // "Obvilix.Console.DataStore.MoroccoRule" here, and then
                // "Obvilix.Common.Groups.Upgrade.MoroccoRule" at the namespace rewrite below.
                typeName = typeName.Replace("RuleDefinition", "MoroccoRule");
                assemblyName = assemblyName.Replace("DataStoreAccess", "GroupsManager");
            }

            // If the assembly is DataStoreAccess, replace with GroupsManager
            if (typeName.Contains(", DataStoreAccess"))
            {
                // This reaches assembly names embedded inside typeName, such as the bracketed
                // arguments of a generic type, which the assemblyName rewrites do not touch.
                typeName = typeName.Replace("DataStoreAccess", "GroupsManager");
            }

            // Fix classes in Obvilix.Console.DataStore from DataStoreAccess to Obvilix.Common.Groups.Upgrade from GroupsManager
            if (typeName.Contains("Obvilix.Console.DataStore"))
            {
                typeName = typeName.Replace("Obvilix.Console.DataStore", "Obvilix.Common.Groups.Upgrade");
                assemblyName = assemblyName.Replace("DataStoreAccess", "GroupsManager");
            }

            // Fix GroupData
            if (typeName.Contains("Obvilix.Console.MMC.SerializableGroupData"))
            {
                typeName = typeName.Replace("Obvilix.Console.MMC.SerializableGroupData", "Obvilix.Common.Groups.Upgrade.GroupData");
            }
            else if (typeName.Contains("Obvilix.Console.Common.GroupId"))
            {
                // Fix CommonTypes
                assemblyName = assemblyName.Replace("CommonTypes", "ConsoleSDK");
                typeName = typeName.Replace("Obvilix.Console.Common", "Obvilix.Console.SDK.Groups");
            }

            // With this overload, Type.GetType returns null rather than throwing when the name
            // cannot be resolved.
            Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            return type;
        }
    }
}
