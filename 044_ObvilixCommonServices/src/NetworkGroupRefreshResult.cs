/*
 * Pairs a refreshed network group's id with its network resource and neighbourhood data for WCF
 * transfer.
 */
using System;
using System.Runtime.Serialization;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    [DataContract]
	public class NetworkGroupRefreshResult
	{
        [DataMember]
		public Obvilix.Console.SDK.Groups.GroupId Group { get; set; }

		[DataMember]
		public NetResource Resource { get; set; }

		[DataMember]
		public NetNeighbourhoodGroupData Data { get; set; }
	}
}
