/*
 * Plain holders for connection settings shared by client and server. The server fills PortNumber,
 * Parameters and Certificate, including Thumbprint, from XML and leaves Credentials null. The
 * client reads them from the console by reflection, sets only Certificate.Name, and adds
 * Credentials.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Obvilix.Core.Extensions
{
	internal class ServiceConfiguration
	{
		public int PortNumber { get; set; }
		public WcfServiceConfig Parameters { get; set; }
		public CertificateConfiguration Certificate { get; set; }
		public Credentials Credentials { get; set; }
	}

	internal class WcfServiceConfig
	{
		public bool IncludeExceptionDetailsInFaults { get; set; }
		public int MaxConcurrentCalls { get; set; }
		public int MaxConcurrentInstances { get; set; }
		public int MaxConcurrentSessions { get; set; }
		public int MaxBufferSize { get; set; }
		public int MaxBufferPoolSize { get; set; }
		public int MaxReceivedMessageSize { get; set; }
		public TimeSpan SendTimeout { get; set; }
		public TimeSpan ReceiveTimeout { get; set; }
		public int MaxItemsInObjectGraph { get; set; }
		/// <summary>
		/// Both readers assign a new instance here, and its values are later copied one by one into
		/// each binding's quotas.
		/// </summary>
		public XmlDictionaryReaderQuotas ReaderQuotas { get; set; }
	}

	internal class CertificateConfiguration
	{
		public string Thumbprint { get; set; }
		public string Name { get; set; }

	}

	internal class Credentials
	{
		public string UserName { get; set; }
		public string Password { get; set; }
	}
}
