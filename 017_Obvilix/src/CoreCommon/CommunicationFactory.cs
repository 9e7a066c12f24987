using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Obvilix.CoreWorkstation;

namespace Obvilix.CoreCommon
{
	/// <summary>
	/// Common base class for workstation binding platforms
	/// 
	/// channel and listener factories should use derived class to create binding implementation
	/// </summary>
	public abstract class CommunicationFactory
	{
		protected const String ServicesPathBase = "ObvilixWorkstation";

		protected abstract String ServicesPath
		{
			get;
		}

		protected CommunicationFactory(CommunicationFactorySettings settings)
		{
			Settings = settings;
		}

		public abstract Binding CreateBinding();

		/// <summary>
		/// Get endpoint identifier
		/// </summary>
		/// <param name="binding">Binding instance</param>
		/// <param name="workstationAddress">Target target workstation</param>
		/// <param name="portNumber">Target TCP port number</param>
		/// <param name="contract">Name of the WCF service</param>
		/// <returns>The address where the specific contract is created on the given machine</returns>
		public String GetEndpointAddress(Binding binding, String workstationAddress, Int32 portNumber, String contract)
		{
			var address = String.Format("{0}://{1}:{2}/{3}/{4}", binding.Scheme, workstationAddress, portNumber, ServicesPath, contract);

			return address;
		}

		/// <summary>
		/// Add the determined signature behaviour to the collection
		/// </summary>
		/// <param name="behaviours">Collection to add the signature validation behaviour</param>
		/// <param name="certificate">Certificate who added the signature</param>
		public abstract void AddSignatureBehaviour(KeyedByTypeCollection<IEndpointBehavior> behaviours, ObvilixCertificate certificate);

		/// <summary>
		/// Return the encryption key for this communication channel.
		/// </summary>
		/// <returns>ObvilixSymmetricKey or null if the communication platform is not encrypted</returns>
		public virtual ObvilixSymmetricKey GetSecurityKey()
		{
			return null;
		}

		protected CommunicationFactorySettings Settings
		{
			get; set;
		}

		public Int32 MaxMessageSize
		{
			get { return Settings.MaxReceivedMessageSize; }
		}
	}
}
