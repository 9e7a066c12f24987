/*
 * Carries the sending service's name and address as an "IPCSource" SOAP header in the workstation
 * service namespace, written as two child elements and read back from the same layout. The
 * inspectors and WcfMessageInfo find it by name and namespace to learn who sent a message.
 */
namespace Obvilix.CoreWorkstation.MessageInfo
{
    using System.ServiceModel.Channels;
    using System.Xml;

    internal class IPCMessageHeader : MessageHeader
    {
        private static readonly string HeaderName = "IPCSource";

        /// <summary>
        /// Used when no context is known, so the header carries the anonymous service name and
        /// leaves ServiceAddress null.
        /// </summary>
        internal IPCMessageHeader()
        {
            ServiceName = IPCServiceInfo.Anonymous.Name;
        }

        /// <summary>
        /// Reads the elements in the order OnWriteHeaderContents writes them, ServiceName then
        /// ServiceAddress; changing one side without the other breaks parsing.
        /// </summary>
        internal IPCMessageHeader(XmlDictionaryReader reader)
        {
            reader.ReadStartElement();
            ServiceName = reader.ReadElementString();
            ServiceAddress = reader.ReadElementString();
        }

        internal IPCMessageHeader(IPCServiceContext serviceContext)
        {
            Context = serviceContext;
            ServiceName = serviceContext.ServiceInfo.Name;
            ServiceAddress = serviceContext.ServiceInfo.Address.ToString();
        }

        public IPCServiceContext Context { get; private set; }

        public string ServiceName { get; private set; }

        public string ServiceAddress { get; private set; }

        public override string Name
        {
            get
            {
                return HeaderName;
            }
        }

        public override string Namespace
        {
            get
            {
                return WorkstationServiceConstants.ServiceNamespace;
            }
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            writer.WriteStartElement("ServiceName");
            writer.WriteString(ServiceName);
            writer.WriteEndElement();

            writer.WriteStartElement("ServiceAddress");
            writer.WriteString(ServiceAddress);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns -1 when the header is absent; FindHeader throws if more than one matching header
        /// is present.
        /// </summary>
        public static int GetIPCSourceHeaderIndex(MessageHeaders headers)
        {
            int index = headers.FindHeader(HeaderName, WorkstationServiceConstants.ServiceNamespace);

            return index;
        }
    }
}
