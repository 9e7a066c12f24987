using System;
using System.Diagnostics;
using System.Net.Security;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.ServiceModel.Web;
using System.Xml;
using Obvilix.Common.Types;
using Obvilix.Console.Common;
using System.IO;
using Obvilix.Server.Common;

namespace Obvilix.Common.ServiceInfrastructure {
    public class WcfObjectFactory {
        /// <summary>
        /// This is the version segment of every address; a client and a host only meet if both
        /// factories use the same value.
        /// </summary>
        private readonly string m_FactoryVersion;
        private string m_RemoteHost;
        /// <summary>
        /// GetOneWayClientFactory reads CertificateName, UserName and Password from this object at
        /// call time, so whatever it holds then goes into the factory.
        /// </summary>
        private WcfClientCredentials m_Credentials;
        protected bool IncludeExceptionDetailsInFaults { get; set; }
        /// <summary>
        /// The constructor leaves these limits at 0 and TimeSpan.Zero; ConfigureTCPBinding,
        /// ConfigureNamedPipeBinding and ApplyServiceBehaviours copy them unchanged, so a subclass
        /// sets them before building bindings or hosts.
        /// </summary>
        protected int MaxConcurrentCalls { get; set; }
        protected int MaxConcurrentInstances { get; set; }
        protected int MaxConcurrentSessions { get; set; }
        protected int MaxBufferSize { get; set; }
        protected int MaxBufferPoolSize { get; set; }
        protected int MaxReceivedMessageSize { get; set; }
        protected TimeSpan SendTimeout { get; set; }
        protected TimeSpan ReceiveTimeout { get; set; }
        protected int MaxItemsInObjectGraph { get; set; }
        /// <summary>
        /// Only its five limits are used, copied field by field into each binding's own quotas; the
        /// object itself is not assigned to any binding.
        /// </summary>
        protected XmlDictionaryReaderQuotas ReaderQuotas { get; set; }

        /// <summary>
        /// This is the host part of every address; a change affects only factories and hosts made
        /// afterwards.
        /// </summary>
        public string RemoteHost {
            get { return m_RemoteHost; }
            protected set { m_RemoteHost = value; }
        }

        /// <summary>
        /// True from construction, before any channel opens; GenerateClosedEvent and
        /// GenerateFaultedEvent set it false, and GenerateOpenedEvent leaves it as is.
        /// </summary>
        public bool Connected { get; protected set; }

        public WcfClientCredentials Credentials {
            get { return m_Credentials; }
        }

        /// <summary>
        /// The published server events of the connected server; a client factory overrides it
        /// with its event service client.
        /// </summary>
        public virtual IEventClient ServiceEvents {
            get { return null; }
        }

        /// <summary>
        /// Raised by the Generate*Event methods with this factory as sender; the Opened and Closed
        /// args keep the default ErrorCode.
        /// </summary>
        public event ConnectionChangedDelegate Opened;
        public event ConnectionChangedDelegate Faulted;
        public event ConnectionChangedDelegate Closed;

        protected WcfObjectFactory( string remoteHostAddress ) {
            Connected = true;
            m_Credentials = new WcfClientCredentials();
            m_RemoteHost = remoteHostAddress;
            m_FactoryVersion = "v3.0";
            ReaderQuotas = new XmlDictionaryReaderQuotas();
        }

        /// <summary>
        /// Uses plain net.tcp with security off and the binding's default sizes and timeouts, since
        /// ConfigureTCPBinding is not applied; only the serializer item limit is raised, and the
        /// factory is returned unopened.
        /// </summary>
        internal virtual ChannelFactory<T> GetOneWayNonSecureClientFactory<T>( string objectName ) {
            NetTcpBinding binding = GetNonSecureBinding();
            Uri  r = GetAddress( objectName, binding );
            EndpointAddress address = new EndpointAddress( r );
            ChannelFactory<T> factory = new ChannelFactory<T>( binding, address );
            ConfigureClientEndPoint(factory.Endpoint);
            return factory;
        }

