using System;
using System.Globalization;
using System.Xml;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One event a product logged on a workstation: which event, when, the product's sequence
    /// number for it and any extra data as XML text.
    /// </summary>
    [Serializable]
    public class ProductEvent
    {
        /// <summary>
        /// An empty event, to be filled by FromXml.
        /// </summary>
        public ProductEvent()
        {
        }

        public ProductEvent(ProductEventId productEventId, DateTime logTime, int productSequenceNumber)
            : this(productEventId, logTime, productSequenceNumber, null)
        {
        }

        public ProductEvent(ProductEventId productEventId, DateTime logTime, string xmlData)
            : this(productEventId, logTime, 0, xmlData)
        {
        }

        public ProductEvent(ProductEventId productEventId, DateTime logTime, int productSequenceNumber, string xmlData)
        {
            ProductEventId = productEventId;
            LogTime = logTime;
            ProductSequenceNumber = productSequenceNumber;
            XmlData = xmlData;
        }

        public ProductEventId ProductEventId { get; private set; }
        public DateTime LogTime { get; private set; }
        public int ProductSequenceNumber { get; private set; }
        public string XmlData { get; private set; }

        /// <summary>
        /// Reads an event element as the agent sends it:
        /// &lt;event productId="{guid}" id="code" time="xml dateTime" psn="n"&gt;extra data&lt;/event&gt;.
        /// psn and the extra data may be left out. False, with the event unchanged, when the
        /// element is not an event or an attribute is missing or malformed.
        /// </summary>
        public bool FromXml(XmlReader reader)
        {
            try
            {
                reader.MoveToContent();
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "event")
                    return false;

                string productId = reader.GetAttribute("productId");
                string id = reader.GetAttribute("id");
                string time = reader.GetAttribute("time");
                string psn = reader.GetAttribute("psn");
                if (productId == null || id == null || time == null)
                    return false;

                ProductEventId eventId = new ProductEventId(new ProductId(new Guid(productId)), uint.Parse(id, CultureInfo.InvariantCulture));
                DateTime logTime = XmlConvert.ToDateTime(time, XmlDateTimeSerializationMode.Local);
                int sequenceNumber = psn == null ? 0 : int.Parse(psn, CultureInfo.InvariantCulture);
                string data = reader.IsEmptyElement ? null : reader.ReadInnerXml();

                ProductEventId = eventId;
                LogTime = logTime;
                ProductSequenceNumber = sequenceNumber;
                XmlData = string.IsNullOrEmpty(data) ? null : data;
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
            catch (XmlException)
            {
                return false;
            }
        }
    }
}
