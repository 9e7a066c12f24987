/*
 * Stamps outgoing messages with an IPCSource header and rejects incoming ones that lack a usable
 * one, on both the client and the service side. On the client, requests get the header and replies
 * are checked; on the service, requests are checked and replies get the header. Each failure
 * throws SecurityException.
 */
namespace Obvilix.CoreWorkstation.MessageInfo
{
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.ServiceModel;
    using System.Xml;
    using System.Security;

    internal class IpcMessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        /// <summary>
        /// This is the header stamped on outgoing messages; when it is null, a fresh anonymous
        /// header is made for each message.
        /// </summary>
        private IPCMessageHeader Header { get; set; }

        internal IpcMessageInspector(IPCMessageHeader header)
        {
            Header = header;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            ValidateSourceHeader(reply);
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            AddSourceHeader(request);
            return null;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            ValidateSourceHeader(request);
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            // Drops the ServerSignatureContext that ServerMessageDispatchInspector attached for
            // this request, so signature checks through WcfMessageInfo work only before the reply
            // is sent.
            ServerSignatureContext ctx = OperationContext.Current.Extensions.Find<ServerSignatureContext>();
            OperationContext.Current.Extensions.Remove(ctx);

            AddSourceHeader(reply);
        }

        private void AddSourceHeader(Message message)
        {
            if (message == null)
            {
                return;
            }

            // A message with an empty body is refused here rather than stamped.
            if (message.IsEmpty)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }

            int index = IPCMessageHeader.GetIPCSourceHeaderIndex(message.Headers);

            // An IPCSource header already on the message is kept, so a header added per call, for
            // example by WcfProvider.Using, is neither overwritten nor duplicated.
            if (index == -1)
            {
                if (Header == null)
                {
                    IPCMessageHeader header = new IPCMessageHeader();
                    message.Headers.Add(header);
                }
                else
                {
                    message.Headers.Add(Header);
                }
            }
        }

        private void ValidateSourceHeader(Message message)
        {
            if (message == null)
            {
                return;
            }

            if (message.IsEmpty)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }

            int index = IPCMessageHeader.GetIPCSourceHeaderIndex(message.Headers);

            if (index == -1)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }

            XmlDictionaryReader reader = message.Headers.GetReaderAtHeader(index);

            var header = new IPCMessageHeader(reader);

            // Only the name is required; ServiceAddress is read but not checked here.
            bool serviceExists = !(string.IsNullOrEmpty(header.ServiceName));

            if (!serviceExists)
            {
                throw new System.Security.SecurityException("Message source cannot be validated");
            }


        }
    }
}