        internal virtual ChannelFactory<T> GetOneWayClientFactory<T>( string objectName ) {
            Binding binding = GetBinding( typeof(T) );
            // A DNS identity from CertificateName means WCF accepts the service only if its
            // certificate's name matches this value.
            EndpointIdentity identity = EndpointIdentity.CreateDnsIdentity( Credentials.CertificateName );
            Uri r = GetAddress( objectName, binding );
            var address = new EndpointAddress( r, identity );
            var factory = new ChannelFactory<T>( binding, address );

            // PeerOrChainTrust accepts a service certificate that is in the trusted people store
            // or chains to a trusted root.
            factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
            // The user name and password travel as message credentials, the client credential type
            // that GetBinding sets.
            factory.Credentials.UserName.UserName = Credentials.UserName;
            factory.Credentials.UserName.Password = Credentials.Password;
            ConfigureClientEndPoint(factory.Endpoint);
            return factory;
        }

        /// <summary>
        /// T is the service class; its contract is resolved from the interfaces it implements, and
        /// the WcfServiceHost built from the type keeps that type for MakeInstance.
        /// </summary>
        public virtual ServiceHost MakeServiceHost<T>( string objectName ) {
            Type baseType = typeof(T);
            Type contractType = GetServiceContract( baseType );
            ServiceHost host = new WcfServiceHost(baseType);
            ConfigureServiceHost( host, contractType, objectName );
            return host;
        }

        /// <summary>
        /// Same as the type-based overload, except that every call goes to the single instance
        /// given.
        /// </summary>
        public virtual ServiceHost MakeServiceHost<T>( string objectName, T singletonInstance ) {
            Type baseType = typeof (T);
            Type contractType = GetServiceContract( baseType );
            ServiceHost host = new WcfServiceHost(singletonInstance);
            ConfigureServiceHost( host, contractType, objectName );
            return host;
        }

        /// <summary>
        /// Builds a plain ServiceHost with no instance provider or SecurityBehavior. It gets an
        /// unsecured net.tcp endpoint, plus an HTTP endpoint at the configured status-page URL when
        /// ServerConfig enables it.
        /// </summary>
        public virtual ServiceHost MakeUnsecureServiceHost<T>( string objectName, T singletonInstance ) {
            Type baseType = typeof (T);
            Type contractType = GetServiceContract( baseType );
            // A plain host: the web behaviour goes on the HTTP endpoint only, as the net.tcp one
            // cannot take it (Mono's WebServiceHost puts it on every endpoint).
            ServiceHost host = new ServiceHost(singletonInstance);
            NetTcpBinding tcpBinding = GetNonSecureBinding();
            Uri r = GetAddress(objectName, tcpBinding);
            host.AddServiceEndpoint( contractType, tcpBinding, r );

            if (ServerConfig.Instance.EnableCoreStatusWebPage) {
                WebHttpBinding httpBinding = new WebHttpBinding(WebHttpSecurityMode.None);
                r = new Uri(ServerConfig.Instance.CoreStatusWebPageURL);
                host.AddServiceEndpoint(contractType, httpBinding, r).Behaviors.Add(new WebHttpBehavior());
            }

            // Called after both endpoints exist so that each one gets the serializer limit.
            ApplyServiceBehaviours( host );
            ServiceThrottlingBehavior throttlingBehavior = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            if( throttlingBehavior == null ) {
                throttlingBehavior = new ServiceThrottlingBehavior();
                host.Description.Behaviors.Add( throttlingBehavior );
            }
            // These are set after ApplyServiceBehaviours, so the unbounded limits replace the
            // MaxConcurrent* properties for this host only.
            throttlingBehavior.MaxConcurrentCalls = int.MaxValue;
            throttlingBehavior.MaxConcurrentInstances = int.MaxValue;
            throttlingBehavior.MaxConcurrentSessions = int.MaxValue;
            return host;
        }

