/*
 * Tags outgoing client requests with an HTTP Content-Encoding header of x-3des whenever a
 * symmetric key is available. The endpoint behaviour holds a key-getter delegate and, when applied
 * to a client, adds an inspector that shares that delegate. The inspector calls the delegate on
 * every send, so the header appears only once a key exists. The dispatch side and binding
 * parameters are left untouched.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon.MessageEncoding
{
	/// <summary>
	/// Adds a Content-Encoding HTTP header to all outgoing HTTP requests
	/// </summary>
	internal class ContentEncodingClientMessageInspector : IClientMessageInspector
	{
		private Boolean NeedContentEncodingHeader
		{
			// This is evaluated on each request, so a key obtained after the channel opened
			// applies to later messages.
			get { return m_GetKey() != null; }
		}

		public ContentEncodingClientMessageInspector(Func<ObvilixSymmetricKey> getEncryptionKeyDelegate)
		{
			m_GetKey = getEncryptionKeyDelegate;
		}

		#region IClientMessageInspector Members

		void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
		{
		}

		Object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			if (NeedContentEncodingHeader)
			{
				var contentEncodingProperty = new HttpRequestMessageProperty();
				contentEncodingProperty.Headers.Add(HttpRequestHeader.ContentEncoding, "x-3des");
				// This replaces any HttpRequestMessageProperty already stored on the message under
				// that name.
				request.Properties[HttpRequestMessageProperty.Name] = contentEncodingProperty;
			}
			return null;
		}

		#endregion IClientMessageInspector Members

		private readonly Func<ObvilixSymmetricKey> m_GetKey;
	}

	/// <summary>
	/// Adds a Content-Encoding inspector to the client handling the communications
	/// </summary>
	internal class ContentEncodingInspectorBehaviour : IEndpointBehavior
	{
		private readonly Func<ObvilixSymmetricKey> m_GetKey;

		public ContentEncodingInspectorBehaviour(Func<ObvilixSymmetricKey> getEncryptionKeyDelegate)
		{
			// The delegate is required here because the inspector invokes it on every outgoing
			// request.
			if(getEncryptionKeyDelegate == null)
			{
				throw new ArgumentNullException("getEncryptionKeyDelegate");
			}
			m_GetKey = getEncryptionKeyDelegate;
		}

		#region IEndpointBehavior Members

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.MessageInspectors.Add(new ContentEncodingClientMessageInspector(m_GetKey));
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}

		#endregion IEndpointBehavior Members
	}
}
