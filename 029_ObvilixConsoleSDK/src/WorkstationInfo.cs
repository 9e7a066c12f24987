/*
 * Pairs a workstation id with a display name; neither can change once the object is constructed.
 */
using System;

using Obvilix.Console.Common;


namespace Obvilix.Console.SDK
{
    [Serializable]
    public sealed class WorkstationInfo
    {
        WorkstationId m_workstationId;
        string m_DisplayName;

        public WorkstationInfo(WorkstationId id, string displayName)
        {
            m_workstationId = id;
            m_DisplayName = displayName;
        }

        /// <summary>
        /// The copy gets its own WorkstationId built from the source id, while the immutable name
        /// string is shared.
        /// </summary>
        public WorkstationInfo(WorkstationInfo src)
        {
            m_workstationId = new WorkstationId(src.m_workstationId);
            m_DisplayName = src.m_DisplayName;
        }

        public WorkstationId Id
        {
            get
            {
                return m_workstationId;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }
    }
}
