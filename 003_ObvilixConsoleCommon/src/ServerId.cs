using System;


namespace Obvilix.Console.Common
{
	/// <summary>
	/// Identifies a Core Server. A new ServerId is empty (Guid.Empty) until the server's id is
	/// known; an empty id marks a server that is not configured.
	/// </summary>
	[Serializable]
	public sealed class ServerId : UniqueId
	{
		public ServerId ()
			: base(Guid.Empty)
		{
		}

		public ServerId (Guid guid)
			: base(guid)
		{
		}

		public ServerId (string guid)
			: base(guid)
		{
		}

		public ServerId (ServerId src)
			: base(src)
		{
		}

		/// <summary>
		/// Compares the id's Guid, e.g. with Guid.Empty for a server not configured.
		/// </summary>
		public bool Equals (Guid guid)
		{
			return Id.Equals (guid);
		}
	}
}
