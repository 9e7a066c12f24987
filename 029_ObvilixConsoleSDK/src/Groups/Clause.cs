using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// One test of a rule: compares a workstation's value of StatusItem with CompareValue under
    /// Operation. Subclasses made by the GroupManagerFactory decide what the test is.
    /// </summary>
    [Serializable]
    public abstract class Clause
    {
        /// <summary>
        /// The status item of clauses that read no status item (not, log event, task clauses).
        /// </summary>
        public static readonly StatusItemId NullStatusItem = new StatusItemId(new ProductId(), String.Empty, true);

        protected static Tracing Tracer { get; private set; }

        static Clause()
        {
            Tracer = new Tracing("GroupsManager", "Clause");
        }

        private StatusItemId m_StatusItem;
        private EClauseOperations m_Operation;
        private object m_CompareValue;

        protected Clause(StatusItemId statusItem, EClauseOperations operation, object compareValue)
        {
            m_StatusItem = statusItem;
            m_Operation = operation;
            m_CompareValue = compareValue;
        }

        public StatusItemId StatusItem
        {
            get { return m_StatusItem; }
        }

        public EClauseOperations Operation
        {
            get { return m_Operation; }
        }

        /// <summary>
        /// What the clause compares with; for a not clause, the clause it negates.
        /// </summary>
        public object CompareValue
        {
            get { return m_CompareValue; }
            protected set { m_CompareValue = value; }
        }

        /// <summary>
        /// True when every bit of the given operation is in this clause's operation, so
        /// GreaterThanEqualTo performs Equals and GreaterThan, and NotEquals performs neither.
        /// </summary>
        protected bool PerformOperation(EClauseOperations operation)
        {
            return (m_Operation & operation) == operation;
        }

        /// <summary>
        /// The workstation's value of this clause's status item, or null when it has none.
        /// </summary>
        protected object GetValue(WorkstationStatus status)
        {
            return GetValue(status, m_StatusItem);
        }

        protected object GetValue(WorkstationStatus status, StatusItemId statusItem)
        {
            if (status == null)
            {
                return null;
            }
            return status.GetStatusItemValue(statusItem);
        }

        public abstract bool Evaluate(WorkstationStatus status);

        /// <summary>
        /// The workstations of the input that pass the clause.
        /// </summary>
        public virtual IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            return workstationStatus.Where(status => Evaluate(status)).ToList();
        }
    }
}
