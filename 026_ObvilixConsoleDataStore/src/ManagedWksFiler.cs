using Obvilix.Console.SDK;
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// Type of managed workstations filter
	/// </summary>
	[SuppressMessage( "Microsoft.Design", "CA1027:MarkEnumsWithFlags" ),
	SuppressMessage( "Microsoft.Design", "CA1028:EnumStorageShouldBeInt32" )]
	public enum ManagedWksFiler
	{
		/// <summary>
		/// IP Range
		/// </summary>
		IPRange = 0,
		/// <summary>
		/// MAC Address
		/// </summary>
		MACAddress = 1,
		/// <summary>
		/// Workstation Name
		/// </summary>
		WksName = 2,
		/// <summary>
		/// Workstation Group Name
		/// </summary>		
		WksGroupName = 3,
		/// <summary>
		/// Workstation List
		/// </summary>
		WksList = 4,
         
        /// <summary>
        /// Selects every managed workstation and takes no filter criteria. Values are stored and
        /// compared as plain integers, so the existing numbers must stay fixed and new entries must
        /// take unused values.
        /// </summary>
        AllWorkstations = 5
	}
}
