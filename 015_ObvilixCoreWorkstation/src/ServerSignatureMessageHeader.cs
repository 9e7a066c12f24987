using System;
using System.Linq;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.CoreWorkstation
{
    public class ServerSignatureMessageHeader : MessageHeader
    {
        private readonly string TimeStampAttribute = "timestamp";
        private readonly string SignatureElementName = "ServerSignature";

        private string TimeStampString
        {
            get { return TimeStamp.Ticks.ToString(); }
        }
        
        public DateTime TimeStamp { get; private set; }
        public byte[] Signature { get; private set; }
        public byte[] MessageData { get; private set; }

        /// <summary>
        /// Called on the client end for incoming MessageHeaders to verify signature
        /// </summary>
        /// <param name="mb">Message buffer for incoming message</param>
        /// <param name="reader">Reader for this header</param>
        public ServerSignatureMessageHeader(MessageBuffer mb, XmlDictionaryReader reader)
            : this(GetMessageBody, mb, reader)
        {
        }

        public delegate string ReadMessageBodyDelegate(Message message);

        /// <summary>
        /// Called on the client end for incoming MessageHeaders to verify signature
        /// </summary>
        /// <param name="mb">Message buffer for incoming message</param>
        /// <param name="reader">Reader for this header</param>
        public ServerSignatureMessageHeader(ReadMessageBodyDelegate getMessageBody, MessageBuffer mb, XmlDictionaryReader reader)
        {
            reader.Read();
            TimeStamp = new DateTime(Int64.Parse(reader[TimeStampAttribute]));
            Signature = Convert.FromBase64String(reader.ReadElementString());

            // Parse out the relevant parts of the message so server can create signature
            string messageBody = getMessageBody(mb.CreateMessage());
            byte[] messageData = Encoding.UTF8.GetBytes(messageBody + TimeStampString);
            MessageData = messageData;
        }

        /// <summary>
        /// Called on the server end for outgoing MessageHeaders to provide signature to client
        /// </summary>
        /// <param name="mb">Message buffer for outgoing message</param>
        /// <param name="certificate">Certificate used to sign the message</param>
        public ServerSignatureMessageHeader(MessageBuffer mb, ObvilixCertificate certificate)
            : this(GetMessageBody, mb, certificate)
        {
        }

        /// <summary>
        /// Called on the server end for outgoing MessageHeaders to provide signature to client
        /// </summary>
        /// <param name="mb">Message buffer for outgoing message</param>
        /// <param name="certificate">Certificate used to sign the message</param>
        public ServerSignatureMessageHeader(ReadMessageBodyDelegate getMessageBody, MessageBuffer mb, ObvilixCertificate certificate)
        {
            TimeStamp = DateTime.Now.ToUniversalTime(); // Generate timestamp on Workstation
            
            // Parse out the relevant parts of the message so client can verify signature
            string messageBody = getMessageBody(mb.CreateMessage());
            byte[] messageData = Encoding.UTF8.GetBytes(messageBody + TimeStampString);
            Signature = certificate.SignData(messageData);
        }

        #region MessageHeader Members

        public override string Name
        {
            get { return SignatureElementName; }
        }

        public override string Namespace
        {
            get { return "http://www.obvilix.com"; }
        }

        protected override void OnWriteHeaderContents(XmlDictionaryWriter writer, MessageVersion messageVersion)
        {
            // Serialize header out to client, the client will then check it
            writer.WriteStartElement(SignatureElementName);
            writer.WriteAttributeString(TimeStampAttribute, TimeStampString);
            writer.WriteString(Convert.ToBase64String(Signature));
            writer.WriteEndElement();
        }

        #endregion

        private static string GetMessageBody(Message message) 
        {
            XmlDictionaryReader reader = message.GetReaderAtBodyContents();
            StringBuilder messageData = new StringBuilder();
            do
            {
                if (reader.NodeType == XmlNodeType.Element)
                    messageData.Append(reader.Name);
                else if (reader.NodeType == XmlNodeType.Whitespace)
                    messageData.Append(reader.Value);
                else if (reader.NodeType == XmlNodeType.Text)
                    messageData.Append(reader.Value);
            }
            while (reader.Read());

            string result = messageData.ToString();
            return result;
        }
    }
}
