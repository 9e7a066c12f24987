/*
 * Data contracts in the empty namespace that carry Windows update options (pre- and post-reboot
 * flags, WSUS server and target group) and a result made up of a token, XML data and an HResult.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
	[DataContract(Namespace = "")]
	public class WindowsUpdatesSettings
	{
		[DataMember]
		public Boolean PreReboot
		{
			get; set;
		}

		[DataMember]
		public Boolean PostReboot
		{
			get; set;
		}

		[DataMember]
		public String WsusServer
		{
			get; set;
		}

		[DataMember]
		public String WsusTargetGroup
		{
			get; set;
		}
	}

	[DataContract(Namespace = "")]
	public class WindowsUpdatesResult
	{
		[DataMember]
		public String Token
		{
			get;
			set;
		}

		[DataMember]
		public String XmlData
		{
			get; set;
		}

		[DataMember]
		public Int32 HResult
		{
			get; set;
		}
	}
}
