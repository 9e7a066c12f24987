/*
 * Turns a workstation status XML fragment into a WorkstationStatus that holds the workstation id
 * and one flat list of status items. The string overload builds a reader that accepts fragments
 * and skips whitespace and comments, then hands it to the reader overload. That overload reads
 * forward only: first the ProductStatusInfo header, then wksId, then each productId with its
 * statusItem children. Every item carries the product it came from, and items stay in document
 * order.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.SoapComm;

namespace Obvilix.Server.SoapComm
{
    class WorkstationStatusGenerator
    {
        public static WorkstationStatus CreateFromXml(String xml)
        {
            XmlReaderSettings rs = new XmlReaderSettings();
            // Fragment conformance lets the input have several top-level elements instead of
            // requiring a single document root.
            rs.ConformanceLevel = ConformanceLevel.Fragment;
            rs.IgnoreWhitespace = true;
            rs.IgnoreComments = true;

            using (XmlReader reader = XmlReader.Create(new StringReader(xml), rs))
            {
                WorkstationStatus retStatus = WorkstationStatusGenerator.CreateFromXml(reader);

                return retStatus;
            }
        }

        public static WorkstationStatus CreateFromXml(XmlReader reader)
        {
            //check the document version
            bool isHeaderValid = false;

            reader.ReadToFollowing( "ProductStatusInfo" );
            if (reader.Name == "ProductStatusInfo")
            {
                // The header counts as valid only when docVer is exactly "1.0"; any other value
                // ends in the ArgumentException below.
                reader.MoveToAttribute("docVer");
                {
                    // for lack of a better check just assume it is good
                    if (reader.Value == "1.0")
                    {
                        isHeaderValid = true;
                    }
                }
            }
            else
            {
                String errStr = String.Format("Status xml does not contain proper ProductStatusInfo element");
                throw new ArgumentException(errStr);
            }

            // fail if we don't have a good header
            if (!isHeaderValid)
            {
                throw new ArgumentException("Bad Header information");
            }

            // assume workstation id is first element after header
            reader.ReadToFollowing( "wksId" );

            WorkstationId id;
            if (reader.Name == "wksId")
            {
                // ReadStringAttribute returns null when the value attribute is absent, so the
                // WorkstationId gets null in that case.
                String wksIpAddr = ReadStringAttribute("value", reader);
                id = new WorkstationId(wksIpAddr);
            }
            else
            {
                String errStr = String.Format("Status xml does not contain workstation id");
                throw new ArgumentException(errStr);
            }

            List<StatusItem> statList = new List<StatusItem>();

            // If no productId follows, the list stays empty and the status has no items.
            bool productIdFound = reader.ReadToFollowing("productId");
            // try to read each product
            if(productIdFound)
            {
                bool bReadProduct = null == reader.Name ? false : reader.Name == "productId";
                while (bReadProduct)
                {
                    ProductId productId = new ProductId(ReadStringAttribute("value", reader));

                    // each product is composed of status items
                    // move to the first child "statusItem" for this product id
                    reader.MoveToElement();
                    // When no statusItem sibling remains, ReadToNextSibling leaves the reader on
                    // the product's end tag.
                    for (var bReadStatusItem = reader.ReadToDescendant("statusItem"); bReadStatusItem; bReadStatusItem = reader.ReadToNextSibling("statusItem"))
                    {
                        StatusItemType itemType = StatusItemType.invalid;

                        if (reader.Name == "statusItem")
                        {
                            string key = ReadStringAttribute("id", reader);
                            // A missing id, type or value attribute comes back as null rather than
                            // failing.
                            itemType = StatusItemInfo.GetStatusItemTypeFromString(ReadStringAttribute("type", reader));
                            string val = ReadStringAttribute("value", reader);

                            statList.Add(new StatusItem(productId, key, itemType, val));
                        }
                    }

                    // move to the next product
                    if (reader.IsEmptyElement)
                    {
                        reader.Read();
                    }
                    else
                    {
                        reader.ReadEndElement();
                    }
                    bReadProduct = reader.IsStartElement() && reader.Name == "productId";
                }

                // all done with the xml
                reader.ReadEndElement(); // productId
                reader.ReadEndElement(); // statusInfo
            }

            // create and return the WorkstationStatus object
            WorkstationStatus retStatus = new WorkstationStatus(id, statList);
            return retStatus;
        }

        /// <summary>
        /// On success the reader stays on the attribute, which is why callers use MoveToElement
        /// before moving to child elements.
        /// </summary>
        static String ReadStringAttribute(String attributeName, XmlReader reader)
        {
            if (reader.MoveToAttribute(attributeName))
            {
                return reader.Value;
            }
            return null;
        }
    }
}
