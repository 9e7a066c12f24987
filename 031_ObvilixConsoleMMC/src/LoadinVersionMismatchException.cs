/*
 * Collects loadin version mismatches, each with an expected and an actual version, into one
 * exception. Callers throw it only when ShouldThrow reports entries, and the direction of each
 * mismatch tells which side needs upgrading.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.Loadins;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	public class LoadinVersionMismatchException : Exception
	{
		public IEnumerable<ExceptionData> Errors { get { return ErrorList; } }
		public bool ShouldThrow { get { return ErrorList.Count > 0; } }

		/// <summary>
		/// True if any actual version is below its expected one; for example, expected 3 and actual
		/// 2 gives true here.
		/// </summary>
		public bool ServerNeedsUpgrade
		{
			get
			{
				foreach (var error in Errors)
				{
					if (error.Actual < error.Expected)
					{
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Mirror of the check above. Both properties are true at once when the mismatches run in
		/// both directions.
		/// </summary>
		public bool ConsoleNeedsUpgrade
		{
			get
			{
				foreach (var error in Errors)
				{
					if (error.Expected < error.Actual)
					{
						return true;
					}
				}

				return false;
			}
		}

		private List<ExceptionData> ErrorList { get; set; }

		public LoadinVersionMismatchException() : base() { ErrorList = new List<ExceptionData>(); }

		public void Add(LoadinInfo loadin, VersionNumber expected, VersionNumber actual)
		{
			ErrorList.Add(new ExceptionData(loadin, expected, actual));
		}

		public class ExceptionData
		{
			public LoadinInfo Loadin { get; private set; }
			public VersionNumber Expected { get; private set; }
			public VersionNumber Actual { get; private set; }

			internal ExceptionData(LoadinInfo loadin, VersionNumber expected, VersionNumber actual)
			{
				this.Loadin = loadin;
				this.Expected = expected;
				this.Actual = actual;
			}
		}
	}
}
