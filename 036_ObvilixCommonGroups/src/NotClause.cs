/*
 * Inverts another clause, stored as the compare value, for single-status evaluation.
 */
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System;

namespace Obvilix.Common.Groups
{
    [Serializable]
    public class NotClause : Clause
    {
        private Clause Input
        {
            get { return (Clause)this.CompareValue; }
        }

        internal NotClause(Clause input)
            : base(Clause.NullStatusItem, EClauseOperations.None, input)
        {
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            // The wrapped clause decides, and its answer is negated.
            return !this.Input.Evaluate(status);
        }
    }
}
