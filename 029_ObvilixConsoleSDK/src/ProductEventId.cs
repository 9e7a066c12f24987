using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a kind of product event: the product that logs it and the product's event code.
    /// </summary>
    [Serializable]
    public sealed class ProductEventId
    {
        private ProductId m_productId;
        private uint m_eventId;

        public ProductEventId(ProductId productId, uint eventId)
        {
            m_productId = productId;
            m_eventId = eventId;
        }

        public ProductEventId(ProductId productId, int eventCode)
            : this(productId, unchecked((uint)eventCode))
        {
        }

        public ProductId ProductId
        {
            get { return m_productId; }
        }

        public uint EventId
        {
            get { return m_eventId; }
        }

        /// <summary>
        /// EventId as the int the event tables store.
        /// </summary>
        public int EventCode
        {
            get { return unchecked((int)m_eventId); }
        }

        public override bool Equals(object obj)
        {
            ProductEventId other = obj as ProductEventId;
            if ((object)other == null)
                return false;
            return m_eventId == other.m_eventId && object.Equals(m_productId, other.m_productId);
        }

        public override int GetHashCode()
        {
            return (m_productId == null ? 0 : m_productId.GetHashCode()) ^ (int)m_eventId;
        }

        public static bool operator ==(ProductEventId a, ProductEventId b)
        {
            if (object.ReferenceEquals(a, b))
                return true;
            if ((object)a == null || (object)b == null)
                return false;
            return a.Equals(b);
        }

        public static bool operator !=(ProductEventId a, ProductEventId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return m_productId + ":" + m_eventId;
        }
    }
}
