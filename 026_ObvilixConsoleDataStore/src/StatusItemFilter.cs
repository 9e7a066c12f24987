using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Filters out the status items, 
    /// Can be used to obtain the collection of status items
    /// that are only computed conditionally, or those that are always persisted
    /// </summary>
    public class StatusItemFilter
    {
        /// <summary>
        /// Returns a deferred query. It is evaluated on each enumeration, so later changes to the
        /// source show up; null input throws at call time.
        /// </summary>
        public IEnumerable<StatusItemInfo> GetComputedItems( IEnumerable<StatusItemInfo> items )
        {
            if( null == items )
            {
                throw new ArgumentNullException( "items" );
            }

            var computedItems = from item in items
                                where ((item.Options & StatusItemOptions.Computed) == StatusItemOptions.Computed)
                                select item;

            return computedItems;
        }

        public IEnumerable<StatusItemInfo> GetPersistedItems( IEnumerable<StatusItemInfo> items )
        {
            if( null == items )
            {
                throw new ArgumentNullException( "items" );
            }

            // An item counts as persisted only when none of the IsComputed bits are set, while
            // GetComputedItems requires all of them.
            var persistedItems = from item in items
                                 where ((item.Options & StatusItemOptions.Computed) == StatusItemOptions.None)
                                 select item;

            return persistedItems;
        }
    }
}
