/*
 * A workstation filter that stores its rules and preconditions in dictionaries keyed by rule id,
 * so adding a rule with an id already present replaces the old one. Evaluation chains the
 * preconditions, each one narrowing the set left by the one before, and then keeps any workstation
 * matched by at least one rule; a filter with no rules matches nothing. The list path and the
 * single-status path follow the same logic, and equality compares the two collections by counts
 * and membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.Common;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public abstract class WorkstationFilterBase : WorkstationFilter
    {
        protected static Tracing Tracer { get; private set; }
        /// <summary>
        /// Keyed by Rule.Id, which is also what ContainsRule and RemoveRule look up, so two rules
        /// with the same id count as one.
        /// </summary>
        protected Dictionary<RuleId, Rule> RulesList { get; private set; }
        protected Dictionary<RuleId, Rule> PreConditionsList { get; private set; }

        static WorkstationFilterBase()
        {
            Tracer = new Tracing("GroupsManager", "FilterBase");
        }

        internal WorkstationFilterBase()
        {
            RulesList = new Dictionary<RuleId, Rule>();
            PreConditionsList = new Dictionary<RuleId, Rule>();
        }

        protected WorkstationFilterBase(WorkstationFilterBase filter)
            : this()
        {
            // Entries are copied into this filter's new dictionaries, so later adds or removes on
            // either filter leave the other untouched.
            foreach (var kvp in filter.RulesList)
            {
                RulesList[kvp.Key] = kvp.Value;
            }

            foreach (var kvp in filter.PreConditionsList)
            {
                PreConditionsList[kvp.Key] = kvp.Value;
            }
        }

        public override int RuleCount
        {
            get { return RulesList.Count; }

        }

        public override int PreconditionCount
        {
            get { return PreConditionsList.Count; }
        }

        public override bool IsEmpty
        {
            // Preconditions are not counted, so a filter with only preconditions is still empty.
            get { return this.RuleCount == 0; }
        }

        public override IEnumerable<Rule> Rules
        {
            // Returns a new list, so callers can keep enumerating while they add or remove rules.
            get { return new List<Rule>(RulesList.Values); }
        }

        public override IEnumerable<Rule> Preconditions
        {
            get { return new List<Rule>(PreConditionsList.Values); }
        }

        #region Rule Operations
        public override void AddRule(Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");

            // Indexer assignment replaces any rule already stored under the same id.
            RulesList[rule.Id] = rule;
        }

        public override bool ContainsRule(Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");

            return RulesList.ContainsKey(rule.Id);
        }

        public override void UpdateRule(Rule newRule)
        {
            Tracer.Assert(RulesList.ContainsKey(newRule.Id), "Rule is not a part of this filter");

            RulesList[newRule.Id] = newRule;
        }
        
        public override bool RemoveRule(Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");

            // Returns false when no rule with this id is stored.
            return RulesList.Remove(rule.Id);
        }
        #endregion

        #region Pre-Conditions Operations
        public override void AddPrecondition(Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");

            PreConditionsList[rule.Id] = rule;
        }

        public override bool ContainsPrecondition(Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");

            return PreConditionsList.ContainsKey(rule.Id);
        }

        public override void UpdatePrecondition(Rule newRule)
        {
            Tracer.Assert(PreConditionsList.ContainsKey(newRule.Id), "Rule is not a part of the preconditions of this filter");

            PreConditionsList[newRule.Id] = newRule;
        }

        public override bool RemovePrecondition(Rule rule)
        {
            Tracer.Assert(rule != null, "rule != null");

            return PreConditionsList.Remove(rule.Id);
        }
        #endregion

        public override List<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            List<WorkstationStatus> result = new List<WorkstationStatus>();

            if (workstationStatus != null)
            {
                // ToList forces the deferred union built by EvaluateStatus; a null input gives an
                // empty list.
                result = EvaluateStatus(workstationStatus).ToList();
            }

            return result;
        }

        public override bool Evaluate(WorkstationStatus workstationStatus)
        {
            if (workstationStatus == null)
            {
                return false;
            }

            return EvaluateStatus(workstationStatus);
        }

        public override bool Equals(object obj)
        {
            // y can be any WorkstationFilter, so membership is judged by y's own ContainsRule and
            // ContainsPrecondition.
            WorkstationFilter y = obj as WorkstationFilter;

            if (y == null)
            {
                return false;
            }

            if (this.RuleCount != y.RuleCount || this.PreconditionCount != y.PreconditionCount)
            {
                return false;
            }

            // Check if each precondition is in both
            foreach (Rule r1 in this.Preconditions)
            {
                if (!y.ContainsPrecondition(r1))
                {
                    return false;
                }
            }

            // Check if each rule is in both
            foreach (Rule r1 in this.Rules)
            {
                if (!y.ContainsRule(r1))
                {
                    return false;
                }
            }

            return true;
        }

        // Called by the base to evaluate WorkstationStatus
        protected virtual IEnumerable<WorkstationStatus> EvaluateStatus(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // Prepare the result
            IEnumerable<WorkstationStatus> result = new List<WorkstationStatus>();

            // Prepare the "input" for the first rule (aka current workstation list)
            IEnumerable<WorkstationStatus> inputWorkstationStatus = workstationStatus;

            // If there are no rules, return immediately
            if (this.RuleCount == 0)
            {
                // A filter with no rules returns no workstations, even if its preconditions would
                // match some.
                return result;
            }

            foreach (Rule precondition in this.PreConditionsList.Values)
            {
                // Each precondition sees only what the previous one kept: starting from 10
                // workstations, a first precondition keeping 6 and a second keeping 4 of those
                // leaves 4 as the input to the rules.
                result = precondition.Evaluate(inputWorkstationStatus);

                inputWorkstationStatus = result;
            }

            if (this.RuleCount > 0)
            {
                result = new List<WorkstationStatus>();
                foreach (Rule rule in this.RulesList.Values)
                {
                    // Union drops workstations matched by more than one rule and is deferred, so
                    // the rules are evaluated only when the result is enumerated.
                    result = result.Union(rule.Evaluate(inputWorkstationStatus));
                }
            }

            return result;
        }

        // Called by the base to evaluate WorkstationStatus
        protected virtual bool EvaluateStatus(WorkstationStatus status)
        {
            // Starts as true, so a filter with no preconditions passes this stage.
            bool result = true;

            foreach (Rule precondition in this.PreConditionsList.Values)
            {
                // Short circuit testing
                if (!result)
                {
                    // Once a precondition has failed, the remaining ones are not evaluated.
                    break;
                }

                result = result && precondition.Evaluate(status);
            }

            // Run rule evaluations only if the preconditions had hits
            if (result)
            {
                // Every precondition has passed, so now at least one rule must match; with no
                // rules the result is false, as in the list overload.
                result = false;

                foreach (Rule rule in this.RulesList.Values)
                {
                    // Short circuit testing
                    if (result)
                    {
                        break;
                    }

                    result = result || rule.Evaluate(status);
                }
            }

            return result;
        }
    }
}
