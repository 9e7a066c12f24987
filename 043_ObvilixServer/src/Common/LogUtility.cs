/*
 * Tracks, for each named log context, when it was last logged and how many times it was logged
 * that day, and keeps both in an XML file under the server config path. SetLastLogTime loads or
 * creates the document, finds or adds the LogContext element whose Name matches, stamps the
 * current local time, raises or resets the daily count, and saves. The two GetLastLogTime
 * overloads only read the file. Every method catches all exceptions and writes them to Trace; the
 * readers then return DateTime.MinValue and, for the count, -1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;

namespace Obvilix.Server.Common
{
	public class LogUtility
	{
		private string m_EventLogFilePath;

		#region Xml Tags
		private const string m_AttributeName = "Name";
		private const string m_AttributeLastLogTime = "LastLogTime";
		private const string m_AttributeLogCountForTheDay = "LogCountForTheDay";
		private const string m_NodeEventLogInfo = "EventLogInfo";
		private const string m_NodeLogContext = "LogContext";
		#endregion Xml Tags


		public LogUtility()
		{
			// Despite the .bin extension, this file holds the XML text that XmlDocument.Save
			// writes.
			m_EventLogFilePath = Path.Combine(ServerConstants.ServerConfigPath, "CoreLogEventInfo.bin");
		}

		public void SetLastLogTime(String logContext)
		{
			// add record if doesent exist
			XmlDocument doc = new XmlDocument();
			try
			{
				XmlNode EventLogInfoNode = null;

				if (!File.Exists(m_EventLogFilePath))
				{
					doc.CreateNode(XmlNodeType.XmlDeclaration, "XML", "XML");
					XmlDeclaration decl = doc.CreateXmlDeclaration("1.0", System.Text.Encoding.ASCII.EncodingName, null);
					doc.AppendChild(decl);
					XmlNode EventLogInfo = doc.CreateNode(XmlNodeType.Element, m_NodeEventLogInfo, "");
					// On first use the document is only a declaration and an empty EventLogInfo
					// root, and nothing reaches disk until the Save at the end.
					EventLogInfoNode = doc.AppendChild(EventLogInfo);
				}
				else
				{
					doc.Load(m_EventLogFilePath);
					EventLogInfoNode = doc.SelectSingleNode(m_NodeEventLogInfo);
				}

				// XPath that picks a LogContext by its Name attribute. For example, the context
				// Disk gives //LogContext[@Name='Disk'].
				string selectWorkstationInfoInNode = string.Format("//{0}[@{1}='{2}']", m_NodeLogContext, m_AttributeName, logContext);

				XmlNode workstationNode = EventLogInfoNode.SelectSingleNode(selectWorkstationInfoInNode);

				if (workstationNode == null)
				{
					XmlNode newNode = doc.CreateNode(XmlNodeType.Element, m_NodeLogContext, "");
					
					XmlAttribute currentAttr;

					currentAttr = doc.CreateAttribute(m_AttributeName);
					currentAttr.Value = logContext;
					newNode.Attributes.Append(currentAttr);

					currentAttr = doc.CreateAttribute(m_AttributeLastLogTime);
					// LastLogTime is added without a value, so the TryParse below fails and a new
					// entry counts as a new day.
					newNode.Attributes.Append(currentAttr);

					var currentLogAttr = doc.CreateAttribute(m_AttributeLogCountForTheDay);
					currentLogAttr.Value = "0";
					newNode.Attributes.Append(currentLogAttr);

					workstationNode = EventLogInfoNode.AppendChild(newNode);
				}

				XmlAttribute attr = workstationNode.Attributes[m_AttributeLastLogTime];
				DateTime now = DateTime.Now;
				DateTime previousLogTime;
				// Example: the last log was yesterday at 23:50 with a count of 5 and it is now
				// 00:10. The dates differ, so sameDay is false and the count becomes 1. A later
				// call today reads 1 and stores 2.
				bool sameDay = DateTime.TryParse(attr.Value, out previousLogTime) && previousLogTime.Date == now.Date;
				// Written in the current culture's default DateTime format, which the readers
				// parse back with DateTime.Parse.
				attr.Value = now.ToString();

				var logAttr = 	workstationNode.Attributes[m_AttributeLogCountForTheDay];
				var logCount = sameDay ? int.Parse(logAttr.Value) : 0;
				// The count starts again from zero when the previous log was on another day.
				logAttr.Value = (logCount + 1).ToString();

				// Rewrites the whole file, including every other context's entry.
				doc.Save(m_EventLogFilePath);
			}
			catch (Exception exp)
			{
				Trace.WriteLine("Got exception in SetLogTime(). Details: " + exp.Message);
			}
		}

		public DateTime GetLastLogTime(string logContext)
		{
			XmlDocument doc = new XmlDocument();
			// MinValue stands for never logged. It is returned when the file or the entry is
			// missing, or when reading fails.
			DateTime LogTime = DateTime.MinValue;

			try
			{
				XmlNode EventLogNode = null;

				if (File.Exists(m_EventLogFilePath))
				{
					doc.Load(m_EventLogFilePath);
					EventLogNode = doc.SelectSingleNode(m_NodeEventLogInfo);

					string selectWorkstationInfoInNode = string.Format("//{0}[@{1}='{2}']", m_NodeLogContext, m_AttributeName, logContext);
					XmlNode workstationNode = EventLogNode.SelectSingleNode(selectWorkstationInfoInNode);

					if (workstationNode != null)
					{
						XmlAttribute attr = workstationNode.Attributes[m_AttributeLastLogTime];
						LogTime = DateTime.Parse(attr.Value);
					}
				}
			}
			catch (Exception exp)
			{
				Trace.WriteLine("Got exception in GetLogTime(). Details: " + exp.Message);
				LogTime = DateTime.MinValue;
			}

			return LogTime;
		}

		public DateTime GetLastLogTime(string logContext, out int logCountForTheDay)
		{
			XmlDocument doc = new XmlDocument();
			// -1 means no count was read. It stays when the file is missing or the attribute is
			// absent, and it is set again on any exception.
			logCountForTheDay = -1;
			DateTime LogTime = DateTime.MinValue;

			try
			{
				XmlNode EventLogNode = null;

				if (File.Exists(m_EventLogFilePath))
				{
					doc.Load(m_EventLogFilePath);
					EventLogNode = doc.SelectSingleNode(m_NodeEventLogInfo);

					string selectWorkstationInfoInNode = string.Format("//{0}[@{1}='{2}']", m_NodeLogContext, m_AttributeName, logContext);
					XmlNode workstationNode = EventLogNode.SelectSingleNode(selectWorkstationInfoInNode);

					if (workstationNode != null)
					{
						XmlAttribute attr = workstationNode.Attributes[m_AttributeLastLogTime];
						LogTime = DateTime.Parse(attr.Value);
					}
					// The stored count belongs to the day of the returned LogTime, which may be
					// earlier than today.
					var attrLogCount = workstationNode.Attributes[m_AttributeLogCountForTheDay];
					if(attrLogCount != null)
					{
						logCountForTheDay = int.Parse(attrLogCount.Value);
					}
				}
			}
			catch (Exception exp)
			{
				Trace.WriteLine("Got exception in GetLogTime(). Details: " + exp.Message);
				LogTime = DateTime.MinValue;
				logCountForTheDay = -1;
			}

			return LogTime;
		}
	}
}
