using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Task parameters kept as named values (the form the server stores them in), with the
    /// display details shown for the task.
    /// </summary>
    [Serializable]
    public class TaskActionData : TaskActionParams, IActionDataMap
    {
        private ActionDataValues m_data;
        private Dictionary<string, object> m_details;

        public TaskActionData(ActionId actionId)
            : base(actionId)
        {
            m_data = new ActionDataValues();
            m_details = new Dictionary<string, object>();
        }

        public TaskActionData(TaskActionData src)
            : base(src)
        {
            m_data = new ActionDataValues(src.m_data);
            m_details = new Dictionary<string, object>(src.m_details);
        }

        /// <summary>
        /// Details shown with the task, by display name.
        /// </summary>
        public IDictionary<string, object> Details
        {
            get { return m_details; }
        }

        public override TaskActionParams Clone()
        {
            return new TaskActionData(this);
        }

        #region IActionDataMap

        public object this[string key]
        {
            get { return m_data[key]; }
            set { m_data[key] = value; }
        }

        public T Get<T>(string key)
        {
            return m_data.Get<T>(key);
        }

        public void Set<T>(string key, T value)
        {
            m_data.Set(key, value);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            return m_data.TryGetValue(key, out value);
        }

        IEnumerator<KeyValuePair<string, object>> IEnumerable<KeyValuePair<string, object>>.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, object>>)m_data).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)m_data).GetEnumerator();
        }

        #endregion
    }
}
