/*
 * Matches workstations by membership in an explicit set, with no comparison against status values.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Common.Groups
{
    public class DiscoveredWorkstationsClause : Clause
    {
        public HashSet<WorkstationId> Workstations
        {
            get { return (HashSet<WorkstationId>)this.CompareValue; }
        }

        /// <summary>
        /// Starts with an empty set, which the Workstations property exposes for callers to fill;
        /// until then both Evaluate overloads match nothing.
        /// </summary>
        public DiscoveredWorkstationsClause() :
            base(Clause.NullStatusItem, EClauseOperations.None, new HashSet<WorkstationId>())
        {
            
        }

        public override IEnumerable<WorkstationStatus> Evaluate(IEnumerable<WorkstationStatus> workstationStatus)
        {
            // The query is lazy: the set is consulted only when the result is enumerated, so later
            // additions count.
            return workstationStatus.Where(status => Workstations.Contains(status.WorkstationId));
        }

        public override bool Evaluate(WorkstationStatus status)
        {
            return Workstations.Contains(status.WorkstationId);
        }
    }
}
