using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// A rule holds a list of clauses. The GroupManagerFactory makes the rules; a workstation
    /// passes a rule when the rule's Evaluate says so. The clauses are kept in a field rather than
    /// by deriving from a list, so a rule is serialized (also over WCF) as a class with its id.
    /// </summary>
    [Serializable]
    public abstract class Rule
    {
        private List<Clause> m_Clauses = new List<Clause>();

        public abstract RuleId Id { get; }

        public int Count
        {
            get { return m_Clauses.Count; }
        }

        public void Add(Clause clause)
        {
            m_Clauses.Add(clause);
        }

        /// <summary>
        /// Adds the clauses of another rule, the clause objects themselves.
        /// </summary>
        public void AddRange(Rule rule)
        {
            m_Clauses.AddRange(rule.m_Clauses);
        }

        public bool Contains(Clause clause)
        {
            return m_Clauses.Contains(clause);
        }

        public List<Clause>.Enumerator GetEnumerator()
        {
            return m_Clauses.GetEnumerator();
        }

        public abstract bool Evaluate(WorkstationStatus status);

        /// <summary>
        /// The workstations of the input that pass the rule.
        /// </summary>
        public virtual IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            return workstationStatus.Where(status => Evaluate(status)).ToList();
        }
    }
}
