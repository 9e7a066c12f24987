/*
 * Builds and parses the custom header that names the target workstation. On write, it puts a
 * version attribute on the header element and a TargetWorkstation child holding the workstation
 * GUID. That child carries an isDiscovered="true" attribute only when the flag is set. On read,
 * GetHeaderReader locates the header in a message, and the reader constructor walks from the
 * header element into that child.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;
using Obvilix.Console.Common;

namespace Obvilix.Core
{
    /// <summary>
    /// Header named "Obvilix" that carries the target workstation id and a discovered flag on
    /// every outgoing request.
    /// </summary>
    public class ObvilixMessageHeader : MessageHeader
    {
        private const string HeaderName= "Obvilix";
        private const string HeaderNamespace = "www.obvilix.com";
        private const string Version = "1.0";

        public WorkstationId WorkstationId { get; private set; }
        public bool IsDiscovered { get; private set; }

        public ObvilixMessageHeader(WorkstationId workstation, ConnectionInfo info)
        {
            // A connection whose CoreAgentVersion is null counts as discovered; any non-null
            // version clears the flag.
            IsDiscovered = info.CoreAgentVersion == null;
            WorkstationId = workstation;
        }

        public ObvilixMessageHeader(XmlDictionaryReader reader)
        {
            // The reader starts on the header element. This first Read moves to the
            // TargetWorkstation child, whose attribute is read next. The second Read moves to its
            // text node. This works only if no other nodes sit between them.
            reader.Read();
            bool isDiscovered;
            // A missing attribute or unparseable text leaves the flag false. This matches the
            // writer, which omits the attribute when the flag is false.
            bool.TryParse(reader["isDiscovered"], out isDiscovered);
            IsDiscovered = isDiscovered;
            reader.Read();
            WorkstationId = new WorkstationId(reader.Value);
        }

        public static XmlDictionaryReader GetHeaderReader(MessageHeaders headers)
        {
            XmlDictionaryReader reader = null;
            // FindHeader returns -1 when no header with this name and namespace exists, and the
            // method then returns null.
            int index = headers.FindHeader(HeaderName, HeaderNamespace);
            if (index != -1)
                reader = headers.GetReaderAtHeader(index);
            return reader;
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteAttributeString("version", Version);
            writer.WriteStartElement("TargetWorkstation");
            if (IsDiscovered)
                writer.WriteAttributeString("isDiscovered", "true");
            // The "B" format gives braces and hyphens. For example, guid
            // 0f8fad5b-d9cb-469f-a165-70867728950e is written as
            // {0F8FAD5B-D9CB-469F-A165-70867728950E}.
            writer.WriteString(WorkstationId.guid.ToString("B").ToUpperInvariant());
            writer.WriteEndElement();
        }

        public override string Name
        {
            get { return HeaderName; }
        }

        public override string Namespace
        {
            get { return HeaderNamespace; }
        }
    }
}
