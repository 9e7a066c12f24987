using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// The filter groups are made of: its rules, and a fixed list of workstations held in a
    /// StaticRule among them. Evaluation remembers why each workstation matched, statically
    /// (listed) and/or dynamically (by another rule).
    /// </summary>
    [Serializable]
    public class WorkstationListFilter : WorkstationFilterBase
    {
        [NonSerialized]
        private Dictionary<WorkstationId, FilterMatchReason> m_MatchReasons;

        public WorkstationListFilter()
        {
        }

        private StaticRule StaticRule
        {
            get { return RulesList.Values.OfType<StaticRule>().FirstOrDefault(); }
        }

        private Dictionary<WorkstationId, FilterMatchReason> MatchReasons
        {
            get
            {
                if (m_MatchReasons == null)
                {
                    m_MatchReasons = new Dictionary<WorkstationId, FilterMatchReason>();
                }
                return m_MatchReasons;
            }
        }

        public override int WorkstationCount
        {
            get
            {
                StaticRule rule = StaticRule;
                return rule == null ? 0 : rule.WorkstationCount;
            }
        }

        /// <summary>
        /// Adds the workstations to the filter's fixed list.
        /// </summary>
        public override void AddWorkstations(IEnumerable<WorkstationId> workstations)
        {
            StaticRule rule = StaticRule;
            if (rule == null)
            {
                rule = new StaticRule();
                AddRule(rule);
            }
            rule.AddWorkstations(workstations);
        }

        /// <summary>
        /// Why the workstation matched at the last evaluation; a listed workstation not evaluated
        /// yet matches statically.
        /// </summary>
        public override FilterMatchReason GetMatchReason(WorkstationId workstation)
        {
            lock (MatchReasons)
            {
                FilterMatchReason reason;
                if (MatchReasons.TryGetValue(workstation, out reason))
                {
                    return reason;
                }
            }
            StaticRule rule = StaticRule;
            return rule != null && rule.Contains(workstation) ? FilterMatchReason.MatchesStatically : FilterMatchReason.None;
        }

        protected override IEnumerable<WorkstationStatus> EvaluateStatus(IEnumerable<WorkstationStatus> workstationStatus)
        {
            List<WorkstationStatus> matching = base.EvaluateStatus(workstationStatus).ToList();
            foreach (WorkstationStatus status in workstationStatus)
            {
                Remember(status, matching.Contains(status));
            }
            return matching;
        }

        protected override bool EvaluateStatus(WorkstationStatus status)
        {
            bool matches = base.EvaluateStatus(status);
            Remember(status, matches);
            return matches;
        }

        private void Remember(WorkstationStatus status, bool matches)
        {
            FilterMatchReason reason = FilterMatchReason.None;
            if (matches)
            {
                foreach (Rule rule in RulesList.Values)
                {
                    if (rule.Evaluate(status))
                    {
                        reason |= rule is StaticRule ? FilterMatchReason.MatchesStatically : FilterMatchReason.MatchesDynamically;
                    }
                }
            }
            lock (MatchReasons)
            {
                MatchReasons[status.WorkstationId] = reason;
            }
        }
    }
}
