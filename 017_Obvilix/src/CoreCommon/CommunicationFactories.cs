/*
 * Concrete communication factories, each choosing a binding, a services path and the signature
 * behaviour for workstation clients. WorkstationClientFactory calls CreateBinding,
 * GetEndpointAddress and AddSignatureBehaviour on whichever factory it is given. Factories derived
 * from SignatureCommunicationFactory sign requests with a server signature header. The open
 * factory adds no signing, and the unsecure factory uses the action-signature behaviour instead.
 * The secure factory replaces the WS-HTTP encoder with SecureEncoderBindingElement, which is fed
 * by a symmetric-key delegate.
 */
using System;
using System.Collections.Generic;
using Obvilix.Core;
using Obvilix.CoreWorkstation;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Obvilix.Console.Common;
using System.ServiceModel.Description;
using Obvilix.CoreCommon.MessageEncoding;

namespace Obvilix.CoreCommon
{
    public abstract class SignatureCommunicationFactory : CommunicationFactory
    {
        public override void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours, ObvilixCertificate certificate)
        {
            // MaxMessageSize comes from the base class and bounds the buffered copy the inspector
            // makes of each request before signing it.
            var behaviour = new ServerSignatureMessageInspectorBehaviour(
                certificate,
                MaxMessageSize);
            behaviours.Add(behaviour);
        }

