using System;
using System.IO;
using System.Net; // CommunicationAddress
using System.Linq;
using System.Xml; // For parsing messages
using System.Xml.Schema; // For schema validation
using System.Diagnostics; // Tracing
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.EventReceiverWebService
{
	/// <summary>
	/// Parses workstation XML reports into messages, product ids and identity changes. Each public
	/// parser reads one fragment forward only, so the preamble, the wksId and the body must appear
	/// in that order.
	/// </summary>
	public class WorkstationMessageParser
	{
		#region Public methods

		/// <summary>
		/// Parse incoming event log info in XML format.
		/// </summary>
		/// <param name="eventInfoXml">Log info in XML format.</param>
		/// <returns>Array of <c>WorkstationMessage'</c>s.</returns>
		public List<WorkstationMessage> ParseLogEvents(string eventInfoXml)
		{
			List<WorkstationMessage> logMessages = null;

			StringReader strReader = new StringReader(eventInfoXml);

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			// Fragment conformance lets the input hold text that is not a single rooted document.
			readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
			readerSettings.IgnoreWhitespace = true;
			readerSettings.IgnoreComments = true;

			using (XmlReader reader = XmlReader.Create(strReader, readerSettings))
			{
				// The preamble throws unless a ProductEventInfo node with docVer "1.0" is found,
				// so no events are read from an unknown document version.
				ParseEventListPreamble(reader);

				WorkstationId sourceWksId = ParseWorkstationId(reader);
				logMessages = ParseEvents(sourceWksId, reader);
			}

			return logMessages;
		}
		
		/// <summary>
		/// Parse incoming statuses in XML format.
		/// </summary>
		/// <param name="statusInfoXml">Status in XML format.</param>
		/// <returns>Status <c>WorkstationMessage'</c>s.</returns>
		public List<WorkstationMessage> ParseStatusMessages(string statusInfoXml)
		{
			List<WorkstationMessage> statusMessages = null;

			StringReader strReader = new StringReader(statusInfoXml);

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
			readerSettings.IgnoreWhitespace = true;
			readerSettings.IgnoreComments = true;

			using (XmlReader reader = XmlReader.Create(strReader, readerSettings))
			{
				ParseStatusListPreamble(reader);

				WorkstationId sourceWksId = ParseWorkstationId(reader);
				statusMessages = ParseStatuses(sourceWksId, reader);
			}

			return statusMessages;
		}

		/// <summary>
		/// Parses the incoming core products information XML.
		/// </summary>
		/// <param name="productsInfoXml">The products info XML.</param>
		/// <param name="wksId">The workstation id the message arrived from.</param>
		/// <returns></returns>
		public List<ProductId> ParseProductsInfo(string productsInfoXml, out WorkstationId wksId)
		{
			// This empty list is always replaced by the result of ParseProducts.
			List<ProductId> productIds = new List<ProductId>();

			StringReader strReader = new StringReader(productsInfoXml);

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
			readerSettings.IgnoreWhitespace = true;
			readerSettings.IgnoreComments = true;

			using (XmlReader reader = XmlReader.Create(strReader, readerSettings))
			{
				ParseProductInfoPreamble(reader);

				wksId = ParseWorkstationId(reader);
				productIds = ParseProducts(reader);
			}

			return productIds;
		}

		/// <summary>
		/// Throws unless the first CoreProductsInfo element carries docVer "1.0". A missing element
		/// or attribute fails the same way as a wrong version.
		/// </summary>
		private void ParseProductInfoPreamble(XmlReader reader)
		{
			bool foundProductsInfoNodeAtCorrectRevision = false;

			// We don't care about schema validation here since this is a fragment
			reader.ReadToFollowing("CoreProductsInfo");
			if (reader.Name == "CoreProductsInfo")
			{
				reader.MoveToAttribute("docVer");
				
				// Verify that we understand this document
				// The document version string looks like "1.0"
				if (reader.Value == "1.0")
				{
					foundProductsInfoNodeAtCorrectRevision = true;
				}
			}
		
			if (!foundProductsInfoNodeAtCorrectRevision)
			{
				throw new WorkstationMessageParseException("Invalid core products info preamble");
			}
		}

		private List<ProductId> ParseProducts(XmlReader reader)
		{
			List<ProductId> productIds = new List<ProductId>();

			// We don't care about schema validation here since this is a fragment
			bool foundProductEventInfo = reader.ReadToFollowing("productsCodes");

			if (!foundProductEventInfo)
			{
				throw new WorkstationMessageParseException("Did not get expected 'productsCodes' tag");
			}

			// The value holds comma-separated product codes, each passed to the Guid constructor.
			// Empty entries are skipped, so "a,,b" yields two ids, and an empty value yields an
			// empty list.
			string productIdBase64EncodedString = ReadStringAttribute("value", reader);
			if (!String.IsNullOrEmpty(productIdBase64EncodedString))
			{
				string[] base64EncodedStrings = productIdBase64EncodedString.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
				if (base64EncodedStrings.Any<String>())
				{
					foreach (string base64EncodedString in base64EncodedStrings)
					{
						// A code that is not a valid Guid string throws FormatException here,
						// which is not caught in this method.
						ProductId productId = new ProductId(new Guid(base64EncodedString));
						productIds.Add(productId);
					}
				}
			}

			return productIds;
		}

		public bool ParseWksIdInfo(string wksIdInfoXml, out WorkstationId oldWksId, out WorkstationId newWksId, out WorkstationId cachedWksId)
		{
			bool parsedWksIdInfo = false;

			StringReader strReader = new StringReader(wksIdInfoXml);

			XmlReaderSettings readerSettings = new XmlReaderSettings();
			readerSettings.ConformanceLevel = ConformanceLevel.Fragment;
			readerSettings.IgnoreWhitespace = true;
			readerSettings.IgnoreComments = true;

			using (XmlReader reader = XmlReader.Create(strReader, readerSettings))
			{
				parsedWksIdInfo = ParseWorkstationIdInfo(reader, out oldWksId, out newWksId, out cachedWksId);
			}

			return parsedWksIdInfo;
		}

		/// <summary>
		/// Each of OLD, NEW and CACHED must exist as an attribute or a parse exception is thrown.
		/// An empty value leaves that id null. Never returns false: it either returns true or
		/// throws.
		/// </summary>
		private bool ParseWorkstationIdInfo(XmlReader reader, out WorkstationId oldWksId, out WorkstationId newWksId, out WorkstationId cachedWksId)
		{
			bool parsedWksId = false;

			oldWksId = newWksId = cachedWksId = null;

			reader.ReadToFollowing("WKSID");

			if (reader.Name == "WKSID")
			{
				try
				{
					string oldWksIdString = ReadStringAttribute("OLD", reader);
					if (!String.IsNullOrEmpty(oldWksIdString)) 
					{
						oldWksId = new WorkstationId(oldWksIdString);
					}
					
					string newWksIdString = ReadStringAttribute("NEW", reader);
					if (!String.IsNullOrEmpty(newWksIdString)) 
					{
						newWksId = new WorkstationId(newWksIdString);
					}
					
					string cachedWksIdString = ReadStringAttribute("CACHED", reader);
					if (!String.IsNullOrEmpty(cachedWksIdString)) 
					{
						cachedWksId = new WorkstationId(cachedWksIdString);
					}

					parsedWksId = true;
				}
				catch (ArgumentNullException)
				{
					throw new WorkstationMessageParseException("Error reading WorkstationIdInfo, workstation Id was NULL.");
				}
				catch (FormatException)
				{
					throw new WorkstationMessageParseException("Error reading WorkstationIdInfo, workstation Id was malformed.");
				}
			}
			else
			{
				throw new WorkstationMessageParseException("Error reading WorkstationIdInfo, node 'wksId' not found");
			}

			return parsedWksId;
		}
		#endregion

		#region Private methods
		// Needed to seek to preamble - doesn't really care about schema validation since the entire doc isn't included.
		private void ParseEventListPreamble(XmlReader reader)
		{
			bool foundCorrectRevision = false;
			bool foundProductEventInfoNodeAtCorrectRevision = false;
			
			// Run through each line
			while (reader.Read())
			{
				if (reader.Name == "ProductEventInfo")
				{
					reader.MoveToAttribute("docVer");

					// Verify that we understand this document
					// The document version string looks like "1.0"
					if (reader.Value == "1.0")
					{
						foundCorrectRevision = true;
						break;
					}
				}
			}
			

			foundProductEventInfoNodeAtCorrectRevision = foundCorrectRevision;

			if (!foundProductEventInfoNodeAtCorrectRevision)
			{
				throw new WorkstationMessageParseException("invalid event list preamble");
			}

		}

		// Needed to seek to preamble - doesn't really care about schema validation since the entire doc isn't included.
		private void ParseStatusListPreamble(XmlReader reader)
		{
			bool foundProductStatusInfoNodeAtCorrectRevision = false;

			// We don't care about schema validation here since this is a fragment
			reader.ReadToFollowing("ProductStatusInfo");
			if (reader.Name == "ProductStatusInfo")
			{
				reader.MoveToAttribute("docVer");
				
				// Verify that we understand this document
				// The document version string looks like "1.0"
				if (reader.Value == "1.0")
				{
					foundProductStatusInfoNodeAtCorrectRevision = true;
				}
			}
		
			if (!foundProductStatusInfoNodeAtCorrectRevision)
			{
				throw new WorkstationMessageParseException("invalid status list preamble");
			}
		}

		/// <summary>
		/// Reads the next wksId element's value attribute. A missing element, missing attribute or
		/// malformed value all become WorkstationMessageParseException.
		/// </summary>
		private WorkstationId ParseWorkstationId(XmlReader reader)
		{
			WorkstationId sourceWksId = null;

			// We don't care about schema validation here since this is a fragment
			reader.ReadToFollowing("wksId");
			if (reader.Name == "wksId")
			{
				try
				{
					string wksIdBase64EncodedString = ReadStringAttribute("value", reader);
					sourceWksId = new WorkstationId(wksIdBase64EncodedString);
				}
				catch(ArgumentNullException)
				{
					throw new WorkstationMessageParseException("Error reading log event, workstation Id was NULL.");
				}
				catch(FormatException)
				{
					throw new WorkstationMessageParseException("Error reading log event, workstation Id was malformed.");
				}
			}
			else
			{
				throw new WorkstationMessageParseException("Error reading log event, node 'wksId' not found");
			}

			return sourceWksId;
		}

		/// <summary>
		/// Reads sibling event elements until the reader reaches an end element. An event that
		/// FromXml rejects adds a null entry, so the list count matches the number of events sent.
		/// </summary>
		private List<WorkstationMessage> ParseEvents(WorkstationId wksId, XmlReader reader)
		{
			List<WorkstationMessage> logMessages = new List<WorkstationMessage>();

			// We don't care about schema validation here since this is a fragment
			bool foundProductEventInfo = reader.ReadToFollowing("event");

			if (!foundProductEventInfo)
			{
				throw new WorkstationMessageParseException("Did not get expected 'event' tag");
			}

			do
			{
				// Other nodes are skipped, so non-event siblings do not stop the loop.
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "event")
				{
					// The reader will be future synchronized in ProductEvent.FromXml
					XmlReader subTreeReader = reader.ReadSubtree();

					ProductEvent logEvent = new ProductEvent();
					bool understoodEvent = logEvent.FromXml(subTreeReader);

					// Since ReadSubtree does not move the source XmlReader
					// We must close it & depend on future reads to move it along
					subTreeReader.Close();
						
					// Get us past the end of the log event node
					reader.ReadEndElement();					

					if (understoodEvent)
					{
						logMessages.Add(new WorkstationMessage(wksId, logEvent));
					}
					else
					{
						m_tracer.Trace("WorkstationMessageParser: Failed to understand event for workstation: " + wksId.ToString() + ".  Dropping.");
						// The null keeps list positions aligned with the events, and callers must
						// skip these entries.
						logMessages.Add(null);
					}
				}
				else
				{
					reader.Skip();
				}
			} while (reader.NodeType != XmlNodeType.EndElement && !reader.EOF);

			return logMessages;
		}

		/// <summary>
		/// One WorkstationStatus message is produced per productId element. A failing product adds
		/// a null and the reader skips to the next productId sibling.
		/// </summary>
		private List<WorkstationMessage> ParseStatuses(WorkstationId wksId, XmlReader reader)
		{
			List<WorkstationMessage> statusMessages = new List<WorkstationMessage>();

			// We don't care about schema validation here since this is a fragment
			bool foundProductId = reader.ReadToFollowing("productId");

			if (!foundProductId)
			{
				throw new WorkstationMessageParseException("Did not get expected 'productId' tag");
			}

			bool moreSiblingsFound = true;
			do
			{
				try
				{
					ProductId productId = new ProductId(
						new Guid(ReadStringAttribute("value", reader))
						);
					
					// Move back to the 'productId' tag
					reader.MoveToElement();

					List<StatusItem>statusItems = ParseProductStatusItems(reader, productId);

					WorkstationStatus wksStatus = new WorkstationStatus(wksId, statusItems);
					statusMessages.Add(new WorkstationMessage(wksStatus));
						
					// Get us past the end of the product status node
					reader.ReadEndElement();
				}
				catch
				{
					m_tracer.Trace("WorkstationMessageParser: Failed to understand status message for workstation: " + wksId.ToString() + ".  Dropping.");
					statusMessages.Add(null);
					reader.ReadToNextSibling("productId");
				}
			
				// Stops at the first node that is not a productId start element.
				moreSiblingsFound = reader.IsStartElement() && reader.Name == "productId";
			} while(moreSiblingsFound);

			m_tracer.Trace(String.Format("Finished parsing statuses for workstation {0}", wksId));

			return statusMessages;
		}

		/// <summary>
		/// Collects the statusItem children. Items with a missing attribute or an unknown type are
		/// traced and dropped. An IsDiscovered item set to false is added unless the product
		/// already reported one.
		/// </summary>
		private List<StatusItem> ParseProductStatusItems(XmlReader reader, ProductId productId)
		{
			bool moreChildrenFound = true;
			List<StatusItem>statusItems = new List<StatusItem>();

			bool foundChild = reader.ReadToDescendant("statusItem");

			if (foundChild)
			{

				do
				{
					// The loop repeats only after ReadToNextSibling succeeds, so reader.Name is
					// always statusItem here.
					if (reader.Name == "statusItem")
					{
						try
						{
							string idString = ReadStringAttribute("id", reader);

							StatusItemType statusItemType = new StatusItemType();
							statusItemType = StatusItemInfo.GetStatusItemTypeFromString(ReadStringAttribute("type", reader));
						    
							string value = ReadStringAttribute("value", reader);

							statusItems.Add(new StatusItem(productId, idString, statusItemType, value));
						}
						catch
						{
							m_tracer.Trace("WorkstationMessageParser: Failed to understand status item for product: " + productId.ToString() + ".  Dropping.");
						}

						moreChildrenFound = reader.ReadToNextSibling("statusItem");
					}
				} while (moreChildrenFound);
			}
			else
			{
				// Product ID exists but there are no status items for this product.  
				// Need to add a Status that indicates this is a discovered product.
				m_tracer.Trace("WorkstationMessageParser: Failed to understand status item for product: " + productId.ToString() + ".  Dropping.");
			}

			// This is a product id that has no status.  Discover it.
			if (!statusItems.Exists(x => x.StatusItemId.Equals(StatusItemIdConstants.IsDiscovered)))
			{
				StatusItem discoveredStatusItem = new StatusItem(StatusItemIdConstants.IsDiscovered, StatusItemType.Boolean, false);
				statusItems.Add(discoveredStatusItem);
			}
			
			return statusItems;
		}

		/// <summary>
		/// Leaves the reader positioned on the attribute, so callers must call MoveToElement before
		/// navigating elements.
		/// </summary>
		private string ReadStringAttribute(string attributeName, XmlReader reader)
		{
			if (reader.MoveToAttribute(attributeName))
			{
				return reader.Value;
			}

			throw new WorkstationMessageParseException("Attribute not found: " + attributeName);
		}

		private Tracing m_tracer = new Tracing("EventReceiver", "WorkstationMessageParser");
		#endregion
	}
}
