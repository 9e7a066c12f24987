namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections;

    // this interface defines only most-necessary methods for sorted list (which will be changed when needed)
    public interface ISet : IList
    {
        /// <summary>
        /// Returns whether the set changed, so a duplicate returns false.
        /// </summary>
        bool Add(Object obj);
        bool AddAll(ICollection c);
        Object First();
    }

    // this interface defines only most-necessary methods for sorted set (which will be changed when needed)
    public interface ISortedSet : ISet
    {
        /// <summary>
        /// Returns the elements that are greater than or equal to limit, in sort order.
        /// </summary>
        ISortedSet TailSet(Object limit);
    }
}
