/*
 * Installs an ActionSignatureMessageInspector on both sides of an endpoint: on the client runtime
 * for outgoing calls and on the dispatch runtime for incoming ones. The constructor requires a
 * certificate, and both sides get an inspector built from that same certificate. Each Apply call
 * creates a new inspector, so client and dispatch never share one inspector instance.
 * UnsecureCommunicationFactory installs this behaviour.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Obvilix.CoreWorkstation;
using Obvilix.Core;
using Obvilix.Console.Common;
using System.Security.Principal;
using System.Runtime.Remoting.Messaging;
using System.ServiceModel.Security;
using Obvilix.CoreCommon.MessageEncoding;

namespace Obvilix.CoreCommon
{
    public class ActionSignatureMessageInspectorBehaviour : IEndpointBehavior
    {
        ObvilixCertificate Certificate { get; set; }

        public ActionSignatureMessageInspectorBehaviour(ObvilixCertificate certificate)
        {
            // Rejecting null here ensures that every inspector created later receives a
            // certificate.
            if (certificate == null)
                throw new ArgumentNullException("certificate");
            Certificate = certificate;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            var inspector = new ActionSignatureMessageInspector(Certificate);
            clientRuntime.MessageInspectors.Add(inspector);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            var inspector = new ActionSignatureMessageInspector(Certificate);
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(inspector);
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
