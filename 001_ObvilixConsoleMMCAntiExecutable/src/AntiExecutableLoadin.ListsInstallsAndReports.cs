/*
 * Drives the Anti-Executable console actions that prepare workstation tasks and build reports. The
 * list helpers parse a list XML string, put a file path into its PATHNAME node and return the
 * updated XML through a ref parameter. The task helpers show modal dialogs and, on OK, fill an out
 * parameter object that carries a timeout taken from m_aeServerConfiguration. GenerateReport picks
 * a console, gets a unique report name through NewReportDialog, registers the report and passes
 * the date range and workstations to ServerBasedAEReport. Central Control List reports branch off
 * to GenerateCCLReport, which queries each server connection (or the single owner console) and
 * builds the report XML itself.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using System.ServiceModel;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using CoreServices = Obvilix.Console.SDK.Services;
using System.Xml;
using System.Xml.Xsl;
using System.Management;
using System.Xml.XPath;
using System.Transactions;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using Obvilix.Console.MMC.AntiExecutable;
using Obvilix.Console.Common.Licensing;
using Microsoft.SqlServer.Management.Sdk.Sfc;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AntiExecutableLoadin : Loadin, IActionHandler
    {
        #region Public Methods

        /// <summary>
        /// Returns false for null or empty input, for XML that LoadXml rejects (the exception is
        /// traced) and for a document without a root element. Otherwise it returns true, even when
        /// PATHNAME is missing. On the early-return and parse-failure paths the caller's XML is
        /// left unchanged. Example:
        /// "&lt;WL&gt;&lt;PATHNAME/&gt;&lt;ITEMS/&gt;&lt;DLLITEMS/&gt;&lt;/WL&gt;" with
        /// "C:\lists\wl.xml" comes back with that path as the PATHNAME text, shows the empty-list
        /// warning and returns true.
        /// </summary>
        private bool AddPathAndValidateWhiteList(ref string i_strWhiteListXml, string i_strFilePath)
        {
            bool bRetVal = false;
            if (string.IsNullOrEmpty(i_strWhiteListXml) || string.IsNullOrEmpty(i_strFilePath))
            {
                return bRetVal;
            }
            try
            {

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(i_strWhiteListXml);

                XmlNode rootNode = xmlDocument.DocumentElement;
                if (rootNode != null)
                {
                    // SelectSingleNode with a bare name matches only a direct child of the root,
                    // so a PATHNAME nested deeper is not updated.
                    XmlNode pathNameNode = rootNode.SelectSingleNode("PATHNAME");
                    if (pathNameNode != null)
                    {
                        pathNameNode.InnerText = i_strFilePath;
                        // OuterXml serializes the whole document again, so the caller receives the
                        // full re-serialized XML including the new path, not just the changed
                        // node.
                        i_strWhiteListXml = xmlDocument.OuterXml;
                    }

                    XmlNode itemNode = rootNode.SelectSingleNode("ITEMS");
                    XmlNode DLLNode = rootNode.SelectSingleNode("DLLITEMS");

                    bool bIsExeEmpty = false;
                    // The emptiness test runs only when both ITEMS and DLLITEMS are present; if
                    // either is missing, bIsExeEmpty stays false and no warning appears.
                    if (itemNode != null && DLLNode != null)
                    {
                        // The inner XML of both nodes is concatenated, so the list counts as empty
                        // only when neither holds any content: "" + "" gives an empty string,
                        // while "" + "<ITEM/>" does not.
                        string strInnerXml = itemNode.InnerXml;
                        strInnerXml += DLLNode.InnerXml;
                        bIsExeEmpty = string.IsNullOrEmpty(strInnerXml);

                    }


                    // The warning only informs; the method still returns true, so an empty list is
                    // accepted once the user dismisses the box.
                    if (bIsExeEmpty)
                    {
                        OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_Msg_Warning_Empty_WL"),
                            AEResourceManager.GetString("tag_NoticeMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }




                    bRetVal = true;

                }

            }
            catch (Exception ex)
            {
                m_tracer.Trace("Exception in AddPathAndValidateWhiteList. Exception : " + ex.Message);
            }
            return bRetVal;
        }

        /// <summary>
        /// Uses the same parsing and PATHNAME update as the whitelist variant and gives the same
        /// false results for empty input, unparsable XML or a missing root, but shows no message
        /// box. It returns true once a root element is found, whether or not PATHNAME, ITEMS or
        /// DLLITEMS exist.
        /// </summary>
        private bool AddPathAndValidateBlackList(ref string i_strBlackListXml, string i_strFilePath)
        {
            bool bRetVal = false;
            if (string.IsNullOrEmpty(i_strBlackListXml) || string.IsNullOrEmpty(i_strFilePath))
            {
                return bRetVal;
            }
            try
            {

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(i_strBlackListXml);

                XmlNode rootNode = xmlDocument.DocumentElement;
                if (rootNode != null)
                {
                    XmlNode pathNameNode = rootNode.SelectSingleNode("PATHNAME");
                    if (pathNameNode != null)
                    {
                        pathNameNode.InnerText = i_strFilePath;
                        // As with the whitelist, the caller's string changes only when PATHNAME is
                        // present; when it is absent the method returns true and hands back the
                        // input unchanged.
                        i_strBlackListXml = xmlDocument.OuterXml;
                    }

                    XmlNode itemNode = rootNode.SelectSingleNode("ITEMS");
                    XmlNode DLLNode = rootNode.SelectSingleNode("DLLITEMS");

                    bool bIsExeEmpty = false;
                    if (itemNode != null && DLLNode != null)
                    {
                        string strInnerXml = itemNode.InnerXml;
                        strInnerXml += DLLNode.InnerXml;
                        bIsExeEmpty = string.IsNullOrEmpty(strInnerXml);
                    }

                    bRetVal = true;
                }

            }
            catch (Exception ex)
            {
                m_tracer.Trace("Exception in AddPathAndValidateBlackList. Exception : " + ex.Message);
            }
            return bRetVal;
        }

        /// <summary>
        /// This function shows messages if Frozen Mode is enabled for workstation(s).
        /// </summary>
        /// <param name="i_selectedWorkstations">Extracting frozen mode settings and contains workstions. <Return value> removing workstations from list, in which the frozen mode is enabled</param>
        /// <returns>Return true, if no workstation is in frozen mode. Otherwise returns false</returns>
        private bool CheckDFreezeWktStatus(ref TaskWorkstations i_selectedWorkstations)
        {
            bool bRetVal = true;
            bool bRetCheckWksInDFrozenMode = false;
            AEEnableDFreezeMModeCompDlg dlgEnableDFMCompatibility = new AEEnableDFreezeMModeCompDlg();
            dlgEnableDFMCompatibility.objDataStoreAccessHelper = OwnerConsole.CreateDataStoreAccessHelper();
            // Passes false and the workstation list by reference, so any change the dialog makes
            // to the list reaches the caller through this method's ref parameter. The frozen count
            // is then read from nDFFrozenModeWorkStationsCount on the same dialog object.
            dlgEnableDFMCompatibility.CheckSelectedWktInFrozenMode(bRetCheckWksInDFrozenMode, ref i_selectedWorkstations);
            // Only a positive count shows the warning dialog and turns the result to false. With a
            // count of 0 the dialog is never displayed and the method returns true. Example: three
            // selected, one frozen gives a count of 1, so the warning is shown and false is
            // returned.
            if (dlgEnableDFMCompatibility.nDFFrozenModeWorkStationsCount > 0)
            {
                dlgEnableDFMCompatibility.SetDFreezeWktWarningMessage(dlgEnableDFMCompatibility.nDFFrozenModeWorkStationsCount);
                dlgEnableDFMCompatibility.ShowDialog(ForegroundWindow.Instance);
                bRetVal = false;
            }

            return bRetVal;
        }
        /// <summary>
        /// Uninstallation of Anti-Executable workstation Agent.
        /// </summary>
        private bool UninstallAntiExecutableWks(TaskWorkstations selectedWorkstations, out UninstallAEActionParams uninstallTaskConfig)
        {
            bool retVal = false;
            uninstallTaskConfig = null;
            // Nothing is built unless the user confirms the reboot notice with OK. Cancel leaves
            // uninstallTaskConfig null and returns false, so callers check the return value before
            // using the out parameter.
            DialogResult result = OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_tar_UnInstallWks_RebootRequired"),
                 AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                         MessageBoxButtons.OKCancel,
                         MessageBoxIcon.Information);
            if (result == DialogResult.OK)
            {
                // The configured TimeSpan is passed as milliseconds; for example, a 5-minute
                // timeout becomes 300000.
                double dTotalMilliSeconds = m_aeServerConfiguration.ConfigureAEOrUninstallTimeOut.TotalMilliseconds;
                uninstallTaskConfig = new UninstallAEActionParams(ProductInfo.WorkstationProductName, dTotalMilliSeconds);
                // TaskName is set from resources after construction, so the task carries the
                // localized uninstall name.
                uninstallTaskConfig.TaskName = AEResourceManager.GetString("tag_cl_TaskNameUninstallAE");
                retVal = true;

            }

            return retVal;
        }

        /// <summary>
        /// Compares only the file-name part of the path against four MSI names from resources,
        /// using exact, case-sensitive string equality. Example: "D:\setup\X.msi" yields "X.msi",
        /// and the method returns true only if that equals one of those four strings.
        /// </summary>
        private bool IsValidWksMsi(string i_FilePath)
        {
            bool retVal = false;
            string strDirName = System.IO.Path.GetFileName(i_FilePath);
            if (strDirName == AEResourceManager.GetString("tag_MsiName_SrvEnt32") ||
                strDirName == AEResourceManager.GetString("tag_MsiName_SrvEnt64") ||
                strDirName == AEResourceManager.GetString("tag_MsiName_WktEnt32") ||
                strDirName == AEResourceManager.GetString("tag_MsiName_WktEnt64"))
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Upgradation of Anti-Executable workstation Agent.
        /// </summary>
        private bool UpgradeOrInstallAntiExecutableWks(TaskWorkstations selectedWorkstations, out UpgradeAEActionParams upgradeTaskConfig, out bool deferReboot)
        {
            bool retVal = false;
            deferReboot = false;
            bool bIsWksAgentInstallable = true;
            upgradeTaskConfig = null;
            AEWksUserCredentialDlg dlg = new AEWksUserCredentialDlg();

           
             // Checks whether a loadin with this product id is present on the console; when it is
             // absent, the config dialog receives false for bIsWksAgentInstallable. The check runs
             // before any dialog opens.
             if (OwnerConsole.HasLoadin(new ProductId(new Guid("{C9B803FF-F88C-4e6c-9F01-D0D42ECD6323}"))) == false)
                {
                    bIsWksAgentInstallable = false;
                }

            // Two dialogs must both return OK: the credential dialog first, then the install
            // configuration dialog. Cancelling either leaves upgradeTaskConfig null and
            // deferReboot false, and the method returns false.
            if (OwnerConsole.ShowDialog(dlg) == DialogResult.OK)
            {

                AEInstallConfigDialog config = new AEInstallConfigDialog(OwnerConsole.CreateDataStoreAccessHelper(),ref selectedWorkstations, bIsWksAgentInstallable);
                if (config.ShowDialog(ForegroundWindow.Instance) == DialogResult.OK)
                {
                    // Workstations that the dialog reports as invalid are removed before the task
                    // parameters are built, so the list used afterwards holds only the remaining
                    // ones.
                    selectedWorkstations.removeWorkstations(config.InvalidWksIdList);
                    string adminPassword = config.AEAdminPassword;
                    string trustedPassword = config.AETrustedPassword;
                    bool whitelistentry = config.AEScanWhiteListEnabled;
                    int fileAttributesToAdd = config.FileAttributesToAdd;
                    bool bFilterDLL = config.AEScanDLLEnabled;
                    bool bFavorCompatibility = config.AEbFavCompatibilityEnabled;
                     // deferReboot is also passed into the task parameters, so the caller's out
                     // value and the task carry the same reboot choice.
                     deferReboot = config.DeferWksRebootEnabled;

                    double dTotalMilliSeconds = m_aeServerConfiguration.InstallOrUpgradeTaskTimeOut.TotalMilliseconds;
                    // Combines the connection info from the credential dialog, the options from
                    // the config dialog and server-wide values from m_aeServerConfiguration
                    // (old-scan setting, licence keys, timeout). The literal false sits between
                    // NotInstallIFoldScan and the timeout in the constructor's argument order;
                    // keep that order when adding arguments.
                    upgradeTaskConfig = new UpgradeAEActionParams(dlg.GetWksConnInfo, adminPassword, trustedPassword, whitelistentry, fileAttributesToAdd, bFilterDLL, bFavorCompatibility,
                         m_aeServerConfiguration.NotInstallIFoldScan, false, dTotalMilliSeconds, m_aeServerConfiguration.AEEnterpriseLicenseKey, m_aeServerConfiguration.AEServerLicenseKey,deferReboot);
                    upgradeTaskConfig.TaskName = AEResourceManager.GetString("tag_cl_TaskNameInstallWksAgent");


                    retVal = true;
                }

            }


            return retVal;
        }
        
        private bool EnableMaintenanceMode(TaskWorkstations selectedWorkstations, out SetMaintenanceActionParams SetMModeTaskConfig)
        {
            bool retVal = false;
            SetMModeTaskConfig = null;
            // Returns false when the dialog is cancelled or when anything throws, in which case
            // the exception message is traced. SetMModeTaskConfig stays null in both cases.
            try
            {
                // The dialog runs in multi-select mode only for two or more workstations; one or
                // zero selected gives false.
                bool bMultiselect = selectedWorkstations.Count > 1 ? true : false;
                // The policy-name-to-settings map and a fixed false go to the dialog. The task
                // parameters come back from the dialog through GetMaintenanceModeParam, using the
                // general task timeout in milliseconds.
                AEMaintenanceModeDlg SetMModeDlg = new AEMaintenanceModeDlg(bMultiselect, _PolicyNameToSettings, false);
                if (SetMModeDlg.ShowDialog(ForegroundWindow.Instance) == DialogResult.OK)
                {
                    double dTotalMilliSeconds = m_aeServerConfiguration.GeneralTaskTimeOut.TotalMilliseconds;
                    SetMModeTaskConfig = SetMModeDlg.GetMaintenanceModeParam(dTotalMilliSeconds);
                    retVal = true;
                }
            }
            catch (Exception exp)
            {
                m_tracer.Trace("Exception occurred in EnableMaintenanceMode. Exception : " + exp.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Copies with overwrite enabled, so an existing file at OutputFilePath is replaced.
        /// Exceptions from FileInfo.CopyTo, such as a missing source, a bad path or denied access,
        /// propagate to the caller.
        /// </summary>
        private void CopyReportFile(string XmlReportInputPath, string OutputFilePath)
        {
            FileInfo infFile = new FileInfo(XmlReportInputPath);
            infFile.CopyTo(OutputFilePath, true);
        }
        /// <summary>
        /// Works as copy then delete rather than a true move. The source is deleted only after the
        /// copy succeeds, so a failed copy leaves the source in place, and an existing destination
        /// is overwritten.
        /// </summary>
        private void MoveReportFile(string XmlReportInputPath, string OutputFilePath)
        {
            FileInfo infFile = new FileInfo(XmlReportInputPath);
            infFile.CopyTo(OutputFilePath, true);
            infFile.Delete();
        }

        #endregion Public Methods

        #region Private Methods

        #region Generate Report functions

        /// <summary>
        /// Entry point for all report actions. CCL report types go straight to GenerateCCLReport
        /// before any console check. For the other types the method picks a console, refuses to run
        /// while the server reports ETL in progress for five specific report types, and requires at
        /// least one workstation. It then loops on the name dialog until a report is registered or
        /// the user cancels, and finally hands the task to ServerBasedAEReport.
        /// </summary>
        public override void GenerateReport(
          ActionId reportType, List<WorkstationInfo> selectedWorkstations)
        {

            m_tracer.Trace("AntiExecutableLoadin::GenerateReport");

            if (reportType.Equals(AELoadinConstants.CCLFileReportActionId) ||
                reportType.Equals(AELoadinConstants.CCLPublisherReportActionId))
            {
                GenerateCCLReport(reportType);
                return;
            }

            bool bRetry;
            DialogResult result;
            ReportGenerationArgs reportGenArgs = new ReportGenerationArgs();
            ReportId reportId = null;

            // With neither console set there is nowhere to register a report, so the method
            // returns silently.
            if (MultiServerOwnerConsole == null && OwnerConsole == null) return;
            ICoreConsole coreConsole = null;
            // In multi-server mode the first current connection is used for dialogs, configuration
            // and report registration; an empty connection list makes the [0] index throw
            // ArgumentOutOfRangeException.
            if (MultiServerOwnerConsole != null)
            {
                coreConsole = MultiServerOwnerConsole.CurrentServerConnections[0];
            }
            else
            {
                coreConsole = OwnerConsole;
            }

            
            if (reportType.Equals(AELoadinConstants.AEReportActionId) || reportType.Equals(AELoadinConstants.TEMReportActionId) ||
                reportType.Equals(AELoadinConstants.MostViolatedMachineReportActionId) || reportType.Equals(AELoadinConstants.MostViolatedProgReportActionId) ||
                reportType.Equals(AELoadinConstants.LocalControlListReportActionId))
            {

                // The as-cast yields null for a missing or differently typed configuration, and
                // the null check then lets generation continue. Only a configuration whose
                // ETLInProgress is true stops these five report types, with an information box.
                AEServerConfiguration aeServerConfig = coreConsole.GetServerLoadinConfiguration(AELoadinConstants.AEProductId) as AEServerConfiguration;
                if (aeServerConfig != null && aeServerConfig.ETLInProgress)
                {
                    coreConsole.ShowMessageBox(AEResourceManager.GetString("tag_report_ETLInProgress"), AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

             
            // An empty workstation list stops here with an error box, before any dialog opens or
            // any report is registered.
            if (selectedWorkstations.Count <= 0)
            {
                coreConsole.ShowMessageBox(AEResourceManager.GetString("tag_Report_NoWksPresentErr"),
                        AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }


            #region Open Dialog box, Wihle Generating Report
            NewReportDialog dlg = new NewReportDialog(coreConsole.CurrentReports, reportType);
            ReportInfo report = null;
            dlg.StartPosition = FormStartPosition.CenterScreen;
            
            // The loop repeats while the dialog was not cancelled and bRetry is false. bRetry
            // starts true on each pass and becomes false when registration fails. A duplicate name
            // (ConsoleException), any other exception or a null reportId therefore reopens the
            // dialog, while a successful registration or Cancel ends the loop.
            do
            {
                bRetry = true;
                result = coreConsole.ShowDialog(dlg);

                if (result != DialogResult.Cancel)
                {

                    // The title defaults to the generic generating-report text and is replaced for
                    // the five recognised report types; any other type keeps the default.
                    string strTitle = AEResourceManager.GetString("tag_GeneratingReport_Title");
                    if (reportType.Equals(AELoadinConstants.TEMReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_TEMode");
                    }
                    else if (reportType.Equals(AELoadinConstants.AEReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_WksReport_SubTitle");
                    }
                    else if (reportType.Equals(AELoadinConstants.LocalControlListReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_LCLReport_SubTitle");
                    }
                    else if (reportType.Equals(AELoadinConstants.MostViolatedProgReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_MVPReportName");
                    }
                    else if (reportType.Equals(AELoadinConstants.MostViolatedMachineReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_MVMReportName");
                    }

                    string strMsg = AEResourceManager.GetString("tag_GeneratingReport_Message");



                    try
                    {
                        // The report is built in memory with all four export formats enabled and
                        // three actions, then CreateReport registers it. The ref argument allows
                        // the manager to replace the instance used afterwards. ProductIcons needs
                        // at least one entry because the first icon's tag is taken; an empty set
                        // throws and lands in the general catch below.
                        report = new ReportInfo(AELoadinConstants.AEProductId, new VersionNumber(AELoadinConstants.AssemblyVersion), true, dlg.ReportName, this.ProductIcons.ToList()[0].tag, RepositoryLocation.BackEnd);
                        report.Attributes.Add("canExportToXml", "true");
                        report.Attributes.Add("canExportToText", "true");
                        report.Attributes.Add("canExportToHtml", "true");
                        report.Attributes.Add("canExportToCsv", "true");
                        report.Actions.Add(AELoadinConstants.AEReportActionId);
                        report.Actions.Add(ObvilixCoreConstants.printReportActionId);
                        report.Actions.Add(ObvilixCoreConstants.emailReportActionId);

                        coreConsole.ReportManager.CreateReport(ref report);

                        // BeginNewReport returns the id used by later steps; a null id counts as
                        // failure and reopens the dialog.
                        reportId = coreConsole.BeginNewReport(dlg.ReportName, report, strTitle, strMsg);

                        if (reportId == null) bRetry = false;

                    }
                    catch (ConsoleException)
                    {
                        // ConsoleException is handled as a name clash: the entered name is
                        // formatted into the message, and the dialog opens again so that a
                        // different name can be entered.
                        bRetry = false;
                        string strExistsAlready = string.Format(AEResourceManager.GetString("tag_ReportNameExistsAlready"), dlg.ReportName);
                        coreConsole.ShowMessageBox(strExistsAlready, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    catch (Exception)
                    {
                        bRetry = false;
                        m_tracer.Trace("AntiExecutableLoadin::GenerateReport: ERROR: Unhandled Exception.");
                    }
                }

            } while (result != DialogResult.Cancel && bRetry == false);

            #endregion

            // A Cancel skips this block, so no server task is started; after a successful
            // registration the block always runs.
            if (result != DialogResult.Cancel)
            {
                #region repGen params for server side operation

                // The dialog values are rebuilt from their date and time components, which drops
                // the sub-second part and the DateTimeKind: 14:05:09.750 becomes 14:05:09.000 with
                // Kind Unspecified.
                DateTime dtFrom = new DateTime(dlg.FromDateTime.Year, dlg.FromDateTime.Month, dlg.FromDateTime.Day,
                    dlg.FromDateTime.Hour, dlg.FromDateTime.Minute, dlg.FromDateTime.Second);
                DateTime dtTo = new DateTime(dlg.ToDateTime.Year, dlg.ToDateTime.Month, dlg.ToDateTime.Day,
                    dlg.ToDateTime.Hour, dlg.ToDateTime.Minute, dlg.ToDateTime.Second);

                // reportGenArgs gathers the XSLT path from the loadin settings, the report type,
                // the IdentiFile URL from the chosen console's server configuration, the truncated
                // range, the registered id and info, the name and the workstation list.
                reportGenArgs.XsltFilePath = m_AELoadinSettings.AEXsltFileFullPath;
                reportGenArgs.ReportsType = reportType;
                reportGenArgs.IdentiFileWebsite = ((AEServerConfiguration)coreConsole.GetServerLoadinConfiguration(AELoadinConstants.AEProductId)).IdentiFileWebServerURL;
                reportGenArgs.m_dtFrom = dtFrom;
                reportGenArgs.m_dtTo = dtTo;
                reportGenArgs.m_reportId = reportId;
                reportGenArgs.m_reportInfo = report;
                reportGenArgs.m_reportName = dlg.ReportName;
                reportGenArgs.workstations = selectedWorkstations;

                // ServerBasedAEReport receives both OwnerConsole and the multi-server console,
                // whichever of them supplied coreConsole above.
                ServerBasedAEReport ReportServerApi = new ServerBasedAEReport();
                ReportServerApi.ReportGenArgs = reportGenArgs;
                ReportServerApi.OwnerConsole = OwnerConsole;
                ReportServerApi.CoreConsoleMultiServer = MultiServerOwnerConsole;

                // The workstation list is wrapped in TaskWorkstations, and the task is created
                // with the same truncated range used in reportGenArgs.
                TaskWorkstations selWkts = new TaskWorkstations(selectedWorkstations);
                ReportActionParams reportActionTaskConfig = new ReportActionParams(reportType, dtFrom, dtTo);
                reportActionTaskConfig.TaskName = "Generate Report";

                ReportServerApi.GenerateReport(reportActionTaskConfig, selWkts);


                #endregion


            }

        }

        /// <summary>
        /// Generates a Central Control List report.
        /// The report data is collected from every connected server.
        /// </summary>
        /// <param name="reportType"> Central Control List File Report/Central Control List Publisher Report</param>
        private void GenerateCCLReport(ActionId reportType)
        {
            // Uses the same console selection as GenerateReport: a silent return when no console
            // exists, otherwise the first multi-server connection or the owner console. No
            // workstation or ETL check applies here.
            if (MultiServerOwnerConsole == null && OwnerConsole == null)
                return;
            ICoreConsole coreConsole = null;

            if (MultiServerOwnerConsole != null)
            {
                coreConsole = MultiServerOwnerConsole.CurrentServerConnections[0];
            }
            else
            {
                coreConsole = OwnerConsole;
            }

            bool bRetry;
            DialogResult result;
            ReportId reportId = null;
            NewReportDialog dlg = new NewReportDialog(coreConsole.CurrentReports, reportType);
            ReportInfo report = null;
            ReportGenerationArgs reportGenArgs = new ReportGenerationArgs();

            dlg.StartPosition = FormStartPosition.CenterScreen;
            // Uses the same retry loop as GenerateReport: a name clash, another exception or a
            // null report id reopens the dialog, and Cancel or success leaves it.
            do
            {
                bRetry = true;
                result = coreConsole.ShowDialog(dlg);

                if (result != DialogResult.Cancel)
                {

                    // The file-report subtitle is the default, so any type other than the
                    // publisher report gets it.
                    string strTitle = AEResourceManager.GetString("tag_wlv_CCLFileReport_SubTitle");
                    if (reportType.Equals(AELoadinConstants.CCLFileReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_CCLFileReport_SubTitle");
                    }
                    else if (reportType.Equals(AELoadinConstants.CCLPublisherReportActionId))
                    {
                        strTitle = AEResourceManager.GetString("tag_wlv_CCLPublisherReport_SubTitle");
                    }
                    string strMsg = AEResourceManager.GetString("tag_GeneratingReport_Message");

                    try
                    {
                        report = new ReportInfo(AELoadinConstants.AEProductId, new VersionNumber(AELoadinConstants.AssemblyVersion), true, dlg.ReportName,
                            this.ProductIcons.ToList()[0].tag, RepositoryLocation.BackEnd);
                        report.Attributes.Add("canExportToXml", "true");
                        report.Attributes.Add("canExportToText", "true");
                        report.Attributes.Add("canExportToHtml", "true");
                        report.Attributes.Add("canExportToCsv", "true");
                        report.Actions.Add(AELoadinConstants.AEReportActionId);
                        report.Actions.Add(ObvilixCoreConstants.printReportActionId);
                        report.Actions.Add(ObvilixCoreConstants.emailReportActionId);

                        coreConsole.ReportManager.CreateReport(ref report);

                        reportId = coreConsole.BeginNewReport(dlg.ReportName, report, strTitle, strMsg);

                        if (reportId == null) bRetry = false;

                    }
                    catch (ConsoleException)
                    {
                        bRetry = false;
                        string strExistsAlready = string.Format(AEResourceManager.GetString("tag_ReportNameExistsAlready"), dlg.ReportName);
                        coreConsole.ShowMessageBox(strExistsAlready, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    catch (Exception)
                    {
                        bRetry = false;
                        m_tracer.Trace("AntiExecutableLoadin::GenerateReport: ERROR: Unhandled Exception.");
                    }
                }

            } while (result != DialogResult.Cancel && bRetry == false);

            if (result != DialogResult.Cancel)
            {
                #region repGen params for server side operation

                DateTime dtFrom = new DateTime(dlg.FromDateTime.Year, dlg.FromDateTime.Month, dlg.FromDateTime.Day,
                    dlg.FromDateTime.Hour, dlg.FromDateTime.Minute, dlg.FromDateTime.Second);
                DateTime dtTo = new DateTime(dlg.ToDateTime.Year, dlg.ToDateTime.Month, dlg.ToDateTime.Day,
                    dlg.ToDateTime.Hour, dlg.ToDateTime.Minute, dlg.ToDateTime.Second);

                reportGenArgs.XsltFilePath = m_AELoadinSettings.AEXsltFileFullPath;
                reportGenArgs.ReportsType = reportType;
                reportGenArgs.IdentiFileWebsite = ((AEServerConfiguration)coreConsole.GetServerLoadinConfiguration(AELoadinConstants.AEProductId)).IdentiFileWebServerURL;
                reportGenArgs.m_dtFrom = dtFrom;
                reportGenArgs.m_dtTo = dtTo;
                reportGenArgs.m_reportId = reportId;
                reportGenArgs.m_reportInfo = report;
                reportGenArgs.m_reportName = dlg.ReportName;


                // The consoles to query are the multi-server connection list itself, or a new list
                // holding only the owner console; each entry is queried once.
                List<ICoreConsole> consoles = new List<ICoreConsole>();
                if (MultiServerOwnerConsole != null)
                {
                    consoles = MultiServerOwnerConsole.CurrentServerConnections;
                }
                else
                {
                    consoles.Add(OwnerConsole);
                }

                // Results are keyed by ServerId. Only one of the two item dictionaries is filled,
                // depending on the report type, while serverIdToName is filled for every console.
                // Dictionary.Add throws ArgumentException if two connections share a ServerId.
                Dictionary<ServerId, List<FileInformation>> reportInfo = new Dictionary<ServerId, List<FileInformation>>();
                Dictionary<ServerId, List<PublisherInformation>> reportPubInfo = new Dictionary<ServerId, List<PublisherInformation>>();
                Dictionary<ServerId, string> serverIdToName = new Dictionary<ServerId, string>();

                foreach (ICoreConsole console in consoles)
                {
                    CentralListFileManager clfm = new CentralListFileManager(console, ProductInfo);

                    
                    if (reportType.Equals(AELoadinConstants.CCLFileReportActionId))
                    {
                        // History is fetched over the range read back from reportGenArgs. A null
                        // result is skipped, so that server gets no entry in the item dictionary,
                        // while an empty list still adds an entry.
                        List<FileInformation> reportItems = clfm.GetCCLFileHistory(reportGenArgs.DateFrom, reportGenArgs.DateTo);
                        if (reportItems != null)
                        {
                            reportInfo.Add(console.ServerId,reportItems);
                        }
                    }
                    else
                    {
                        List<PublisherInformation> reportItems = clfm.GetCCLPublisherHistory(reportGenArgs.DateFrom, reportGenArgs.DateTo);
                        if (reportItems != null)
                        {

                            reportPubInfo.Add(console.ServerId, reportItems);

                        }
                    }
                    // The server name is recorded even when no history came back, so the name
                    // lookup also covers servers without items.
                    string serverName = clfm.GetServerName(console.ServerId);
                    serverIdToName.Add(console.ServerId, serverName);
                }

                // Only the dictionary that matches the report type is passed on; the other one
                // stays empty.
                if (reportType.Equals(AELoadinConstants.CCLFileReportActionId))
                {
                    FinishFileReport(coreConsole, reportGenArgs, reportInfo, serverIdToName);
                }
                else
                {
                    FinishPublisherReport(coreConsole, reportGenArgs, reportPubInfo, serverIdToName);

                }

                #endregion

            }
        }

        /// <summary>
        /// Marks the report as generating, builds its XML with CreateFileReportXml and passes it to
        /// ProcessXMLToFinishReport with true, the flag that tells the file report from the
        /// publisher report. A null dictionary returns before the status update. Any exception from
        /// these steps is caught here and not passed on.
        /// </summary>
        private void FinishFileReport(ICoreConsole console, ReportGenerationArgs reportGenArgs, Dictionary<ServerId, List<FileInformation>> reportItemList, Dictionary<ServerId, string> serverIdToName)
        {

            if (reportItemList == null)
            {
                return;
            }
            try
            {
                console.UpdateReportStatus(reportGenArgs.ReportId, (int)EReportStatus.Generating);
               
                MemoryStream msXmlData = CreateFileReportXml(reportItemList, serverIdToName, reportGenArgs.IdentiFileWebsite);
               
                ProcessXMLToFinishReport(msXmlData, console, reportGenArgs,true);

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Publisher counterpart of FinishFileReport, with the same status update and hand-off. The
        /// XML comes from CreatePublisherReportXml and the flag is false. The same null and
        /// exception handling applies.
        /// </summary>
        private void FinishPublisherReport(ICoreConsole console, ReportGenerationArgs reportGenArgs, Dictionary<ServerId, List<PublisherInformation>> reportItemList, Dictionary<ServerId, string> serverIdToName)
        {

            if (reportItemList == null)
            {
                return;
            }


            try
            {
                console.UpdateReportStatus(reportGenArgs.ReportId, (int)EReportStatus.Generating);

                MemoryStream msXmlData = CreatePublisherReportXml(reportItemList, serverIdToName);

                ProcessXMLToFinishReport(msXmlData, console, reportGenArgs,false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the publisher report XML in a memory stream from raw string fragments: a summary
        /// header, then one block per server with column labels, the server name and one ITEM per
        /// publisher entry, then the closing root tag. On a caught error a message box is shown and
        /// the stream is still returned, possibly holding a partial document. The writes leave the
        /// stream position at its end.
        /// </summary>
        private MemoryStream CreatePublisherReportXml(Dictionary<ServerId, List<PublisherInformation>> reportInfo, Dictionary<ServerId, string> serverIdToName)
        {
            MemoryStream rtStream = new MemoryStream();

            String xmlDocVersion = "1.0.1";

            XmlWriter writer = null;
            try
            {
                // With default settings the writer does not own the stream, so closing the writer
                // in finally leaves rtStream open for the caller.
                writer = XmlWriter.Create(rtStream);
                // Passing true adds standalone="yes" to the declaration. Later fragments go in
                // through WriteRaw, which neither checks nor escapes its input, so each fragment
                // must already be well formed and the tags must be balanced by hand.
                writer.WriteStartDocument(true);

                string strTitle = AEResourceManager.GetString("tag_wlv_CCLPublisherReport_SubTitle");
                // The per-server closing tag is kept separately because strSubTitle opens each
                // server block inside the loop, and the block is closed only after its items are
                // written.
                string strSubTitleClosing = "</CentralControlListPublisherReportInfo>";
                // Placeholder {0} appears twice, as the title attribute and as the report-name
                // value; {8} is the creation time and {10} the range text. The reportXml root
                // opened here stays open until the final WriteRaw after the loop.
                string strSumDescs =
                    "<reportXml title=\"{0}\" docVersion=\"{1}\">" +             // tag_wlv_CentralControlListPublisherReport, xmlDocVersion
                    "<reportTitle>{2}</reportTitle>" +             // tag_wlv_Report_Title
                    "<reportSubTitle>{3}</reportSubTitle>" +             // strTitle
                    "<reportPrint>{4}</reportPrint>" +             // tag_wlv_Report_Print
                    "<reportSummary>" +
                    "<SummaryTitle>{5}</SummaryTitle>" +             // tag_wlv_Rep_ReportSummary
                    "<SummaryInfo>" +
                    "<SummaryDesc>" +
                    "<tagLabel>{6}</tagLabel>" +         // tag_wlv_Rep_ReportName
                    "<Value>{0}</Value>" +
                    "</SummaryDesc>" +
                    "<SummaryDesc>" +
                    "<tagLabel>{7}</tagLabel>" +         // tag_wlv_Rep_ReportCreated
                    "<Value>{8}</Value>" +
                    "</SummaryDesc>" +
                    "<SummaryDesc>" +
                    "<tagLabel>{9}</tagLabel>" +         // tag_wlv_Rep_ReportRange
                    "<Value>{10}</Value>" +
                    "</SummaryDesc>" +
                    "</SummaryInfo>" +
                    "</reportSummary>"
                    ;

                // The argument order must match the placeholder numbers: eleven values for {0} to
                // {10}. The creation value uses DateTime.Now.ToString(), so its format follows the
                // current culture. The range text is built from the current short date on both
                // sides of the dash.
                String summDesc = String.Format(strSumDescs,
                    AEResourceManager.GetString("tag_wlv_CentralControlListPublisherReport"), xmlDocVersion, AEResourceManager.GetString("tag_wlv_Report_Title")
                    , strTitle, AEResourceManager.GetString("tag_wlv_Report_Print"),AEResourceManager.GetString("tag_wlv_Rep_ReportSummary")
                    ,AEResourceManager.GetString("tag_wlv_Rep_ReportName"), AEResourceManager.GetString("tag_wlv_Rep_ReportCreated"), DateTime.Now.ToString(),
                    AEResourceManager.GetString("tag_wlv_Rep_ReportRange"), DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToShortDateString()
                    );
                writer.WriteRaw(summDesc);
        
                // Produces one block per server key. Servers whose history was null have no key
                // and produce no block, while a server with an empty list still gets headers and
                // its name but no ITEM elements.
                foreach (ServerId serverId in reportInfo.Keys)
                {
                    string strSubTitle =
                            "<CentralControlListPublisherReportInfo>" +
                            "<CCLPublisherReportInfo>" +
                            "<colHeader1>{0}</colHeader1>" +             //tag_Report_TimeStamp
                            "<colHeader2>{1}</colHeader2>" +             //tag_Report_PublisherName
                            "<colHeader3>{2}</colHeader3>" +             //tag_Report_SerialNumber
                            "<colHeader4>{3}</colHeader4>" +             //tag_Report_ComputerName
                            "<colHeader5>{4}</colHeader5>" +             //tag_Report_User
                            "<SERVERNAMECOL>{5}</SERVERNAMECOL>" +             //tag_Report_ServerName
                            "<EmptyReportMsg>{6}</EmptyReportMsg>" + //tag_Report_EmptyMsg
                            "</CCLPublisherReportInfo>";

                    string strSubTitleSub = String.Format(strSubTitle,
                        AEResourceManager.GetString("tag_Report_TimeStamp"),
                        AEResourceManager.GetString("tag_Report_PublisherName"),
                        AEResourceManager.GetString("tag_Report_SerialNumber"),
                        AEResourceManager.GetString("tag_Report_ComputerName"),
                        AEResourceManager.GetString("tag_Report_User"),
                        AEResourceManager.GetString("tag_Report_ServerName"),
                        AEResourceManager.GetString("tag_Report_EmptyMsg"));

                    writer.WriteRaw(strSubTitleSub);

                    string strServerNameFormat = "<SERVERNAME>{0}</SERVERNAME>";
                    // A missing name falls back to an empty string. SecurityElement.Escape
                    // replaces <, >, &, quotes and apostrophes with entities, so a name like "A&B"
                    // is written as "A&amp;B".
                    string strServerName = serverIdToName.ContainsKey(serverId) ? serverIdToName[serverId] : "";
                    string strServerNameCol =string.Format(strServerNameFormat,System.Security.SecurityElement.Escape(strServerName));

                    writer.WriteRaw(strServerNameCol);
                  

                    string strItem = "<ITEM>" +
                            "<TIMESTAMP>{0}</TIMESTAMP>" +                        
                            "<PUBLISHERENTRYADDED>{1}</PUBLISHERENTRYADDED>" +
                            "<SERIALNO>{2}</SERIALNO>" +
                            "<COMPUTERNAME>{3}</COMPUTERNAME>" +
                            "<USER>{4}</USER>" +
                            "</ITEM>";

                   
                    // Each row's name, serial number, computer name and user are escaped the same
                    // way; the timestamp is written in its culture-dependent ToString form.
                    foreach (PublisherInformation row in reportInfo[serverId])
                    {                       
                        string strRowXml = string.Format(strItem, 
                            row.DateDiscovered.ToString(),
                            System.Security.SecurityElement.Escape(row.Name),
                            System.Security.SecurityElement.Escape(row.SerialNumber),
                            System.Security.SecurityElement.Escape(row.ComputerName),
                            System.Security.SecurityElement.Escape(row.UserName));

                        writer.WriteRaw(strRowXml);
                        
                    }
                    // Closes the server block opened by strSubTitle; without it the next server's
                    // block would nest inside this one.
                    writer.WriteRaw(strSubTitleClosing);
                }                   

                // Closes the reportXml root opened in the summary fragment.
                writer.WriteRaw("</reportXml>");

            }
            catch (ArgumentException)
            {
                // ArgumentException and InvalidOperationException from building the XML both show
                // the common error message through OwnerConsole.
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop);

            }
            catch (InvalidOperationException)
            {
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_CommonErrorMsg"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop);


            }
            catch (IOException)
            {
                // Any IOException is reported with the path-or-name-too-long message.
                string msg = AEResourceManager.GetString("tag_RepNoti_PathOrNameTooLong");
                OwnerConsole.ShowMessageBox(msg, AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop);


            }
            catch (UnauthorizedAccessException)
            {
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_AccessDenied"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop);

            }
            catch (System.Security.SecurityException)
            {
                OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_RepNoti_AccessDenied"), AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            finally
            {
                // The writer is flushed before it is closed, so buffered output reaches rtStream
                // even after a caught exception.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }

            return rtStream;
        }

        #endregion Generate Report functions

        #endregion Private Methods
    }
}
