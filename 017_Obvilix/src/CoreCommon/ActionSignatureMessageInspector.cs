using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
	using System.Security;

	/// <summary>
	/// Signed messages from the client to the workstation
	/// and validate those signatures
	/// </summary>
	internal class ActionSignatureMessageInspector : IClientMessageInspector, IDispatchMessageInspector
	{
		private ObvilixCertificate Certificate
		{
			get; set;
		}

		public ActionSignatureMessageInspector(ObvilixCertificate certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}
			Certificate = certificate;
		}

		#region IClientMessageInspector Members

		void IClientMessageInspector.AfterReceiveReply(ref Message reply, Object correlationState)
		{
			// nothing here, we don't sign the response and
			// we don't validate it
		}

		Object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			if (!request.IsEmpty)
			{
				SignAction(request);
			}
			return null;
		}

		#endregion IClientMessageInspector Members

		#region IDispatchMessageInspector Members

		public Object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
		{
			if (!request.IsEmpty)
			{
				ValidateSignature(request);
			}
			return null;
		}

		public void BeforeSendReply(ref Message reply, Object correlationState)
		{
			// nothing here, we don't sign the response and
			// we don't validate it
		}

		#endregion IDispatchMessageInspector Members

		#region Private Methods

		private void ValidateSignature(Message request)
		{
			var headers = request.Headers;
			// first, we need to extract our header from our message.
			// we'll do this by creating an XmlDictionaryReader that
			// is positioned at the beginning of our header contents.
			var headerReader = ActionSignatureHeader.GetHeaderReader(headers);
			if (headerReader == null)
			{
				throw new SecurityException("Invalid signature");
			}
			var action = headers.Action;
			var signatureHeader = new ActionSignatureHeader(action, headerReader);
			CorePlatform.Using<ISecurityService>(security =>
			{
				var corePublicKey = security.CorePublicKey;
				// now we validate our action signature
				signatureHeader.Validate(corePublicKey);
			});
		}

		private void SignAction(Message request)
		{
			// now, instantiate an ActionSignatureHeader, which
			// signs our message
			var action = request.Headers.Action;
			var actionSignature = new ActionSignatureHeader(action, Certificate);
			// here, we add the header we created to our message
			request.Headers.Add(actionSignature);
		}

		#endregion Private Methods
	}
}
