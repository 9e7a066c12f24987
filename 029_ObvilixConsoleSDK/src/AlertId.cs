using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies one raised alert by its row number in the alerts store.
    /// </summary>
    [Serializable]
    public sealed class AlertId
    {
        private long m_Value;

        public AlertId(long value)
        {
            m_Value = value;
        }

        public long Value
        {
            get { return m_Value; }
        }

        public override bool Equals(object obj)
        {
            AlertId other = obj as AlertId;
            return (object)other != null && other.m_Value == m_Value;
        }

        public override int GetHashCode()
        {
            return m_Value.GetHashCode();
        }

        public static bool operator ==(AlertId a, AlertId b)
        {
            if (object.ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(AlertId a, AlertId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return m_Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
