/*
 * Builds WCF objects from a WcfServiceConfig: client channel factories for calling a service, and
 * opened service hosts for exposing one. Both paths create a fresh binding from the config and
 * rewrite the IPC address into a localhost endpoint under Obvilix/WorkstationServices, using the
 * binding's own scheme and the address's final segment. Both paths also attach an
 * IpcMessageInspectorBehaviour sized by MaxBufferSize. Hosts also carry an IPCMessageHeader built
 * from the service context, and ConfigureServiceHost applies the fault, object graph and
 * throttling limits before the host is opened.
 */
using Obvilix.CoreWorkstation.MessageInfo;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Linq;
using System.ServiceModel.Description;
using System;
using System.ServiceModel.Dispatcher;

namespace Obvilix.CoreWorkstation.Hosting
{
    /// <summary>
    /// A ServiceHost that keeps the IPCServiceContext it was registered with; its Address is read
    /// through that context on each access.
    /// </summary>
    class IPCServiceHost : ServiceHost
    {
        public IPCServiceContext Context { get; private set; }
        public Uri Address { get { return Context.ServiceInfo.Address; } }

        public IPCServiceHost(IPCServiceContext context, Type instance, params Uri[] baseAddresses) : base(instance, baseAddresses)
        {
            Context = context;
        }

        public IPCServiceHost(IPCServiceContext context, object instance, params Uri[] baseAddresses) : base(instance, baseAddresses)
        {
            Context = context;
        }
    }

    internal class WcfFactory
    {
        private WcfServiceConfig Configuration { get; set; }

        public WcfFactory(WcfServiceConfig configuration)
        {
            Configuration = configuration;
        }

        internal EndpointAddress GetServiceAddress(string serviceName)
        {
            return GetServiceEndpointAddress(WcfProvider.AddressScheme, serviceName);
        }
        
        /// <summary>
        /// if the scheme doesn't match binding it will not be able to resolve address to binding.
        /// </summary>
        internal ChannelFactory<T> CreateChannelFactory<T>(Uri address)
        {
            try
            {
                var binding = Configuration.CreateBinding();
                var serviceAddress = ConvertIpcToWcfAddress(binding, address);
                
                // The inspector behaviour is added to the factory's endpoint, so it applies to
                // every channel the factory creates.
                return new ChannelFactory<T>(binding, serviceAddress)
                {
                    Endpoint =
                    {
                        Behaviors = { new IpcMessageInspectorBehaviour(Configuration.MaxBufferSize) }
                    }
                };
            }
            catch (InvalidOperationException ioe)
            {
                // Only InvalidOperationException is wrapped; other exceptions from creating the
                // binding or the address propagate unchanged.
                string message = string.Format("Could not create channel factory for {0}", address);
                throw new IPCCommunicationException(message, ioe);
            }
        }

        internal ServiceHost CreateServiceHost(WcfServiceInfo serviceInfo, IPCServiceContext context)
        {
            var binding = Configuration.CreateBinding();
            EndpointAddress serviceAddress = ConvertIpcToWcfAddress(binding, serviceInfo.Address);

            // Instance may be a Type, which gives a host that creates service objects itself, or
            // an object, which WCF then uses as a single instance. No base addresses are passed,
            // so the endpoint below uses its absolute URI.
            var host = serviceInfo.Instance is Type ? new IPCServiceHost(context, (Type)serviceInfo.Instance, new Uri[0]) : new IPCServiceHost(context, serviceInfo.Instance, new Uri[0]);
            host.AddServiceEndpoint(serviceInfo.ContractType, binding, serviceAddress.Uri);

            var messageHeader = new IPCMessageHeader(context);
            // Index 0 is the endpoint just added when the service description holds no other
            // endpoints.
            host.Description.Endpoints[0].Behaviors.Add(new IpcMessageInspectorBehaviour(Configuration.MaxBufferSize, messageHeader));

            // Behaviours must be set before Open, because WCF does not accept description changes
            // once the host is open.
            ConfigureServiceHost(host);
            host.Open();
            return host;
        }

        private void ConfigureServiceHost(ServiceHost host)
        {
            // Allow our ServiceContract.Instance to be used without Synchronization Context Issues
            var serviceBehaviour = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            if (serviceBehaviour == null)
                throw new InvalidOperationException("Service did not supply a default behaviour");
            // Calls are not marshalled onto the synchronization context of the thread that opened
            // the host.
            serviceBehaviour.UseSynchronizationContext = false;
            serviceBehaviour.IncludeExceptionDetailInFaults = Configuration.IncludeExceptionDetailsInFaults;
            serviceBehaviour.MaxItemsInObjectGraph = Configuration.MaxItemsInObjectGraph;
            
            /// Prior to this line the IncludeExceptionDetailInfaults default is false.            
            var debugBehavior = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if (debugBehavior == null)
                throw new InvalidOperationException("Service did not have debug behaviour");
            debugBehavior.IncludeExceptionDetailInFaults = Configuration.IncludeExceptionDetailsInFaults;
                        
            ServiceThrottlingBehavior throttlingBehavior = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            // ServiceHost does not add a throttling behaviour by default, so one is created here
            // when it is missing.
            if (throttlingBehavior == null)
            { 
                throttlingBehavior = new ServiceThrottlingBehavior();
                host.Description.Behaviors.Add(throttlingBehavior);
            }
            throttlingBehavior.MaxConcurrentCalls = Configuration.MaxConcurrentCalls;
            throttlingBehavior.MaxConcurrentInstances = Configuration.MaxConcurrentInstances;
            throttlingBehavior.MaxConcurrentSessions = Configuration.MaxConcurrentSessions;

        }

        private EndpointAddress ConvertIpcToWcfAddress(Binding binding, Uri ipcAddress)
        {
            // Segments.Last takes the final path segment, so an address ending in /Foo keeps only
            // Foo, while a trailing slash, as in /Foo/, yields Foo/.
            return GetServiceEndpointAddress(binding.Scheme, ipcAddress.Segments.Last());
        }

        private EndpointAddress GetServiceEndpointAddress(string scheme, string serviceName)
        {
            var endpointAddress = string.Format("{0}://{1}/{2}/{3}", scheme, "localhost", "Obvilix/WorkstationServices", serviceName);
            var result = new EndpointAddress(endpointAddress);
            return result;
        }
    }
}