        /// <summary>
        /// Order matters here: the endpoint must exist before ApplyServiceBehaviours walks the
        /// endpoints, and the instance provider and SecurityBehavior are added last.
        /// </summary>
        protected virtual void ConfigureServiceHost( ServiceHost host, Type contractType, string objectName ) {

            Binding binding = GetBinding( contractType );
            Uri r = GetAddress( objectName, binding );
            host.AddServiceEndpoint( contractType, binding, r );
            ApplyServiceBehaviours( host );

            AddInstanceProvider( host );

            SecurityBehavior sb = new SecurityBehavior( host );
            host.Description.Behaviors.Add( sb );
        }

        /// <summary>
        /// Adds an InstanceProviderBehaviorAttribute built around this factory; both
        /// ConfigureServiceHost implementations call it after ApplyServiceBehaviours.
        /// </summary>
        protected void AddInstanceProvider( ServiceHost host ) {
            var providerAttribute = new InstanceProviderBehaviorAttribute( this );
            host.Description.Behaviors.Add( providerAttribute );
        }

        /// <summary>
        /// Throws ConsoleException when the host lacks a ServiceBehaviorAttribute or a
        /// ServiceDebugBehavior; if only the debug behaviour is missing, the service attribute has
        /// already been changed.
        /// </summary>
        protected void ApplyServiceBehaviours( ServiceHost host ) {
            ServiceBehaviorAttribute serviceBehaviorAttribute = host.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            if( serviceBehaviorAttribute == null ) {
                throw new ConsoleException( "Service did not supply a default behaviour" );
            }
            // Calls are not marshalled to the synchronization context of the thread that opened
            // the host.
            serviceBehaviorAttribute.UseSynchronizationContext = false;
            serviceBehaviorAttribute.IncludeExceptionDetailInFaults = IncludeExceptionDetailsInFaults;
            serviceBehaviorAttribute.MaxItemsInObjectGraph = MaxItemsInObjectGraph;

            ServiceDebugBehavior debugBehavior = host.Description.Behaviors.Find<ServiceDebugBehavior>();
            if( debugBehavior == null ) {
                throw new ConsoleException( "Service did not have debug behaviour" );
            }
            debugBehavior.IncludeExceptionDetailInFaults = IncludeExceptionDetailsInFaults;

            // A throttling behaviour is added when absent, so after this call the host always has
            // one.
            ServiceThrottlingBehavior throttlingBehavior = host.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            if( throttlingBehavior == null ) {
                throttlingBehavior = new ServiceThrottlingBehavior();
                host.Description.Behaviors.Add( throttlingBehavior );
            }
            throttlingBehavior.MaxConcurrentCalls = MaxConcurrentCalls;
            throttlingBehavior.MaxConcurrentInstances = MaxConcurrentInstances;
            throttlingBehavior.MaxConcurrentSessions = MaxConcurrentSessions;

            // Raises the serializer item limit on every endpoint already added; endpoints added
            // after this call keep their defaults.
            foreach( var endPoint in host.Description.Endpoints ) {
                this.ConfigureClientEndPoint(endPoint);
            }
        }

