/*
 * Switches the keyboard-mouse mode of a workstation on or off through the remote ChangeMode
 * method. ProcessActionThreadProc checks version and license and prepares the Mode and State
 * entries. When the parameters' action id is not the enable id, it switches State to disable, then
 * records a data store timestamp and makes the call. SetResultCode then waits for the
 * KeyboardMouse status to reach the requested state or picks a failure result. A final code in the
 * 7000 to 7038 band is rewrapped before info.Done.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
	#region class EnableKeyboardMouseActionProcessor
	/// <summary>
	/// class EnableKeyboardMouseActionProcessor
	/// </summary>
	class EnableKeyboardMouseActionProcessor : ActionProcessor
	{
		/// <summary>
		/// Set by the constructor and returned by ActionId, so the same class can be created for
		/// different ids.
		/// </summary>
		ActionId m_thisActionId;
		Tracing m_tracer;
		ICoreServer m_coreServer;
		/// <summary>
		/// Constructor of EnableKeyboardMouseActionProcessor
		/// </summary>
		/// <param name="wmiHelper"></param>
		/// <param name="actionId"></param>
		/// <param name="i_coreServer"></param>
		public EnableKeyboardMouseActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
			: base(wmiHelper)
		{
			m_tracer = new Tracing("AntiExecutableLoadin", "EnableKeyboardMouseActionProcessor");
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

            //To check workstation version and current SDK version
            bool IsStatusTable = false;
            bool bIsVersionCompatible = WksInfoHelper.CheckVersionCompitablity(info.DataStoreAccessHelper, info.WorkstationId, ref IsStatusTable);
            if ((bIsVersionCompatible == false) && (IsStatusTable == false))
            {
                actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                info.Done(actionResult);
                return;
            }
			
			// Holds two name, type and value entries. Index 5 is the State value, which stays
			// eEnable unless it is switched below.
			object[] inputParam = new object[]{"Mode","int",(int)EMode.eKeyboardMouse,
						"State", "int", (int)EModeStates.eEnable};
			CWMIPasswordHandler objCWMI = new CWMIPasswordHandler(info, NetComm);

			// The license check runs first and short-circuits, so the parameters are prepared only
			// when it passes.
			if (WksInfoHelper.IsWksHasValidLicense(info, ref actionResult, NetComm) == true
				&& (objCWMI.PrepareInputParam(ref actionResult, ref inputParam) == true))
			{
				// An explicit cast, so a non-null parameter object of another type throws instead
				// of producing null.
				EnableKeyboardMouseActionParams enableKeyboardParams = (EnableKeyboardMouseActionParams)info.TaskActionParams;

				if (enableKeyboardParams != null)
				{
					DataStoreAccessHelper dsHelper = m_coreServer.CreateDataStoreAccessHelper(false);
					TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, dsHelper);

					bool bStatus = true;

					// Any action id other than the enable id gives bStatus false and State
					// eDisable.
					if (enableKeyboardParams.ActionId.Equals(AELoadinConstants.EnableKeyboardMouseActionId) == false)
					{
						bStatus = false;
						// bStatus is later passed to SetResultCode as the state to wait for, so it
						// must match the State sent here.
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
						SetResultCode(ref actionResult, outputParam, bStatus, enableKeyboardParams, info.WorkstationId, dsHelper);
					}
				}
			}

			// Codes from 7000 to 7038 are rewrapped as AELoadinActionResult, and every other code
			// passes through unchanged.
			if (actionResult.ResultCode <= 6999 || actionResult.ResultCode >= 7039)
			{
				info.Done(actionResult);
				return;
			}
			TaskActionResult result1 = new AELoadinActionResult((EAELoadinActionFailureCode)actionResult.ResultCode);
			info.Done(result1);
		}

		/// <summary>
		/// A positive ReturnValue leads to a wait on the KeyboardMouse status. Otherwise ResultCode
		/// 1244 gives an authentication failure, carried in a GetAEConfigActionResult, and any
		/// other code gives failed.
		/// </summary>
		private void SetResultCode(ref TaskActionResult result, object[] objOutArray, bool bStatus, EnableKeyboardMouseActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
		{
			int retVal = -1;
			int resultCode = -1;
			retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
			resultCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
			if (retVal > 0)
			{
				// For example, a period of 30 with a wait span of 5 gives 6 waits.
				int iTimeout = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);

				// Task has been scheduled and should wait for its particular Action Result value to arrive.
				TaskSynchronizationHelper tsHelper = new TaskSynchronizationHelper(objDsah);
				// Waits for the "KeyboardMouse" status to match bStatus, passing EModeStates.eInvalid as
				// the final argument.
				result = tsHelper.WaitForTaskStatus(bStatus, iTimeout, workstationId, "KeyboardMouse", (int)EModeStates.eInvalid);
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
		/// EnableKeyboardMouse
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
