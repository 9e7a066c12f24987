using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Channels;
using System.Xml;

using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
	internal class ActionSignatureHeader : MessageHeader
	{
		private static readonly String SignatureElementName = "ActionSignature";
		private readonly String TimeStampAttribute = "timestamp";

		#region Public Properties

		public DateTime TimeStamp
		{
			get; private set;
		}

		public Byte[] Signature
		{
			get; private set;
		}

		#endregion Public Properties

		#region MessageHeader Members

		public override string Name
		{
			get { return SignatureElementName; }
		}

		public override string Namespace
		{
			get { return "http://www.obvilix.com"; }
		}

		#endregion MessageHeader Members

		#region Public Methods

		#region Constructors

		public ActionSignatureHeader(String action, XmlDictionaryReader reader)
		{
			Action = action;
			// the XmlDictionaryReader passed in will have already
			// advanced to the header element, and this constructor
			// is expecting it that way. But we only need to call
			// reader.Read() once to get to Element contents
			reader.Read();
			TimeStamp = new DateTime(Int64.Parse(reader[TimeStampAttribute]));
			Signature = Convert.FromBase64String(reader.ReadElementString());
		}

		public ActionSignatureHeader(String action, ObvilixCertificate certificate)
		{
			Action = action;
			TimeStamp = DateTime.Now.ToUniversalTime();
			var signingData = System.Text.Encoding.UTF8.GetBytes(action + TimeStampString);
			Signature = certificate.SignData(signingData);
		}

		#endregion Constructors

		public void Validate(ObvilixCertificate certificate)
		{
			var signingData = System.Text.Encoding.UTF8.GetBytes(Action + TimeStampString);
			if (!certificate.ValidateSignature(signingData, Signature))
			{
				throw new SecurityException("Invalid signature");
			}
		}

		#endregion Public Methods

		#region Overridden Methods

		// write the content headers to the XmlDictionaryWriter
		protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
		{
			writer.WriteStartElement(SignatureElementName);
			writer.WriteAttributeString(TimeStampAttribute, TimeStampString);
			writer.WriteString(Convert.ToBase64String(Signature));
			writer.WriteEndElement();
		}

		#endregion Overridden Methods

		#region Static Methods

		public static XmlDictionaryReader GetHeaderReader(MessageHeaders headers)
		{
			XmlDictionaryReader result = null;
			int headerIndex = headers.FindHeader(SignatureElementName, "http://www.obvilix.com");
			// make sure that we found a correct header
			// if we didn't it means that the caller hasn't signed this
			// request. This is invalid here, since we've imposed
			// this binding requirement
			if (headerIndex != -1)
			{
				// this method will always return an XmlDictionaryReader
				// positioned at the header that was just searched for
				result = headers.GetReaderAtHeader(headerIndex);
			}
			return result;
		}

		#endregion Static Methods

		#region Private methods

		private String TimeStampString
		{
			get { return TimeStamp.Ticks.ToString(); }
		}

		private String Action
		{
			get; set;
		}

		#endregion Private methods
	}
}
