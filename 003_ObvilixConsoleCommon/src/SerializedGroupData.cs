/*
 * Forms a tree of named groups, where each group holds child groups and workstation entries. Both
 * lists are public fields and can also be replaced through the Groups and Workstations setters.
 * m_syncObj is locked only by Empty and by subclass methods such as ResetLists. AddGroup and
 * AddWorkstation do not take the lock.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// This class represents a serialized group of machines that belong to another group(topo leaves)
    /// </summary>
    [System.Serializable()]
    public class SerializedGroupData : System.IComparable
    {
        #region Construction/Destruction
        public SerializedGroupData(String sDisplay, String sName)
        {
            m_sGroupName = sName;
            m_sDisplayName = sDisplay;

        }

        /// <summary>
        /// Only the group name is cleared here, so the display name keeps its "UNINITIALIZED
        /// (Error)" default until it is set.
        /// </summary>
        public SerializedGroupData()
        {
            m_sGroupName = "";
        }
        #endregion

        #region Member functions
        /// <summary>
        /// Virtual so that subclasses can filter. LdapSerializedGroupData drops groups when its
        /// container is itself an LDAP group.
        /// </summary>
        public virtual void AddGroup(SerializedGroupData group)
        {
            m_GroupsList.Add(group);
        }

        public void AddWorkstation(SerializedWorkstationData wks)
        {
            m_WorkstationsList.Add(wks);
        }
        #endregion
        #region Member variables
        protected object m_syncObj = new object();
        public String m_sGroupName;
        public String m_sDisplayName = "UNINITIALIZED (Error)";
        public List<SerializedWorkstationData> m_WorkstationsList = new List<SerializedWorkstationData>();
        public List<SerializedGroupData> m_GroupsList = new List<SerializedGroupData>();
        #endregion
        #region Getters and Setters
        public String DisplayName
        {
            get { return m_sDisplayName; }
            set { m_sDisplayName = value; }
        }
        #endregion
        #region Implementation of IComparable
        /// <summary>
        /// Orders groups by display name using the culture-sensitive string.CompareTo. The argument
        /// is cast without a check, and this group's display name must not be null.
        /// </summary>
        public int CompareTo(object other)
        {
            SerializedGroupData otherGroup = (SerializedGroupData)other;
            return this.m_sDisplayName.CompareTo(otherGroup.m_sDisplayName);
        }
        #endregion

        public List<SerializedGroupData> Groups
        {
            get { return m_GroupsList; }
            set { m_GroupsList = value; }
        }
        public List<SerializedWorkstationData> Workstations
        {
            get { return m_WorkstationsList; }
            set { m_WorkstationsList = value; }
        }

        /// <summary>
        /// Clears both lists and the group name but keeps the display name.
        /// </summary>
        public void Empty()
        {
            lock (m_syncObj)
            {
                this.m_GroupsList.Clear();
                this.m_WorkstationsList.Clear();
                this.m_sGroupName = "";
            }
        }

    }
}
