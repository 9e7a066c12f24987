/*
 * Holds the service-behaviour and binding limits shared by callers and listeners. The constructor
 * fills in defaults, and every value is a settable property, so a loaded copy can override them.
 * All properties except ReaderQuotas carry DataMember, so data contract serialization leaves the
 * quotas out, while CommunicationSettingsSerializer, which writes every writable property, keeps
 * them.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace Obvilix.CoreCommon
{
	using System.ServiceModel;

	using Obvilix.CoreWorkstation.Hosting;

	/// <summary>
	/// Service configuration class for Caller and Listener behaviours
	/// </summary>
	[DataContract(Namespace = "http://www.obvilix.com")]
	public class CommunicationFactorySettings
	{
		#region Constructors

		public CommunicationFactorySettings()
		{
			IncludeExceptionDetailsInFaults = false;
			// The defaults allow one call and one session at a time, leave instances unbounded,
			// and set five minutes for sending and ten for receiving.
			MaxConcurrentCalls = 1;
			MaxConcurrentInstances = int.MaxValue;
			MaxConcurrentSessions = 1;
			SendTimeout = new TimeSpan(0, 5, 0);
			ReceiveTimeout = new TimeSpan(0, 10, 0);

			// Initialize default binding size 
			var binding = new NetNamedPipeBinding();
			// Buffer sizes are taken from a default NetNamedPipeBinding; its pool size is a long
			// there and is cast down to Int32.
			MaxBufferSize = binding.MaxBufferSize;
			MaxBufferPoolSize = (int)binding.MaxBufferPoolSize;
			MaxReceivedMessageSize = int.MaxValue;
			MaxItemsInObjectGraph = int.MaxValue;

			// Array and string quotas are raised to Int32.MaxValue, to match
			// MaxReceivedMessageSize.
			ReaderQuotas = new XmlQuotas();
			ReaderQuotas.MaxArrayLength = int.MaxValue;
			ReaderQuotas.MaxStringContentLength = int.MaxValue;
		}

		#endregion Constructors

		#region Member Data

		#region Service Behaviour

		[DataMember]
		public Boolean IncludeExceptionDetailsInFaults
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxConcurrentCalls
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxConcurrentInstances
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxConcurrentSessions
		{
			get; set;
		}

		#endregion Service Behaviour

		#region Service Binding Data

		[DataMember]
		public TimeSpan SendTimeout
		{
			get; set;
		}

		[DataMember]
		public TimeSpan ReceiveTimeout
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxBufferSize
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxBufferPoolSize
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxReceivedMessageSize
		{
			get; set;
		}

		[DataMember]
		public Int32 MaxItemsInObjectGraph
		{
			get; set;
		}

		public XmlQuotas ReaderQuotas
		{
			get; set;
		}

		#endregion Service Binding Data

		#endregion Member Data
	}
}
