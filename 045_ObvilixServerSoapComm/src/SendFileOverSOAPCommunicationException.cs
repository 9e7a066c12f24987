/*
 * Exception that carries a communication result, either a SOAP one or a file transfer one, so a
 * caller that catches it can read the result code along with the message.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
namespace Obvilix.Server.SoapComm
{
	public class SendFileOverSOAPCommunicationException : Exception
	{
		/// <summary>
		/// The field's type is the base CommunicationResult, so one property serves both result
		/// kinds, and the setter allows swapping the result after construction.
		/// </summary>
		private CommunicationResult m_communicationResult;
		public CommunicationResult CommunicationResult
		{
			get
			{
				return this.m_communicationResult;
			}
			set
			{
				this.m_communicationResult = value;
			}
		}
		/// <summary>
		/// Overloads without a message use the default message from Exception.
		/// </summary>
		public SendFileOverSOAPCommunicationException(SoapCommunicationResult soapCommunicationResult)
		{
			this.m_communicationResult = soapCommunicationResult;
		}
		public SendFileOverSOAPCommunicationException(string message, SoapCommunicationResult soapCommunicationResult) : base(message)
		{
			this.m_communicationResult = soapCommunicationResult;
		}
		/// <summary>
		/// The inner exception keeps the underlying cause while the result records the failure
		/// code.
		/// </summary>
		public SendFileOverSOAPCommunicationException(string message, Exception innerException, SoapCommunicationResult soapCommunicationResult) : base(message, innerException)
		{
			this.m_communicationResult = soapCommunicationResult;
		}
		/// <summary>
		/// Same three forms as above, but for file transfer results.
		/// </summary>
		public SendFileOverSOAPCommunicationException(FileTransferCommunicationResult fileTransferCommunicationResult)
		{
			this.m_communicationResult = fileTransferCommunicationResult;
		}
		public SendFileOverSOAPCommunicationException(string message, FileTransferCommunicationResult fileTransferCommunicationResult) : base(message)
		{
			this.m_communicationResult = fileTransferCommunicationResult;
		}
		public SendFileOverSOAPCommunicationException(string message, Exception innerException, FileTransferCommunicationResult fileTransferCommunicationResult) : base(message, innerException)
		{
			this.m_communicationResult = fileTransferCommunicationResult;
		}
	}
}
