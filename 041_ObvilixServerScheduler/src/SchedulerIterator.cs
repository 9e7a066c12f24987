namespace Obvilix.Server.Scheduler
{
    using System.Collections.Generic;

    /// <summary>
    /// Base of the event and action iterators: walks a copy of the list in the given order.
    /// </summary>
    internal abstract class SchedulerIterator<T> : IEnumerator<T>
    {
        private readonly List<T> m_Items;
        private int m_Index = -1;

        protected SchedulerIterator(List<T> items, System.Comparison<T> order)
        {
            m_Items = new List<T>(items);
            m_Items.Sort(order);
        }

        public T Current
        {
            get { return m_Items[m_Index]; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return ++m_Index < m_Items.Count;
        }

        public void Reset()
        {
            m_Index = -1;
        }

        public void Dispose()
        {
        }
    }
}
