/*
 * Creates typed WCF channels to workstations and caches one ChannelFactory per contract, binding
 * name and address. CreateClient validates its input, asks the given CommunicationFactory for a
 * binding, and picks an endpoint service name from the contract type. It then gets the endpoint
 * address from the factory, reuses or builds a channel factory, and opens a channel. A new channel
 * factory receives the CommunicationFactory's signature behaviour and, for bindings with the
 * secure encoder, a content-encoding inspector. Every channel factory then gets the same
 * workstation header instance created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix;
using Obvilix.Core;
using Obvilix.Console.Common;
using Obvilix.CoreCommon.MessageEncoding;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
    public class WorkstationClientFactory : Disposable
    {
        public const string RouterServiceName = "WorkstationRouter";
        public const string RouterSecurityServiceName = "RouterSecurity";
        public const string StatusServiceName = "Status";

        /// <summary>
        /// Keyed by "contract full name:binding name@address"; see GetFactory.
        /// </summary>
        private Dictionary<string, ChannelFactory> Factories { get; set; }

        /// <summary>
        /// Built once from the workstation id and connection info, then shared by every channel
        /// factory this object creates.
        /// </summary>
        private ObvilixMessageHeader WorkstationIdHeader { get; set; }

        private bool HasCertificate { get { return Certificate != null; } }

        public ObvilixCertificate Certificate { get; private set; }

        public WorkstationClientFactory(ObvilixCertificate certificate, WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            // Construction fails unless the certificate carries a private key; this certificate is
            // handed to every signature behaviour.
            if (!certificate.Certificate.HasPrivateKey)
                throw new ArgumentException("Certificate must have a private key");
            Factories = new Dictionary<string, ChannelFactory>();
            Certificate = certificate;
            WorkstationIdHeader = new ObvilixMessageHeader(workstation, connectionInfo);
        }

        public TService CreateClient<TService>(CommunicationFactory factory, string workstationAddress, int portNumber)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            if (workstationAddress == null)
                throw new ArgumentNullException("workstationAddress");
            if (workstationAddress == string.Empty)
                throw new ArgumentException("Address cannot be empty");
            // Ports 0 through 65535 are accepted; 0 is not rejected.
            if(portNumber<0 || portNumber>65535)
                throw new ArgumentOutOfRangeException("portNumber");
            if (!HasCertificate)
                throw new InvalidOperationException("Cannot create a service client without a certificate.");

            Binding binding = factory.CreateBinding();
            // Any contract other than the router-security or status contract is sent to the
            // WorkstationRouter endpoint.
            string endpointServiceName = RouterServiceName;
            if (typeof (TService).Equals(typeof (IRouterSecurityContract))) {
                endpointServiceName = RouterSecurityServiceName;
            } else if (typeof(TService).Equals(typeof(IWorkstationStatus)))
            {
                endpointServiceName = StatusServiceName;
            }

            // The binding is passed along so the CommunicationFactory can build the address string
            // for it.
            string endpointAddress = factory.GetEndpointAddress(binding, workstationAddress, portNumber, endpointServiceName);
            var address = new EndpointAddress(endpointAddress);
            ChannelFactory<TService> channelFactory = GetFactory<TService>(factory, binding, address);
            // The channel factory was built without an address, so the address is supplied here,
            // per channel.
            TService instance = channelFactory.CreateChannel(address);

            return instance;
        }

        private ChannelFactory<TService> GetFactory<TService>(CommunicationFactory factory, Binding binding, EndpointAddress address)
        {
            // For example, IWorkstationStatus over the unsecure binding gives
            // "Obvilix.CoreCommon.IWorkstationStatus:CoreWorkstation-Unsecure@" followed by the
            // address text. Any change of contract, binding name or address creates a separate
            // cache entry.
            var key = typeof(TService).FullName + ":" + binding.Name + "@" + address.ToString();
            ChannelFactory channelFactory;
            if (!Factories.TryGetValue(key, out channelFactory))
            {
                channelFactory = CreateFactory<TService>(factory, binding);
                Factories[key] = channelFactory;
            }
            // The cast holds because the key includes TService's full name, so each entry was
            // created for this contract type.
            return (ChannelFactory<TService>)channelFactory;
        }

        private ChannelFactory<TService> CreateFactory<TService>(CommunicationFactory factory, Binding binding)
        {
            var channelFactory = new ChannelFactory<TService>(binding);
            factory.AddSignatureBehaviour(channelFactory.Endpoint.Behaviors, Certificate);
            
            // The binding elements are examined to detect the secure encoder; among the factories
            // shown, only SecureCommunicationFactory's binding contains it.
            BindingElementCollection elements = binding.CreateBindingElements();
            var encoderBindingElement = elements.Find<SecureEncoderBindingElement>();
            if (encoderBindingElement != null)
            {
                // GetSecurityKey is passed as a delegate, so the key is obtained when the
                // inspector needs it rather than now.
                var inspector = new ContentEncodingInspectorBehaviour(factory.GetSecurityKey);
                channelFactory.Endpoint.Behaviors.Add(inspector);
            }

            // The workstation header is added to every channel factory, whatever the binding or
            // signature behaviour.
            var headerInspector = new ConstantsHeaderInspectorBehaviour(WorkstationIdHeader);
            channelFactory.Endpoint.Behaviors.Add(headerInspector);

            return channelFactory;
        }

    }
}
