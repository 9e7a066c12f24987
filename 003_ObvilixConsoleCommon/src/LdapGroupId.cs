using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Uniquely identifies an LDAP group.
    /// </summary>
    [Serializable()]
    public sealed class LdapGroupId : UniqueId
    {
        /// <summary>
        /// Adds no members; the separate type keeps group IDs apart from other UniqueId kinds.
        /// </summary>
        public LdapGroupId()
        {
        }

        public LdapGroupId(string guid) : base(guid)
        {
        }
    }
}
