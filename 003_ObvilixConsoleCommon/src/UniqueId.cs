using System;


namespace Obvilix.Console.Common
{
	/// <summary>
	/// Base of the typed ids (LockId, LdapGroupId, ...): a Guid compared by value. Two ids are
	/// equal only when they are of the same type and hold the same Guid, so an id of one kind can
	/// not stand for another. The Guid is kept in the field m_Guid, which some callers set by
	/// reflection.
	/// </summary>
	[Serializable]
	public abstract class UniqueId
	{
		private Guid m_Guid;

		/// <summary>
		/// A new id gets a new Guid.
		/// </summary>
		protected UniqueId ()
		{
			m_Guid = Guid.NewGuid ();
		}

		protected UniqueId (Guid guid)
		{
			m_Guid = guid;
		}

		/// <summary>
		/// Takes the text ToString gives (with or without braces); malformed text throws.
		/// </summary>
		protected UniqueId (string guid)
		{
			m_Guid = new Guid (guid);
		}

		protected UniqueId (UniqueId src)
		{
			m_Guid = src.m_Guid;
		}

		protected Guid Id {
			get {
				return m_Guid;
			}
		}

		public override bool Equals (object obj)
		{
			if (obj == null || obj.GetType () != GetType ())
				return false;

			return m_Guid.Equals (((UniqueId)obj).m_Guid);
		}

		public override int GetHashCode ()
		{
			return m_Guid.GetHashCode ();
		}

		public override string ToString ()
		{
			// "D": hyphenated digits without braces, the form the Guid columns hold.
			return m_Guid.ToString ("D");
		}

		public static bool operator == (UniqueId a, UniqueId b)
		{
			if (System.Object.ReferenceEquals (a, b)) {
				return true;
			}

			if ((object)a == null || (object)b == null) {
				return false;
			}

			return a.Equals (b);
		}

		public static bool operator != (UniqueId a, UniqueId b)
		{
			return !(a == b);
		}
	}
}
