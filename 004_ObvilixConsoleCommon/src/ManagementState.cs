using System;

namespace Obvilix.Console.Common
{
	[Flags()]
	[Serializable]
	public enum ManagementState
	{
		Unknown = 0x1,
		Managed = 0x2,
		/// <summary>
		/// Unmanaged spans three bits (0x1C), so HasFlag(Unmanaged) is true only when all three are
		/// set.
		/// </summary>
		Unmanaged = 0x4 + 0x8 + 0x10,
		/// <summary>
		/// Both is 0x1E and leaves out Unknown (0x1), so it does not match every state.
		/// </summary>
		Both = 0x2 + Unmanaged,

		// The names the data store's workstation management uses.
		Installed = Managed,
		NotInstalled = Unmanaged,
	}

}
