/*
 * Holds an ordered list of event filter clauses plus a numeric identifier, and defines equality by
 * comparing those clause lists position by position. The constructor that takes clauses sorts them
 * by ActionEventId first, and Equals later walks the lists in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;


namespace Obvilix.Console.DataStore
{
    [Serializable]
    public class BasicEventFilter : EventFilter
    {
        /// <summary>
        /// Gives identifier 0 and an empty clause list, so any two filters made this way compare
        /// equal.
        /// </summary>
        public BasicEventFilter()
        {
            FilterId = 0;
            EventFilterClauseList = new List<EventFilterClause>();
        }

        public BasicEventFilter(int filterId, List<EventFilterClause> eventFilterClauseList)
        {
            FilterId = filterId;
            // A null argument becomes an empty list; otherwise the caller's own list object is
            // kept and sorted in place, not copied.
            EventFilterClauseList = (eventFilterClauseList == null) ? new List<EventFilterClause>() : eventFilterClauseList;
            EventFilterClauseList.Sort(delegate(EventFilterClause e1, EventFilterClause e2)
                        {
                            return e1.ActionEventId.CompareTo(e2.ActionEventId);
                        });
        }

        internal int FilterId { get; private set; }

        public List<EventFilterClause> EventFilterClauseList { get; private set; }

        /// <summary>
        /// FilterId plays no part, so two filters with different ids but matching clause lists are
        /// equal. Lists of different length are unequal, and a null list equals only another null
        /// list.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            BasicEventFilter filter = obj as BasicEventFilter;
            if (filter == null)
            {
                return false;
            }
            bool retVal = true;
            if (EventFilterClauseList != null && filter.EventFilterClauseList != null)
            {
                if (EventFilterClauseList.Count == filter.EventFilterClauseList.Count)
                {
                    for (int i = 0; i < EventFilterClauseList.Count; i++)
                    {
                        if (!EventFilterClauseList[i].Equals(filter.EventFilterClauseList[i]))
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            else if (EventFilterClauseList == null && filter.EventFilterClauseList == null)
            {
                retVal = true;
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
