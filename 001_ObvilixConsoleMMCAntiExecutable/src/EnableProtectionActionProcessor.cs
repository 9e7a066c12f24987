/*
 * Turns anti-executable protection mode on or off on a workstation. When disabling, it first
 * checks whether the workstation reports an older or empty protection version. If so, it tries
 * WksInfoHelper.DisableProtection with its own prepared arguments and finishes at once on success.
 * Otherwise, and always when enabling, it checks the license, records a data store timestamp and
 * calls ChangeMode with Mode and State entries. SetResultCode then waits for the Protection status
 * or picks a failure result. This processor has no version-compatibility gate before these steps.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
namespace Obvilix.Console.MMC.AntiExecutable
{
	#region class EnableProtectionActionProcessor
	/// <summary>
	/// class EnableProtectionActionProcessor
	/// </summary>
	class EnableProtectionActionProcessor : ActionProcessor
	{
		/// <summary>
		/// Set by the constructor and returned by ActionId, so one class can serve more than one
		/// action id.
		/// </summary>
		ActionId m_thisActionId;
		Tracing m_tracer;
		ICoreServer m_coreServer;
		

		/// <summary>
		/// Constructor of EnableProtectionActionProcessor
		/// </summary>
		/// <param name="wmiHelper"></param>
		/// <param name="actionId"></param>
		/// <param name="i_coreServer"></param>
		public EnableProtectionActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
			: base(wmiHelper)
		{
			m_tracer = new Tracing("AntiExecutableLoadin", "EnableProtectionActionProcessor");
			m_thisActionId = actionId;
			m_coreServer = i_coreServer;
		}

		/// <summary>
		/// ProcessActionThreadProc
		/// </summary>
		/// <param name="actionThreadProcInfoObj"></param>
		public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
		{
			ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfoObj;
			TaskActionResult actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.failed);

			// Cast before any check, so a null parameter object skips everything below and the
			// default failed result is reported.
			EnableProtectionActionParams enableProtectionParams = (EnableProtectionActionParams)info.TaskActionParams;

			if (enableProtectionParams != null)
			{
				CWMIPasswordHandler objCWMI = new CWMIPasswordHandler(info, NetComm);
				bool bStatus = true;
				// bStatus is the requested end state, true only for the enable action id.
				if (enableProtectionParams.ActionId.Equals(AELoadinConstants.EnableProtectionActionId) == false)
				{
					bStatus = false;
				}

				// Checking old DPL version to disable protection
				if (bStatus == false)
				{
					string strWksInfo;
					// Check for old DPL version or Empty version
					bool bIsProtVersionOlderOrEmpty = WksInfoHelper.IsOlderOrEmptyVersion(info.DataStoreAccessHelper, info.WorkstationId, out strWksInfo);
					// If the old-path disable returns false, execution falls through to the
					// ChangeMode path below for the same disable request.
					if (bIsProtVersionOlderOrEmpty == true)
					{

						object[] input = new object[]{	"Mode", "int", (int)EMode.eProtection,
														"State", "int", (int)EModeStates.eDisable };

						// A failed preparation ends the task here with whatever PrepareInputParam
						// left in actionResult.
						if (objCWMI.PrepareInputParam(ref actionResult, ref input) != true)
						{
							info.Done(actionResult);
							return;
						}

						// Call DPL using Old Method, No schedule update needed.
						if (WksInfoHelper.DisableProtection(input, info, NetComm, strWksInfo) == true)
						{
							actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
							info.Done(actionResult);
							return;
						}
					}
				}
				
				// Built with eEnable and switched to eDisable after preparation when bStatus is
				// false.
				object[] inputParam = new object[]{"Mode", "int", (int)EMode.eProtection,
													"State", "int", (int)EModeStates.eEnable };

				// The license check short-circuits, so PrepareInputParam runs only for a
				// workstation that passes it.
				if (WksInfoHelper.IsWksHasValidLicense(info, ref actionResult, NetComm) == true 
					&& (objCWMI.PrepareInputParam(ref actionResult, ref inputParam) == true))
				{
					DataStoreAccessHelper dsHelper = m_coreServer.CreateDataStoreAccessHelper(false);
					TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, dsHelper);

                    if (bStatus == false)
                    {
                        inputParam[5] = (int)EModeStates.eDisable;
                    }

					object[] outputParam;
					CommunicationResult result = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "ChangeMode", inputParam, out outputParam);
					if (result.Failed)
					{
						actionResult = TaskActionResult.CreateTaskCommunicationResult(result);
					}
					else
					{
						SetResultCode(ref actionResult, outputParam, bStatus, enableProtectionParams, info.WorkstationId, dsHelper);
					}
				}
			}

			// Codes outside 7000 to 7038 go to info.Done unchanged, and in-band codes are
			// rewrapped as AELoadinActionResult.
			if (actionResult.ResultCode <= 6999 || actionResult.ResultCode >= 7039)
			{
				info.Done(actionResult);
			}
			else
			{
				TaskActionResult result1 = new AELoadinActionResult((EAELoadinActionFailureCode)actionResult.ResultCode);
				info.Done(result1);
			}
		}
		
		/// <summary>
		/// A positive ReturnValue leads to a wait until the Protection status matches bStatus.
		/// Otherwise ResultCode 1244 gives an authentication failure, and any other code gives
		/// failed.
		/// </summary>
		private void SetResultCode(ref TaskActionResult result, object[] objOutArray, bool bStatus, EnableProtectionActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
		{
			int retVal = -1;
			int resultCode = -1;
			retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
			resultCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
			if (retVal > 0)
			{
				// For example, a period of 120 with a wait span of 10 gives 12 waits; the cast
				// drops any fraction.
				int iTimeout = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);

				// Task has been scheduled and should wait for its particular Action Result value to arrive.
				TaskSynchronizationHelper tsHelper = new TaskSynchronizationHelper(objDsah);
				// Waits for the "Protection" status to match bStatus, passing EModeStates.eInvalid as
				// the final argument.
				result = tsHelper.WaitForTaskStatus(bStatus, iTimeout, workstationId, "Protection", (int)EModeStates.eInvalid);
			}
			else if ( 1244 == resultCode )
			{
				//Authentication error
				result = new GetAEConfigActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
			}
			else
			{
				result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
			}
		}

		/// <summary>
		/// EnableProtectionActionId
		/// </summary>
		public override ActionId ActionId
		{
			get
			{
				return m_thisActionId;
			}
		}
	}
	#endregion
}
