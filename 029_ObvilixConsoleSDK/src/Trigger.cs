using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One rule of a task schedule. A schedule asks each enabled trigger for its next run time
    /// and runs the task at the soonest.
    /// </summary>
    [Serializable]
    public abstract class Trigger
    {
        private bool m_enabled = true;

        /// <summary>
        /// A disabled trigger stays in the schedule but is skipped when the next run is sought.
        /// </summary>
        public bool Enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        /// <summary>
        /// True when the trigger fires more than once.
        /// </summary>
        public abstract bool Recurrent { get; }

        /// <summary>
        /// The shortest time between two firings; TimeSpan.MaxValue when the trigger does not
        /// recur.
        /// </summary>
        public abstract TimeSpan MinimumRecurrenceInterval { get; }

        /// <summary>
        /// The next time the trigger fires from now on. False, with DateTime.MaxValue, when it
        /// will not fire again.
        /// </summary>
        public abstract bool GetNextRunTime(out DateTime dateTime);

        public override bool Equals(object obj)
        {
            Trigger other = obj as Trigger;
            return other != null && other.GetType() == GetType() && other.m_enabled == m_enabled;
        }

        public override int GetHashCode()
        {
            return m_enabled ? 1 : 0;
        }
    }
}
