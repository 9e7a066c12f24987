/*
 * Builds client-side WCF channels to a remote service. The constructor reads host, port, limits,
 * timeouts and credentials from the console object by property name, and UseService combines them
 * into a binding, an address and a configured ChannelFactory. UseService then hands one channel to
 * the caller's callback and closes or aborts everything afterwards. Configuration and
 * RemoteAddress are filled once in the constructor and only read afterwards.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Extensions
{
	public class ClientFactory
	{
		private ServiceConfiguration Configuration { get; set; }
		private string RemoteAddress { get; set; }
		private ICoreConsole Console { get; set; }
		private ProductInfo ProductInfo { get; set; }
		public BindingFactory BindingFactory { get; private set; }

		public ClientFactory(ICoreConsole console, ProductInfo productInfo)
		{
			Console = console;
			ProductInfo = productInfo;

			Configuration = ReadConfiguration(console);

			BindingFactory = new BindingFactory(Configuration.Parameters);
		}

		/// <summary>
		/// Opens one channel per call and runs callback on it synchronously; the channel and its
		/// factory are closed only after callback returns, so the proxy must not be kept past the
		/// callback.
		/// </summary>
		public void UseService<T>(string serviceName, Action<T> callback)
		{
			ICommunicationObject channel = null;
			ICommunicationObject factory = null;
			try
			{
				var binding = BindingFactory.CreateBinding();
				var endpoint = MakeEndpointAddress(binding, serviceName);
				var channelFactory = new ChannelFactory<T>(binding, endpoint);
				factory = channelFactory;
				ConfigureChannelFactory(channelFactory);
				var client = channelFactory.CreateChannel();
				channel = (ICommunicationObject)client;
				callback.Invoke(client);
				// Close performs a graceful shutdown and can itself throw CommunicationException
				// or TimeoutException, which the handlers below turn into an Abort.
				channel.Close();
				channelFactory.Close();
			}
			catch (CommunicationException)
			{
				// A channel that hit a communication error or timeout may be faulted, so Abort
				// drops it without Close's exchange, and the exception is rethrown unchanged.
				if (channel != null)
					channel.Abort();
				throw;
			}
			catch (TimeoutException)
			{
				if (channel != null)
					channel.Abort();
				throw;
			}
			finally
			{
				// Runs on every path: a factory that did not reach Close, because callback or an
				// earlier Close threw, is aborted here.
				if (factory != null && factory.State != CommunicationState.Closed)
					factory.Abort();
			}
		}

		public EndpointAddress MakeEndpointAddress(Binding binding, string serviceName)
		{
			string endpointString = Utilities.MakeEndpointAddress(RemoteAddress, Configuration.PortNumber, ProductInfo, binding, serviceName);
			var uri = new Uri(endpointString);
			// A DNS identity makes WCF require the service certificate to carry this name, so
			// CertificateName must match the certificate the server loads by thumbprint.
			var identity = EndpointIdentity.CreateDnsIdentity(Configuration.Certificate.Name);

			var address = new EndpointAddress(uri,identity,new AddressHeader[] {});
			return address;
		}

		public void ConfigureChannelFactory(ChannelFactory factory)
		{
			// Accepts the service certificate if it is in the trusted people store or chains to a
			// trusted root.
			factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.PeerOrChainTrust;
			factory.Credentials.UserName.UserName = Configuration.Credentials.UserName;
			factory.Credentials.UserName.Password = Configuration.Credentials.Password;
			var callbackAttr = factory.Endpoint.Behaviors.Find<CallbackBehaviorAttribute>();
			if (callbackAttr != null)
			{
				// Callbacks then run on WCF threads instead of being posted to the caller's
				// synchronization context, such as a UI thread.
				callbackAttr.UseSynchronizationContext = false;
				callbackAttr.IncludeExceptionDetailInFaults = Configuration.Parameters.IncludeExceptionDetailsInFaults;
				callbackAttr.MaxItemsInObjectGraph = Configuration.Parameters.MaxItemsInObjectGraph;
			}
		}

		private ServiceConfiguration ReadConfiguration(ICoreConsole console)
		{
			Configuration = new ServiceConfiguration();

			var remoteHost = Utilities.ReflectionReadProperty<string>(console, "RemoteHost");
			// RemoteHost must be 'host:port'. For example, 'server01:8000' gives RemoteAddress
			// 'server01' and port 8000. A value without a colon makes splits[1] throw
			// IndexOutOfRangeException, and a non-numeric port makes int.Parse throw.
			var splits = remoteHost.Split(':');
			RemoteAddress = splits[0];
			Configuration.PortNumber = int.Parse(splits[1]);

			Configuration.Parameters = new WcfServiceConfig();
			Configuration.Parameters.IncludeExceptionDetailsInFaults = Utilities.ReflectionReadProperty<bool>(console, "IncludeExceptionDetailsInFaults");
			Configuration.Parameters.MaxBufferPoolSize = Utilities.ReflectionReadProperty<int>(console, "MaxBufferPoolSize");
			Configuration.Parameters.MaxBufferSize = Utilities.ReflectionReadProperty<int>(console, "MaxBufferSize");
			Configuration.Parameters.MaxConcurrentCalls = Utilities.ReflectionReadProperty<int>(console, "MaxConcurrentCalls");
			Configuration.Parameters.MaxConcurrentInstances = Utilities.ReflectionReadProperty<int>(console, "MaxConcurrentInstances");
			Configuration.Parameters.MaxConcurrentSessions = Utilities.ReflectionReadProperty<int>(console, "MaxConcurrentSessions");
			Configuration.Parameters.MaxItemsInObjectGraph = Utilities.ReflectionReadProperty<int>(console, "MaxItemsInObjectGraph");
			Configuration.Parameters.MaxReceivedMessageSize = Utilities.ReflectionReadProperty<int>(console, "MaxReceivedMessageSize");
			Configuration.Parameters.ReceiveTimeout = Utilities.ReflectionReadProperty<TimeSpan>(console, "ReceiveTimeout");
			Configuration.Parameters.SendTimeout = Utilities.ReflectionReadProperty<TimeSpan>(console, "SendTimeout");
			var readerQuotas = Utilities.ReflectionReadProperty<System.Xml.XmlDictionaryReaderQuotas>(console, "ReaderQuotas");
			Configuration.Parameters.ReaderQuotas = new System.Xml.XmlDictionaryReaderQuotas();
			Configuration.Parameters.ReaderQuotas.MaxArrayLength = Utilities.ReflectionReadProperty<int>(readerQuotas, "MaxArrayLength");
			Configuration.Parameters.ReaderQuotas.MaxBytesPerRead = Utilities.ReflectionReadProperty<int>(readerQuotas, "MaxBytesPerRead");
			Configuration.Parameters.ReaderQuotas.MaxDepth = Utilities.ReflectionReadProperty<int>(readerQuotas, "MaxDepth");
			Configuration.Parameters.ReaderQuotas.MaxNameTableCharCount = Utilities.ReflectionReadProperty<int>(readerQuotas, "MaxNameTableCharCount");
			Configuration.Parameters.ReaderQuotas.MaxStringContentLength = Utilities.ReflectionReadProperty<int>(readerQuotas, "MaxStringContentLength");

			// Credentials is read as an untyped object, so CertificateName, UserName and Password
			// are also looked up by name; any missing property throws KeyNotFoundException.
			var credentials = Utilities.ReflectionReadProperty<object>(console, "Credentials");
			Configuration.Certificate = new CertificateConfiguration();
			Configuration.Certificate.Name = Utilities.ReflectionReadProperty<string>(credentials, "CertificateName");
			Configuration.Credentials = new Credentials();
			Configuration.Credentials.UserName = Utilities.ReflectionReadProperty<string>(credentials, "UserName");
			Configuration.Credentials.Password = Utilities.ReflectionReadProperty<string>(credentials, "Password");
			return Configuration;
		}
	}
}
