using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies an alert model: the product that raises it and that product's own alert type
    /// number. Both must match for two ids to be equal.
    /// </summary>
    [Serializable]
    public sealed class AlertModelId
    {
        static private char g_normalizeSeparatorChar = ':';
        private ProductId m_productId;
        private int m_alertTypeId;

        public AlertModelId(ProductId productId, int alertTypeId)
        {
            m_productId = productId;
            m_alertTypeId = alertTypeId;
        }

        public ProductId ProductId
        {
            get { return m_productId; }
        }

        public int AlertTypeId
        {
            get { return m_alertTypeId; }
        }

        public override bool Equals(object obj)
        {
            AlertModelId other = obj as AlertModelId;
            if ((object)other == null)
                return false;
            return m_alertTypeId == other.m_alertTypeId && object.Equals(m_productId, other.m_productId);
        }

        public override int GetHashCode()
        {
            return (m_productId == null ? 0 : m_productId.GetHashCode()) ^ m_alertTypeId;
        }

        public static bool operator ==(AlertModelId a, AlertModelId b)
        {
            if (object.ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(AlertModelId a, AlertModelId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Normalized, the product is written before the type number ("{product}:7"); otherwise
        /// only the type number.
        /// </summary>
        public string ToString(bool bNormalized)
        {
            if (bNormalized)
                return m_productId + g_normalizeSeparatorChar.ToString() + m_alertTypeId;
            return m_alertTypeId.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
