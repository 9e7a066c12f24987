/*
 * Upgrades a workstation by sending an installer package and running it remotely, then reports one
 * result through info.Done. A workstation whose recorded build already reaches this assembly's
 * build finishes at once with success. Older or unknown ones must first pass a protection-mode
 * check. The package name comes from the workstation's OS info, and the install command line is
 * built from the task parameters. The remote installer's msiResult decides the outcome: report
 * success, wait for a deferred install or a reboot, or compare scan-expiry event counts taken
 * before and after to classify a failure.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using System.Threading;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class UpgradeAEActionProcessor : Obvilix.Console.SDK.ActionProcessor
    {
        private static Tracing m_tracer = new Tracing("AntiExecutableLoadin", "UpgradeAEActionProcessor");
        protected INetworkCommunication netcomm;
        private AEDBHandler m_AEDBHandler;
        private ICoreServer m_coreServer;

        public UpgradeAEActionProcessor(INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(wmiHelper)
        {
            this.netcomm = wmiHelper;
            m_coreServer = i_coreServer;
        }

        #region Methods
        /// <summary>
        /// result starts as failed. Every return path ends in exactly one info.Done call.
        /// </summary>
        public override void ProcessActionThreadProc(object obj)
        {
            ActionThreadProcInfo info = (ActionThreadProcInfo)obj;
            TaskActionResult result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            //********************************** Check Protection *********************
            bool bDisable = true;
            String strObvilixNameSpace;
            bool isOlderVersion = WksInfoHelper.IsOlderOrEmptyVersion(info.DataStoreAccessHelper, info.WorkstationId, out strObvilixNameSpace);
            // Older or unknown versions take the check below, and that includes an empty or "1700"
            // version. Current versions need no upgrade.
            if (isOlderVersion)   // Need to disable it
            {
                CWMIPasswordHandler pwdHandler = new CWMIPasswordHandler(info, netcomm);

                Object[] InputParam = new Object[] { "Mode", "int", (int)EMode.eProtection };
                if (pwdHandler.PrepareInputParam(ref result, ref InputParam) == false)
                {
                    info.Done(result);
                    return;
                }
                // With bForUninstallation false, maintenance mode blocks as well as eEnable and
                // eTEMode. A query that throws does not block.
                if ((WksInfoHelper.GetOlderVersionProtectionMode(InputParam, info, netcomm, ref bDisable, strObvilixNameSpace, false))
                    && bDisable == false)
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.uninstallError_ProtectionEnable);
                    info.Done(result);
                    return;
                }
            }
            else
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                info.Done(result);
                return;
            }

            //***************** Check End ********************************************

            m_AEDBHandler = new AEDBHandler(info.DataStoreAccessHelper);

            // If the parameters are not UpgradeAEActionParams, nothing is sent. result then keeps
            // what the protection check left: failed, unless the password step inside
            // PrepareInputParam replaced it.
            UpgradeAEActionParams upgradeAEActionParams = info.TaskActionParams as UpgradeAEActionParams;
            if (upgradeAEActionParams != null)
            {
                WksOsInfo wksOSInfo = m_AEDBHandler.GetWorkstationOsInfo(info.WorkstationId);
                m_tracer.Trace(string.Format("***### In UpgradeAEActionProcessor::ProcessActionThreadProc, OsType: {0}, OsBits: {1}.",
                    wksOSInfo.OsType, wksOSInfo.OsBits));

                // The package name is derived from the OS type and bitness read just above.
                string msiFileName = m_AEDBHandler.GetWksMsiName(wksOSInfo);

                // Send the MSI to the host
                string localPath = null;

                // Get last scan expiry event count.
                int scanExpiryEvenCountBeforeUpgrade = GetFaveLastScanExpiryEventCount(info, false);

                // localPath is later passed to Install and DeleteSentFile, so an empty one is
                // treated as a failed send.
                CommunicationResult sendfileret = netcomm.SendFile(info.WorkstationId, info.ConnectionInfo, msiFileName, true, EObvilixDataLocation.eCommonAppData, out localPath);
                if (sendfileret.Failed)
                {
                    result = TaskActionResult.CreateTaskCommunicationResult(sendfileret);
                }
                else if (string.IsNullOrEmpty(localPath))
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.installError_SendFileFailed);
                }
                else
                {
                    // Only these four OS types select ServerLicenseKey; every other type uses
                    // EnterpriseLicenseKey.
                    bool isServerOS = wksOSInfo.OsType == OsType.WinServer2012 ||
                        wksOSInfo.OsType == OsType.WinServer2003 ||
                        wksOSInfo.OsType == OsType.WinServer2008 ||
                        wksOSInfo.OsType == OsType.WinServer2008R2;

                    // Gives "DOM\admin" when a domain is set and "admin" when it is not.
                    String strAeAdminUser = string.IsNullOrEmpty(upgradeAEActionParams.WksConnectionInfo.DomainName) ? upgradeAEActionParams.WksConnectionInfo.WksUserName :
                        upgradeAEActionParams.WksConnectionInfo.DomainName + "\\" + upgradeAEActionParams.WksConnectionInfo.WksUserName;

                    // Every property value is quoted and escaped. A typical result is
                    // AEADMINUSER="DOM\admin" ISSCANENABLED="1" AEADMINPSW="..."
                    // TRUSTEDUSRPSW="...". ISSCANENABLED is always 1, while SCANDLL and
                    // ISFAVCOMPATIBILITYENABLED appear only when their flags are set.
                    String strCmdLine = "AEADMINUSER=\"" + EscapeMsiPropertyValue(strAeAdminUser) + "\"";

                    strCmdLine += " ISSCANENABLED=\"" + 1 + "\"";
                    if (upgradeAEActionParams.ScanDLLEnabled)
                    {
                        strCmdLine += " SCANDLL=\"" + 1 + "\"";
                    }
                    if (upgradeAEActionParams.FavCompatibilityEnabled)
                    {
                        strCmdLine += " ISFAVCOMPATIBILITYENABLED=\"" + 1 + "\"";
                    }

                    strCmdLine += " AEADMINPSW=\"" + EscapeMsiPropertyValue(upgradeAEActionParams.AEAdminPassword) + "\"";
                    strCmdLine += " TRUSTEDUSRPSW=\"" + EscapeMsiPropertyValue(upgradeAEActionParams.AETrustedPassword) + "\"";
                    String strLicKey;
                    if (isServerOS)
                    {
                        strLicKey = upgradeAEActionParams.ServerLicenseKey;
                    }
                    else
                    {
                        strLicKey = upgradeAEActionParams.EnterpriseLicenseKey;
                    }
                    // The decrypted key overwrites strLicKey. AEPRODUCTKEY is added only for a
                    // non-empty key whose decryption reports success; otherwise the property is
                    // left out.
                    if (string.IsNullOrEmpty(strLicKey) == false
                        && MsiHelper.DecryptString(strLicKey, out strLicKey))
                    {
                        strCmdLine += " AEPRODUCTKEY=\"" + EscapeMsiPropertyValue(strLicKey) + "\"";
                    }

                    if (upgradeAEActionParams.DeferReboot)
                    {
                        // REBOOT=ReallySuppress is the standard Windows Installer property that
                        // suppresses any restart the install would trigger.
                        strCmdLine += " REBOOT=\"ReallySuppress\"";
                    }

                    DataStoreAccessHelper temp_DataStoreAccessHelper = m_coreServer.CreateDataStoreAccessHelper(false);
                    // This will let console know that the workstation has done the last action on this task, so we don't need to restart polling again
                    TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, temp_DataStoreAccessHelper);

                    // Send the install command to the host
                    object[] objInstallParameters = new object[]{
                        "msiFilenameAndPath", "string", localPath,
                        "commandLineOptions", "string", strCmdLine
                    };
                    Object[] objResultArray;
                    // If this call fails, the msiResult switch and DeleteSentFile are both
                    // skipped.
                    CommunicationResult installret = netcomm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|ProductUpdater_2|", "Install", objInstallParameters, out objResultArray);

                    if (installret.Failed)
                    {
                        result = TaskActionResult.CreateTaskCommunicationResult(installret);
                    }
                    else
                    {
                        // The unboxing cast requires msiResult to come back as a boxed int.
                        int iMsiInstallReturn = (int)netcomm.RetrieveParamValue(objResultArray, "msiResult");
                        switch (iMsiInstallReturn)
                        {
                            case (int)MSISUCCESSRETURN.MSI_INSTALL_PASSED:
                            case (int)MSISUCCESSRETURN.MSI_INSTALL_DEFERREBOOT:
                                // A pass without deferred reboot is reported as succeeding.
                                if (upgradeAEActionParams.DeferReboot)
                                {
                                    //Wait for Install to complete.
                                    TaskSynchronizationHelper syncHelper = new TaskSynchronizationHelper(temp_DataStoreAccessHelper);
                                    // Any fraction is dropped, so a period of 610 with a span of
                                    // 30 gives 20 waits.
                                    int iWaitTime = (int)(upgradeAEActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);  //Calculate the number of time spans to wait for.
                                    result = syncHelper.WaitForDeferInstallation(info.WorkstationId, iWaitTime);
                                }
                                else
                                {
                                    result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                                }
                                break;

                            case (int)MSISUCCESSRETURN.MSI_INSTALL_FORCEDREBOOT:
                                {
                                    //Wait for Reboot operation to complete.
                                    TaskSynchronizationHelper syncHelper = new TaskSynchronizationHelper(temp_DataStoreAccessHelper);
                                    int iWaitTime = (int)(upgradeAEActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);  //Calculate the number of time spans to wait for.
                                    // Passes true here; the uninstall path passes false to the
                                    // same wait.
                                    result = syncHelper.WaitForWksRebootCompletion(info.WorkstationId, iWaitTime, true);
                                    break;
                                }
                            case (int)MSISUCCESSRETURN.MSI_ERROR_INSTALL_FAILURE:
                                {
                                    // Installer returned fatal failure, check whether a new scan expiry event was logged.
                                    int scanExpiryEvenCountAfterUpgrade = GetFaveLastScanExpiryEventCount(info, true);
                                    // For example, 3 events before and 4 after reports
                                    // Installer_NotInstallIFoldScan, while equal counts report
                                    // plain failure. The after-count call sleeps 15 seconds before
                                    // reading.
                                    if (scanExpiryEvenCountAfterUpgrade > scanExpiryEvenCountBeforeUpgrade)
                                    {
                                        result = new AELoadinActionResult(EAELoadinActionFailureCode.Installer_NotInstallIFoldScan);
                                    }
                                    else
                                    {
                                        result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                                    }
                                    break;
                                }
                            default:
                                // Any other installer code, including unlisted ones, becomes
                                // installError_MethodFailed.
                                result = new AELoadinActionResult(EAELoadinActionFailureCode.installError_MethodFailed);
                                break;
                        }

                        // Delete the sent file
                        netcomm.DeleteSentFile(info.WorkstationId, info.ConnectionInfo, localPath);
                    }
                }

            }

            // Same range rule as the uninstall action: codes outside it pass through, codes inside
            // it are rebuilt as an AELoadinActionResult.
            if (result.ResultCode < (int)EAELoadinActionFailureCode.installError_ProgramBlocked || result.ResultCode > (int)EAELoadinActionFailureCode.uninstallError_MSIAlreadyInProcess)
            {
                info.Done(result);
                return;
            }

            //Process result codes
            TaskActionResult retResult = new AELoadinActionResult((EAELoadinActionFailureCode)(result.ResultCode));
            info.Done(retResult);
        }

        /// <summary>
        /// Doubles every double quote so the value stays inside its quoted property, turning ab"c
        /// into ab""c. A null stays null and adds nothing when concatenated.
        /// </summary>
        private static string EscapeMsiPropertyValue(string value)
        {
            return value == null ? value : value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Returns the number of scan-expiry log entries for this workstation and product, or 0
        /// when the list is null. With bWaitForResult set, it first blocks the worker thread for 15
        /// seconds.
        /// </summary>
        private int GetFaveLastScanExpiryEventCount(ActionThreadProcInfo i_info, bool bWaitForResult)
        {
            if (bWaitForResult)
            {
                Thread.Sleep(15000);
            }

            int iLogHistoryCount = 0;

            LogHistoryResult logHistoryResult = i_info.DataStoreAccessHelper.GetLogHistory(i_info.WorkstationId, AELoadinConstants.AEProductId, (int)EProductEvents.eScanExpiryProductType);

            List<ProductEvent> logHistoryForLastScanExpiry = logHistoryResult.DataMap[i_info.WorkstationId];
            if (logHistoryForLastScanExpiry != null)
            {
                iLogHistoryCount = logHistoryForLastScanExpiry.Count;
            }

            return iLogHistoryCount;
        }
        #endregion

        #region Properties
        public override ActionId ActionId { get { return AELoadinConstants.UpgradeAntiExecutableActionId; } }
        #endregion
    }
}
