#region Using Statements
using System;
#endregion
namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// Database constants and macros.
	/// </summary>
	public static class DBConstants
	{
		/// <summary>
		/// Max length of a table name.
		/// </summary>
		public const int maxTableNameLen = 255;

		/// <summary>
		/// Max length of the name of a temporary table.
		/// The max length of the names of temporary tables is less than the regular max for table names because the
		/// database in the temporary orphaning mechanism appends a 7 character random string to the table name that
		/// we provide and we don't want to exceed the max allowed.
		/// </summary>
		public const int maxTempTableNameLen = 116;

		/// <summary>
		/// Max length of a column name in a table.
		/// </summary>
		public const int maxColumnNameLen = 128;

		/// <summary>
		/// Max length of the prefix used for the name of a replica database.
		/// This is needed to leave enough room for the name of the tables.
		/// </summary>
		public const int maxPrefixLen = 47;

	} // DBConstants
} // Obvilix.Console.DataStore
