/*
 * Part of the Anti-Executable console loadin that builds Central Control List reports and answers
 * the console's requests for node actions, status text and action handling. A report is first
 * written as XML by CreateFileReportXml. ProcessXMLToFinishReport then transforms it to HTML
 * through an XSLT file and flattens it to semicolon text with GetReportAsText. It checks the XML,
 * HTML, text and CSV copies, plus image files, into the console's report manager and selects the
 * new report node. GetScopeNodeActions decides which actions appear for the product group, for
 * policy groups under an "Anti-Executable" parent and for report nodes, and HandleProductAction
 * routes a chosen action by whether its group id is a GUID. The first visit to the product group
 * may start a background thread that checks whether the central list is empty and marshals a
 * notification dialog back to the console's UI thread.
 */
using System;
using System.Diagnostics;
using Obvilix.Console.Common;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using System.Text;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using System.Management;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.PCI;
using Obvilix.Console.SDK.Extensions;
using System.ServiceModel;
using System.Xml.Schema;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AntiExecutableLoadin : Loadin, IActionHandler
    {
        /// <summary>
        /// Parses the XML report and outputs a XML report and an HTML report
        /// </summary>
        /// <param name="xmlReport">in memory xml report</param>
        /// <param name="console">Console, used for selecting the finished report</param>
        /// <param name="reportGenArgs">information for the report</param>
        /// <param name="bFiles">true for a file report, false for a publisher report</param>
        private void ProcessXMLToFinishReport(MemoryStream xmlReport, ICoreConsole console, ReportGenerationArgs reportGenArgs, bool bFiles)
        {
            // Nothing is produced unless the XML stream holds data and an XSLT path is set;
            // otherwise the method returns without touching the report manager or the console's
            // selection.
            if (xmlReport != null && xmlReport.Length > 0 && reportGenArgs.XsltFilePath != null)
            {
                string xmlOut = null;
                string htmlOut = null;
                string txtOut = null;
                string csvOut = null;
                // The HTML stream is disposed at the end of this block, so every read of it has to
                // happen inside.
                using (MemoryStream htmlReport = ParseXmlToHtml(xmlReport, reportGenArgs.XsltFilePath))
                {
                    //write out our reports to strings
                    xmlReport.Seek(0, SeekOrigin.Begin);
                    // Disposing this StreamReader also disposes xmlReport, so this is the last use
                    // of the caller's stream.
                    using (StreamReader reader = new StreamReader(xmlReport))
                    {
                        xmlOut = reader.ReadToEnd();
                    }
                    htmlReport.Seek(0, SeekOrigin.Begin);
                    using (StreamReader reader = new StreamReader(htmlReport))
                    {
                        htmlOut = reader.ReadToEnd();
                    }
                    // GetReportAsText returns an empty string when parsing fails, in which case
                    // the text and CSV files are added with empty contents.
                    txtOut = GetReportAsText(xmlOut, bFiles);
                    // Text rows use ';' after each field; the CSV copy turns each into a comma and
                    // the .txt copy into a tab, so 'Time;File;' becomes 'Time,File,' and
                    // 'Time\tFile\t'.
                    csvOut = txtOut.Replace(";", ",");
                    txtOut = txtOut.Replace(";", "\t");
                    // m_reportInfo is passed by ref, so CheckinReport may replace the value held
                    // in reportGenArgs before the file names are written into it; those names
                    // reach the report manager through the UpdateReportInfo call further down.
                    OwnerConsole.ReportManager.CheckinReport(ref reportGenArgs.m_reportInfo, true);
                    reportGenArgs.m_reportInfo.RawDataFilename = reportGenArgs.m_reportName + ".xml";
                    reportGenArgs.m_reportInfo.BaseHtmlFilename = reportGenArgs.m_reportName + ".htm";
                    {
                        string stringBase = "";
                        if (reportGenArgs.m_reportInfo.BaseHtmlFilename.Length > 0)
                        {
                            ReportGenerationArgs tmpReportGenArgs = new ReportGenerationArgs();
                            tmpReportGenArgs = reportGenArgs;
                            stringBase = tmpReportGenArgs.m_reportInfo.BaseHtmlFilename;
                            // Drops the four-character '.htm' extension to get the base name for
                            // every added file, e.g. 'Weekly.htm' becomes 'Weekly', giving
                            // '\Weekly.xml', '\Weekly.htm', '\Weekly.txt' and '\Weekly.csv'.
                            stringBase = stringBase.Substring(0, stringBase.Length - 4);
                        }
                        else
                        {
                            // Falls back to the report's name when no HTML file name is present.
                            stringBase = reportGenArgs.ReportName;
                        }
                        OwnerConsole.ReportManager.AddFileContents(reportGenArgs.m_reportId, xmlOut, "\\" + stringBase + ".xml");
                        OwnerConsole.ReportManager.AddFileContents(reportGenArgs.m_reportId, htmlOut, "\\" + stringBase + ".htm");

                        OwnerConsole.ReportManager.AddFileContents(reportGenArgs.m_reportId, txtOut, "\\" + stringBase + ".txt");
                        OwnerConsole.ReportManager.AddFileContents(reportGenArgs.m_reportId, csvOut, "\\" + stringBase + ".csv");

                        // Image files are added under an Images subfolder of the report; any
                        // failure there is swallowed inside AddImagesForReports and does not stop
                        // finalization.
                        AddImagesForReports(OwnerConsole, reportGenArgs.m_reportId);

                        // Pushes the file names set above into the stored report info before the
                        // report is finalized.
                        OwnerConsole.ReportManager.UpdateReportInfo(reportGenArgs.m_reportInfo);
                        OwnerConsole.FinalizeReport(reportGenArgs.m_reportId);

                        // After finalization the report is looked up among the Reports root node's
                        // children by display name, and each child whose name matches is passed to
                        // SelectScopeNode.
                        IConsoleScopeNode reportRootNode = console.GetConsoleScopeNode(ConsoleNode.Reports);
                        foreach (IConsoleScopeNode node in reportRootNode.ScopeNodeChildren)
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

        /// <summary>
        /// Creates the XML report from the report data
        /// </summary>
        /// <param name="reportInfo">file information obtained from Central List</param>
        /// <returns>Memory stream containing the XML report</returns>
        public MemoryStream CreateFileReportXml(Dictionary<ServerId, List<FileInformation>> reportInfo, Dictionary<ServerId, String> serverIdToName, String identiFileWebsite)
        {
            // The stream is created here and returned even when writing fails, in which case it
            // holds whatever was written before the exception.
            MemoryStream xmlReportInMemory = new MemoryStream();
            // Emitted only as the docVersion attribute of the root element.
            const String Version = "1.0.1";
            XmlWriter writer = null;

            try
            {
                writer = XmlWriter.Create(xmlReportInMemory);
                // Writes the XML declaration with standalone="yes"; everything after it goes
                // through WriteRaw, so the writer neither escapes nor checks it, and free-text
                // values such as file, computer and user names are escaped with
                // SecurityElement.Escape beforehand.
                writer.WriteStartDocument(true);

                String reportSubTitle = AEResourceManager.GetString("tag_wlv_CCLFileReport_SubTitle");
                // Closes each per-server section opened by the header string below.
                String tableEndTag = "</CentralControlListFileReportInfo>";

                //Write out the report
                //Write out the summary
                String summary = String.Format("<reportXml title=\"{0}\" docVersion=\"{1}\"><reportTitle>{2}</reportTitle><reportSubTitle>{3}</reportSubTitle><reportPrint>{4}</reportPrint><reportSummary><SummaryTitle>{5}</SummaryTitle><SummaryInfo><SummaryDesc><tagLabel>{6}</tagLabel><Value>{0}</Value></SummaryDesc><SummaryDesc><tagLabel>{7}</tagLabel><Value>{8}</Value></SummaryDesc><SummaryDesc><tagLabel>{9}</tagLabel><Value>{10}</Value></SummaryDesc></SummaryInfo></reportSummary>"
                                                , AEResourceManager.GetString("tag_wlv_CentralControlListFileReport")
                                                , Version
                                                , AEResourceManager.GetString("tag_wlv_Report_Title")
                                                , reportSubTitle
                                                , AEResourceManager.GetString("tag_wlv_Report_Print")
                                                , AEResourceManager.GetString("tag_wlv_Rep_ReportSummary")
                                                , AEResourceManager.GetString("tag_wlv_Rep_ReportName")
                                                , AEResourceManager.GetString("tag_wlv_Rep_ReportCreated")
                                                , DateTime.Now.ToString()
                                                , AEResourceManager.GetString("tag_wlv_Rep_ReportRange")
                                                , DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortDateString());

                // The root element opened here stays open until the final '</reportXml>'.
                // Placeholder {0} fills both the title attribute and the report-name value, and
                // the report range is today's short date repeated on both sides of a dash.
                writer.WriteRaw(summary);

                //Write out the file report
                foreach (ServerId serverId in reportInfo.Keys)
                {
                    // Each server key gets its own CentralControlListFileReportInfo section with a
                    // column header block. The resource strings are repeated per section, and the
                    // escaped web address goes into URL.
                    string Header = String.Format("<CentralControlListFileReportInfo><CCLFileReportInfo><colHeader1>{0}</colHeader1><colHeader2>{1}</colHeader2><colHeader3>{2}</colHeader3><URL>{3}</URL><colHeader4>{4}</colHeader4><colHeader5>{5}</colHeader5><SERVERNAMECOL>{6}</SERVERNAMECOL><EmptyReportMsg>{7}</EmptyReportMsg></CCLFileReportInfo>"
                                                , AEResourceManager.GetString("tag_Report_TimeStamp")
                                                , AEResourceManager.GetString("tag_Report_FileName")
                                                , AEResourceManager.GetString("tag_Report_Hash")
                                                , System.Security.SecurityElement.Escape(identiFileWebsite)
                                                , AEResourceManager.GetString("tag_Report_ComputerName")
                                                , AEResourceManager.GetString("tag_Report_User")
                                                , AEResourceManager.GetString("tag_Report_ServerName")
                                                , AEResourceManager.GetString("tag_Report_EmptyMsg"));

                    // The header block is written raw, so its element names and order must match
                    // what GetReportAsText looks for when it builds the text header row.
                    writer.WriteRaw(Header);
                    string formatExp = "<SERVERNAME>{0}</SERVERNAME>";
                    // A server id missing from serverIdToName yields an empty SERVERNAME element
                    // rather than an exception.
                    string serverName = serverIdToName.ContainsKey(serverId) ? serverIdToName[serverId] : "";
                    string formattedexp = String.Format(formatExp, System.Security.SecurityElement.Escape(serverName));
                    writer.WriteRaw(formattedexp);

                    String formatString = "<ITEM><TIMESTAMP>{0}</TIMESTAMP><FILENAME>{1}</FILENAME><HASH>{2}</HASH><COMPUTERNAME>{3}</COMPUTERNAME><USER>{4}</USER></ITEM>";
                    // An empty file list still produces the header and server name, so the section
                    // appears with no ITEM rows.
                    foreach (FileInformation fileInfo in reportInfo[serverId])
                    {
                        // The field order TIMESTAMP, FILENAME, HASH, COMPUTERNAME, USER is the
                        // column order GetReportAsText writes for each row.
                        String FileEntry = String.Format(formatString, fileInfo.EntryAddedTime.ToString(), System.Security.SecurityElement.Escape(fileInfo.FileName), fileInfo.Signature, System.Security.SecurityElement.Escape(fileInfo.ComputerName), System.Security.SecurityElement.Escape(fileInfo.UserName));
                        writer.WriteRaw(FileEntry);
                    }
                    writer.WriteRaw(tableEndTag);
                }

                writer.WriteRaw("</reportXml>");
            }
            catch (ArgumentException)
            {
                // Each handled failure shows an error box and falls through to finally and the
                // return, so callers receive a partly written stream instead of an exception.
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (InvalidOperationException)
            {
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            //.Net has several for some reason for some issues which indicates path too long
            catch (System.IO.IOException)
            {
                // Any I/O failure is reported with the path-too-long message, whatever its
                // specific cause.
                String m = AEResourceManager.GetString("tag_RepNoti_PathOrNameTooLong");
                OwnerConsole.ShowMessageBox(m, AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (UnauthorizedAccessException)
            {
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_AccessDenied"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (System.Security.SecurityException)
            {
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_AccessDenied"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                if (writer != null)
                {
                    // Flushing pushes raw text still buffered in the writer into the memory stream
                    // before it is handed back.
                    writer.Flush();
                    writer.Close();
                }
            }
            return xmlReportInMemory;
        }

        /// <summary>
        /// Loads the XSLT file and applies it to the whole XML stream, writing the output into a
        /// new memory stream that the caller owns and disposes. Every listed exception type, and
        /// any other, is swallowed, so a missing stylesheet or malformed XML returns the stream as
        /// it stands instead of raising an error.
        /// </summary>
        internal MemoryStream ParseXmlToHtml(Stream xmlReport, string xsltFileName)
        {
            //parse XML to HTML using the XSLT
            Dictionary<string, XslCompiledTransform> _reportCache = new Dictionary<string, XslCompiledTransform>();

            XslCompiledTransform myXslTransform = null;
            MemoryStream htmlReport = new MemoryStream();
            XmlWriter htmlReportWriter = XmlWriter.Create(htmlReport);
            try
            {
                if (_reportCache.ContainsKey(xsltFileName))
                {
                    myXslTransform = _reportCache[xsltFileName];
                }
                else
                {
                    myXslTransform = new XslCompiledTransform();
                    myXslTransform.Load(xsltFileName);
                    _reportCache.Add(xsltFileName, myXslTransform);
                }

                // Rewinds because the stream is normally positioned at its end after
                // CreateFileReportXml has written it.
                xmlReport.Seek(0, SeekOrigin.Begin);
                XmlReader xmlReader = XmlReader.Create(xmlReport);
                //use transformation functions
                myXslTransform.Transform(xmlReader, htmlReportWriter);
            }
            //catch specific exceptions
            catch (ArgumentNullException) { }
            catch (XsltException) { }
            catch (System.IO.FileNotFoundException) { }
            catch (DirectoryNotFoundException) { }
            catch (System.UriFormatException) { }
            catch (XmlException) { }
            catch (Exception) { }

            return htmlReport;
        }

        /// <summary>
        /// Parses the XML text with XDocument.Parse and flattens it into semicolon-delimited lines.
        /// The output is the title, subtitle and summary title separated by line breaks, then one
        /// 'label;value' line per summary entry. After that, each server section gives a
        /// 'column;server' line, a header row and one row per ITEM.
        /// </summary>
        private String GetReportAsText(String XmlReportInputPath, bool bFiles)
        {
            String ReportOutText = "";

            try
            {
                StringBuilder sb = new StringBuilder();

                // newLine leaves a blank line after the title and subtitle, while newReportLine
                // ends a single row.
                String newLine = "\r\n\r\n";
                String newReportLine = "\r\n";

                String delimiter = ";";
                XDocument xDoc = XDocument.Parse(XmlReportInputPath);

                XElement root = xDoc.Root;
                sb.Append(root.ElementValue<string>("reportTitle"));

                sb.Append(newLine);
                sb.Append(root.ElementValue<string>("reportSubTitle"));
                sb.Append(newLine);
                sb.Append(root.ElementValue<string>("reportSummary/SummaryTitle"));
                sb.Append(newReportLine);

                XElement summary = root.Element("reportSummary");
                XElement summaryInfo = summary.Element("SummaryInfo");
                // SummaryDesc is found at any depth under SummaryInfo. A missing reportSummary or
                // SummaryInfo element throws when dereferenced, landing in the catch below and
                // making the whole result empty.
                foreach (XElement summaryDesc in summaryInfo.Descendants("SummaryDesc"))
                {
                    sb.Append(summaryDesc.ElementValue<string>("tagLabel") + delimiter);
                    sb.Append(summaryDesc.ElementValue<string>("Value"));
                    sb.Append(newReportLine);
                }

                sb.Append(newReportLine);
                //Enumerate through each file report
                String strRootTag = "";
                String strTag = "";
                // bFiles chooses between the file report and publisher report element names; the
                // rest of the walk is the same for both.
                if (bFiles)
                {
                    strRootTag = "CentralControlListFileReportInfo";
                    strTag = "CCLFileReportInfo";
                }
                else
                {
                    strRootTag = "CentralControlListPublisherReportInfo";
                    strTag = "CCLPublisherReportInfo";
                }

                // Each server section is found by its root tag anywhere below the document root.
                foreach (XElement fileReportXml in root.Descendants(strRootTag))
                {
                    if (fileReportXml != null)
                    {
                        XElement fileReport = fileReportXml.Element(strTag);
                        if (fileReport != null)
                        {
                            XElement serverNameCol = fileReport.Element("SERVERNAMECOL");
                            XElement serverName = fileReportXml.Element("SERVERNAME");

                            // A section lacking either the SERVERNAMECOL label or the SERVERNAME
                            // element is skipped entirely, including its rows.
                            if (serverNameCol != null && serverName != null)
                            {
                                sb.Append(serverNameCol.Value + delimiter);
                                sb.Append(serverName.Value);
                                sb.Append(newReportLine);
                                sb.Append(newReportLine);

                                // The header row takes every child of the info block except URL
                                // and SERVERNAMECOL, in document order, each followed by the
                                // delimiter. For a file report that is the five column labels
                                // followed by the EmptyReportMsg text.
                                foreach (XElement Header in fileReport.Elements())
                                {
                                    if (Header != null && Header.Name != "URL")
                                    {
                                        if (Header.Name != "SERVERNAMECOL")
                                        {
                                            sb.Append(Header.Value + delimiter);
                                        }
                                    }
                                }

                                sb.Append(newReportLine);

                                // Each ITEM becomes one row of its child values in document order,
                                // each followed by the delimiter, so every row ends with a
                                // trailing ';'.
                                foreach (XElement Item in fileReportXml.Descendants("ITEM"))
                                {
                                    foreach (XElement fileContents in Item.Elements())
                                    {
                                        sb.Append(fileContents.Value + delimiter);
                                    }
                                    sb.Append(newReportLine);
                                }
                            }
                        }
                    }
                }

                ReportOutText = sb.ToString();
            }
            catch (Exception e)
            {
                // Any failure is traced and reported as an empty string rather than as partial
                // text.
                m_tracer.Trace("AntiExecutableLoadin::GetReportAsText: ERROR: Unhandled Exception. " + e.Message);
                return "";
            }
            return ReportOutText;
        }

        /// <summary>
        /// Adds each file in the shared Anti-Executable Images folder under CommonApplicationData
        /// to the report at the relative '.\Images\' location. A missing folder or a failed add is
        /// swallowed, and files added before the failure stay in the report.
        /// </summary>
        private void AddImagesForReports(ICoreConsole console, ReportId reportId)
        {
            try
            {
                String reportImagesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Loadins\\Anti-Executable\\Images\\";
                DirectoryInfo imagesDir = new DirectoryInfo(reportImagesPath);
                foreach (FileInfo fileInfo in imagesDir.GetFiles())
                {
                    console.ReportManager.AddFile(reportId, fileInfo.FullName, @"." + "\\Images" + "\\");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null for every event id after tracing the call.
        /// </summary>
        public override string GetEventDescription(int eventId)
        {
            m_tracer.Trace("AntiExecutableLoadin::GetEventDescription");
            return null;
        }
        /// <summary>
        /// Only ManageWorkstations nodes get actions here. Every other node type, and any group
        /// matching neither branch, returns null rather than an empty list.
        /// </summary>
        public override IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions, GroupId group)
        {
            List<ActionInfo> actions = null;
            switch (nodeType)
            {
                case ConsoleNode.ManageWorkstations:
                    // A GUID group id marks the product's own group, while non-GUID ids are
                    // treated as policy groups, matching the split in HandleProductAction.
                    if (group.isGuid)
                    {
                        if (group.Equals(AELoadinConstants.AELoadinGroupId))
                        {
                            // The flag makes the check run at most once while it stays set. It is
                            // set even when no thread starts, so a known server and user pair also
                            // suppresses later checks.
                            if (!_EmptyCCLNotificationShown)
                            {
                                // A user counts as known only when the connected server id has an
                                // entry in ServerNameToUserNames and that entry contains the
                                // connected user name.
                                bool serverUserIsArleadyKnown = m_aeConsoleConfiguration.ServerNameToUserNames.ContainsKey(_ConnectedServerId)
                                                               && m_aeConsoleConfiguration.ServerNameToUserNames[_ConnectedServerId].Contains(_ConnectedUserName);
                                if (!serverUserIsArleadyKnown)//if the user never worked with Identi-File server on this Core
                                {
                                    // The emptiness check runs on a background thread, so the
                                    // action query returns without waiting. IsBackground lets the
                                    // process exit without joining it, and CurrentUICulture makes
                                    // resource lookups on that thread use the loadin's culture.
                                    new Thread(new ThreadStart(EmptyCCLNotificationProc))
                                    {
                                        IsBackground = true,
                                        CurrentUICulture = AEResourceManager.CurrCulture
                                    }.Start();//show notification balloon if  CentralList is empty
                                }
                                _EmptyCCLNotificationShown = true; //notification will not be shown again
                            }

                            // The product group offers two actions: managing the central list and
                            // creating a new policy.
                            actions = new List<ActionInfo>();

                            actions.Add(m_ManageCentralList);
                            actions.Add(m_NewPolicyAction);
                        }
                        break;
                    }
                    else
                    {
                        // Policy groups are recognized through their parent: only a parent named
                        // 'Anti-Executable', compared case-insensitively in the current culture,
                        // yields policy actions.
                        GroupInfo gInfo = OwnerConsole.GroupsManager.GetGroupInfo(group);
                        if (gInfo.Parent != null)
                        {
                            GroupInfo parentGroupInfo = OwnerConsole.GroupsManager.GetGroupInfo(gInfo.Parent);

                            if (parentGroupInfo != null && parentGroupInfo.Name.Equals("Anti-Executable", StringComparison.CurrentCultureIgnoreCase))
                            {
                                actions = new List<ActionInfo>();

                                actions.Add(m_policyControlCenterAction);
                                actions.Add(m_policyViewControlCenterAction);
                                actions.Add(m_CopyPolicyAction);

                                String groupName = OwnerConsole.GroupsManager.GetGroupInfo(group).Name;
                                // The default policy can be opened, copied, imported and exported
                                // but not renamed or deleted, so those two actions are left out
                                // for it.
                                if (!groupName.Equals(AELoadinConstants.defaultPolicyName))
                                {
                                    actions.Add(m_RenamePolicyAction);
                                    actions.Add(m_DeletePolicyAction);
                                }

                                actions.Add(m_ImportPolicyAction);
                                actions.Add(m_ImportPolicyActionForPowerUser);
                                actions.Add(m_ExportPolicyAction);
                            }
                        }
                        break;
                    }
            }
            return actions;
        }

        /// <summary>
        /// Runs on the thread started from GetScopeNodeActions. It builds its own
        /// CentralListFileManager and shows the dialog only if the list is empty.
        /// </summary>
        private void EmptyCCLNotificationProc()
        {
            CentralListFileManager cclMgr = new CentralListFileManager(OwnerConsole, this.ProductInfo);
            if (cclMgr.IsCentralListEmpty())
            {
                ShowEmptyCCLNotificationDlg();
            }
        }

        public delegate void EmptyCCLNotificationDlgDelegate();

        public void ShowEmptyCCLNotificationDlg()
        {
            if (OwnerConsole.InvokeRequired)
            {
                // Off the UI thread, the method queues itself on the console's thread with
                // BeginInvoke and returns at once; the queued call then finds InvokeRequired false
                // and shows the dialog there.
                OwnerConsole.BeginInvoke(new EmptyCCLNotificationDlgDelegate(ShowEmptyCCLNotificationDlg), null);
                return;
            }
            CentralListEmptyInfoDlg notificationDlg = new CentralListEmptyInfoDlg(OwnerConsole, ConnectedUserName, ConnectedServerIp);
            notificationDlg.StartPosition = FormStartPosition.CenterScreen;
            OwnerConsole.ShowDialog(notificationDlg);

            // If the user chose to manage the list from the notification, the central list editor
            // opens right away, wired to the same ListSaved handler as the Manage Central List
            // action.
            if (notificationDlg.ManageCentralList)
            {
                // A connected user name of 'Unknown' is replaced by the Windows account name of
                // the console process.
                String user = ConnectedUserName.Equals("Unknown") ? Environment.UserName : ConnectedUserName;
                AntiExecutableCentralList form = new AntiExecutableCentralList(OwnerConsole, ProductInfo, _PolicyNameToSettings, user);
                form.ListSaved += new ListSavedEventHandler(antiExecutableCentralList_ListSaved);

                form.StartPosition = FormStartPosition.CenterScreen;
                OwnerConsole.ShowDialog(form);
            }
        }

        /// <summary>
        /// Maps a workstation status item to column text. Missing items and unlisted item ids show
        /// the column's no-value string, and text values are shown as they are. Policy ids become
        /// policy names, and other values are treated as EAntiExecutableEvent values and shown
        /// through their description.
        /// </summary>
        public override string GetStatusItemDisplayString(StatusItemInfo columnInfo, WorkstationStatus workstationStatus)
        {
            StatusItem statusItem = null;
            statusItem = workstationStatus[columnInfo.StatusItemId];

            if (statusItem == null)
            {
                return columnInfo.NoValueDisplayString;
            }

            if (statusItem.StatusItemId.Equals(m_sidAeLicense) || statusItem.StatusItemId.Equals(m_sidAeLogging) || statusItem.StatusItemId.Equals(m_sidAeMouseKeyboard)
                || statusItem.StatusItemId.Equals(m_sidAeProtection) || statusItem.StatusItemId.Equals(m_sidAeStealth) || statusItem.StatusItemId.Equals(m_sidVersion) || statusItem.StatusItemId.Equals(AELoadinConstants.m_sidAEPolicyId))
            {
                if (statusItem.Value != null && statusItem.ItemType == StatusItemType.Text)
                {
                    // A text value of exactly '1700' is shown as the no-value string instead of
                    // itself.
                    if (statusItem.Value.ToString().Equals("1700"))
                    {
                        return columnInfo.NoValueDisplayString;
                    }
                    else
                    {
                        return statusItem.Value.ToString();
                    }
                }
                else if (statusItem.Value != null && !(statusItem.Value is DBNull))
                {
                    if (statusItem.StatusItemId.Equals(m_sidAePolicyId))
                    {
                        int id;
                        // A value that does not parse as an int, or equals -1, shows the no-value
                        // string. For example, '4' shows the name of the policy whose Id is 4, or
                        // the default policy name if none has it.
                        if (int.TryParse(statusItem.Value.ToString(), out id) && id != -1)
                            return GetPolicyNameFromPolicyId(id);
                        else return columnInfo.NoValueDisplayString;
                    }
                    if (statusItem.StatusItemId.Equals(m_sidVersion))
                    {
                        // The version item's value is parsed from its string form and cast to the
                        // enum; int.Parse throws on non-numeric text, and that is not caught here.
                        int id = int.Parse(statusItem.Value.ToString());
                        return this.GetAntiExecutableEventDisplayString((EAntiExecutableEvent)id);
                    }
                    // Any other listed item casts its boxed value straight to
                    // EAntiExecutableEvent, which throws InvalidCastException if the boxed value
                    // cannot be unboxed to the enum.
                    return this.GetAntiExecutableEventDisplayString((EAntiExecutableEvent)statusItem.Value);
                }
            }

            return columnInfo.NoValueDisplayString;
        }

        /// <summary>
        /// Searches the known policies by Id one by one; an id with no match falls back to the
        /// default policy name rather than failing.
        /// </summary>
        private string GetPolicyNameFromPolicyId(int policyId)
        {
            foreach (PolicySettings policySettings in _PolicyNameToSettings.Values)
            {
                if (policyId == policySettings.Id)
                    return policySettings.Name;
            }
            return AELoadinConstants.defaultPolicyName;
        }

        private string GetAntiExecutableEventDisplayString(EAntiExecutableEvent antiExecutableEvent)
        {
            try
            {
                // Get Enum values description
                DescriptionAttribute[] descs = (DescriptionAttribute[])antiExecutableEvent.GetType().GetField(antiExecutableEvent.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
                // The Description attribute text is used as a resource key and the localized
                // string is returned, while a member without the attribute is shown by its enum
                // name. For a value that is not a defined member, ToString gives digits such as
                // '42', GetField returns null, and the resulting exception leads to the catch.
                return descs.Length > 0 ? AEResourceManager.GetString(descs[0].Description) : antiExecutableEvent.ToString();
            }
            catch (Exception e)
            {
                m_tracer.Warning("Got exception in GetAntiExecutableEventDisplayString(): " + e.Message);
                // Falls back to the numeric value, e.g. '42', when the reflection lookup throws.
                return ((int)antiExecutableEvent).ToString();
            }
        }


        #region Loadin Implementation

        /// <summary>
        /// Returns the HelpContexts object set by the console extender.
        /// </summary>
        public override Obvilix.Console.SDK.HelpContexts HelpContexts
        {
            get { return m_helpContexts; }
        }

        /// <summary>
        /// Absolute filepath of the help file.
        /// </summary>
        public override string HelpFilepath
        {
            get { return m_helpFilepath; }
        }

        /// <summary>
        /// Informs the console of product icons. This property returns the IconInfo objects (found in ConsoleCommonTypes.cs).
        /// Each of these contains resource ID and the name of the file the icon should be loaded from.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IconInfo> ProductIcons
        {
            get { return m_antiExecutableProductIcons; }
        }

        /// <summary>
        /// Informs the console of action icons. This property returns the IconInfo objects (found in ConsoleCommonTypes.cs).
        /// Each of these contains resource ID and the name of the file the icon should be loaded from. 16x16 and 32x32 action icons
        /// are not available on the workstation list due to space constraints.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IconInfo> ActionIcons
        {
            get { return m_antiExecutableActionIcons; }
        }

        public override Obvilix.Console.SDK.ProductInfo ProductInfo
        {
            get { return m_antiExecutableLoadinInfo; }
        }

        /// <summary>
        /// This function is called in response to a console initiated shutdown.
        /// </summary>
        /// <param name="maxWaitMs">Function should block in order to perform any shutdown actions that may be essential to the loadin.
        /// If shutdown exceeds this duration the DLL may be unloaded before the function completes.</param>
        public override void Shutdown(int maxWaitMs)
        {
            // The service host is closed gracefully first. A communication or timeout failure
            // falls back to Abort, and the reference is cleared in finally, so a later Shutdown
            // skips this block.
            if (RDBServiceHost != null)
            {
                try
                {
                    RDBServiceHost.Close();
                }
                catch (CommunicationException )
                {
                    RDBServiceHost.Abort();
                }
                catch (TimeoutException )
                {
                    RDBServiceHost.Abort();
                }
                finally
                {
                    RDBServiceHost = null;
                }
            }
            // Event subscriptions are removed after the service host has been shut down.
            UnsubscribeToEvents();
            m_tracer.Trace("AntiExecutableLoadin::Shutdown");
        }

        public override IList<StatusItemInfo> StatusInfo
        {
            get
            {
                m_tracer.Trace("AntiExecutableLoadin::StatusInfo");
                return m_antiExecutableStateVariables;
            }
        }

        /// <summary>
        /// Reads the task dictionary from the product's .dat file in the console directory, using
        /// DeserializationBinder to map stored types. It then truncates the file and writes the
        /// same dictionary back, so the file is rewritten with the types as they now resolve. Any
        /// failure, such as a missing file, is swallowed without telling the caller.
        /// </summary>
        private void UpgradeTasksData()
        {
            try
            {
                Dictionary<TaskId, Obvilix.Console.SDK.Task> tasks;

                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new DeserializationBinder();

                String tasksDataFilePath = m_AELoadinSettings.AEConsoleDir + AELoadinConstants.AEProductId + ".dat";
                using (Stream stream = File.Open(tasksDataFilePath, FileMode.Open))
                {
                    tasks = (Dictionary<TaskId, Obvilix.Console.SDK.Task>)formatter.Deserialize(stream);
                    stream.Close();
                }

                // The read stream is disposed before the same path is reopened with Truncate, so
                // the two opens never overlap.
                using (Stream stream2 = File.Open(tasksDataFilePath, FileMode.Truncate))
                {
                    formatter.Serialize(stream2, tasks);
                    stream2.Close();
                }
            }
            catch (Exception)
            {
                
            }
        }


        public override IList<PrivilegeGroup> DefaultPrivilegeGroups
        {
            get
            {
                return m_defaultPrivilegeGroups;
            }
        }

        /// <summary>
        /// Report nodes get the export action only when the requested actions include the
        /// Anti-Executable report action id; everything else returns null.
        /// </summary>
        public override IList<ActionInfo> GetScopeNodeActions(ConsoleNode nodeType, IList<ActionId> requestedActions)
        {
            List<ActionInfo> actions = null;
            switch (nodeType)
            {
                case ConsoleNode.Report:
                    if (requestedActions != null && requestedActions.Contains(m_AEReportActionInfo.ActionId))
                    {
                        if (actions == null)
                        {
                            actions = new List<ActionInfo>();
                        }
                        actions.Add(m_exportAEReportAction);
                    }
                    break;
            }

            return actions;
        }

        /// <summary>
        /// The obsolete overload does nothing; actions arrive through the overload that takes the
        /// action and the scope node.
        /// </summary>
        [Obsolete]
        public override void HandleProductAction(ActionId actionId)
        {
        }

        public override void HandleProductAction(Obvilix.Console.SDK.ActionInfo action, IConsoleScopeNode scopeNode)
        {
            // Nodes without group info are ignored. A non-GUID group id means a policy group and
            // goes to HandleAEPolicyNodeAction with the group info, while a GUID id means the
            // product group and goes to HandleAEProductNodeAction.
            if (scopeNode.HasGroupInfo)
            {
                GroupId groupId = scopeNode.GroupInfo.Id;
                if (!groupId.isGuid)
                {
                    HandleAEPolicyNodeAction(action.ActionId, scopeNode.GroupInfo);
                }
                else
                {
                    HandleAEProductNodeAction(action.ActionId);
                }
            }
        }

        /// <summary>
        /// Handles the two product-group actions offered by GetScopeNodeActions; any other action
        /// id is ignored.
        /// </summary>
        public void HandleAEProductNodeAction(ActionId actionId)
        {
            if (actionId.Equals(AELoadinConstants.AntiExecutableManageCentralList))
            {
                String user = ConnectedUserName.Equals("Unknown") ? Environment.UserName : ConnectedUserName;
                AntiExecutableCentralList form = new AntiExecutableCentralList(OwnerConsole, ProductInfo, _PolicyNameToSettings, user);
                form.ListSaved += new ListSavedEventHandler(antiExecutableCentralList_ListSaved);
                form.StartPosition = FormStartPosition.CenterScreen;
                OwnerConsole.ShowDialog(form);
            }
            else if (actionId.Equals(AELoadinConstants.NewPolicy))
            {
                // Takes a snapshot of the current policy names, which is passed to the dialog and
                // reused below for the duplicate check.
                List<string> existingPoliciesList = new List<string>(_PolicyNameToSettings.Keys);
                NewPolicyDialog newPolicyNameDlg = new NewPolicyDialog(existingPoliciesList);
                newPolicyNameDlg.StartPosition = FormStartPosition.CenterScreen;
                DialogResult result = OwnerConsole.ShowDialog(newPolicyNameDlg);

                if (result == DialogResult.OK && !String.IsNullOrEmpty(newPolicyNameDlg.PolicyName))
                {
                    String enteredName = newPolicyNameDlg.PolicyName;
                    // An entered name already in the snapshot, or a null result from
                    // CreateNewPolicy, leaves the policy dictionary and console groups unchanged.
                    if (!existingPoliciesList.Contains(enteredName))
                    {
                        PolicySettings newPolicySettings = _PolicyManager.CreateNewPolicy(enteredName);
                        if (newPolicySettings != null)
                        {
                            // The new policy is registered under the name returned in its settings
                            // before its console group is created.
                            _PolicyNameToSettings.Add(newPolicySettings.Name, newPolicySettings);
                            CreatePolicyGroupIfRequired(OwnerConsole.GroupsManager, newPolicySettings);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
