/*
 * Signs outgoing client requests and traces replies. The behaviour adds a client inspector holding
 * a certificate and a buffer limit, and leaves dispatch unchanged. For each non-empty request, the
 * inspector buffers the message and builds a ServerSignatureMessageHeader from that buffer and the
 * certificate. It then replaces the request with a fresh copy that carries the header. Replies are
 * only logged: at warning level when their text contains a fault code, and at trace level
 * otherwise. SignatureCommunicationFactory attaches the behaviour with its MaxMessageSize.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
    class ServerSignatureClientMessageInspector : IClientMessageInspector
    {

        /// <summary>
        /// This is the upper bound passed to CreateBufferedCopy; a request larger than this makes
        /// buffering throw.
        /// </summary>
        private int MaxMessageSize { get; set; }

        private ObvilixCertificate Certificate { get; set; }
        
        public ServerSignatureClientMessageInspector(ObvilixCertificate certificate, int maxMessageSize)
        {
            MaxMessageSize = maxMessageSize;
            Certificate = certificate;
        }

        #region IClientMessageInspector Members

        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
            // A new tracing object is created for every reply.
            var trace = new Console.Common.Tracing("CoreServer", "Communication");
            if (reply != null)
            {
                // The whole reply is rendered as text so the "<faultcode>" search can choose
                // between warning and trace level.
                string replyStr = reply.ToString();
                if (replyStr.Contains("<faultcode>"))
                {
                    trace.Warning(String.Format("***### AfterReceiveReply, reply.IsFault: {0}, reply.Version: {1}, \nreply: {2}", reply.IsFault, reply.Version, reply));
                }
                else
                {
                    trace.Trace(String.Format("***### AfterReceiveReply, reply.IsFault: {0}, reply.Version: {1}, \nreply: {2}", reply.IsFault, reply.Version, reply));
                }
            }
            else
            {
                // A null reply is logged at trace level, not treated as a failure.
                trace.Trace("***### AfterReceiveReply, reply is NULL.");
            }
        }


        object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Empty messages skip signing entirely and are sent without a signature header.
            if (!request.IsEmpty)
            {
                // sign the request
                SignMessage(ref request);
            }
            // Returns null as correlation state; AfterReceiveReply never reads it.
            return null;
        }

        private void SignMessage(ref Message request)
        {
            // Buffering consumes the original message, which cannot be read again afterwards. That
            // is why the request is replaced with a copy created from the buffer below.
            var requestBuffer = request.CreateBufferedCopy(MaxMessageSize);
            // The header is built from the buffer before it is added, so the buffered content it
            // sees does not contain the signature header itself.
            var signatureHeader = new ServerSignatureMessageHeader(requestBuffer, Certificate);
            request = requestBuffer.CreateMessage();
            // Only the sent copy gets the header. Because request is passed by ref, WCF sends this
            // new message.
            request.Headers.Add(signatureHeader);
        }


        #endregion
    }
    
    internal class ServerSignatureMessageInspectorBehaviour : IEndpointBehavior
    {
        int MaxMessageSize { get; set; }

        ObvilixCertificate Certificate { get; set; }

        public ServerSignatureMessageInspectorBehaviour(ObvilixCertificate certificate, int maxMessageSize)
        {
            MaxMessageSize = maxMessageSize;
            Certificate = certificate;
        }

        #region IEndpointBehavior Members

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new ServerSignatureClientMessageInspector(Certificate, MaxMessageSize));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        #endregion
    }
}
