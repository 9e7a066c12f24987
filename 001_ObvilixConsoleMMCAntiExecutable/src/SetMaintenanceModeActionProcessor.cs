/*
 * Puts a workstation into maintenance mode through the remote SetMaintenanceMode method. After the
 * version-compatibility gate, it builds seven name, type and value entries from the task
 * parameters: DurationInMin, KbdMouseLock, AddToCEcl, IncludeDLL, PolicyStatus, PolicyList and
 * Comment. It then checks the license, prepares the parameters, records a data store timestamp and
 * makes the call. SetResultCode waits with a requested state of true against the Protection
 * status, passing eMaintenance as the final argument, or picks a failure result.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
	#region class SetMaintenanceModeActionProcessor
	/// <summary>
	/// class SetMaintenanceModeActionProcessor
	/// </summary>
	class SetMaintenanceModeActionProcessor : ActionProcessor
	{
		/// <summary>
		/// Set by the constructor and returned by ActionId.
		/// </summary>
		ActionId m_thisActionId;
		Tracing m_tracer;
		ICoreServer m_coreServer;
		/// <summary>
		/// Constructor of SetMaintenanceModeActionProcessor
		/// </summary>
		/// <param name="wmiHelper"></param>
		/// <param name="actionId"></param>
		/// <param name="i_coreServer"></param>
		public SetMaintenanceModeActionProcessor(ActionId actionId, INetworkCommunication wmiHelper, ICoreServer i_coreServer)
			: base(wmiHelper)
		{
			m_tracer = new Tracing("AntiExecutableLoadin", "EnableMaintenanceModeActionProcessor");
			m_thisActionId = actionId;
			m_coreServer = i_coreServer;
		}

		#region ProcessActionThreadProc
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
            // Fails the task only when the version is incompatible and no status table was found.
            bool bIsVersionCompatible = WksInfoHelper.CheckVersionCompitablity(info.DataStoreAccessHelper, info.WorkstationId, ref IsStatusTable);
            if ((bIsVersionCompatible == false) && (IsStatusTable == false))
            {
                actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                info.Done(actionResult);
                return;
            }

			// An explicit cast, so a parameter object of another type throws InvalidCastException.
			SetMaintenanceActionParams setMaintenanceParams = (SetMaintenanceActionParams)info.TaskActionParams;

			// The array has 21 elements, with each value sitting after its name and type strings.
			object[] inputParam = new object[]{
							"DurationInMin","int",setMaintenanceParams.DurationInMin,
							"KbdMouseLock", "int", setMaintenanceParams.KbdMouseLock,
							"AddToCEcl","int",setMaintenanceParams.AddToCEcl,
							"IncludeDLL", "int", setMaintenanceParams.IncludeDLL,
							"PolicyStatus","int",setMaintenanceParams.PolicyAEAction,
							"PolicyList","string",setMaintenanceParams.PolicyIds,
							"Comment","string",setMaintenanceParams.Comment
						};
			CWMIPasswordHandler objCWMI = new CWMIPasswordHandler(info, NetComm);

			// Checked in this order: the license, then parameter preparation, then the parameter
			// object. Each check short-circuits the ones after it.
			if (WksInfoHelper.IsWksHasValidLicense(info, ref actionResult, NetComm) == true 
				&& (objCWMI.PrepareInputParam(ref actionResult, ref inputParam) == true)
				&& setMaintenanceParams != null)
			{
				DataStoreAccessHelper dsHelper = m_coreServer.CreateDataStoreAccessHelper(false);
				TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, dsHelper);
				object[] outputParam;
				CommunicationResult result = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "SetMaintenanceMode", inputParam, out outputParam);
				if (result.Failed)
				{
					actionResult = TaskActionResult.CreateTaskCommunicationResult(result);
				}
				else
				{
					// Passes true as the state to wait for, because this processor only ever
					// requests maintenance mode.
					SetResultCode(ref actionResult, outputParam, true, setMaintenanceParams, info.WorkstationId, dsHelper);
				}
			}

			// Codes from 7000 to 7038 are rewrapped as AELoadinActionResult, and all other codes
			// go to info.Done unchanged.
			if (actionResult.ResultCode <= 6999 || actionResult.ResultCode >= 7039)
			{
				info.Done(actionResult);
				return;
			}
			TaskActionResult result1 = new AELoadinActionResult((EAELoadinActionFailureCode)actionResult.ResultCode);
			info.Done(result1);
		}
		#endregion
		
		#region SetResultCode
		/// <summary>
		/// A positive ReturnValue leads to a wait on the Protection status. Otherwise ResultCode
		/// 1244 gives an authentication failure, and any other code gives failed.
		/// </summary>
		private void SetResultCode(ref TaskActionResult result, object[] objOutArray, bool bStatus, SetMaintenanceActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
		{
			int retVal = -1;
			int resultCode = -1;
			retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
			resultCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
			if (retVal > 0)
			{
				TaskSynchronizationHelper tsHelper = new TaskSynchronizationHelper(objDsah);
				// For example, a timeout period of 90 with a wait span of 15 gives 6 waits.
				int iTimeout = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);
				// Unlike the enable/disable processors, this passes EModeStates.eMaintenance as the
				// final argument instead of eInvalid.
				result = tsHelper.WaitForTaskStatus(bStatus, iTimeout, workstationId, "Protection", (int)EModeStates.eMaintenance);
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
		#endregion

		/// <summary>
		/// SetMaintenanceModeActionProcessor
		/// </summary>
		public override ActionId ActionId
		{
			get
			{
				// Returns the id given to the constructor.
				return m_thisActionId;
			}
		}
	}
	#endregion

}
