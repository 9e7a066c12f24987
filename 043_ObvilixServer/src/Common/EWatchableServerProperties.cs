using Obvilix.Server.Common;

namespace Obvilix.Server.Common
{
	/// <summary>
	/// Defines what private variables are watchable, and mapped to what variables changing will require a config reload
	/// </summary>
	public enum EWatchableServerProperties
	{
		/// <summary>
		/// Each attribute lists the setting names whose change triggers a reload for this entry.
		/// </summary>
		[Watchable("EnabledNamedPipeConnections")]
		EnableNetNamedPipeBinding,

		[Watchable("EnableCoreStatusService", "CoreStatusWebPageURL", "EnableCoreStatusWebPage")]
		EnableCoreStatusService,

		[Watchable("DataStore")]
		SqlConfig,

		[Watchable("WebConsole")]
		WebConsole,

		/// <summary>
		/// Overlaps with entries such as SqlConfig and AlertsConfig, so one setting change can
		/// match several entries.
		/// </summary>
		[Watchable("WebConsole", "DataStore", "TaskProcessor", "SoapComm", "DefaultCertificate", "Alerts", "LogEventsExpiry", "WorkstationCommunication", "WorkstationNotifications", "CoreActions", "SmtpServer")]
		CoreConfiguration,

		[Watchable("MachineId")]
		ServerId,

		[Watchable("DefaultCertificate")]
		CertificateConfiguration,

		[Watchable("ServicePortNumber")]
		ServicePortNumber,

		/// <summary>
		/// Shares DataStore and DefaultCertificate with the core configuration entry.
		/// </summary>
		[Watchable("DataStore", "ServiceConfig", "ServicePortNumber", "DefaultCertificate")]
		ServiceConfiguration,

		[Watchable("Alerts")]
		AlertsConfig,

		[Watchable("SmtpServer")]
		SmtpServerConfig,

		/// <summary>
		/// The names the subscribers use for the entries above.
		/// </summary>
		EnableNamedPipeCommunication = EnableNetNamedPipeBinding,
		EnableCoreStatusServiceProperty = EnableCoreStatusService,
		DataStore = SqlConfig,
		EnableWebWolProperty = WebConsole,
		CoreConfigurationProperty = CoreConfiguration,
		DefaultCertificate = CertificateConfiguration,
		ServiceConfigProperty = ServicePortNumber,
		ConfiguredProperty = ServiceConfiguration,
		ServiceConfig = ServiceConfiguration,
		Alerts = AlertsConfig
	}
}
