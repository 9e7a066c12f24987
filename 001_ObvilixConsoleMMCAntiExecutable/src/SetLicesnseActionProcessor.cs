/*
 * Handles the set-license action for one workstation. It checks that the agent version is
 * compatible, picks the server or enterprise license key from the workstation's recorded OS type,
 * and calls the remote SetLicense method through the network communication layer. A positive
 * ReturnValue from that call leads to a wait on task status for the key; other replies become
 * failure results. Each path ends with exactly one call to info.Done, which reports the final
 * TaskActionResult.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class SetLicesnseActionProcessor : ActionProcessor
    {
        #region ----- Members ------

        Obvilix.Console.SDK.ActionId m_thisActionId;
        Obvilix.Console.Common.Tracing m_tracer;
        /// <summary>
        /// Supplies the data store access helper that is used to set the task timestamp and to wait
        /// on task status.
        /// </summary>
        Obvilix.Console.SDK.ICoreServer m_coreServer;

        #endregion ----- /Members ------

        #region ---- Constructors ------

        public SetLicesnseActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(wmiHelper)
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "SetLicesnseActionProcessor");
            m_thisActionId = actionId;
            m_coreServer = i_coreServer;
        }
        #endregion ----- /Constructors ------

        #region ----- Overridden functions -----

        /// <summary>
        /// The result starts as a generic failure, so a skipped step (password preparation
        /// declined, missing params or both keys empty) reports failure unless the password handler
        /// set a different result.
        /// </summary>
        public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
        {
            Obvilix.Console.SDK.ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfoObj;
            TaskActionResult taskActionResult = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            Boolean m_IsOlderAgent = false;
            bool b = WksInfoHelper.CheckVersionCompitablity(info.DataStoreAccessHelper, info.WorkstationId, ref m_IsOlderAgent);
            // Only an incompatible agent that is not an older agent stops the action here; an
            // older agent carries on.
            if (b == false && m_IsOlderAgent == false)
            {
                taskActionResult = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                info.Done(taskActionResult);
                return;
            }
            // The remote parameter is a name, type and value triple; the value at index 2 is
            // filled in once the key has been chosen.
            object[] param = new object[] { "License", "string", "" };

            CWMIPasswordHandler pwdHdlr = new CWMIPasswordHandler(info, this.NetComm);

            if (pwdHdlr.PrepareInputParam(ref taskActionResult, ref param))
            {
                SetLicenseActionParams taskActionParams = info.TaskActionParams as SetLicenseActionParams;
                // This block runs only when at least one of the two keys is non-empty; the
                // workstation's recent timestamp is set before the remote call is made.
                if (taskActionParams != null &&
                    (!string.IsNullOrEmpty(taskActionParams.EntLicenseKey) || !string.IsNullOrEmpty(taskActionParams.ServerLicenseKey)))
                {
                    DataStoreAccessHelper objDsah = m_coreServer.CreateDataStoreAccessHelper(false);
                    TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, objDsah);

                    string licenseKey = "";

                    // A workstation on one of the four recognised server OS types gets
                    // ServerLicenseKey; any other OS, including an unknown one, gets
                    // EntLicenseKey.
                    if (IsWorkstationOSIsServer(info))
                    {
                        licenseKey = taskActionParams.ServerLicenseKey;
                    }
                    else
                    {
                        licenseKey = taskActionParams.EntLicenseKey;
                    }

                    param[2] = licenseKey;
                    object[] outParam;
                    Obvilix.Console.SDK.CommunicationResult communicationResult = this.NetComm.InvokeRemoteMethod(info.WorkstationId,
                                                                                                   info.ConnectionInfo,
                                                                                                   "root\\Obvilix|AntiExecutable_v2|",
                                                                                                   "SetLicense",
                                                                                                   param,
                                                                                                   out outParam);

                    // A transport failure becomes a communication result; otherwise the remote out
                    // parameters decide the result.
                    if (communicationResult.Failed)
                        taskActionResult = TaskActionResult.CreateTaskCommunicationResult(communicationResult);
                    else
                        SetResultCode(ref taskActionResult, outParam, taskActionParams, info.WorkstationId, licenseKey, objDsah);
                }
            }

            // Codes 7000 to 7038 inclusive are wrapped again as AELoadinActionResult with the code
            // cast to its failure enum; all other results are reported unchanged.
            if (taskActionResult.ResultCode > 6999 && taskActionResult.ResultCode < 7039)
            {
                TaskActionResult taskActionResultErr = new AELoadinActionResult((EAELoadinActionFailureCode)taskActionResult.ResultCode);
                info.Done(taskActionResultErr);
            }
            else
            {
                info.Done(taskActionResult);
            }
        }

        /// <summary>
        /// Replaces result in every branch. A positive ReturnValue hands the outcome to the
        /// synchronization helper, which waits on the "LicenseKey" status for the key that was sent
        /// to this workstation.
        /// </summary>
        private void SetResultCode(ref TaskActionResult result, Object[] objOutArray, SetLicenseActionParams taskActionParams, WorkstationId workstationId, string i_strLicenseKey, DataStoreAccessHelper objDsah)
        {
            int iOutParam = -1, resultCode = -1;
            iOutParam = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
            resultCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
            if (iOutParam > 0)
            {
                TaskSynchronizationHelper tskSyncControler = new TaskSynchronizationHelper(objDsah);
                // The wait count is the task timeout divided by the wait span, truncated to int;
                // for example, a timeout of 300 with a span of 5 gives 60.
                int iMaxWaitTime = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);
                result = tskSyncControler.WaitForTaskStatus(i_strLicenseKey, iMaxWaitTime, workstationId, "LicenseKey");
            }
            //This case is When WMI Authentication is failed
            else if (1244 == resultCode)
            {
                result = new GetAEConfigActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);

            }
            else
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            }

        }

        /// <summary>
        /// Returns false when info is null or when the stored OS type is not one of the four server
        /// types checked below.
        /// </summary>
        private bool IsWorkstationOSIsServer(ActionThreadProcInfo info)
        {
            bool bResult = false;

            if (info == null)
            {
                return bResult;
            }

            AEDBHandler aeDBHandler = new AEDBHandler(info.DataStoreAccessHelper);
            WksOsInfo sqlOsInfoData;
            sqlOsInfoData = aeDBHandler.GetWorkstationOsInfo(info.WorkstationId);
            if (sqlOsInfoData.OsType != OsType.InvalidOSType)
            {
                if ((sqlOsInfoData.OsType == OsType.WinServer2012) || (sqlOsInfoData.OsType == OsType.WinServer2003) || (sqlOsInfoData.OsType == OsType.WinServer2008) || (sqlOsInfoData.OsType == OsType.WinServer2008R2))
                {
                    bResult = true;
                }
            }
            return bResult;
        }
        /// <summary>
        /// Returns the action id that was passed to the constructor.
        /// </summary>
        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }
        #endregion ----- /Overriden functions ------

    }
}
