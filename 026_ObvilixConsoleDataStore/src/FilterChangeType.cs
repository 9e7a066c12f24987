#region Using Statements
using System;
using Obvilix.Console.SDK;
#endregion

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// Flags indicating what was changed in the table describing the active filter.
	/// </summary>
	[Flags]
	public enum FilterChangeType
	{
		/// <summary>
		/// The filter was not changed, only the columns that describe the Status Grids have possibly changed.
		/// </summary>
		FilterNotChanged = 0x0,

		/// <summary>
		/// Dynamic filter was changed.
		/// </summary>
		DynamicFilterChanged = 0x1,

		/// <summary>
		/// Static filter was changed.
		/// </summary>
		StaticFilterChanged = 0x2,

		/// <summary>
		/// The columns of the filter that we are synchronizing with have changed.
		/// </summary>
		RefreshResynchronize = DynamicFilterChanged,
	} // FilterChangeType
} // namespace Obvilix.Console.DataStore
