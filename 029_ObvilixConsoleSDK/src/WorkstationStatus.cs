/*
 * Holds one workstation's status items twice: as a list in arrival order, and as a dictionary by
 * StatusItemId that the indexer reads. The list constructor keeps the first item for each id,
 * removes later ones and traces each duplicated id once. GetStatusItemsByProduct groups the list
 * by product, and ToXml writes those groups as an XML string. The two collections are filled
 * together only in the constructors; StatusItems and RemoveNullValues change the list alone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Obvilix.Console.Common;


namespace Obvilix.Console.SDK
{
    [Serializable]
    public class WorkstationStatus
    {
        static private Tracing Tracer = new Tracing("CoreConsole", "SDK");

        WorkstationId m_workstationId;
        List<StatusItem> m_wksStatusItems;
        Dictionary<StatusItemId, StatusItem> m_wksStatusItemsDict;

        public WorkstationId WorkstationId
        {
            get
            {
                return m_workstationId;
            }
        }

        /// <summary>
        /// Returns the live list; items added or removed through it do not reach the dictionary
        /// that the indexer reads.
        /// </summary>
        public List<StatusItem> StatusItems
        {
            get
            {
                return m_wksStatusItems;
            }
        }

        public WorkstationStatus(WorkstationId workstationId)
        {
            m_workstationId = workstationId;
            m_wksStatusItems = new List<StatusItem>();
            m_wksStatusItemsDict = new Dictionary<StatusItemId, StatusItem>();
        }

        /// <summary>
        /// The caller's list is kept rather than copied, so the duplicates removed below disappear
        /// from it too, and a null list throws NullReferenceException in the first loop. Example:
        /// ids A, B, A give a list of the first A and B, and one trace line for A.
        /// </summary>
        public WorkstationStatus(
            WorkstationId workstationId,
            List<StatusItem> wksStatusItems)
        {
            m_wksStatusItems = wksStatusItems;
            m_workstationId = workstationId;
            m_wksStatusItemsDict = new Dictionary<StatusItemId, StatusItem>();

            List<StatusItemId> duplicates = new List<StatusItemId>();
            List<StatusItem> actualDuplicates = new List<StatusItem>();

            foreach (StatusItem item in wksStatusItems)
            {
                if (m_wksStatusItemsDict.ContainsKey(item.StatusItemId))
                {
                    if (!duplicates.Contains(item.StatusItemId))
                        duplicates.Add(item.StatusItemId);
                    actualDuplicates.Add(item);
                }
                else
                    m_wksStatusItemsDict[item.StatusItemId] = item;
            }

            foreach (StatusItem item in actualDuplicates)
                m_wksStatusItems.Remove(item);

            foreach (StatusItemId item in duplicates)
                Tracer.Trace(string.Format(@"WorkstationStatus list contains multiple entries for status item: {0}.  Using first  value found.", item.ToString()));
        }

        /// <summary>
        /// A null id, or an id that is not present, returns null instead of throwing.
        /// </summary>
        public StatusItem this[StatusItemId id]
        {
            get
            {
                StatusItem value = null;
                StatusItem returned;
                if (id != null && m_wksStatusItemsDict.TryGetValue(id, out returned))
                    value = returned;
                return value;
            }
        }

        #region Helpers
        /// <summary>
        /// Builds a new dictionary on each call; items keep their list order within each product.
        /// </summary>
        public Dictionary<ProductId, List<StatusItem>> GetStatusItemsByProduct()
        {
            Dictionary<ProductId, List<StatusItem>> productStatusDictionary = new Dictionary<ProductId, List<StatusItem>>();
            foreach (StatusItem statusItem in m_wksStatusItems)
            {
                if (!productStatusDictionary.ContainsKey(statusItem.StatusItemId.ProductId))
                    productStatusDictionary[statusItem.StatusItemId.ProductId] = new List<StatusItem>();
                productStatusDictionary[statusItem.StatusItemId.ProductId].Add(statusItem);
            }
            return productStatusDictionary;
        }

        public object GetStatusItemValue(StatusItemId statusItemId)
        {
            object value = null;
            StatusItem statusItem = this[statusItemId];
            value = (statusItem == null) ? null : statusItem.Value;
            return value;
        }

        /// <summary>
        /// Only the list is pruned; the dictionary behind the indexer keeps these items, so lookups
        /// by id still find them. Returns true if at least one item was removed.
        /// </summary>
        public bool RemoveNullValues()
        {
            int removedItems = m_wksStatusItems.RemoveAll(item => item.Value == null);
            return (removedItems > 0);
        }
        #endregion

        /// <summary>
        /// Builds ProductStatusInfo with docVer 1.0, holding one wksId element, which in turn holds
        /// a productId element for each product with a statusItem for each non-null item. A product
        /// whose items are all null still gets an empty productId element.
        /// </summary>
        public string ToXml()
        {
            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = System.Text.Encoding.Unicode;
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "\t";
            var stringBuilder = new System.Text.StringBuilder();
            var xmlWriter = XmlWriter.Create(stringBuilder, xmlWriterSettings);

            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("ProductStatusInfo");
            xmlWriter.WriteAttributeString("docVer", "1.0");

            xmlWriter.WriteStartElement("wksId");
            xmlWriter.WriteAttributeString("value", m_workstationId.ToString());
            var productStatusDictionary = GetStatusItemsByProduct();


            foreach(var kvp in productStatusDictionary)
            {
                xmlWriter.WriteStartElement("productId");
                xmlWriter.WriteAttributeString("value", kvp.Key.ToString());
                foreach (StatusItem statusItem in kvp.Value)
                {
                    if (statusItem.Value != null)
                    {
                        xmlWriter.WriteStartElement("statusItem");
                        xmlWriter.WriteAttributeString("id", statusItem.StatusItemId.ToString());
                        string statusItemType = statusItem.Type.ToString();
                        xmlWriter.WriteAttributeString("type", statusItemType);
                        // Date items are written in the DMTF format of System.Management, and
                        // their Value must be a DateTime or the cast throws InvalidCastException.
                        if (statusItem.ItemType == StatusItemType._DateTime)
                        {
                            string statusvalue = System.Management.ManagementDateTimeConverter.ToDmtfDateTime((DateTime)statusItem.Value);
                            xmlWriter.WriteAttributeString("value", statusvalue);
                        }
                        else
                        {
                            // Uses the StatusItem's own ToString, not that of its Value.
                            xmlWriter.WriteAttributeString("value", statusItem.ToString());
                        }
                        xmlWriter.WriteEndElement();

                    }
                }
                xmlWriter.WriteEndElement();
            }
            // Closes wksId, which encloses all the productId elements.
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();

            return stringBuilder.ToString();
        }
    }
}
