/*
 * Provides the shared base for rules whose identity is a RuleId created at construction. It also
 * holds RuleDefinition, the ordinary rule, which requires every contained clause to match a
 * workstation status. Equality and hashing both use only the id, so they stay consistent for sets
 * and dictionaries.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System.Collections.Generic;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Definition of a rule
    /// </summary>
    [Serializable]
    public abstract class RuleBase : Rule
    {
        private RuleId m_RuleId;

        public override RuleId Id
        {
            get
            {
                return m_RuleId;
            }
        }

        /// <summary>
        /// Every new rule instance gets a freshly generated RuleId.
        /// </summary>
        protected RuleBase()
        {
            m_RuleId = new RuleId();
        }

        /// <summary>
        /// Two rules compare equal when their ids match, even if their clause lists differ.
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
    }

    [Serializable]
    class RuleDefinition : RuleBase
    {
        internal RuleDefinition()
            : base()
        { }

        /// <summary>
        /// Copies the clauses of another rule into a new rule. Because this() generates a fresh id,
        /// the copy is not Equal to the source.
        /// </summary>
        internal RuleDefinition(RuleDefinition rule)
            : this()
        {
            this.AddRange(rule);
        }

        /// <summary>
        /// Combines the clauses with AND and returns false at the first failing clause. An empty
        /// rule matches every status.
        /// </summary>
        public override bool Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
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
    }
}
