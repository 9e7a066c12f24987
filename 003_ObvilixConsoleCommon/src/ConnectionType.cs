using System;


namespace Obvilix.Console.Common
{
	/// <summary>
	/// How a workstation is reached: with a local workstation account or a domain account (WMI),
	/// over HTTP with SSL, or through the Core's public channel.
	/// </summary>
	[Serializable]
	public enum ConnectionType
	{
		useLocalWorkstationAccount,
		useDomainAccount,
		HTTPOverSSL,
		corePublic
	}
}