        protected SignatureCommunicationFactory(CommunicationFactorySettings settings):base(settings)
        {
        }
    }

    public class NegotiateCommunicationFactory : SignatureCommunicationFactory
    {
        /// <summary>
        /// This is the same path as SecureCommunicationFactory. The two differ only in their
        /// bindings, including the binding name.
        /// </summary>
        protected override string ServicesPath
        {
            get { return ServicesPathBase; }
        }

        public NegotiateCommunicationFactory(CommunicationFactorySettings settings)
            : base(settings)
        {
        }

        public override Binding CreateBinding()
        {
            // Transport and message security are off, so requests get no WS-Security processing.
            // The binding name also becomes part of WorkstationClientFactory's cache key, which
            // keeps channel factories for this binding apart from the secure binding's.
            return new WSHttpBinding
            {
                Security = { Mode = SecurityMode.None },
                SendTimeout = Settings.SendTimeout,
                ReceiveTimeout = Settings.ReceiveTimeout,
                MaxBufferPoolSize = Settings.MaxBufferPoolSize,
                MaxReceivedMessageSize = Settings.MaxReceivedMessageSize,
                ReaderQuotas = Settings.ReaderQuotas.ToDictionaryQuotas(),
                Name = "CoreWorkstation-SecureNegotiation",
            };
        }
    }

    public class OpenEndpointCommunicationFactory : CommunicationFactory
    {
        protected override string ServicesPath
        {
            get { return "Open/ObvilixWorkstation"; }
        }

        /// <summary>
        /// Uses default-constructed settings. Unlike the other factories, it takes no
        /// caller-supplied settings.
        /// </summary>
        public OpenEndpointCommunicationFactory()
            : base(new CommunicationFactorySettings())
        {
        }

        public override Binding CreateBinding()
        {
            // Only the security mode is set; timeouts, quotas and sizes keep BasicHttpBinding
            // defaults.
            return new BasicHttpBinding
            {
                Security = { Mode = BasicHttpSecurityMode.None },
            };
        }

        /// <summary>
        /// Adds no behaviour, so requests through the open endpoint carry no signature header.
        /// </summary>
        public override void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours, ObvilixCertificate certificate)
        {
        }

    }

    public class SecureCommunicationFactory : SignatureCommunicationFactory
    {
        /// <summary>
        /// Stored as a delegate so the key is fetched when the encoder or GetSecurityKey asks for
        /// it, not once at construction.
        /// </summary>
        private Func<ObvilixSymmetricKey> GetSymmetricKey { get; set; }

        protected override string ServicesPath {
            get { return ServicesPathBase; }
        }

        public SecureCommunicationFactory(CommunicationFactorySettings settings, Func<ObvilixSymmetricKey> getSymmetricKey)
            : base(settings)
        {
            if (getSymmetricKey == null)
                throw new ArgumentNullException("getSymmetricKey");

            GetSymmetricKey = getSymmetricKey;
        }

        public override Binding CreateBinding()
        {
            var wsHttpBinding = new WSHttpBinding();
            wsHttpBinding.Security.Mode = SecurityMode.None;
            wsHttpBinding.SendTimeout = Settings.SendTimeout;
            wsHttpBinding.ReceiveTimeout = Settings.ReceiveTimeout;
            wsHttpBinding.MaxBufferPoolSize = Settings.MaxBufferPoolSize;
            wsHttpBinding.MaxReceivedMessageSize = Settings.MaxReceivedMessageSize;
            wsHttpBinding.ReaderQuotas = Settings.ReaderQuotas.ToDictionaryQuotas();
            // The standard WS-HTTP element stack is expanded so its encoder can be swapped for the
            // secure one.
            BindingElementCollection elements = wsHttpBinding.CreateBindingElements();
            MessageEncodingBindingElement innerEncoding = elements.Find<MessageEncodingBindingElement>();
            // The encoder's position is recorded before removal so the replacement goes into the
            // same slot. An encoder moved below the transport element would break the binding.
            int index = elements.IndexOf(innerEncoding);
            elements.Remove(innerEncoding);
            // The wrapper receives both the key delegate and the removed original encoder.
            var encodingBindingElement = new SecureEncoderBindingElement(GetSymmetricKey, innerEncoding);
            elements.Insert(index, encodingBindingElement);
            // A CustomBinding has its own timeout properties, so the settings' timeouts are
            // applied again. The name keeps this binding's cached channel factories separate from
            // the negotiate binding's.
            return new CustomBinding(elements)
            {
                Name = "CoreWorkstation-Secure",
                SendTimeout = Settings.SendTimeout,
                ReceiveTimeout = Settings.ReceiveTimeout,
            };
        }

        /// <summary>
        /// WorkstationClientFactory passes this method to ContentEncodingInspectorBehaviour when
        /// the binding contains a SecureEncoderBindingElement.
        /// </summary>
        public override ObvilixSymmetricKey GetSecurityKey()
        {
            return GetSymmetricKey();
        }
    }

    public class UnsecureCommunicationFactory : CommunicationFactory
    {
        protected override string ServicesPath
        {
            get { return "ObvilixWorkstation/Unsecure"; }
        }

        public UnsecureCommunicationFactory(CommunicationFactorySettings settings) : base(settings)
        {
        }

        public override Binding CreateBinding()
        {
            var basicHttpBinding = new BasicHttpBinding();
            basicHttpBinding.Security.Mode = BasicHttpSecurityMode.None;
            // Streamed transfer sends bodies without buffering the whole message in the transport.
            basicHttpBinding.TransferMode = TransferMode.Streamed;
            basicHttpBinding.SendTimeout = Settings.SendTimeout;
            basicHttpBinding.ReceiveTimeout = Settings.ReceiveTimeout;
            basicHttpBinding.MaxBufferPoolSize = Settings.MaxBufferPoolSize;
            basicHttpBinding.MaxBufferSize = Settings.MaxBufferSize;
            basicHttpBinding.MaxReceivedMessageSize = Settings.MaxReceivedMessageSize;
            basicHttpBinding.ReaderQuotas = Settings.ReaderQuotas.ToDictionaryQuotas();
            // These two quotas are raised to the maximum after the settings' quotas are copied in,
            // so the settings cannot limit array or string content here.
            basicHttpBinding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            basicHttpBinding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            
            BindingElementCollection elements = basicHttpBinding.CreateBindingElements();
            TextMessageEncodingBindingElement encoding = elements.Find<TextMessageEncodingBindingElement>();
            // BasicHttpBinding normally contributes a text encoder; the null check covers a stack
            // without one.
            if (encoding != null)
            {
                // old binding has to be removed before adding a new one
                elements.Remove(encoding);
            }
            // Replaces BasicHttpBinding's SOAP 1.1 encoder with one using SOAP 1.2, WS-Addressing
            // 1.0 and UTF-8.
            encoding = new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, System.Text.Encoding.UTF8);
            // A new encoder starts with default quotas, so the raised quotas are copied onto it.
            // Without this copy they would be lost.
            basicHttpBinding.ReaderQuotas.CopyTo(encoding.ReaderQuotas);
            // Index 0 puts the encoder at the top of the stack, above the HTTP transport element.
            elements.Insert(0, encoding);
            return new CustomBinding(elements)
            {
                Name = "CoreWorkstation-Unsecure",
            };
        }

        /// <summary>
        /// This endpoint uses the action-signature behaviour rather than the server-signature
        /// behaviour used by the signature factories.
        /// </summary>
        public override void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours, ObvilixCertificate certificate)
        {
            var behaviour = new ActionSignatureMessageInspectorBehaviour(certificate);
            behaviours.Add(behaviour);
        }
    }
}
