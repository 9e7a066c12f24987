namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections;

    /// <summary>
    /// A list kept in the order of its comparer, holding each element once (ISortedSet).
    /// </summary>
    [Serializable]
    public class TreeSet : ArrayList, ISortedSet
    {
        private readonly IComparer m_Comparer;

        public TreeSet(IComparer comparer)
        {
            m_Comparer = comparer;
        }

        /// <summary>
        /// Inserts obj at its place in the order; returns false when an equal element is held.
        /// </summary>
        public new bool Add(Object obj)
        {
            int index = BinarySearch(obj, m_Comparer);
            if (index >= 0)
            {
                return false;
            }
            Insert(~index, obj);
            return true;
        }

        int IList.Add(Object obj)
        {
            return Add(obj) ? IndexOf(obj) : -1;
        }

        public bool AddAll(ICollection c)
        {
            bool changed = false;
            foreach (Object obj in c)
            {
                changed |= Add(obj);
            }
            return changed;
        }

        public Object First()
        {
            return Count > 0 ? this[0] : null;
        }

        public ISortedSet TailSet(Object limit)
        {
            TreeSet tail = new TreeSet(m_Comparer);
            foreach (Object obj in this)
            {
                if (m_Comparer.Compare(obj, limit) >= 0)
                {
                    tail.Add(obj);
                }
            }
            return tail;
        }
    }
}
