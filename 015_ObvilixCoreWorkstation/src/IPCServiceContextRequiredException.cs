using System;
using System.Runtime.Serialization;


namespace Obvilix.CoreWorkstation
{

    /// <summary>
    /// Exception class that is thrown when an operation cannot be completed outside a service context.
    /// </summary>
    [Serializable]
	public sealed class IPCServiceContextRequiredException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IPCServiceContextRequiredException"/> class.
        /// </summary>
        /// <param name="message">Message to be returned.</param>
		public IPCServiceContextRequiredException(string message) : base(message) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="IPCServiceContextRequiredException"/> class.
        /// </summary>
        /// <param name="message">Message to be returned.</param>
        /// <param name="innerException">Inner exception that is thrown.</param>
		internal  IPCServiceContextRequiredException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="IPCServiceContextRequiredException"/> class.
        /// </summary>
        /// <param name="info">The data that is needed to serialize or deserialize an object.</param>
        /// <param name="context">The source and destination of a given serialized stream, and provides an additional caller-defined context.</param>
		protected IPCServiceContextRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
