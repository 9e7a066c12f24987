using System;


namespace Obvilix.Console.Common
{
	/// <summary>
    /// A way to uniquely identify a lock instance, typically used to ensure that the
    /// same operation lock that was acquired is the one being released at the end.
    /// The class is sub-classed tor a type-safe access; a unqiue Id cannot be used across locks.
	/// </summary>
	[Serializable()]
	public sealed class LockId : UniqueId
	{
        // Empty by design; just needed a concrete sub-class.
	}
}