        /// <summary>
        /// Serves client factory endpoints and host endpoints alike. Any exception is traced under
        /// CoreServer and swallowed, so operations already visited keep the raised limit and the
        /// rest keep their defaults.
        /// </summary>
        private void ConfigureClientEndPoint(ServiceEndpoint endPoint) {
            try {
                foreach( var op in endPoint.Contract.Operations ) {
                    var foundBehavior = op.Behaviors.Find<DataContractSerializerOperationBehavior>();
                    if( foundBehavior != null ) {
                        // int.MaxValue lets the serializer handle graphs of any item count on this
                        // operation.
                        foundBehavior.MaxItemsInObjectGraph = int.MaxValue;
                    }
                }
            } catch( Exception exc ) {
                Tracing tempServerTrace = new Tracing("CoreServer", "WcfObjectFactory");
                tempServerTrace.Trace("***### Got exception in ConfigureClientEndPoint(). Message: " + exc.Message + Environment.NewLine +
                    "StackTrace: " + Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// The first interface that carries ServiceContractAttribute wins, unless another such
        /// interface extends it (as a service's contract extends ILockableContract and
        /// IRemoteLock): the order GetInterfaces gives is not the declared one. If baseType is
        /// itself such an interface, it takes precedence. Throws when neither applies.
        /// </summary>
        protected virtual Type GetServiceContract( Type baseType ) {
            Type result = null;
            foreach( Type contract in baseType.GetInterfaces() ) {
                var attributes = contract.GetCustomAttributes( typeof(ServiceContractAttribute), true );
                // Example with IMembershipManager and IMembershipManagerBase, which both carry the
                // attribute. If the base comes first it is taken, then replaced, since it is
                // assignable from the derived interface. If the derived one comes first, the base
                // fails the IsAssignableFrom test and the derived one stays. Either order yields
                // IMembershipManager.
                if( attributes != null && attributes.Length > 0 && (result == null || result.IsAssignableFrom( contract )) ) {
                    result = contract;
                }
            }

            // GetInterfaces on an interface lists only its base interfaces, never the type itself,
            // hence this separate check; it lets ContractCanStream and ContractHasAsync pass a
            // contract interface and get the same interface back.
            if (baseType.IsInterface) {
                var attributes = baseType.GetCustomAttributes( typeof(ServiceContractAttribute), true );
                if (attributes != null && attributes.Length > 0) {
                    result = baseType;
                }
            }

            if (result == null) {
                throw new InvalidOperationException( string.Format( "Type {0} does not implement the ServiceContractAttribute", baseType ) );
            }
            return result;
        }

        protected virtual Uri GetAddress( string objectName, Binding binding ) {
            // The scheme comes from the binding (net.tcp, or net.pipe in the named-pipe subclass),
            // so one object name yields a different address per transport.
            Uri result = new Uri( binding.Scheme+ "://" + m_RemoteHost + "/ObvilixService/" + m_FactoryVersion + "/" + objectName );
            return result;
        }

        /// <summary>
        /// Copies the shared limits onto the binding; GetBinding may then override sizes and
        /// timeouts for streaming or async contracts.
        /// </summary>
        protected virtual void ConfigureTCPBinding( NetTcpBinding binding ) {
            binding.MaxBufferSize = MaxBufferSize;
            binding.MaxBufferPoolSize = MaxBufferPoolSize;
            binding.MaxReceivedMessageSize = MaxReceivedMessageSize;
            binding.SendTimeout = SendTimeout;
            binding.ReceiveTimeout = ReceiveTimeout;
            binding.ReaderQuotas.MaxArrayLength = ReaderQuotas.MaxArrayLength;
            binding.ReaderQuotas.MaxBytesPerRead = ReaderQuotas.MaxBytesPerRead;
            binding.ReaderQuotas.MaxDepth = ReaderQuotas.MaxDepth;
            binding.ReaderQuotas.MaxNameTableCharCount = ReaderQuotas.MaxNameTableCharCount;
            binding.ReaderQuotas.MaxStringContentLength = ReaderQuotas.MaxStringContentLength;
        }

        /// <summary>
        /// Only turns security off and applies no limits; GetBinding runs ConfigureTCPBinding
        /// itself afterwards.
        /// </summary>
        protected virtual NetTcpBinding GetNonSecureBinding() {
            var binding = new NetTcpBinding {
                Security = {
                    Mode = SecurityMode.None
                }
            };
            return binding;
        }

        protected virtual Binding GetBinding( Type contractType ) {

            NetTcpBinding binding = GetNonSecureBinding();
            ConfigureTCPBinding( binding );
            // Set before the mode is chosen, because both modes below carry user-name message
            // credentials.
            binding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;

            if( ContractCanStream( contractType ) ) {
                binding.Security.Mode = SecurityMode.TransportWithMessageCredential;
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                binding.TransferMode = TransferMode.Streamed;
                // Streaming removes the size limit and allows 30 minutes each way, replacing the
                // values that ConfigureTCPBinding copied.
                binding.MaxReceivedMessageSize = long.MaxValue;
                binding.SendTimeout = new TimeSpan( 0, 30, 0 );
                binding.ReceiveTimeout = new TimeSpan( 0, 30, 0 );
            } else {
                if( ContractHasAsync( contractType ) ) {
                    // Async contracts send in half the receive time: a ReceiveTimeout of 10
                    // minutes gives a SendTimeout of 5. IEventService qualifies through
                    // BeginGetRecentEvents.
                    binding.SendTimeout = TimeSpan.FromMilliseconds( binding.ReceiveTimeout.TotalMilliseconds * 0.5 );
                }
                binding.Security.Mode = SecurityMode.Message;
            }

            // Wrapped in a CustomBinding because NetTcpBinding gives no access to the security
            // element's timestamp and replay settings.
            var customBinding = new CustomBinding( binding );
            SecurityBindingElement securityBinding = customBinding.Elements.Find<SecurityBindingElement>();
            // One value serves as timestamp validity, clock skew, replay window and, on the client
            // side, key rollover interval, so both ends built by this method get the same windows.
            var skew = ServerConstants.DefaultWcfSecureBindingMaxClockSkew;
            securityBinding.LocalClientSettings.TimestampValidityDuration = skew;
            securityBinding.LocalClientSettings.MaxClockSkew = skew;
            securityBinding.LocalClientSettings.ReplayWindow = skew;
            securityBinding.LocalClientSettings.SessionKeyRolloverInterval = skew;
            securityBinding.LocalServiceSettings.ReplayWindow = skew;
            securityBinding.LocalServiceSettings.TimestampValidityDuration = skew;
            securityBinding.LocalServiceSettings.MaxClockSkew = skew;

            return customBinding;
        }

        /// <summary>
        /// Inspects only the methods declared on the resolved contract interface, since GetMethods
        /// on an interface omits those inherited from base interfaces. Any parameter or return type
        /// that is Stream or derives from it, such as MemoryStream, counts.
        /// </summary>
        protected bool ContractCanStream( Type contractType ) {
            /* Look if any contract operations use streams */
            Type baseType = GetServiceContract( contractType );
            Type streamType = typeof(Stream);
            foreach( MethodInfo operation in baseType.GetMethods() ) {
                if (operation.ReturnType.IsSubclassOf(streamType) || operation.ReturnType == streamType) {
                    return true;
                }
                foreach( ParameterInfo param in operation.GetParameters() ) {
                    if (param.ParameterType.IsSubclassOf(streamType) || param.ParameterType == streamType) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks only at return types: any declared method returning IAsyncResult, such as a Begin
        /// method of the async pattern, marks the contract as async.
        /// </summary>
        protected bool ContractHasAsync( Type contractType ) {
            Type baseType = GetServiceContract( contractType );
            Type asyncType = typeof ( IAsyncResult );
            foreach( MethodInfo operation in baseType.GetMethods() ) {
                if (operation.ReturnType.IsSubclassOf(asyncType) || operation.ReturnType == asyncType) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This empty hook's signature matches Action&lt;object, PublishedEventArgs&gt;, so it fits
        /// IEventClient.Subscribe.
        /// </summary>
        protected internal virtual void HandleServiceEvent( object sender, PublishedEventArgs args ) { }

        /// <summary>
        /// The args carry no error, and Connected is left unchanged here.
        /// </summary>
        protected internal virtual void GenerateOpenedEvent() {
            if (Opened != null) {
                Opened(this, new ConnectionEventArgs());
            }
        }

        protected internal virtual void GenerateClosedEvent() {
            if (Closed != null) {
                Closed(this, new ConnectionEventArgs());
            }
            // Connected is cleared after the handlers run, so Closed handlers still see it as
            // true.
            Connected = false;
        }

        protected internal virtual void GenerateFaultedEvent( EConnectionError reason , Exception ex) {
            if (Faulted != null) {
                var eargs = new ConnectionEventArgs {
                    ErrorCode = reason,
                    Exception = ex
                };
                Faulted(this, eargs);
            }
            // Same order as on close: handlers receive the reason and exception first, then
            // Connected becomes false even when no handler is attached.
            Connected = false;
        }
    }
}
