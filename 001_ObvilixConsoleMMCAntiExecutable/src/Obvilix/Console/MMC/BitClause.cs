/*
 * Defines a clause that reads a status value as an integer and tests whether one bit of it is set
 * or clear, along with the enum that selects which of the two tests applies.
 */
namespace Obvilix.Console.MMC
{
	using System;
    using Obvilix.Console.SDK;
	using Obvilix.Console.SDK.Groups;

	/// <summary>
	/// Clause that tests whether a bit of a status value is set or unset.
	/// </summary>

	[Serializable]
	internal class BitClause : Clause
	{
		private EBitClauseOperations	BitOperation;
		/// <summary>
		/// bitPosition goes to the base constructor as the compare argument, and Evaluate later
		/// parses CompareValue as the bit index.
		/// </summary>
		public BitClause(	StatusItemId statusItem, 
							EBitClauseOperations operation,int bitPosition) : 
							base(statusItem,EClauseOperations.Contains,bitPosition) 
		{
			this.BitOperation = operation;
		}

		public override bool Evaluate(WorkstationStatus status)
		{
			bool rc = false;
			int statusValue;

			object value = this.GetValue(status);
			// A missing status value, or one whose text is not an integer, makes the clause
			// evaluate to false whatever the operation is.
			if ((value == null) || (int.TryParse(value.ToString(),out statusValue) == false))
			{
				return rc;
			}

			int compareValue;
			if ((this.CompareValue == null) || (int.TryParse(this.CompareValue.ToString(),out compareValue) == false))
			{
				return rc;
			}

			// Example: bit 3 gives mask 8, and status 10 (binary 1010) gives 10 & 8 = 8, so Set
			// yields true and Unset yields false. C# uses only the low five bits of an int shift
			// count, so an index of 33 tests bit 1.
			int shiftedCompareValue = 1<<compareValue;
			if(this.BitOperation == EBitClauseOperations.Set)
			{
				rc = ((statusValue & shiftedCompareValue)!= 0);
			}
			else if(this.BitOperation == EBitClauseOperations.Unset)
			{
				rc = ((statusValue & shiftedCompareValue)== 0);

			}
			// With Invalid, or any other operation value, rc keeps its false value.
			return rc;
		}
	}
	
}
#region EBitClauseOperations
namespace Obvilix.Console.MMC
{
	internal enum EBitClauseOperations
	{
		Invalid,
		Set,
		Unset
	}
}
#endregion
