/*
 * Installs the source-header inspectors on an endpoint. Client runtimes get one
 * IpcMessageInspector, and dispatch runtimes get a ServerMessageDispatchInspector followed by an
 * IpcMessageInspector. The optional header is shared by every inspector this behaviour creates.
 */
namespace Obvilix.CoreWorkstation.MessageInfo
{
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Dispatcher;

    internal class IpcMessageInspectorBehaviour : IEndpointBehavior
    {
        private IPCMessageHeader Header { get; set; }
        /// <summary>
        /// This size is passed to ServerMessageDispatchInspector for buffering signed requests and
        /// is not used on the client side.
        /// </summary>
        private int MaxBufferSize { get; set; }

        #region Constructors and Destructors

        internal IpcMessageInspectorBehaviour(int maxBufferSize)
        {
            MaxBufferSize = maxBufferSize;
        }

        internal IpcMessageInspectorBehaviour(int maxBufferSize, IPCMessageHeader header)
            : this(maxBufferSize)
        {
            Header = header;
        }

        #endregion

        #region Public Methods

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new IpcMessageInspector(Header));
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Added first because dispatch inspectors run AfterReceiveRequest in the order they
            // were added. That way the signature context is attached and the request rebuffered
            // before the source header is validated.
            IDispatchMessageInspector inspector = new ServerMessageDispatchInspector(MaxBufferSize);

            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);

            inspector = new IpcMessageInspector(Header);

            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
        #endregion
    }
}
