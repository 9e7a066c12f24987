/*
 * Runs one request to enable or disable TEM on a workstation as an action thread procedure.
 * ProcessActionThreadProc checks version compatibility, the license and the workstation's current
 * state. It then calls the remote SetTEMMode method through the network communication object.
 * SetResultCode turns the reply into a result and, when the call succeeds, waits through
 * TaskSynchronizationHelper for the expected protection mode. Each path shown hands exactly one
 * result to threadProcInfo.Done.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Data;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC.AntiExecutable
{
	internal class TEMActionProcessor : ActionProcessor 
	{
		private ActionId                m_thisActionId;
		private Tracing                 m_tracer;
        /// <summary>
        /// Used to open a separate data store helper for the timestamp and the status wait.
        /// </summary>
        private ICoreServer m_coreServer;


		public TEMActionProcessor(ActionId actionId,INetworkCommunication wmiHelper,ICoreServer i_coreServer) : base (wmiHelper)
		{
			m_tracer            = new Tracing("AntiExecutableLoadin","TEMActionProcessor");
			m_thisActionId      = actionId;
            m_coreServer = i_coreServer;
		}

		#region overridden virtual methods
		public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
		{
			ActionThreadProcInfo threadProcInfo = (ActionThreadProcInfo)actionThreadProcInfoObj;

			// The result starts as a generic failure, so a path that never overwrites it, such as
			// null parameters, reports failure.
			TaskActionResult result = new AELoadinActionResult (EAELoadinActionFailureCode.failed);

			bool bIsWIdentiFileInstalled = false;

			// A failed compatibility check stops the action only when the installed flag comes
			// back false; otherwise processing goes on to the license check.
			if (!WksInfoHelper.CheckVersionCompitablity(threadProcInfo.DataStoreAccessHelper, threadProcInfo.WorkstationId, ref bIsWIdentiFileInstalled))
			{
				if (!bIsWIdentiFileInstalled)
				{
				result = new AELoadinActionResult (EAELoadinActionFailureCode.installError_DiffVersionFound);
				
				threadProcInfo.Done(result);
				return;
				}
			}

            // The license check may write its own failure into result by ref; if it fails, control
            // skips to the final Done call.
            if (WksInfoHelper.IsWksHasValidLicense(threadProcInfo, ref result, NetComm))
            {
                TEMActionParams param = (TEMActionParams)threadProcInfo.TaskActionParams;

                if (param != null)
                {
                    AEDBHandler aeDBHandler = new AEDBHandler(threadProcInfo.DataStoreAccessHelper);

                    // The direction comes from the parameters' action id, not m_thisActionId: the
                    // disable id means disable, and any other id means enable.
                    bool bIsDisableCmd = param.ActionId.Equals(AELoadinConstants.DisableTEMActionId);

                    if (bIsDisableCmd && !aeDBHandler.IsWksInTEMode(threadProcInfo.WorkstationId))
                    {
                        result = new AELoadinActionResult(EAELoadinActionFailureCode.TEMDisableNotAllowed_OnlyTEMEnble);
                        threadProcInfo.Done(result);
                        return;
                    }

                    if (!bIsDisableCmd && aeDBHandler.IsWksAEOffOrMaintenance(threadProcInfo.WorkstationId))
                    {
                        result = new AELoadinActionResult(EAELoadinActionFailureCode.TEModeError_ProtectionDisable);
                        threadProcInfo.Done(result);
                        return;
                    }



                    // Name, type and value triples for the remote call; the values at indexes 2
                    // and 5 are overwritten below after PrepareInputParam, which may replace the
                    // array by ref.
                    object[] inParamArray = new object[]
				    {
					    "Enable", "int", 0,
					    "DurationInMin", "int", 0
				    };

                    CWMIPasswordHandler wmihelper = new CWMIPasswordHandler(threadProcInfo, NetComm);

                    if (wmihelper.PrepareInputParam(ref result, ref inParamArray))
                    {
                        DataStoreAccessHelper dsah = m_coreServer.CreateDataStoreAccessHelper(false);
                        TaskSynchronizationHelper.SetRecentTimeStamp(threadProcInfo.WorkstationId, dsah);

                        // Example: enable with a duration of 30 sends Enable 1 and DurationInMin
                        // 30, while disable sends 0 for both whatever the parameters hold.
                        inParamArray[2] = bIsDisableCmd ? 0 : 1;

                        inParamArray[5] = bIsDisableCmd ? 0 : param.TEMDuration;

                        object[] outParamArray;

                        CommunicationResult comRes = NetComm.InvokeRemoteMethod(threadProcInfo.WorkstationId,
                                                                                        threadProcInfo.ConnectionInfo,
                                                                                        "root\\Obvilix|AntiExecutable_v2|",
                                                                                        "SetTEMMode",
                                                                                        inParamArray,
                                                                                        out outParamArray);

                        if (comRes.Failed)
                        {
                            result = TaskActionResult.CreateTaskCommunicationResult(comRes);
                        }
                        else
                        {
                            SetResultCode(ref result,
                                         outParamArray,
                                         bIsDisableCmd,
                                         param,
                                         threadProcInfo.WorkstationId,
                                         dsah
                                         );
                        }

                    }

                }
            }

            // Codes from 7000 to 7038 inclusive are rebuilt as an AELoadinActionResult with the
            // same number cast to the enum. For example, 7010 is rebuilt, while 6999 or 7039
            // passes through unchanged.
            if (result.ResultCode <= 6999
                || result.ResultCode >= 7039)
            {
                threadProcInfo.Done(result);
            }
            else
            {
                TaskActionResult endresult = new AELoadinActionResult((EAELoadinActionFailureCode)result.ResultCode);
                threadProcInfo.Done(endresult);
            }
		}

        private void SetResultCode(ref TaskActionResult result, object[] objOutArray, bool bStatus, TEMActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
        {
            int returnValue = -1;

            int resultCode = -1;

            // The mode the wait expects is TE mode after enable and the invalid state after
            // disable, since bStatus is true for disable.
            int iModeState = (int)EModeStates.eTEMode;

            if (bStatus)
                iModeState = (int)EModeStates.eInvalid;

            returnValue = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
            resultCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");

            // When ReturnValue is positive, the result comes from waiting on the "Protection"
            // status for iModeState; otherwise ResultCode picks the failure.
            if (returnValue > 0)
            {
                TaskSynchronizationHelper objTaskSynchronization = new TaskSynchronizationHelper(objDsah);

                // The int cast truncates the quotient, so a ratio of 4.5 gives 4 retries.
                int iRetryLimit = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);

                result = objTaskSynchronization.WaitForTaskStatus(bStatus,
                                                                    iRetryLimit,
                                                                    workstationId,
                                                                    "Protection",
                                                                    iModeState);
            }
            else
            {
                // Remote code 1244 maps to a WMI authentication failure, and any other code gives
                // a generic failure.
                if (1244 == resultCode)
                {
                    result = new GetAEConfigActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
                }
                else
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            }
            
        }

        #endregion 

        #region overridden virtual properties

        public override ActionId ActionId
		{
			get
			{
				return m_thisActionId;
			}
		}
		#endregion
	}
}
