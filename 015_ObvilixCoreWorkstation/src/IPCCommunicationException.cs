using System;
using System.Runtime.Serialization;


namespace Obvilix.CoreWorkstation
{
	/// <summary>
	/// Exception class that is thrown when communication fails while using the IPC.
	/// </summary>
	[Serializable]
	public class IPCCommunicationException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		public IPCCommunicationException()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		/// <param name="message">Message to be returned.</param>
		public IPCCommunicationException(string message) : base(message) { }
		

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		/// <param name="message">Message to be returned.</param>
		/// <param name="innerException">Inner exception that is thrown.</param>
		public IPCCommunicationException(string message, Exception innerException) : base(message, innerException) { }
		

		/// <summary>
		/// Initializes a new instance of the <see cref="IPCCommunicationException"/> class.
		/// </summary>
		/// <param name="info">The data that is needed to serialize or deserialize an object.</param>
		/// <param name="context">The source and destination of a given serialized stream, and provides an additional caller-defined context.</param>
		protected IPCCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

	}
}
