/*
 * Fixed values shared by the server and binding code: provider names passed to each provider's
 * Init, the XML config path under the machine-wide application data folder, a ten-minute security
 * timing tolerance, and where the server certificate is searched (local machine personal store, by
 * thumbprint).
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.Core.Extensions
{
	internal static class Constants
	{
		public const string MembershipProviderName = "MySqlMembershipProvider";
		public const string RoleProviderName = "MySqlRoleprovider";
		public static string ServerConfigPath => Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Server\\ServerConfig.xml";
		public static TimeSpan DefaultWcfSecureBindingMaxClockSkew => TimeSpan.FromMinutes(10);
		public static string CoreApplicationName => "FCC";

		public class Certificate
		{
			public static StoreLocation StoreLocation => StoreLocation.LocalMachine;
			public static StoreName StoreName => StoreName.My;
			public static X509FindType X509FindType => X509FindType.FindByThumbprint;

		}
	}
}
