using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// The filter of a group: preconditions that every member must pass, and rules of which a
    /// member must pass one. The GroupManagerFactory makes the filters.
    /// </summary>
    [Serializable]
    public abstract class WorkstationFilter
    {
        public abstract int RuleCount { get; }
        public abstract int PreconditionCount { get; }
        public abstract int WorkstationCount { get; }
        public abstract bool IsEmpty { get; }
        public abstract IEnumerable<Rule> Rules { get; }
        public abstract IEnumerable<Rule> Preconditions { get; }

        public abstract void AddRule(Rule rule);
        public abstract bool ContainsRule(Rule rule);
        public abstract void UpdateRule(Rule newRule);
        public abstract bool RemoveRule(Rule rule);

        public abstract void AddPrecondition(Rule rule);
        public abstract bool ContainsPrecondition(Rule rule);
        public abstract void UpdatePrecondition(Rule newRule);
        public abstract bool RemovePrecondition(Rule rule);

        public abstract void AddWorkstations(IEnumerable<WorkstationId> workstations);

        public abstract List<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus);
        public abstract bool Evaluate(WorkstationStatus workstationStatus);

        /// <summary>
        /// Why the workstation belongs to the group: listed statically, matched by a rule, or both.
        /// </summary>
        public abstract FilterMatchReason GetMatchReason(WorkstationId workstation);
    }
}
