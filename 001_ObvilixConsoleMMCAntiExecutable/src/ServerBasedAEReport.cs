/*
 * Builds an Anti-Executable report by running a report task on each connected console that has the
 * Anti-Executable loadin, or on the owner console alone, and saves the collected records as XML,
 * HTML, tab-separated text and CSV. GenerateReport enqueues the tasks and counts them. OnTaskEvent
 * counts each incoming event and pulls the task status into a shared record list; once the two
 * counts match, it calls FinishReport and resets the counters, list and cancel flag for the next
 * run. FinishReport wraps the records in XML shaped for the report type, drops workstations
 * without log records, transforms the result with a cached XSLT, flattens it to delimited text and
 * stores every file with the console's report manager. OwnerConsole must be set before the last
 * event arrives, because FinishReport always works through it, even with several servers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Globalization;

namespace Obvilix.Console.MMC.AntiExecutable
{
	/// <summary>
	/// Receives ActionResult events for the report tasks it enqueues. Counters, the record list and
	/// the cancel flag are instance state, so one instance tracks one report run at a time.
	/// </summary>
	internal class ServerBasedAEReport : ITaskEventSubscriber
	{
		#region Local variables
		private ICoreConsole m_console;

		/// <summary>
		/// Static, so it is shared by every instance and keyed by XSLT file path. Each stylesheet
		/// is compiled once per process and reused afterwards.
		/// </summary>
		private static Dictionary<string, XslCompiledTransform> s_xslTransformsCache = new Dictionary<string, XslCompiledTransform>();
		/// <summary>
		/// When set, report tasks go to every connection that has the loadin and every such
		/// connection is queried for results. When null, only OwnerConsole is used.
		/// </summary>
		private ICoreConsoleMultiServer m_coreConsoleMultiServer;

		private ReportGenerationArgs m_ReportGenArgs;

		/// <summary>
		/// Set by OnReportCancelled. FinishReport checks it before building the XML and again
		/// before writing files. It is cleared after each finish.
		/// </summary>
		private bool m_bReportHasBeenCancelled;

		/// <summary>
		/// Number of tasks whose events are still awaited. OnTaskEvent finishes the report when
		/// m_onTaskEventCount reaches this value.
		/// </summary>
		private int m_tasksAddedCount;
		private int m_onTaskEventCount;
		private int m_iSucceedWksCount;

		private Tracing m_tracer = new Tracing("AntiExecutableLoadin", "ReportGenerator");
		/// <summary>
		/// Records gathered from all workstation results. The same list object is handed to
		/// FinishReport, where GetTotalViolations may clear and refill it in place.
		/// </summary>
		private List<ReportData> m_ReportItemList = new List<ReportData>();
		#endregion Local variables

		#region Constructor
		public ServerBasedAEReport()
		{
			m_ReportGenArgs = new ReportGenerationArgs();

			m_tasksAddedCount = 0;
			m_onTaskEventCount = 0;
		}
		#endregion Constructor

		#region Action Task Methods
		/// <summary>
		/// Creates one task per console with the loadin, or one on OwnerConsole when there is no
		/// multi-server connection. The task count set here decides when OnTaskEvent finishes the
		/// report.
		/// </summary>
		public void GenerateReport(TaskActionParams param, TaskWorkstations selectedWorkstations)
		{
			if (m_coreConsoleMultiServer != null)
			{
				foreach (ICoreConsole console in m_coreConsoleMultiServer.CurrentServerConnections)
				{
					if (console.HasLoadin(AELoadinConstants.AEProductId))
					{
						AddReportTask(console, param, selectedWorkstations);
						// Example: three servers with the loadin where one fails to create a task:
						// three increments and one decrement in AddReportTask leave a count of 2,
						// so two events complete the report.
						++m_tasksAddedCount;
					}
				}
			}
			else
			{						
				AddReportTask(OwnerConsole, param, selectedWorkstations);
				++m_tasksAddedCount;
			}
		}
		// Created a new task, populated it with workstations and added to the queue
		private void AddReportTask(ICoreConsole console, TaskActionParams taskConfiguration, TaskWorkstations taskWks)
		{
			// ETaskTense.Now requests immediate execution. A null result means no task exists, so
			// no event can ever arrive for it.
			Task task = console.TaskProcessor.Factory.CreateTask(taskConfiguration, taskWks, ETaskTense.Now);
			if (null == task)
			{
				// If no task is created, the count is lowered here to offset the caller's
				// increment, since no event will come from this task.
				--m_tasksAddedCount;
				return;
			}

			task.DisplayOptions = EDisplayOptions.ShowOnlyExecutingStatus | EDisplayOptions.ShowOnlyCompletedStatus;
			task.Behaviour = ActionBehaviour.CreateReportActionBehaviour();

			// The subscription is made before enqueuing so that it is already in place when the
			// task can first run and report its result.
			console.TaskProcessor.SubscribeToTaskEvents(task.Id, ETaskEventType.ActionResult, this);
			console.TaskProcessor.EnqueueTask(task);
			
		}

		public ICoreConsole OwnerConsole
		{
			get { return m_console; }
			set { m_console = value; }
		}

		public ICoreConsoleMultiServer CoreConsoleMultiServer
		{
			get { return m_coreConsoleMultiServer; }
			set { m_coreConsoleMultiServer = value; }
		}

		public ReportGenerationArgs ReportGenArgs
		{
			get { return m_ReportGenArgs; }
			set { m_ReportGenArgs = value; }
		}
		#endregion Action Task Methods

		#region Private Methods

		// Method to generate and finish the report
		private void FinishReport(ICoreConsole console, ReportGenerationArgs reportGenArgs, List<ReportData> reportItemList)
		{
			// A null list ends the report before its status changes, so nothing is written.
			if (null == reportItemList)
				return;
			try
			{
				// The report is marked as generating before any data work. If cancelled, only this
				// status change happens.
				console.UpdateReportStatus(reportGenArgs.ReportId, (int)EReportStatus.Generating);

				// Create overall report info
				OverallReportInfo reportInfo = new OverallReportInfo();
				reportInfo.reportName = reportGenArgs.ReportName;
				reportInfo.creationDateTime = DateTime.Now;
				reportInfo.timeWindowStart = reportGenArgs.DateFrom;
				reportInfo.timeWindowEnd = reportGenArgs.DateTo;
				reportInfo.m_strIdentiFileWebsite = reportGenArgs.IdentiFileWebsite;
				reportInfo.m_reportType = reportGenArgs.ReportsType;

				// A cancelled report skips all XML, HTML and file output.
				if (!m_bReportHasBeenCancelled)
				{
					string strReportComment = AEResourceManager.GetString("tag_rep_ReportComment");
					reportInfo.commentToGoInXml = strReportComment;
					
					reportInfo.Reports = reportItemList;
					MemoryStream outputReportStream = CreateReportXml(reportInfo);

					// CreateReportXml can return a partial or empty stream after an error it has
					// already shown. Only a non-empty stream is processed, and cancellation is
					// checked once more here.
					if (outputReportStream != null && outputReportStream.Length > 0 && !m_bReportHasBeenCancelled)
					{
						// First prepare the regular HTML version of our report.
						if (null != reportGenArgs.XsltFilePath)
						{
							string strReportXml = "";
							string strReportHtml = "";
							string strReportText = "";
							string strReportCsv = "";

							// The writer leaves the stream position at its end, so it must be
							// rewound before reading.
							outputReportStream.Seek(0, SeekOrigin.Begin);
							using (StreamReader outputReader = new StreamReader(outputReportStream))
							{
								strReportXml = outputReader.ReadToEnd();
							}

							// Workstations with no LOGRECORD entries are removed before both the
							// HTML and the text output are built, so neither contains them.
							strReportXml = RemoveWksWithEmptyLogs(strReportXml);

							// The report type is passed so ParseXmlToHtml knows whether ampersands
							// still need escaping.
							MemoryStream reportingStream = ParseXmlToHtml(strReportXml, reportGenArgs.XsltFilePath, reportInfo.m_reportType);
							reportingStream.Seek(0, SeekOrigin.Begin);
							using (StreamReader resultReader = new StreamReader(reportingStream))
							{
								strReportHtml = resultReader.ReadToEnd();
							}


							// The text builder separates fields with '#'. Replacing it yields CSV
							// with commas and plain text with tabs from the same string.
							strReportText = this.GetReportAsText(strReportXml, reportGenArgs.ReportsType);
							strReportCsv = strReportText.Replace('#', ',');
							strReportText = strReportText.Replace('#', '\t');

							// The report info is checked in before its file names are set and
							// written back with UpdateReportInfo.
							m_console.ReportManager.CheckinReport(ref(reportGenArgs.m_reportInfo), true);

							reportGenArgs.m_reportInfo.RawDataFilename = String.Concat(reportGenArgs.m_reportName, ".xml");
							reportGenArgs.m_reportInfo.BaseHtmlFilename = String.Concat(reportGenArgs.m_reportName, ".htm");
							string tempReportName = "";
							if (reportGenArgs.m_reportInfo.BaseHtmlFilename.Length > 0)
							{
								tempReportName = m_ReportGenArgs.m_reportInfo.BaseHtmlFilename;
								// The last four characters (".htm") are removed to get the base
								// name. Example: "Weekly.htm" becomes "Weekly", which then
								// produces Weekly.xml, .htm, .txt and .csv.
								tempReportName = tempReportName.Substring(0, tempReportName.Length - 4);
							}
							else
							{
								tempReportName = reportGenArgs.ReportName;
							}


							// All four outputs are stored under the report id with a leading
							// backslash path. They are written before FinalizeReport.
							m_console.ReportManager.AddFileContents(reportGenArgs.m_reportId, strReportXml, @"\" + tempReportName + ".xml");
							m_console.ReportManager.AddFileContents(reportGenArgs.m_reportId, strReportHtml, @"\" + tempReportName + ".htm");
							m_console.ReportManager.AddFileContents(reportGenArgs.m_reportId, strReportText, @"\" + tempReportName + ".txt");
							m_console.ReportManager.AddFileContents(reportGenArgs.m_reportId, strReportCsv, @"\" + tempReportName + ".csv");
							this.AddImagesForReports(m_console, reportGenArgs.m_reportId);

							m_console.ReportManager.UpdateReportInfo(reportGenArgs.m_reportInfo);
							m_console.FinalizeReport(reportGenArgs.m_reportId);

							// After finalizing, the Reporting tree node whose display name matches
							// the new report is selected in the console.
							IConsoleScopeNode scopeNodeReportingReports = console.GetConsoleScopeNode(ConsoleNode.ManagementConsole_Reporting);
							foreach (IConsoleScopeNode node in scopeNodeReportingReports.ScopeNodeChildren)
							{
								if (node.DisplayName.Equals(reportGenArgs.m_reportInfo.DisplayName))
								{
									console.SelectScopeNode(node);
								}
							}
						}
					}
				}

			}
			catch (Exception e)
			{
				// Any failure in the sequence is traced and shown to the user as a generic error.
				// Steps already done, such as check-in, are not undone.
				m_tracer.Trace("ServerBasedAEReports::FinishReport, Exception : " + e.Message);
				this.m_console.ShowMessageBox(
							AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"),
							AEResourceManager.GetString("tag_RepNoti_DlgCaption"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
			}

		}

		private string RemoveWksWithEmptyLogs(string strXmlReport)
		{
			try
			{
				// Parsing fails on malformed XML. The catch then returns the input string
				// unchanged.
				XDocument xmlReport = XDocument.Parse(strXmlReport);

				//Remove machines which don't have log entries
				foreach (XElement item in xmlReport.Descendants("ReportItem").ToList())
				{
					// An item is dropped when it has no LOGDETAILS element or LOGDETAILS holds no
					// LOGRECORD. The ToList above means removal does not alter the sequence being
					// iterated.
					XElement logDetails = item.Element("LOGDETAILS");
					if (null == logDetails || logDetails.Elements("LOGRECORD").Count() == 0)
					{
						item.Remove();
					}
				}

				StringBuilder xmlString = new StringBuilder();
				using (TextWriter tw = new StringWriter(xmlString))
				{
					xmlReport.Save(tw);

					//The StringWriter declares utf-16, so change it to match the utf-8 the report is stored in.
					strXmlReport = xmlString.ToString().Replace("utf-16", "utf-8");
				}
			}
			catch (Exception e)
			{
				m_tracer.Trace("ServerBasedAEReports::RemoveWksWithEmptyLogs, Exception : " + e.Message);
			}

			// Returns the filtered XML on success, or the original text if parsing or saving
			// threw.
			return strXmlReport;
		}

		private void AddReportData(TaskStatus taskStatus, TaskId taskId)
		{
			// Only workstation results that are GetReportActionResult with a non-null item list
			// contribute. Each such workstation adds all of its records and bumps
			// m_iSucceedWksCount.
			foreach(WorkstationTaskStatus wksTskStatus in taskStatus.Workstations.All)
			{
				GetReportActionResult wksTaskData = wksTskStatus.ActionResult as GetReportActionResult;
				if(null != wksTaskData)
				{
					if(null != wksTaskData.ReportItemList)
					{
						m_ReportItemList.AddRange(wksTaskData.ReportItemList);
						++m_iSucceedWksCount;
					}
				}
			}
		}
		
		/// <summary>
		/// The document is assembled from raw string fragments: a shared reportXml header, a start
		/// tag that depends on report type, every record string, then a matching end tag that also
		/// closes reportXml. Records are written verbatim, so they must already be well-formed XML
		/// fragments.
		/// </summary>
		public MemoryStream CreateReportXml(OverallReportInfo reportInfo)
		{
			// Instantiate our XMLwriter to stream to;				
			MemoryStream outputStream = new MemoryStream();
			List<ReportData> reports = reportInfo.Reports;
			// Written into the docVersion attribute of the reportXml root.
			string docVersion = "1.0.1";
			XmlWriter xWriter = null;
			try
			{
				// Created on the MemoryStream with default settings, so closing the writer in the
				// finally block leaves the stream open for the caller.
				xWriter = XmlWriter.Create(outputStream);

				// The true argument writes standalone="yes" in the XML declaration. The comment
				// goes before the root element.
				xWriter.WriteStartDocument(true);
				xWriter.WriteComment(reportInfo.commentToGoInXml);

				string reportName = AEResourceManager.GetString("tag_wlv_WksReport_SubTitle");
				// Default start and end tags are for the workstation report. Each of the following
				// type checks replaces both tags, so start and end always come from the same
				// branch.
				string wksReportXmlStartTag = String.Format("<WksReportInfo><WksReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><EmptyReportMsg>{5}</EmptyReportMsg></WksReportHeaderInfo><LOGDETAILS>"
							, AEResourceManager.GetString("tag_Report_TimeStamp")
							, AEResourceManager.GetString("tag_Report_MachineInfo")
							, AEResourceManager.GetString("tag_Report_UserInfo")
							, AEResourceManager.GetString("tag_Report_EventId")
							, AEResourceManager.GetString("tag_Report_Desc")
							, AEResourceManager.GetString("tag_Report_EmptyMsg"));
				string wksReportXmlEndTag = "</LOGDETAILS></WksReportInfo></reportXml>";
				if (reportInfo.m_reportType.Equals(AELoadinConstants.TEMReportActionId ))
				{
					reportName = AEResourceManager.GetString("tag_wlv_TEMReport_SubTitle");
					// The website URL is escaped with SecurityElement.Escape because it is
					// inserted into raw XML. The resource strings are inserted as they are.
					wksReportXmlStartTag = String.Format("<TEMReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><SERVERNAMECOL>{4}</SERVERNAMECOL><URL>{5}</URL><EmptyReportMsg>{6}</EmptyReportMsg></ReportHeaderInfo><ReportItems>"
							, AEResourceManager.GetString("tag_Report_TimeStamp")
							, AEResourceManager.GetString("tag_Report_FileName")
							, AEResourceManager.GetString("tag_Report_SHA1Hash") 
							, AEResourceManager.GetString("tag_Report_WksName_Title") 
							, AEResourceManager.GetString("tag_Report_ServerName")
							, System.Security.SecurityElement.Escape(reportInfo.m_strIdentiFileWebsite)
							, AEResourceManager.GetString("tag_Report_EmptyMsg"));
					wksReportXmlEndTag = "</ReportItems></TEMReportInfo></reportXml>";
				}
				if(reportInfo.m_reportType.Equals(AELoadinConstants.LocalControlListReportActionId))
				{
					reportName = AEResourceManager.GetString("tag_wlv_LCLReport_SubTitle");
					wksReportXmlStartTag = String.Format("<LocalControlListReportInfo><LCLReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><colHeader5>{4}</colHeader5><colHeader6>{5}</colHeader6><colHeader7>{6}</colHeader7><SERVERNAMECOL>{7}</SERVERNAMECOL><URL>{8}</URL><EmptyReportMsg>{9}</EmptyReportMsg></LCLReportInfo><ReportItems>"
							, AEResourceManager.GetString("tag_Report_User")
							, AEResourceManager.GetString("tag_Report_TimeStamp")
							, AEResourceManager.GetString("tag_Report_FileName") 
							, AEResourceManager.GetString("tag_Report_AEAction") 
							, AEResourceManager.GetString("tag_Report_Path") 
							, AEResourceManager.GetString("tag_Report_Hash")
							, AEResourceManager.GetString("tag_Report_WksName_Title") 
							, AEResourceManager.GetString("tag_Report_ServerName")
							, System.Security.SecurityElement.Escape(reportInfo.m_strIdentiFileWebsite)
							, AEResourceManager.GetString("tag_Report_EmptyMsg"));
					wksReportXmlEndTag = "</ReportItems></LocalControlListReportInfo></reportXml>";
				}
				if (reportInfo.m_reportType.Equals(AELoadinConstants.MostViolatedProgReportActionId))
				{
					reportName = AEResourceManager.GetString("tag_wlv_MVPReportName");
					// GetTotalViolations runs while the format arguments are evaluated, before the
					// record loop below. It replaces the list contents with aggregated records, so
					// the loop writes those instead of the raw ones.
					wksReportXmlStartTag = String.Format("<MVPReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><EmptyReportMsg>{4}</EmptyReportMsg></ReportHeaderInfo><ReportItems><TotalViolations>{5}</TotalViolations>"
							, AEResourceManager.GetString("tag_Report_ProgramName")
							, AEResourceManager.GetString("tag_Report_ViolationsCount")
							, AEResourceManager.GetString("tag_Report_LastViolation")
							, AEResourceManager.GetString("tag_Report_TotalViolations")
							, AEResourceManager.GetString("tag_Report_EmptyMsg")
							, GetTotalViolations(ref reports, true));
					wksReportXmlEndTag = "</ReportItems></MVPReportInfo></reportXml>";
				}
				if (reportInfo.m_reportType.Equals(AELoadinConstants.MostViolatedMachineReportActionId))
				{
					reportName = AEResourceManager.GetString("tag_wlv_MVMReportName");
					wksReportXmlStartTag = String.Format("<MVMReportInfo><ReportHeaderInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><colHeader4>{3}</colHeader4><EmptyReportMsg>{4}</EmptyReportMsg></ReportHeaderInfo><ReportItems><TotalViolations>{5}</TotalViolations>"
							, AEResourceManager.GetString("tag_Report_MachineName")
							, AEResourceManager.GetString("tag_Report_ViolationsCount")
							, AEResourceManager.GetString("tag_Report_LastViolation")
							, AEResourceManager.GetString("tag_Report_TotalViolations")
							, AEResourceManager.GetString("tag_Report_EmptyMsg")
							, GetTotalViolations(ref reports, false));
					wksReportXmlEndTag = "</ReportItems></MVMReportInfo></reportXml>";
				}

				// Opens the reportXml root, which the end tag closes. Argument {0}, the report
				// name, fills both the title attribute and the first summary value.
				string commonReportDataStart = string.Format("<reportXml title=\"{0}\" docVersion=\"{1}\"><reportTitle>{2}</reportTitle><reportSubTitle>{3}</reportSubTitle><reportPrint>{4}</reportPrint><reportSummary><SummaryTitle>{5}</SummaryTitle><SummaryInfo><SummaryDesc><tagLabel>{6}</tagLabel><Value>{0}</Value></SummaryDesc><SummaryDesc><tagLabel>{7}</tagLabel><Value>{8}</Value></SummaryDesc><SummaryDesc><tagLabel>{9}</tagLabel><Value>{10}</Value></SummaryDesc></SummaryInfo></reportSummary>"
							, reportName
							, docVersion
							, AEResourceManager.GetString("tag_wlv_Report_Title")
							, reportName 
							, AEResourceManager.GetString("tag_wlv_Report_Print") 
							, AEResourceManager.GetString("tag_wlv_Rep_ReportSummary")
							, AEResourceManager.GetString("tag_wlv_Rep_ReportName")
							, AEResourceManager.GetString("tag_wlv_Rep_ReportCreated")
							, DateTime.Now.ToString()
							, AEResourceManager.GetString("tag_wlv_Rep_ReportRange")
							, reportInfo.timeWindowStart.ToShortDateString() + " - " + reportInfo.timeWindowEnd.ToShortDateString());

				// WriteRaw writes the text without escaping or checking it.
				xWriter.WriteRaw(commonReportDataStart);
				xWriter.WriteRaw(wksReportXmlStartTag);
				// Each ReportData can carry several fragments. They are written in list order.
				foreach (ReportData reportItme in reports)
				{
					foreach (string strItem in reportItme.reportItemList)
					{
						xWriter.WriteRaw(strItem);
					}
				}
				// The writer remains open here. The finally block flushes and closes it.
				xWriter.WriteRaw(wksReportXmlEndTag);
			}
			catch (ArgumentException)
			{
				// Each caught exception type shows a message box and falls through to return
				// whatever was written so far. IOException and the access exceptions get their own
				// messages.
				this.m_console.ShowMessageBox(
							AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"),
							AEResourceManager.GetString("tag_RepNoti_DlgCaption"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
			}
			catch (InvalidOperationException)
			{
				this.m_console.ShowMessageBox(
							AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"),
							AEResourceManager.GetString("tag_RepNoti_DlgCaption"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
			}
			catch (IOException)
			{
				string strToShow = AEResourceManager.GetString("tag_RepNoti_PathOrNameTooLong");
				this.m_console.ShowMessageBox(
							strToShow,
							AEResourceManager.GetString("tag_RepNoti_DlgCaption"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
			}
			catch (UnauthorizedAccessException)
			{
				this.m_console.ShowMessageBox(
							AEResourceManager.GetString("tag_RepNoti_AccessDenied"),
							AEResourceManager.GetString("tag_RepNoti_DlgCaption"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
			}
			catch (System.Security.SecurityException)
			{
				this.m_console.ShowMessageBox(
							AEResourceManager.GetString("tag_RepNoti_AccessDenied"),
							AEResourceManager.GetString("tag_RepNoti_DlgCaption"),
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
			}
			finally
			{
				if (xWriter != null)
				{
					xWriter.Flush();
					xWriter.Close();
				}
			}

			// The returned stream is positioned at its end, so callers must seek before reading.
			return outputStream;
		}

		/// <summary>
		/// All record fragments are joined under one LOGDETAILS element so they can be parsed
		/// together. The shared list is then cleared and refilled by one of the two helpers with
		/// the records sorted, and the grand total is returned.
		/// </summary>
		private int GetTotalViolations(ref List<ReportData> reports, bool bProgViolationsReport)
		{
			int iTotalViolations = 0;
			SortedDictionary<int, XElement> sortedLogRecords = new SortedDictionary<int, XElement>();
			StringBuilder logDetails = new StringBuilder("<LOGDETAILS>");
			foreach (ReportData reportItem in reports)
			{
				foreach (string strlogRecord in reportItem.reportItemList)
				{
					logDetails.Append(strlogRecord);
				}
			}
			reports.Clear();
			logDetails.Append("</LOGDETAILS>");
			// Ampersands are escaped before parsing. Records written back by the helpers come from
			// XElement.ToString, so they are already escaped, which is why ParseXmlToHtml skips
			// escaping for these two report types.
			logDetails.Replace("&", "&amp;");
			XDocument logRecords = XDocument.Parse(logDetails.ToString());
			// Sorted by VIOLATIONSCOUNT, highest first. The helpers receive this ordered sequence.
			var logItems = logRecords.Descendants(XName.Get("LOGRECORD")).OrderByDescending(logRd => logRd.ElementValue<int>("VIOLATIONSCOUNT"));

			if (bProgViolationsReport)
			{
				iTotalViolations = GetTotalProgViolations(logItems, ref reports);
			}
			else
			{
				iTotalViolations = GetTotalMachineViolations(logItems, ref reports);
			}
			return iTotalViolations;
		}

		/// <summary>
		/// Keeps one report item per record in the incoming descending order and sums their counts.
		/// Example: records with counts 5 and 3 give two items and a total of 8.
		/// </summary>
		private int GetTotalMachineViolations(IEnumerable<XElement> logRecords, ref List<ReportData> reports)
		{
			int iTotalViolations = 0;
			foreach (XElement logRecord in logRecords)
			{
				iTotalViolations += logRecord.ElementValue<int>("VIOLATIONSCOUNT");
				ReportData reportItem = new ReportData();
				reportItem.reportItemList.Add(logRecord.ToString());
				reports.Add(reportItem);
			}
			return iTotalViolations;
		}

		/// <summary>
		/// Merges records by file name, ignoring case. The first record seen for a name becomes the
		/// kept element, and later ones add their counts to it and may move its LASTVIOLATION
		/// forward. The return value is the sum over all records, before merging.
		/// </summary>
		private int GetTotalProgViolations(IEnumerable<XElement> logRecords, ref List<ReportData> reports)
		{
			int iTotalViolations = 0;
			Dictionary<string, XElement> tempProgViolations = new Dictionary<string, XElement>();
			foreach (XElement logRecord in logRecords)
			{
				if (logRecord != null)
				{
					int iViolations = 0;
					iViolations = logRecord.ElementValue<int>("VIOLATIONSCOUNT");
					iTotalViolations += iViolations;
					// Lowercasing the key merges "App.exe" and "app.exe" into one entry.
					string strFileName = logRecord.ElementValue<string>("FILENAME").ToLower();
					if (tempProgViolations.ContainsKey(strFileName))
					{
						iViolations += tempProgViolations[strFileName].ElementValue<int>("VIOLATIONSCOUNT");
						tempProgViolations[strFileName].SetElementValue("VIOLATIONSCOUNT", iViolations);
						// Both timestamps are parsed with the invariant culture and reformatted to
						// seconds, then parsed back, so the comparison below ignores fractions of
						// a second.
						string strAuditViolationsCurLogDateTime = Convert.ToDateTime(logRecord.ElementValue<string>("LASTVIOLATION"), CultureInfo.InvariantCulture).ToString("HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
						string strAuditViolationsPrevLogDateTime = Convert.ToDateTime(tempProgViolations[strFileName].ElementValue<string>("LASTVIOLATION"), CultureInfo.InvariantCulture).ToString("HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
						DateTime dtCur = DateTime.ParseExact(strAuditViolationsCurLogDateTime, "HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
						DateTime dtPrev = DateTime.ParseExact(strAuditViolationsPrevLogDateTime, "HH:mm:ss MM/dd/yy", CultureInfo.InvariantCulture);
						// Example: app.exe with 4 violations last at 10:00, then 2 last at 11:00,
						// gives one entry with a count of 6 and a last violation of 11:00.
						if (dtPrev < dtCur)
						{
							tempProgViolations[strFileName].SetElementValue("LASTVIOLATION", logRecord.ElementValue<string>("LASTVIOLATION"));
						}
					}
					// When the name was already merged above, the key exists and nothing is added.
					// Only a name seen for the first time stores its own record.
					if (!tempProgViolations.ContainsKey(strFileName))
					{
						tempProgViolations.Add(strFileName, logRecord);
					}
				}
			}

			// Sorted again, because merged counts can change the order from the one in the input
			// sequence.
			List<XElement> orderedProgViolations = tempProgViolations.Values.OrderByDescending(x => x.ElementValue<int>("VIOLATIONSCOUNT")).ToList<XElement>();
			foreach (XElement logRecord in orderedProgViolations)
			{
				ReportData reportItem = new ReportData();
				reportItem.reportItemList.Add(logRecord.ToString());
				reports.Add(reportItem);
			}
			return iTotalViolations;
		}

		/// <summary>
		/// Returns the transform output in a new stream positioned at its end. On any exception,
		/// including a stylesheet that fails to load, the stream is returned with whatever had been
		/// written.
		/// </summary>
		internal MemoryStream ParseXmlToHtml(string strXmlReport, string xsltFileName, ActionId actionId)
		{
			XslCompiledTransform myXslTran = null;
			MemoryStream resultStream = new MemoryStream();
			XmlWriter resultWriter = XmlWriter.Create(resultStream);

			try
			{
				// A path found in the static cache reuses its compiled transform. Otherwise it is
				// loaded and added once.
				if (s_xslTransformsCache.ContainsKey(xsltFileName))
				{
					myXslTran = s_xslTransformsCache[xsltFileName];
				}
				else
				{
					myXslTran = new XslCompiledTransform();
					myXslTran.Load(xsltFileName);
					s_xslTransformsCache.Add(xsltFileName, myXslTran);
				}

				//replace & with its entity reference, except for the most violated programs and machines reports
				if ((!actionId.Equals(AELoadinConstants.MostViolatedMachineReportActionId)) && (!actionId.Equals(AELoadinConstants.MostViolatedProgReportActionId)))
					strXmlReport = strXmlReport.Replace("&", "&amp;");

				// The transform writes into resultWriter, which wraps resultStream.
				XmlReader myReader = XmlReader.Create(new StringReader(strXmlReport));
				myXslTran.Transform(myReader, resultWriter);
			}
			catch (Exception)
			{				
			}

			return resultStream;
		}

		//Generat ethe reports headers for the raw data reports for Excel and TXT
		private void GetCommonReportHeadr(XmlNode rootNode, ref StringBuilder builder, ActionId reportsType, string delimiter)
		{
			//Report Title
			builder.Append(rootNode.SelectSingleNode("reportTitle").InnerText);
			// Builds the shared lines of the text and CSV output: title, subtitle, the summary
			// rows with their label and value joined by the delimiter, an optional total for the
			// most-violated reports, then the column headers.
			builder.Append("\r\n\r\n");
			//Sub Title
			builder.Append(rootNode.SelectSingleNode("reportSubTitle").InnerText);
			builder.Append("\r\n\r\n");
			//Summary
			XmlNode nodeSummary = rootNode.SelectSingleNode("reportSummary");
			builder.Append(nodeSummary.SelectSingleNode("SummaryTitle").InnerText);
			builder.Append("\r\n");
			XmlNode nodeSummaryInfo = nodeSummary.SelectSingleNode("SummaryInfo");
			foreach (XmlNode nodeSummaryDesc in nodeSummaryInfo.SelectNodes("descendant-or-self::SummaryDesc"))
			{
				foreach (XmlNode subNode in nodeSummaryDesc.ChildNodes)
				{
					builder.Append(subNode.InnerText + delimiter);
				}
				builder.Append("\r\n");
			}
			builder.Append("\r\n");
			if (reportsType.Equals(AELoadinConstants.MostViolatedProgReportActionId) || reportsType.Equals(AELoadinConstants.MostViolatedMachineReportActionId))
			{
				string rptType = "MVMReportInfo";
				if (reportsType.Equals(AELoadinConstants.MostViolatedProgReportActionId))
					rptType = "MVPReportInfo";

				builder.Append("TotalViolations: " + delimiter);
				builder.Append(rootNode.SelectSingleNode(rptType).SelectSingleNode("ReportItems/TotalViolations").InnerText);
				builder.Append("\r\n");
				builder.Append("\r\n");
			}
			//Report Header
			XmlNode nodeReportHeaderInfo = rootNode.ChildNodes[4];

			// The fifth child of reportXml is the report-type element that follows the four header
			// elements. Its first child holds the column headers.
			XmlNode nodeReportHeader = nodeReportHeaderInfo.ChildNodes[0];
			foreach (XmlNode item in nodeReportHeader.ChildNodes)
			{
				// For the most-violated reports, a header with the text "Total violations:" is
				// skipped because the total was already written above. The URL element is never
				// output as a column.
				if ((!reportsType.Equals(AELoadinConstants.MostViolatedProgReportActionId) && !reportsType.Equals(AELoadinConstants.MostViolatedMachineReportActionId)) || !item.InnerText.Equals("Total violations:"))
				{
					if (!item.Name.Equals("URL"))
						builder.Append(item.InnerText + delimiter);
				}
			}

			builder.Append("\r\n");
		}

		//To generate report as Text
		//Generate the report for Excel & CSV
		private string GetReportAsText(string XmlReportInputPath, ActionId reportsType)
		{
			// The XML text comes in through the first parameter. The returned string keeps '#' as
			// the field delimiter, and FinishReport replaces it later.
			string strXml = "";
			MemoryStream stream = new MemoryStream();
			XmlDocument xReportData = new XmlDocument();
			string delimiter = "#";// placeholder delimiter, replaced later for the csv and text output

			try
			{
				xReportData.LoadXml(XmlReportInputPath);
				StringBuilder finalString = new StringBuilder();
				XmlNode rootNode = xReportData.SelectSingleNode("reportXml");
				// Header lines are written first. The record rows are appended after them to the
				// same builder.
				GetCommonReportHeadr(rootNode, ref finalString, reportsType, delimiter);

				// LCL and TEM reports read ReportItem nodes so that each row can also carry the
				// workstation and server name. All other types read every LOGRECORD in the
				// document.
				if (reportsType.Equals(AELoadinConstants.LocalControlListReportActionId) || reportsType.Equals(AELoadinConstants.TEMReportActionId))
				{
					string xPath = "LocalControlListReportInfo/ReportItems/ReportItem";
					if(reportsType.Equals(AELoadinConstants.TEMReportActionId))
						xPath = "TEMReportInfo/ReportItems/ReportItem";

					GetLCLOrTEMReportData(rootNode.SelectNodes(xPath), ref finalString, delimiter);
				}
				else
				{
					GetAEReportData(xReportData.SelectNodes("descendant-or-self::LOGRECORD"), ref finalString, delimiter);
				}

				// The builder text is written to a memory stream and read back, so the result is
				// the text written by the StreamWriter.
				StreamWriter writer = new StreamWriter(stream);
				writer.Write(finalString);
				writer.Flush();
				stream.Seek(0, SeekOrigin.Begin);
				using (StreamReader reader = new StreamReader(stream))
				{
					strXml = reader.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				m_tracer.Trace("AntiExecutableLoadin::GetReportAsText: ERROR: Unhandled Exception. " + ex.Message);
				// On any error an empty string is returned, so the text and CSV files are stored
				// empty.
				return "";
			}
			return strXml;
		}

		//Genarte the Report in Text / Csv format for AE Limited Access, All Violations, Most Violated Programs & Most Violated machines
		private void GetAEReportData(XmlNodeList xmlNodeList, ref StringBuilder builder, string delimiter)
		{
			// Each record becomes one row of its child values. After a description or SHA1 element
			// the delimiter is cleared, and it stays cleared for the rest of that row.
			foreach (XmlNode logRecord in xmlNodeList)
			{
				foreach (XmlNode logRecordItem in logRecord.ChildNodes)
				{
					//CR16672 - There should be no "space" in the description for reports, but for some reason when we included the same delimiter for description it was not working as expected
					if (logRecordItem.LocalName == AEResourceManager.GetString("tag_repXml_Description") || logRecordItem.LocalName == "SHA1")
						delimiter = "";
					builder.Append(logRecordItem.InnerText + delimiter);
				}
				builder.Append("\r\n");
				// Restored after each row because a description or SHA1 field may have cleared it.
				delimiter = "#";
			}
		}

		//Genarte the Report in Text / Csv format for Local Controll List and Touch enable Machine report 
		private void GetLCLOrTEMReportData(XmlNodeList xmlNodeList, ref StringBuilder builder, string delimiter)
		{
			// Each log record row is its child values followed by the workstation name and server
			// name from the enclosing ReportItem, with no delimiter after the server name.
			foreach (XmlNode item in xmlNodeList)
			{
				string wksName = item.SelectSingleNode("WksName").InnerText;
				string serverName = item.SelectSingleNode("SERVERNAME").InnerText;

				foreach (XmlNode log in item.SelectNodes("LOGDETAILS/LOGRECORD"))
				{
					foreach (XmlNode logRecord in log.ChildNodes)
					{
						builder.Append(logRecord.InnerText + delimiter);
					}

					builder.Append(wksName + delimiter);
					builder.Append(serverName);
					builder.Append("\r\n");
				}
			}
		}

		/// <summary>
		/// Copies every file in the shared Images folder into the report's Images subfolder so the
		/// HTML can reference them. Any failure, such as a missing folder, is caught and the report
		/// is kept without images.
		/// </summary>
		private void AddImagesForReports(ICoreConsole console, ReportId reportId)
		{
			try
			{
				// Built from the common application data folder, so every user of the machine sees
				// the same path.
				string reportImagePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Loadins\\Anti-Executable\\Images\\";
				DirectoryInfo dirImagesReport = new DirectoryInfo(reportImagePath);
				foreach (FileInfo image in dirImagesReport.GetFiles())
				{
					console.ReportManager.AddFile(reportId, image.FullName, @".\Images\");
				}
			}
			catch (Exception)
			{				
			}
		}
		#endregion Private Methods

		#region Interface implementations
		/// <summary>
		/// Only sets the flag. FinishReport acts on it once all task events have arrived.
		/// </summary>
		public void OnReportCancelled(object sender, ReportCancelledEventArgs args)
		{
			m_bReportHasBeenCancelled = true;
		}

		/// <summary>
		/// Every event counts toward completion, even one that is not ActionResult or has a null
		/// task id. Only ActionResult events add data.
		/// </summary>
		public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
		{	
			++m_onTaskEventCount;

			if (null != taskId && (ETaskEventType.ActionResult & taskEventType) == ETaskEventType.ActionResult)
			{
				// With several servers, each connection that has the loadin is asked for this task
				// id's status. Every one that returns a status adds its workstation data.
				if (m_coreConsoleMultiServer != null)
				{
					foreach (ICoreConsole console in m_coreConsoleMultiServer.CurrentServerConnections)
					{

						if (console.HasLoadin(AELoadinConstants.AEProductId) )
						{
							TaskStatus taskStat = console.TaskProcessor.GetTaskStatus(taskId);
							if(null != taskStat)
							{
								AddReportData(taskStat, taskId);
							}
						}
					}
				}
				else
				{
					TaskStatus taskStat = m_console.TaskProcessor.GetTaskStatus(taskId);
					if (null != taskStat)
					{
						AddReportData(taskStat, taskId);
					}
				}
			}

			// When the event count reaches the task count, the report is built from the gathered
			// records. The state is then reset so this instance can run another report.
			if (m_onTaskEventCount == m_tasksAddedCount)
			{
				// Finish the report here...
				FinishReport(m_console, m_ReportGenArgs, m_ReportItemList);
			
				// Reset to be able to generate the next report
				this.m_ReportItemList.Clear();
				m_onTaskEventCount = 0;
				m_tasksAddedCount = 0;
				m_iSucceedWksCount = 0;
				m_bReportHasBeenCancelled = false;
			}
		}
		#endregion Interface implementations
	}		
}
