using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Identifies a workstation group. A stored group is named by a Guid; a discovered group
    /// (network or LDAP) is named by its path, such as "Network/Name", and isGuid is false.
    /// Two ids are equal when both are Guids and the Guids match, or both are paths and the
    /// paths match.
    /// </summary>
    [Serializable]
    public sealed class GroupId : IComparable<GroupId>
    {
        private Guid m_Guid;
        private string m_Name;

        /// <summary>
        /// A new stored group with a fresh Guid.
        /// </summary>
        public GroupId()
            : this(Guid.NewGuid())
        {
        }

        public GroupId(Guid guid)
        {
            m_Guid = guid;
            m_Name = null;
        }

        /// <summary>
        /// With isGuid the text is parsed as a Guid (FormatException if it is not one);
        /// otherwise it is kept as the group's path.
        /// </summary>
        public GroupId(string id, bool isGuid)
        {
            if (isGuid)
            {
                m_Guid = new Guid(id);
                m_Name = null;
            }
            else
            {
                if (id == null)
                    throw new ArgumentNullException("id");
                m_Guid = Guid.Empty;
                m_Name = id;
            }
        }

        public bool isGuid
        {
            get { return m_Name == null; }
        }

        public override bool Equals(object obj)
        {
            GroupId other = obj as GroupId;
            if ((object)other == null)
                return false;
            if (isGuid != other.isGuid)
                return false;
            return isGuid ? m_Guid.Equals(other.m_Guid) : string.Equals(m_Name, other.m_Name, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return isGuid ? m_Guid.GetHashCode() : m_Name.GetHashCode();
        }

        /// <summary>
        /// 0 exactly when the ids are equal; Guid ids order before paths.
        /// </summary>
        public int CompareTo(GroupId other)
        {
            if ((object)other == null)
                return 1;
            if (isGuid != other.isGuid)
                return isGuid ? -1 : 1;
            return isGuid ? m_Guid.CompareTo(other.m_Guid) : string.CompareOrdinal(m_Name, other.m_Name);
        }

        public static bool operator ==(GroupId a, GroupId b)
        {
            if (object.ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(GroupId a, GroupId b)
        {
            return !(a == b);
        }

        /// <summary>
        /// The Guid in its braced form, or the path; new GroupId(s, isGuid) reads either back.
        /// </summary>
        public override string ToString()
        {
            return isGuid ? m_Guid.ToString("B") : m_Name;
        }
    }
}
