/*
 * Reads or applies the anti-executable configuration of one workstation, depending on the runtime
 * type of the task's parameters. ProcessActionThreadProc first checks version compatibility and
 * the license, then calls RetrieveAntiExecutableConfig or ApplyAntiExecutableConfig, and each of
 * these invokes a remote method through NetComm. The apply path records a data store timestamp
 * before calling SetConfig. SetResultCode then either waits on the task status or turns the
 * returned codes into a failure result. Each exit path of ProcessActionThreadProc hands one result
 * to info.Done.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC.AntiExecutable
{
	/// <summary>
	/// ConfigAEActionProcessor is responsible to apply anti executable configuration to the given workstation.
	/// </summary>
	class ConfigAEActionProcessor : ActionProcessor
	{
		Tracing m_tracer;
		/// <summary>
		/// Used only on the apply path, to create the data store helper that both the timestamp and
		/// the status wait share.
		/// </summary>
		ICoreServer m_coreServer;

		/// <summary>
		/// Constructor of ConfigAEActionProcessor
		/// </summary>
		/// <param name="wmiHelper"></param>
		/// <param name="i_coreServer"></param>
		public ConfigAEActionProcessor(INetworkCommunication wmiHelper, ICoreServer i_coreServer)
			: base(wmiHelper)
		{
			m_coreServer = i_coreServer;
			m_tracer = new Tracing("AntiExecutableLoadin", "ConfigAEActionProcessor");
		}

		/// <summary>
		/// To apply configuration to the remote workstation
		/// </summary>
		/// <param name="info"></param>
		/// <param name="taskActionParams"></param>
		/// <returns></returns>
		private TaskActionResult ApplyAntiExecutableConfig(ActionThreadProcInfo info, SetAEConfigActionParams taskActionParams)
		{
			// Starts as invalid. It is returned unchanged when taskActionParams is null, while
			// PrepareInputParam receives it by ref and may replace it.
			TaskActionResult actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.invalid);
			// Holds name, type and value entries for SetConfig. The value slot gets the
			// configuration XML only after PrepareInputParam has run.
			object[] inputParam = new object[]{"ConfigXml","string",""};

			CWMIPasswordHandler objCWMI = new CWMIPasswordHandler(info, NetComm);
			// The && short-circuits, so a null taskActionParams skips PrepareInputParam entirely.
			if (taskActionParams != null &&  (objCWMI.PrepareInputParam(ref actionResult, ref inputParam) == true))
			{
				string strArg = taskActionParams.m_AEConfiguration.ToXml();
				inputParam[2] = strArg;

				DataStoreAccessHelper dsHelper = m_coreServer.CreateDataStoreAccessHelper(false);
				// Runs before SetConfig is invoked and uses the same helper that SetResultCode
				// later passes to TaskSynchronizationHelper for the wait.
				TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, dsHelper);
				
				object[] outputParam;
				CommunicationResult result = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "SetConfig", inputParam, out outputParam);
				if (result.Failed) 
				{
					// A transport failure becomes the result directly, and the output parameters
					// are not read.
					actionResult = TaskActionResult.CreateTaskCommunicationResult(result);
				}
				else
				{
					SetResultCode(ref actionResult, outputParam, taskActionParams, info.WorkstationId, dsHelper);
				}
			}
			return actionResult;
		}

		/// <summary>
		/// Turns the SetConfig outputs into a result. A positive ReturnValue means the result comes
		/// from waiting on the task status. Otherwise ResultCode 1244 and 1001 select specific
		/// failures and any other value gives failed. Only the non-positive branches reach the
		/// trace at the end.
		/// </summary>
		private void SetResultCode(ref TaskActionResult result, object[] objOutArray, SetAEConfigActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
		{
			int retVal = -1;
			int resultCode = -1;
			retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
			resultCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
			if (retVal > 0)
			{
				// Converts the task timeout into a number of waits. For example, a period of 60
				// with a wait span of 5 gives 12, and the int cast drops any fraction.
				int iTimeout = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);

				// Task has been scheduled and should wait for its particular Action Result value to arrive.
				TaskSynchronizationHelper tsHelper = new TaskSynchronizationHelper(objDsah);
				result = tsHelper.WaitForTaskStatus(iTimeout, workstationId, AELoadinConstants.SetAEConfigActionId.ToString());
				// Returns early so that the trace below is written only for calls that were not
				// accepted.
				return;
			}
			else if (1244 == resultCode)
			{
				//Authentication error
				result = new AELoadinActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
			}
			else if (1001 == resultCode)
			{
				//Invalid License
				result = new AELoadinActionResult(EAELoadinActionFailureCode.InvalidLicenseToSet);
			}
			else
			{
				result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
			}

			m_tracer.Trace("SetConfig Failed : ReturnValue = " + retVal + " and ResultCode = " + resultCode);
		}

		/// <summary>
		/// ProcessActionThreadProc
		/// </summary>
		/// <param name="actionThreadProcInfoObj"></param>
		public override void ProcessActionThreadProc(object actionThreadProcInfoObj)
		{
			// The thread-proc argument is cast back to ActionThreadProcInfo; an object of another
			// type throws InvalidCastException.
			ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfoObj;
			// This default survives when the parameter type matches neither branch, unless
			// IsWksHasValidLicense rewrites it through its ref parameter.
			TaskActionResult actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.failed);

            //To check workstation version and current SDK version
            bool IsStatusTable = false;
            bool bIsVersionCompatible = WksInfoHelper.CheckVersionCompitablity(info.DataStoreAccessHelper, info.WorkstationId, ref IsStatusTable);
            // Stops only when the version is incompatible and no status table was found. An
            // incompatible version that has a status table still proceeds.
            if ((bIsVersionCompatible == false) && (IsStatusTable == false))
            {
                actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                info.Done(actionResult);
                return;
            }

			if (WksInfoHelper.IsWksHasValidLicense(info, ref actionResult, NetComm) == true)
			{
				// Compares exact types, so a subclass of either parameter type matches neither
				// branch.
				if (info.TaskActionParams.GetType() == typeof(GetAEConfigActionParams))
				{
					actionResult = RetrieveAntiExecutableConfig(info, NetComm);
				}
				else if (info.TaskActionParams.GetType() == typeof(SetAEConfigActionParams))
				{
					actionResult = ApplyAntiExecutableConfig(info, (SetAEConfigActionParams)info.TaskActionParams);
				}
			}

			// Codes outside 7000 to 7038 are passed on as they are, and codes inside that band are
			// rewrapped below. For example, 7010 is rewrapped and 7039 is not.
			if (actionResult.ResultCode <= 6999 || actionResult.ResultCode >= 7039)
			{
				info.Done(actionResult);
				return;
			}

			TaskActionResult result = actionResult;

			if (info.TaskActionParams.GetType() == typeof(GetAEConfigActionParams))
			{
				// no_failure keeps the GetAEConfigActionResult and the configuration it carries.
				// Rewrapping any other code drops that configuration.
				if (actionResult.ResultCode == (int)EAELoadinActionFailureCode.no_failure)
					result = actionResult;
				else
					result = new AELoadinActionResult((EAELoadinActionFailureCode)actionResult.ResultCode);
			}
			else 
			{
				// On the apply path every in-band code is rewrapped as an AELoadinActionResult
				// that carries the same code.
				result = new AELoadinActionResult((EAELoadinActionFailureCode)actionResult.ResultCode);
			}

			info.Done(result);
		}

		/// <summary>
		/// To retrieve remote workstation configuration
		/// </summary>
		public static TaskActionResult RetrieveAntiExecutableConfig(ActionThreadProcInfo info, INetworkCommunication NetComm)
		{
			// Returned only when PrepareInputParam fails, after PrepareInputParam has had the
			// chance to update it by ref.
			TaskActionResult actionResult = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
			GetAEConfigActionResult getAEConfigActionResult = new GetAEConfigActionResult(EAELoadinActionFailureCode.invalid);

			CWMIPasswordHandler objCWMI = new CWMIPasswordHandler(info, NetComm);
			// No call-specific arguments are built here; PrepareInputParam receives a null array
			// by ref.
			object[] inputParam = null;
			if (objCWMI.PrepareInputParam(ref actionResult, ref inputParam) != true)
				return actionResult;

			object[] outputParam;
			CommunicationResult result = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "GetConfig", inputParam, out outputParam);
			if (result.Failed)
			{
				return TaskActionResult.CreateTaskCommunicationResult(result);
			}
			getAEConfigActionResult = new GetAEConfigActionResult(EAELoadinActionFailureCode.no_failure);

			int retVal = (int)NetComm.RetrieveParamValue(outputParam, "ReturnValue");
			int resultCode = (int)NetComm.RetrieveParamValue(outputParam, "ResultCode");
			// A negative ReturnValue means failed, and a positive one carries the XML. Zero falls
			// through to ResultCode, so ReturnValue 0 with ResultCode 1244 gives
			// WMIAuthentication_Failed, and any other code gives failed.
			if (retVal < 0)
			{
				getAEConfigActionResult = new GetAEConfigActionResult(EAELoadinActionFailureCode.failed);
			}
			else if (retVal != 0)
			{
				getAEConfigActionResult = new GetAEConfigActionResult(EAELoadinActionFailureCode.no_failure);
				String strConfigXml = (String)NetComm.RetrieveParamValue(outputParam, "ConfigXml");
				// Fills the configuration object held by the result from the returned XML string.
				getAEConfigActionResult.m_AEConfiguration.FromXmlString(strConfigXml);
				AEDBHandler dbAEHandler = new AEDBHandler(info.DataStoreAccessHelper);
                int policy = 0;
                int.TryParse(dbAEHandler.GetStatusItemValue(info.WorkstationId, AELoadinConstants.AEProductId, "PolicyId"), out policy);
            }
			else if (1244 == resultCode)
			{
				//Authentication error
				getAEConfigActionResult = new GetAEConfigActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
			}
			else
			{
				getAEConfigActionResult = new GetAEConfigActionResult(EAELoadinActionFailureCode.failed);
			}
			actionResult = getAEConfigActionResult;
			return getAEConfigActionResult;
		}

		/// <summary>
		/// ConfigAEActionId
		/// </summary>
		public override ActionId ActionId
		{
			// Returns a fixed id, unlike the mode processors, which return the id they were
			// constructed with.
			get { return AELoadinConstants.ConfigAntiExecutableActionId; }
		}
	}	
}
