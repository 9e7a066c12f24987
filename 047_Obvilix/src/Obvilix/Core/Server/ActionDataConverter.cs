/*
 * Turns task action data stored as XML into task parameter and task result objects. Each public
 * builder first fills a key/value map from the XML with `ReadActionData`. If the map holds the
 * `OldActionDataName` entry, that entry is a base64 binary-serialized object. It is decoded
 * through `OldDataBinder` and returned in place of the map, or the map is kept if decoding fails.
 * Parameter maps also turn their `DetailPrefix` entries into `Details`. `GetGroup` separately maps
 * a group string to a `GroupId`, by GUID when it parses and by name otherwise.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.ClientManagement;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.ServerManagement;
using Obvilix.CoreServer.CommonTypes.Communication;
using Obvilix.CoreServer.OpCodes;
using Obvilix.Core.WorkstationCommunication;
using Obvilix.CoreServer.Reports.Database;
using Obvilix.CoreServer.Services;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using IAgentUpdater = Obvilix.Console.SDK.ServerManagement.IAgentUpdater;
using Obvilix.CoreServer.Remediation;
using System.Diagnostics;
using Obvilix.CoreServer.CommunicationProvider;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common.Exceptions;
using Obvilix.Console.Common.Search.ClientManagement;
using Obvilix.Console.Common.Search.Groups;
using Obvilix.Core.Server.WCACommunication;
namespace Obvilix.Core.Server
{
    /// <summary>
    /// Converts all XMLish action data to new format
    /// </summary>
    public class ActionDataConverter
    {
        private static Tracing Tracer = new Tracing("CoreServer", "TaskProcessor");
        public const string OldActionDataName = "__old-data__";

        /// <summary>
        /// A string such as "3f2504e0-4f89-11d3-9a0c-0305e82c3301" becomes a GUID-based id. Any
        /// string the `Guid` constructor rejects with `FormatException` becomes a name-based id
        /// instead.
        /// </summary>
        public GroupId GetGroup(string group)
        {
            GroupId groupId;
            try
            {
                var guid = new Guid(group);
                groupId = new GroupId(guid);
            }
            catch (FormatException)
            {
                groupId = new GroupId(group, false);
            }
            return groupId;
        }

        public const string DetailPrefix = "__detail_";

        /// <summary>
        /// When old data is present, every other XML entry is ignored, including detail entries.
        /// </summary>
        public TaskActionParams MakeActionParameters(string taskName, ActionId action, XElement actionDataXml)
        {
            var result = new TaskActionData(action);
            result.TaskName = taskName;

            ReadActionData(result, actionDataXml);
            string oldData;
            if (result.TryGetValue(OldActionDataName, out oldData))
            {
                try
                {
                    return DecodeOldData<TaskActionParams>(oldData);
                }
                catch (Exception ex)
                {
                    Tracer.Trace("Failed to restore task data for task, will use default value.  Was the loadin uninstalled?", ex);
                    return result;
                }
            }

            // An entry named "__detail_Disk" with value "12;Full" adds a `Details` entry under
            // "Disk". A non-string value for such a key throws `InvalidCastException` from the
            // cast.
            foreach (var kv in (IEnumerable<KeyValuePair<string, object>>)result)
                if (kv.Key.StartsWith(DetailPrefix))
                {
                    var displayName = kv.Key.Substring(DetailPrefix.Length);
                    var taskInfo = ParseDetail((string)kv.Value);

                    result.Details[displayName] = taskInfo;
                }

            return result;
        }



        /// <summary>
        /// The log time is the finish time unless that is `DateTime.MinValue`, in which case the
        /// start time is used.
        /// </summary>
        public TaskActionResult MakeActionResult(int resultCode, DateTime startTime, DateTime finishTime, XElement actionData)
        {
            var result = new TaskActionLogEntry(resultCode);
            result.Time = finishTime != DateTime.MinValue ? finishTime : startTime;

            ReadActionData(result, actionData);

            string oldData;
            // A decode failure here only traces and returns the map read from XML, so callers
            // still get a result.
            if (result.TryGetValue(OldActionDataName, out oldData))
            {
                try
                {
                    return DecodeOldData<TaskActionResult>(oldData);
                }
                catch (Exception ex)
                {
                    Tracer.Trace("Failed to restore task result data for task, will use default value. Was the loadin uninstalled?", ex);
                    return result;
                }
            }

            return result;
        }

        /// <summary>
        /// Only the first two `;`-separated parts are used, so "12;Full;x" gives id "12" and value
        /// "Full". With no `;`, the value is empty.
        /// </summary>
        private DetailsInfo ParseDetail(string input)
        {
            var parts = input.Split(';');
            return new DetailsInfo
            {
                DisplayNameId = parts[0],
                Value = parts.Length > 1 ? parts[1] : String.Empty
            };
        }

        private void ReadActionData(IActionDataMap map, XElement data)
        {
            using (var reader = data.CreateReader())
            {
                // The serializer writes entries straight into the map passed in, so callers read
                // results from their own object afterwards.
                var serializer = new DataMapSerializer(map);
                serializer.Read(reader);
            }
        }

        /// <summary>
        /// Reverse of `DecodeOldData`: binary-serializes the object and base64-encodes the bytes.
        /// </summary>
        private string EncodeOldData(object o)
        {
            var result = "";

            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter(); 
                // ReSharper disable AssignNullToNotNullAttribute
                formatter.Serialize(ms, o);
                // ReSharper restore AssignNullToNotNullAttribute
                result = Convert.ToBase64String(ms.ToArray());
            }

            return result;
        }

        private T DecodeOldData<T>(string base64)
        {
            // Malformed base64 throws `FormatException`, and a payload of another type throws
            // `InvalidCastException` at the cast. The calling builders catch both.
            var bytes = Convert.FromBase64String(base64);
            using (var ms = new MemoryStream(bytes))
            {
                var formatter = new BinaryFormatter();
                formatter.Binder = new OldDataBinder();
                var result = (T) formatter.Deserialize(ms);
                return result;
            }
        }

        /// <summary>
        /// Resolves each type named in the serialized stream and throws `SerializationException`
        /// for unknown or unlisted types, which ends deserialization.
        /// </summary>
        private sealed class OldDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not permitted in action data: " + typeName);
                return type;
            }

            /// <summary>
            /// Checks arrays by element type and constructed generics by definition plus every
            /// argument. `List&lt;Guid&gt;` passes because `List&lt;&gt;` is in
            /// System.Collections.Generic and `Guid` is listed. `Nullable&lt;int&gt;` passes
            /// through the `Nullable&lt;&gt;` definition check. A namespace such as "ObvilixTools"
            /// fails, because it neither equals "Obvilix" nor starts with "Obvilix.".
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) ||
                    type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Nullable<>))
                    return true;
                var ns = type.Namespace ?? String.Empty;
                return ns == "Obvilix" || ns.StartsWith("Obvilix.") ||
                       ns == "System.Collections" || ns == "System.Collections.Generic";
            }
        }
    }
}
