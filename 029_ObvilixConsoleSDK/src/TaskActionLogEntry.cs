using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One entry of a task's activity log for a workstation: a code, the time it was logged, the
    /// failure message when the action failed, and any data the action reported under names.
    /// An entry with no failure message is a success.
    /// </summary>
    [Serializable]
    public class TaskActionLogEntry : TaskActionResult, IActionDataMap
    {
        private int m_resultCode;
        private string m_failureMessage;
        private DateTime m_time;
        private ActionDataValues m_data;

        public TaskActionLogEntry(int resultCode)
            : this(resultCode, null)
        {
        }

        public TaskActionLogEntry(int resultCode, string failureMessage)
        {
            m_resultCode = resultCode;
            m_failureMessage = failureMessage;
            m_time = DateTime.Now;
            m_data = new ActionDataValues();
        }

        public TaskActionLogEntry(TaskActionLogEntry src)
            : base(src)
        {
            m_resultCode = src.m_resultCode;
            m_failureMessage = src.m_failureMessage;
            m_time = src.m_time;
            m_data = new ActionDataValues(src.m_data);
        }

        public override int ResultCode
        {
            get { return m_resultCode; }
        }

        public override bool Succeeded
        {
            get { return m_failureMessage == null; }
        }

        public override string FailureMessage
        {
            get { return m_failureMessage; }
        }

        public DateTime Time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public override TaskActionResult Clone()
        {
            return new TaskActionLogEntry(this);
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
