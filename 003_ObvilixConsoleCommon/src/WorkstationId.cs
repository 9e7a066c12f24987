using System;

namespace Obvilix.Console.Common
{
	[Serializable]
	public sealed class WorkstationId :
	IComparable<WorkstationId>
	{
		private Guid m_wksGuid;

		public WorkstationId ()
		{
			m_wksGuid = System.Guid.NewGuid ();
		}

		public WorkstationId (Guid guidToUse)
		{
			m_wksGuid = guidToUse;
		}

		public WorkstationId (string guidString)
		{
			m_wksGuid = new Guid (guidString);
		}

		public WorkstationId (WorkstationId src)
		{
			m_wksGuid = src.m_wksGuid;
		}


		public Guid guid {
			get {
				return m_wksGuid;
			}
		}

		public override bool Equals (object obj)
		{
			if (obj == null)
				return false;

			return m_wksGuid.Equals (((WorkstationId)obj).m_wksGuid);
		}

		public int CompareTo (WorkstationId other)
		{
			return m_wksGuid.CompareTo (other.m_wksGuid);
		}

		public static bool operator == (WorkstationId a, WorkstationId b)
		{
			// If both are null, or both are same instance, return true.
			if (System.Object.ReferenceEquals (a, b)) {
				return true;
			}

			// If one is null, but not both, return false.
			if ((object)a == null || (object)b == null) {
				return false;
			}

			return a.Equals (b);
		}

		public static bool operator != (WorkstationId a, WorkstationId b)
		{
			return !(a == b);
		}

		public override int GetHashCode ()
		{
			// Try to break the Guid up into 32 bits
			// and xor them together.
			byte[] bytes = m_wksGuid.ToByteArray ();
			int b0 = BitConverter.ToInt32 (bytes, 0);
			int b1 = BitConverter.ToInt32 (bytes, 4);
			int b2 = BitConverter.ToInt32 (bytes, 8);
			int b3 = BitConverter.ToInt32 (bytes, 12);
			// Equal Guids give equal bytes and so equal hashes, as Equals requires; XOR of the
			// four words lets all 128 bits count.
			return b0 ^ b1 ^ b2 ^ b3;
		}

		public override string ToString ()
		{
			// "D" gives 32 hex digits in hyphenated 8-4-4-4-12 groups, without braces.
			return m_wksGuid.ToString ("D");
		}
	}
}
