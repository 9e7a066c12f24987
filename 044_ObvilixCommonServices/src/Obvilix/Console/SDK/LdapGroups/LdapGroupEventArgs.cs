/*
 * Carries the group that an LDAP group event concerns, along with a bitmask of what happened. Each
 * Is property reads one event kind from that mask.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.LdapGroups
{
	[Serializable]
	public class LdapGroupEventArgs : EventArgs
	{
		public ELdapGroupsEvents EventMask { get; private set; }
		public bool IsAddedEvent { get { return HasFlag(ELdapGroupsEvents.Added); } }
		public bool IsDeletedEvent { get { return HasFlag(ELdapGroupsEvents.Deleted); } }
		public bool IsChangedEvent { get { return HasFlag(ELdapGroupsEvents.Updated); } }
		public bool IsRefreshedEvent { get { return HasFlag(ELdapGroupsEvents.Refreshed); } }
        public bool IsLockedEvent { get { return HasFlag(ELdapGroupsEvents.Locked); } }
        public bool IsUnlockedEvent { get { return HasFlag(ELdapGroupsEvents.Unlocked); } }
		public LdapGroupId AffectedGroup { get; private set; }

		public LdapGroupEventArgs(LdapGroupId group, ELdapGroupsEvents mask)
		{
			AffectedGroup = group;
			EventMask = mask;
		}

		/// <summary>
		/// The test (EventMask &amp; flag) == flag needs every bit of flag set, so a flag whose
		/// value is 0 reads true for any mask.
		/// </summary>
		private bool HasFlag(ELdapGroupsEvents flag)
		{
			return (EventMask & flag) == flag;
		}
	}
}
