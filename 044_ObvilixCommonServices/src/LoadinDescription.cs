/*
 * Abstract WCF data contract for a loadin's identity, display name and version limits; the
 * KnownType attribute lets LoadinInfo instances travel wherever this base type is declared.
 */
using System;
using Obvilix.Console.Common;
using System.Runtime.Serialization;
using Obvilix.Console.SDK;
using System.Xml.Schema;

namespace Obvilix.Common.Services
{
    [DataContract(Namespace = "Obvilix.Services.Data", Name = "LoadinDescription")]
    [KnownType(typeof(Obvilix.Common.Loadins.LoadinInfo))]
	public abstract class LoadinDescription
	{
		[DataMember]
		public ProductId ProductId { get; protected set; }
		[DataMember]
		public String DisplayName { get; protected set; }
		[DataMember]
		public VersionNumber MinimumConsoleVersion { get; protected set; }
		[DataMember]
		public VersionNumber MaximumConsoleVersion { get; protected set; }
		[DataMember]
		public VersionNumber Version { get; protected set; }

		/// <summary>
		/// Not a data member, so each side computes it from the concrete subclass.
		/// </summary>
		public abstract bool IsCoreLoadin { get; }
	}
}
