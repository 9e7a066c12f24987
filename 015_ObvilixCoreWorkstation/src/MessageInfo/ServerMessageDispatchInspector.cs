/*
 * Detects a ServerSignature header on an incoming request and, when one is present, attaches a
 * ServerSignatureContext to the current OperationContext so the signature can be verified later.
 * The message is buffered so its contents can be captured for verification while the request still
 * goes on down the pipeline.
 */
namespace Obvilix.CoreWorkstation.MessageInfo
{
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;
    using System.Xml;

    public class ServerMessageDispatchInspector : IDispatchMessageInspector
    {
        public ServerMessageDispatchInspector(int maxMessageSize)
        {
            MaxMessageSize = maxMessageSize;
        }

        /// <summary>
        /// This is the size limit for CreateBufferedCopy, which throws when a larger message is
        /// buffered.
        /// </summary>
        private int MaxMessageSize { get; set; }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            int index = GetServerHeaderIndex(request.Headers);

            if (index != -1)
            {
                // Create buffered copy so that Message can be modified and read multiple times.
                MessageBuffer buffer = request.CreateBufferedCopy(MaxMessageSize);

                XmlDictionaryReader reader = OperationContext.Current.RequestContext.RequestMessage.Headers.GetReaderAtHeader(index);

                var header = new ServerSignatureMessageHeader(buffer, reader);

                var signature = new ServerSignatureContext(header);

                OperationContext.Current.Extensions.Add(signature);

                // CreateBufferedCopy consumes the original message, so a fresh copy from the
                // buffer replaces it for the rest of the pipeline.
                request = buffer.CreateMessage();
            }

            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        private int GetServerHeaderIndex(MessageHeaders headers)
        {
            int index = headers.FindHeader(WorkstationServiceConstants.ServerSignatureHeaderName, WorkstationServiceConstants.ServiceNamespace);

            return index;
        }
    }
}
