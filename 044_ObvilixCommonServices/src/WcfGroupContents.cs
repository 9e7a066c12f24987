/*
 * Group contents sent over WCF carry only the workstations whose reason is not None, held in a
 * serialized dictionary, while the full workstation list stays local. Both constructors copy the
 * workstation list and keep a reason for each listed workstation that has one, taken either from a
 * supplied dictionary or from a filter. After deserialization the list is rebuilt lazily from the
 * dictionary keys. GetMatchReason answers None for any workstation not stored.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Services
{
    /// <summary>
    /// Wraps a <see cref="T:GroupContents" />, with the addition that all the data is serializable by WCF.  It also implements
    /// <see cref="T:IGroupContents" /> so that callers of <see cref="T:IGroupService" /> don't need to know which methods return
    /// the WCF-serializable version.
    /// </summary>
    [DataContract(Namespace="Obvilix.Services.Data", Name="WcfGroupContents")]
    public class WcfGroupContents : GroupContents
    {
		[DataMember]
		Dictionary<WorkstationId, FilterMatchReason> m_MatchReasons;
        List<WorkstationId> m_Workstations;

        public WcfGroupContents(IEnumerable<WorkstationId> workstations, Dictionary<WorkstationId, FilterMatchReason> matchReasons)
        {
            m_Workstations = new List<WorkstationId>(workstations);
            m_MatchReasons = new Dictionary<WorkstationId,FilterMatchReason>();
            foreach (WorkstationId workstation in m_Workstations)
            {
                FilterMatchReason reason;
                // Reasons for workstations outside the list are ignored, and a workstation with no
                // entry or with None gets no entry.
                if (matchReasons.TryGetValue(workstation, out reason) && (reason != FilterMatchReason.None))
                {
                    m_MatchReasons[workstation] = reason;
                }
            }
        }

        public WcfGroupContents(IEnumerable<WorkstationId> workstations, WorkstationFilter filter)
        {
            m_Workstations = new List<WorkstationId>(workstations);
            m_MatchReasons = new Dictionary<WorkstationId, FilterMatchReason>();
            foreach (WorkstationId workstation in m_Workstations)
            {
                FilterMatchReason reason = filter.GetMatchReason(workstation);
                if (reason != FilterMatchReason.None)
                {
                    m_MatchReasons[workstation] = reason;
                }
            }
        }

        public Dictionary<WorkstationId, FilterMatchReason> MatchReasons
        {
            get { return m_MatchReasons; }
        }

        public override List<WorkstationId> Workstations
        {
            get
            {
                // m_Workstations is not a data member, so it is null after deserialization and is
                // rebuilt from the reason keys; workstations that had no reason are then missing.
                // The list returned is the object's own, so changes to it persist.
                if (m_Workstations == null)
                {
                    m_Workstations = new List<WorkstationId>(m_MatchReasons.Keys);
                }
                return m_Workstations;
            }
        }


        public override FilterMatchReason GetMatchReason(WorkstationId workstation)
        {
            FilterMatchReason reason;
            if (!m_MatchReasons.TryGetValue(workstation, out reason))
            {
                reason = FilterMatchReason.None;
            }
            return reason;
        }

    }
}
