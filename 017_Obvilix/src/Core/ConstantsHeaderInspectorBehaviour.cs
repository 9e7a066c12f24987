/*
 * Adds one fixed SOAP header to every outgoing client request. The behaviour stores a
 * MessageHeader, and when WCF applies client behaviours to an endpoint it creates an inspector
 * holding that same header instance. The inspector adds the header in BeforeSendRequest. The
 * dispatch, binding-parameter and validation hooks are empty, so a service endpoint is left
 * unchanged.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Obvilix.Core
{
#region Client Side

    internal class ConstantsHeaderMessageInspector : IClientMessageInspector
    {
        private MessageHeader Header { get; set; }

        internal ConstantsHeaderMessageInspector(MessageHeader header)
        {
            Header = header;
        }
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }

        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
        {
            // The same header object is added to every request that passes through this inspector,
            // so its content must not differ per message.
            request.Headers.Add(Header);
            // No correlation state is needed, because AfterReceiveReply does nothing with the
            // reply.
            return null;
        }
    }

#endregion

    public class ConstantsHeaderInspectorBehaviour : IEndpointBehavior
    {

        private MessageHeader Header { get; set; }

        public ConstantsHeaderInspectorBehaviour(MessageHeader header)
        {
            Header = header;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Each client runtime gets its own inspector, but all of them share the one header
            // passed to the constructor.
            var inspector = new ConstantsHeaderMessageInspector(Header);
            clientRuntime.MessageInspectors.Add(inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
