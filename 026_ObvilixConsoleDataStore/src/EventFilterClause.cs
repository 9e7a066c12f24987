/*
 * Holds one condition of an event filter, made of a product, an action event id and a set of
 * workstations, and defines equality over those three. The constructor sorts the workstation list
 * so that Equals can compare two lists position by position. The clause id plays no part in
 * equality, so a clause with id 0 equals one with the same content and any other id.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common;
using System.Linq;


namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// This class is a part of BasicEventFilter.
    /// One BasicEventFilter instance is a list of EventFilterClauses.
    /// Each EventFilterClause containts ProductId, EventId, and list of WksIds.
    /// </summary>
    public class EventFilterClause
    {
        public int FilterClauseId { get; private set; }
        public ProductId ProductId { get; set; }
        public int ActionEventId { get; set; }
        public List<WorkstationId> FilteredWorkstations { get; set; }



        /// <summary>
        /// Orders workstations by WorkstationId.CompareTo; each read of this property creates a new
        /// delegate.
        /// </summary>
        private static Comparison<WorkstationId> Comparer =>
            ( w1, w2 ) => w1.CompareTo( w2 );


        public EventFilterClause(int filterClauseId, ProductId productId, int actionEventId,
            List<WorkstationId> filteredWorkstationsList)
        {
            FilterClauseId = filterClauseId;
            ProductId = productId;
            ActionEventId = actionEventId;
            // A null list becomes an empty one. A non-null list is kept by reference and sorted in
            // place, so the caller's list is reordered too.
            FilteredWorkstations = filteredWorkstationsList ??
                new List<WorkstationId>();
            FilteredWorkstations.Sort( Comparer );
        }

        /// <summary>
        /// ProductId and ActionEventId keep their default values and FilterClauseId stays 0.
        /// </summary>
        public EventFilterClause()
        {
            FilteredWorkstations = new List<WorkstationId>();
        }

        public override bool Equals( object obj )
        {
            if(obj == null)
                return false;

            var eventClause = obj as EventFilterClause;
            if(eventClause == null)
                return false;
            // Example: clauses for the same product and event with workstations [B, A] and [A, B]
            // are equal, because both were sorted to [A, B] when built. A list assigned later
            // through the setter is compared in the order it was given.
            var areEqual = ActionEventId == eventClause.ActionEventId && ProductId.Equals( eventClause.ProductId );

            if(areEqual)
            {
                if(FilteredWorkstations != null && eventClause.FilteredWorkstations != null)
                {
                    if(FilteredWorkstations.Count == eventClause.FilteredWorkstations.Count)
                    {
                        for(int i = 0; i < FilteredWorkstations.Count; i++)
                        {
                            if(FilteredWorkstations[i].Equals( eventClause.FilteredWorkstations[i] ) == false)
                            {
                                areEqual = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        areEqual = false;
                    }
                }
                else
                {
                    // Reached only when at least one list is null, which only the setter can
                    // cause.
                    if(FilteredWorkstations == null && eventClause.FilteredWorkstations == null)
                    {
                        areEqual = true;
                    }
                    else
                    {
                        areEqual = false;                        
                    }
                }

            }

            return areEqual;
        }
    }
}
