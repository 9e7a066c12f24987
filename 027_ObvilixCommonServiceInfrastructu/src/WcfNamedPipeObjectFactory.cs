/*
 * A variant of WcfObjectFactory that moves client factories and service hosts onto net.pipe
 * bindings while EnableNamedPipeBinding is true, and otherwise defers to the net.tcp base.
 * Addresses come from the base GetAddress, so only the scheme changes. Secure bindings use
 * transport security with encryption and signing instead of the base's message security;
 * non-secure ones turn security off.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Obvilix.Common.ServiceInfrastructure {
    public class WcfNamedPipeObjectFactory : WcfObjectFactory {
        public bool EnableNamedPipeBinding { get; protected set; }
        /// <summary>
        /// Defaults to localhost; WCF named pipes only reach the local machine.
        /// </summary>
        protected WcfNamedPipeObjectFactory() : this( "localhost") { }

        protected WcfNamedPipeObjectFactory( string remoteHostname ) : base(remoteHostname) {
            // Named pipes are on by default; a subclass can clear the flag through the protected
            // setter to fall back to the net.tcp paths of the base.
            EnableNamedPipeBinding = true;
        }

        /// <summary>
        /// Unlike the base, this path skips ConfigureClientEndPoint, and CreateNonSecureBinding
        /// applies none of the size or timeout properties.
        /// </summary>
        internal override ChannelFactory<T> GetOneWayNonSecureClientFactory<T>( string objectName ) {
            if( EnableNamedPipeBinding ) {
                Binding binding = CreateNonSecureBinding();
                Uri r = GetAddress( objectName, binding );
                EndpointAddress address = new EndpointAddress( r );
                ChannelFactory<T> factory = new ChannelFactory<T>( binding, address );
                return factory;
            }
            return base.GetOneWayNonSecureClientFactory<T>(objectName);
        }

        /// <summary>
        /// No endpoint identity or user-name credentials are set here; the transport security from
        /// GetNamePipeBinding is all the channel carries.
        /// </summary>
        internal override ChannelFactory<T> GetOneWayClientFactory<T>( string objectName ) {
            if (EnableNamedPipeBinding) {
                Binding binding = GetNamePipeBinding( typeof(T) );
                Uri r = GetAddress( objectName, binding );
                EndpointAddress address = new EndpointAddress( r );
                ChannelFactory<T> factory = new ChannelFactory<T>( binding, address );
                return factory;
            }
            return base.GetOneWayClientFactory<T>(objectName);
        }

        /// <summary>
        /// Adds a second, unsecured pipe endpoint for T's contract to a host built elsewhere, such
        /// as one from MakeUnsecureServiceHost; it does nothing when pipes are off.
        /// </summary>
        protected void AddNetNamedPipeBinding<T>( ServiceHost host, string objectName ) {
            if (EnableNamedPipeBinding) {
                Type baseType = typeof(T);
                Type contractType = GetServiceContract( baseType );
                Binding binding = CreateNonSecureBinding();
                Uri r = GetAddress(objectName, binding);
                host.AddServiceEndpoint( contractType, binding, r );
            }
        }

        /// <summary>
        /// The endpoint goes in before ApplyServiceBehaviours so that its loop over the host's
        /// endpoints reaches it; unlike the base path, no SecurityBehavior is added.
        /// </summary>
        protected override void ConfigureServiceHost( ServiceHost host, Type contractType, string objectName ) {
            if( EnableNamedPipeBinding ) {
                Binding binding = GetNamePipeBinding( contractType );
                Uri r = GetAddress( objectName, binding );
                host.AddServiceEndpoint( contractType, binding, r );
                ApplyServiceBehaviours( host );
                AddInstanceProvider( host );
            }else
                base.ConfigureServiceHost(host, contractType, objectName);
        }

        protected virtual NetNamedPipeBinding CreateNonSecureBinding() {
            var binding = new NetNamedPipeBinding {
                Security = {
                    Mode = NetNamedPipeSecurityMode.None
                }
            };
            return binding;
        }

        protected virtual void ConfigureNamedPipeBinding( NetNamedPipeBinding binding ) {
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

        protected virtual Binding GetNamePipeBinding( Type contractType ) {
            var binding = CreateNonSecureBinding();
            ConfigureNamedPipeBinding( binding );
            // Security is switched on after the shared limits are copied, so the pipe is encrypted
            // and signed whatever CreateNonSecureBinding set.
            binding.Security.Mode = NetNamedPipeSecurityMode.Transport;
            binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign; 

            if( ContractCanStream( contractType ) ) {
                binding.TransferMode = TransferMode.Streamed;
                // Streamed contracts lift the receive limit set by ConfigureNamedPipeBinding to
                // int.MaxValue bytes.
                binding.MaxReceivedMessageSize = int.MaxValue; 
            } else {
                if( ContractHasAsync( contractType ) ) {
                    // Async contracts get half the receive timeout to send: a 10-minute
                    // ReceiveTimeout gives a 5-minute SendTimeout.
                    binding.SendTimeout = TimeSpan.FromMilliseconds( binding.ReceiveTimeout.TotalMilliseconds * 0.5 );
                }
            }
            return binding;
        }
    }
}
