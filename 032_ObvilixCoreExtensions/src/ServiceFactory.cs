/*
 * Server-side counterpart of ClientFactory, plus the binding builder both sides share.
 * ServiceFactory loads settings from the server XML file and gives endpoints a localhost address
 * on the configured port. It prepares a ServiceHost with the certificate found by thumbprint, and
 * checks user names and roles through providers created by reflection. BindingFactory builds a
 * NetTcp binding from the WCF parameters and wraps it in a CustomBinding to widen security timing
 * limits. Client and server must pick the same binding kind.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Web.Security;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Extensions
{
	public class ServiceFactory
	{
		private ServiceConfiguration Configuration { get; set; }
		private ICoreServer Server { get; set; }
		private ProductInfo ProductInfo { get; set; }
		public BindingFactory BindingFactory { get; private set; }

		public ServiceFactory(ICoreServer server, ProductInfo productInfo)
		{
			var reader = new ServerConfigReader();
			// Reads the XML file immediately, so a missing or malformed ServerConfig.xml makes
			// construction throw.
			Configuration = reader.ReadConfiguration();
			ProductInfo = productInfo;
			Server = server;

			BindingFactory = new BindingFactory(Configuration.Parameters);
		}

		public string MakeEndpointAddress(Binding binding, string serviceName)
		{
			return Utilities.MakeEndpointAddress("localhost", Configuration.PortNumber, ProductInfo, binding, serviceName);
		}

		/// <summary>
		/// Both providers get ApplicationName set after creation, so user and role lookups are
		/// scoped to that application name.
		/// </summary>
		public void ConfigureServiceHost(ServiceHost host)
		{
			host.Credentials.ServiceCertificate.SetCertificate(
				Constants.Certificate.StoreLocation,
				Constants.Certificate.StoreName,
				Constants.Certificate.X509FindType,
				Configuration.Certificate.Thumbprint
			);
			host.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.MembershipProvider;
			host.Credentials.UserNameAuthentication.MembershipProvider = CreateMembershipProvider();
			host.Credentials.UserNameAuthentication.MembershipProvider.ApplicationName = Constants.CoreApplicationName;
			host.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.UseAspNetRoles;
			host.Authorization.RoleProvider = CreateRoleProvider();
			host.Authorization.RoleProvider.ApplicationName = Constants.CoreApplicationName;
		}

		private RoleProvider CreateRoleProvider()
		{
			// FindAssembly only searches assemblies already loaded into the domain; if Obvilix.dll
			// is not loaded it returns null and FindType then throws.
			var targetAssembly = Utilities.FindAssembly("Obvilix.dll");
			var targetType = Utilities.FindType(targetAssembly, "Obvilix.Common.ServiceInfrastructure.MySqlRoleProvider");
			var cons = targetType.GetConstructor(Type.EmptyTypes);
			var newInstance = (RoleProvider) cons.Invoke(null);
			// The type needs a public parameterless constructor and one method named Init, which
			// receives the provider name before WCF uses the provider.
			var init = targetType.GetMethod("Init");
			init.Invoke(newInstance, new object[] {Constants.RoleProviderName});
			return newInstance;
		}

		private MembershipProvider CreateMembershipProvider()
		{
			var targetAssembly = Utilities.FindAssembly("Obvilix.dll");
			var targetType = Utilities.FindType(targetAssembly, "Obvilix.Common.ServiceInfrastructure.MySqlMembershipProvider");
			var cons = targetType.GetConstructor(Type.EmptyTypes);
			var newInstance = (MembershipProvider) cons.Invoke(null);
			var init = targetType.GetMethod("Init");
			init.Invoke(newInstance, new object[] {Constants.MembershipProviderName});
			return newInstance;
		}
	}

	public class BindingFactory
	{
		private WcfServiceConfig Configuration { get; set; }

		internal BindingFactory(WcfServiceConfig configuration)
		{
			Configuration = configuration;
		}

		public Binding CreateBinding()
		{
			var netTcpBinding = CreateTcpBinding();
			// Message security with the UserName credential type set in CreateTcpBinding, so each
			// message carries the user name and password ClientFactory supplies.
			netTcpBinding.Security.Mode = SecurityMode.Message;
			var customBinding = CustomizeSecurityElement(netTcpBinding);

			return customBinding;
		}

		public Binding CreateStreamingBinding()
		{
			var netTcpBinding = CreateTcpBinding();
			netTcpBinding.Security.Mode = SecurityMode.TransportWithMessageCredential;
			netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
			netTcpBinding.TransferMode = TransferMode.Streamed;
			// Overrides the configured MaxReceivedMessageSize, since a streamed body is not
			// buffered; int.MaxValue is 2,147,483,647 bytes.
			netTcpBinding.MaxReceivedMessageSize = int.MaxValue; // 2 GB

			var customBinding = CustomizeSecurityElement(netTcpBinding);

			return customBinding;
		}

		private NetTcpBinding CreateTcpBinding()
		{
			var tcpBinding = new NetTcpBinding();
			tcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.UserName;
			tcpBinding.MaxBufferSize = Configuration.MaxBufferSize;
			tcpBinding.MaxBufferPoolSize = Configuration.MaxBufferPoolSize;
			tcpBinding.MaxReceivedMessageSize = Configuration.MaxReceivedMessageSize;
			tcpBinding.SendTimeout = Configuration.SendTimeout;
			tcpBinding.ReceiveTimeout = Configuration.ReceiveTimeout;
			tcpBinding.ReaderQuotas.MaxArrayLength = Configuration.ReaderQuotas.MaxArrayLength;
			tcpBinding.ReaderQuotas.MaxBytesPerRead = Configuration.ReaderQuotas.MaxBytesPerRead;
			tcpBinding.ReaderQuotas.MaxDepth = Configuration.ReaderQuotas.MaxDepth;
			tcpBinding.ReaderQuotas.MaxNameTableCharCount = Configuration.ReaderQuotas.MaxNameTableCharCount;
			tcpBinding.ReaderQuotas.MaxStringContentLength = Configuration.ReaderQuotas.MaxStringContentLength;

			return tcpBinding;
		}

		private Binding CustomizeSecurityElement(Binding binding)
		{
			// CustomBinding copies the binding's elements when constructed, so every NetTcpBinding
			// setting must be applied before this call.
			var customBinding = new CustomBinding(binding);
			// Both security modes set by the callers produce a SecurityBindingElement, so Find
			// returns one on these paths.
			var element = customBinding.Elements.Find<SecurityBindingElement>();
			var skewTime = Constants.DefaultWcfSecureBindingMaxClockSkew;

			// Client-side timestamp validity, clock skew, replay window and key rollover, and the
			// three service-side equivalents, all become ten minutes, so peers whose clocks differ
			// by up to that much still accept each other's messages.
			element.LocalClientSettings.TimestampValidityDuration = skewTime;
			element.LocalClientSettings.MaxClockSkew = skewTime;
			element.LocalClientSettings.ReplayWindow = skewTime;
			element.LocalClientSettings.SessionKeyRolloverInterval = skewTime;
			element.LocalServiceSettings.ReplayWindow = skewTime;
			element.LocalServiceSettings.TimestampValidityDuration = skewTime;
			element.LocalServiceSettings.MaxClockSkew = skewTime;

			return customBinding;
		}
	}
}
