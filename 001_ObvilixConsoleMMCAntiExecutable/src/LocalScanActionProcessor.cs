/*
 * Asks a workstation's anti-executable agent to run a new scan with the priority, DLL-scan and
 * limit values from the task parameters. A version check and a license check come first; the scan
 * request is then a single remote "ReScan" call. When the agent accepts it, the result is found by
 * waiting on the task status; otherwise returned codes are mapped to failure results.
 */
using System;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Management;
using System.Net.Sockets;

namespace Obvilix.Console.MMC.AntiExecutable
{
    #region LocalScanActionProccessor

    /// <summary>
    /// Runs one scan request per workstation on a worker thread through ProcessActionThreadProc.
    /// </summary>
    class LocalScanActionProcessor : Obvilix.Console.SDK.ActionProcessor
    {
        private ActionId m_thisActionId;
        private Tracing m_tracer = null;
        private ICoreServer m_coreServer;

        public LocalScanActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer  i_coreServer)
            : base(wmiHelper)
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "SetLicesnseActionProcessor");
            m_thisActionId = actionId;
            this.m_coreServer = i_coreServer;
        }


        public override void ProcessActionThreadProc(Object actionThreadProcInfoObj)
        {
            ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;

            TaskActionResult result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            bool bOnlyComVersionLow = false;
            bool bCompatible = WksInfoHelper.CheckVersionCompitablity(threadProcInfo.DataStoreAccessHelper, threadProcInfo.WorkstationId, ref bOnlyComVersionLow);
            // Only a full mismatch aborts; a version that is just low lets the scan go ahead.
            if (!bCompatible && !bOnlyComVersionLow)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                threadProcInfo.Done(result);
                return;
            }
            // The license check may set result itself; without a valid license the call is skipped
            // and that result is reported.
            bool bIsWksHasValidLicense = WksInfoHelper.IsWksHasValidLicense(threadProcInfo, ref result, this.NetComm);
            if (bIsWksHasValidLicense)
            {
                // Three name/type/value triples; the values go into slots 2, 5 and 8 below.
                object[] arrInputParams = { "ScanPriority", "int", "", "ScanDLLs", "int", "", "FaveScanLimit", "int", ""};
                CWMIPasswordHandler wmiPasswordHandler = new CWMIPasswordHandler(threadProcInfo, this.NetComm);
				// PrepareInputParam takes result by ref and may set it; a false return skips the
				// scan call.
				if(wmiPasswordHandler.PrepareInputParam(ref result, ref arrInputParams))
				{
					LocaScanActionParams LocalScanActionParams = (LocaScanActionParams)(threadProcInfo.TaskActionParams);
					arrInputParams[2] = LocalScanActionParams.ScanPriority;
					arrInputParams[5] = LocalScanActionParams.ScanDll;
					arrInputParams[8] = LocalScanActionParams.FaveScanLimit;

					if (LocalScanActionParams != null)
					{
						DataStoreAccessHelper datastoreAccessHelper = m_coreServer.CreateDataStoreAccessHelper();
						// The helper gets a time stamp for this workstation and is then passed to
						// SetResultCode, which waits on the task status.
						TaskSynchronizationHelper.SetRecentTimeStamp(threadProcInfo.WorkstationId, datastoreAccessHelper);
						object[] objOutArray = null;
						CommunicationResult CR = this.NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId, threadProcInfo.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "ReScan", arrInputParams, out objOutArray);
						if (CR.Failed)
						{
							result = TaskActionResult.CreateTaskCommunicationResult(CR);
						}
						else
						{
							SetResultCode(ref result, objOutArray, LocalScanActionParams, threadProcInfo.WorkstationId, datastoreAccessHelper);
						}
					}
				}
            }

            // Codes 7000 to 7038 are rebuilt as AELoadinActionResult with the same enum value;
            // other codes are passed on unchanged.
            if ((result.ResultCode > 6999) && (result.ResultCode < 7039))
            {
                TaskActionResult actionResult = new AELoadinActionResult((EAELoadinActionFailureCode)result.ResultCode);
                threadProcInfo.Done(actionResult);
            }
            else
            {
                threadProcInfo.Done(result);
            }
        }

        /// <summary>
        /// A positive ReturnValue means the agent accepted the scan; the result then comes from
        /// polling the scan action's status, the timeout divided by the wait span times (e.g. 120 /
        /// 10 gives 12 runs).
        /// </summary>
        private void SetResultCode(ref TaskActionResult result, object[] objOutArray, LocaScanActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
        {
            int retVal = -1, retCode = -1;
            retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
            retCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
            if (retVal > 0)
            {
                int totalRuns = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);

                TaskSynchronizationHelper objTaskSynchronizationHelper = new TaskSynchronizationHelper(objDsah);
                result = objTaskSynchronizationHelper.WaitForTaskStatus(totalRuns, workstationId, AELoadinConstants.InitiateLCLScan.ToString());
            }
            else 
            {

                // Without acceptance, 1244 maps to WMIAuthentication_Failed, 1 to
                // Rescan_NotInstallIFoldScan and any other code to failed.
                if (1244 == retCode)
                {
                    result = new GetAEConfigActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
                }
                else  if (1 == retCode )
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.Rescan_NotInstallIFoldScan);
                }
                    
                else
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                }
            }
        }
        
        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }
    }           
    #endregion LocalScanActionProccessor

}
