using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A kind of alert a product raises: its id, owner, severity, names and the behaviour applied
    /// when an alert of it is raised.
    /// </summary>
    [Serializable]
    public class AlertModel
    {
        /// <summary>
        /// Stored by number in the alerts store; keep the numbers.
        /// </summary>
        public enum ESeverity
        {
            Low = 1,
            Medium = 2,
            High = 3
        }

        private AlertModelId m_alertModelId;
        private User m_owner;
        private ESeverity m_severity;
        private string m_shortName;
        private string m_longDescription;
        private AlertBehaviour m_alertBehaviour;

        public AlertModel(ProductId productId, int alertTypeId, User owner, ESeverity severity, string shortName, string longDescription, AlertBehaviour alertBehaviour)
        {
            m_alertModelId = new AlertModelId(productId, alertTypeId);
            m_owner = owner;
            m_severity = severity;
            m_shortName = shortName;
            m_longDescription = longDescription;
            m_alertBehaviour = alertBehaviour;
        }

        public AlertModelId AlertModelId
        {
            get { return m_alertModelId; }
        }

        public User Owner
        {
            get { return m_owner; }
        }

        public ESeverity Severity
        {
            get { return m_severity; }
            set { m_severity = value; }
        }

        public string ShortName
        {
            get { return m_shortName; }
            set { m_shortName = value; }
        }

        public string LongDescription
        {
            get { return m_longDescription; }
            set { m_longDescription = value; }
        }

        public AlertBehaviour AlertBehaviour
        {
            get { return m_alertBehaviour; }
            set { m_alertBehaviour = value; }
        }
    }
}
