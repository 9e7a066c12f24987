/*
 * Defines the public rule type that the factory returns. A rule matches a workstation status only
 * when every one of its clauses matches. Identity is held entirely in a RuleId: a new one is
 * generated at construction, and SetRuleId can overwrite it.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Definition of a rule
    /// </summary>
    [Serializable]
    class PublicRuleBase : PublicRule
    {
        /// <summary>
        /// This id is the rule's only identity. Equals and GetHashCode use nothing else.
        /// </summary>
        private RuleId m_RuleId;
        public override RuleId Id
        {
            get
            {
                return m_RuleId;
            }
        }

        internal PublicRuleBase()
        {
            m_RuleId = new RuleId();
        }

        /// <summary>
        /// Treats any Rule with the same Id as equal, whatever clauses either one holds.
        /// </summary>
        public override Boolean Equals(Object obj)
        {
            var rule = obj as Rule;
            if (rule == null)
            {
                return false;
            }
            return m_RuleId.Equals(rule.Id);
        }

        public override Int32 GetHashCode()
        {
            return m_RuleId.GetHashCode();
        }

        /// <summary>
        /// Stops at the first clause that fails. A rule with no clauses evaluates to true.
        /// </summary>
        public override Boolean Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
        {
            foreach (Clause clause in this)
            {
                if (!clause.Evaluate(status))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Lets code in this assembly give the rule an existing id. Since Equals and GetHashCode
        /// depend on the id, the id should not change while the rule sits in a hashed collection.
        /// </summary>
        internal override void SetRuleId(RuleId id)
        {
            m_RuleId = id;
        }
    }
}
