using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A raised alert: its id in the alerts store, what it is about, when it was raised and
    /// where it stands (new until acknowledged or closed).
    /// </summary>
    [Serializable]
    public class Alert
    {
        /// <summary>
        /// Stored by number in the alerts store; keep the numbers.
        /// </summary>
        public enum EStatus
        {
            New = 1,
            Acknowledged = 2,
            Closed = 3
        }

        private AlertId m_id;
        private AlertInfo m_info;
        private DateTime m_dateTime;
        private EStatus m_status;

        public Alert(AlertId id, AlertInfo info, DateTime dateTime)
        {
            m_id = id;
            m_info = info;
            m_dateTime = dateTime;
            m_status = EStatus.New;
        }

        public AlertId Id
        {
            get { return m_id; }
        }

        public AlertInfo Info
        {
            get { return m_info; }
        }

        public DateTime DateTime
        {
            get { return m_dateTime; }
        }

        public EStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }
    }
}
