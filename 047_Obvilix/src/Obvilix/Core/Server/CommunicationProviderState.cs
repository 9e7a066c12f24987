/*
 * Hands the server's communication layer the core object it was built with, plus a certificate
 * that is looked up again on every read.
 */
namespace Obvilix.Core.Server
{
	using System;
	using System.Security.Cryptography.X509Certificates;
	using Obvilix.Common.CertificateManager;
	using Obvilix.Server.Common;

	/// <summary>
	/// The agent implementation of the ICommunicationProviderState class
	/// </summary>
	internal class CommunicationProviderState : ICommunicationProviderState
	{
		public X509Certificate2 Certificate
		{
			get
			{
                // Each read builds a new CertificateManager and searches the local machine's
                // personal (My) store by the configured name and thumbprint, so nothing is cached
                // between reads.
                string assemblyName = ServerConfig.Instance.DefaultCertificate.CertificateName;
                string certificateThumbPrint = ServerConfig.Instance.DefaultCertificate.CertificateThumbprint;
				CertificateManager manager = new CertificateManager(assemblyName);
                X509Certificate2 result = manager.GetCertificateFromStore(assemblyName, certificateThumbPrint, StoreName.My, StoreLocation.LocalMachine);
                return result;
			}
		}

		/// <summary>
		/// Only the constructor sets this; the private setter stops callers from replacing it.
		/// </summary>
		public Obvilix.Console.SDK.ICoreBase Core
		{
			get;
			private set;
		}

        public CommunicationProviderState(Obvilix.Console.SDK.ICoreBase core)
        {
            this.Core = core;
        }
	}
}
