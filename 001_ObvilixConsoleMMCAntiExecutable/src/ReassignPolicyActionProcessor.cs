/*
 * Carries out the reassign-policy action on one workstation: it checks the installed version,
 * loads the named policy from the reporting database, sends the policy's alert icon as a bitmap
 * file, then invokes SetConfig remotely with the policy XML and waits for the workstation to
 * report the task status. Loaded policies and their temporary bitmap paths are cached per policy
 * task GUID in _TaskToPolicyData, which all action threads share under _RdbLock. The constructor
 * subscribes this object to task status changes, and OnTaskEvent removes a task's cache entry and
 * deletes its bitmap. ProcessActionThreadProc ends each path with a single procInfo.Done call.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.Utils;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.MMC.AntiExecutable.BL.DAO;
using Obvilix.Console.MMC.AntiExecutable.BL.DAO.MSSQL;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Linq;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class ReassignPolicyActionProcessor : ActionProcessor, ITaskEventSubscriber
    {
        Tracing m_tracer = new Tracing("AntiExecutableLoadin", "ReassignPolicyActionProcessor");
        private ActionId m_thisActionId = null;
        ICoreServer m_coreServer;
        /// <summary>
        /// Keyed by PolicyTaskGuid, so every workstation in one policy task reuses one database
        /// read and one bitmap file.
        /// </summary>
        readonly Dictionary<string, PolicyData> _TaskToPolicyData;
        object _RdbLock;

        public ReassignPolicyActionProcessor(ActionId actionId, INetworkCommunication netComm, ICoreServer i_coreServer)
            : base(netComm)
        {
            m_thisActionId = actionId;
            m_coreServer = i_coreServer;
            _RdbLock = new object();
            _TaskToPolicyData = new Dictionary<string, PolicyData>();

            m_coreServer.TaskProcessor.SubscribeToTaskEvents(null, ETaskEventType.StatusChangeToNonTerminal, this); //removes alert icon for completed policy task 
        }



        public override void ProcessActionThreadProc(object actionThreadProcInfo)
        {
            ActionThreadProcInfo procInfo = (ActionThreadProcInfo)actionThreadProcInfo;

            TaskActionResult taskActionResult = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            bool isOldVersionFound = false;
            bool bResult = WksInfoHelper.CheckVersionCompitablity(procInfo.DataStoreAccessHelper, procInfo.WorkstationId, ref isOldVersionFound);

            // The action goes on when the version check passes or an older version was found; only
            // when both are false does it stop with installError_DiffVersionFound.
            if (!bResult && !isOldVersionFound)
            {
                taskActionResult = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);//no AE at agent
                procInfo.Done(taskActionResult);
                return;
            }

            ReassignPolicyActionParams taskActionParams = (ReassignPolicyActionParams)procInfo.TaskActionParams;
            string alertFilePath;
            Policy policy = GetPolicyAndSaveAlertIconFile(taskActionParams, out alertFilePath);

            if (policy == null)
            {
                taskActionResult = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                procInfo.Done(taskActionResult);
                return;
            }

            // Name, type and value of the single SetConfig input; the value slot stays empty until
            // the policy XML is built.
            object[] objInputParamArray = { "ConfigXml", "string", "" };

            CWMIPasswordHandler objPwdHandler = new CWMIPasswordHandler(procInfo, base.NetComm);
            // PrepareInputParam can rewrite both the result and the parameter array through ref;
            // the remote call is made only when it returns true, and otherwise its result goes on
            // toward Done.
            bool retVal = objPwdHandler.PrepareInputParam(ref taskActionResult, ref objInputParamArray);

            if (retVal)
            {
                m_tracer.Assert(null != taskActionParams);

                if (null != taskActionParams)
                {
                    //Send Alert Icon file
                    CommunicationResult comResult = null;
                    if (!string.IsNullOrEmpty(alertFilePath))
                    {
                        string destinationPath = string.Empty;
                        comResult = base.NetComm.SendFile(procInfo.WorkstationId, procInfo.ConnectionInfo, alertFilePath,
                                                          true, EObvilixDataLocation.WksInstallationFolder, out destinationPath);
                        // A failed icon transfer is recorded but does not stop the action;
                        // SetConfig is still sent, and its outcome replaces this result.
                        if (comResult.Failed)
                        {
                            taskActionResult = TaskActionResult.CreateTaskCommunicationResult(comResult);
                        }
                        else
                        {
                            policy.Settings.AlertsSettings.ImagePath = destinationPath;
                        }
                    }

                    String strConfigData = policy.ToXmlString(PolicySaveLoadOptions.All);
                    XDocument xdConfig = XDocument.Parse(strConfigData);
                    // Appends <POLICYINITIALIZER>1</POLICYINITIALIZER> as the last child of the
                    // root before the document is sent.
                    XElement xeIsPolicyInitializer = new XElement("POLICYINITIALIZER", 1);
                    xdConfig.Root.Add(xeIsPolicyInitializer);
                    // XDocument.ToString omits the XML declaration, so it is prepended explicitly;
                    // this relies on ToXmlString producing a declaration, since Declaration is
                    // null otherwise.
                    objInputParamArray[2] = xdConfig.Declaration.ToString() + xdConfig.ToString();
                    DataStoreAccessHelper objDsah = m_coreServer.CreateDataStoreAccessHelper(false);
                    TaskSynchronizationHelper.SetRecentTimeStamp(procInfo.WorkstationId, objDsah);

                    object[] objOutParamArray;
                    comResult = base.NetComm.InvokeRemoteMethod(procInfo.WorkstationId,
                                                                procInfo.ConnectionInfo,
                                                                AEActionProcessorsConstants.managementPath,
                                                                AEActionProcessorsConstants.method_SetConfig,
                                                                objInputParamArray,
                                                                out objOutParamArray);


                    if (comResult.Failed)
                    {
                        taskActionResult = TaskActionResult.CreateTaskCommunicationResult(comResult);
                    }
                    else
                    {
                        SetResultCode(ref taskActionResult, objOutParamArray, taskActionParams, procInfo.WorkstationId, objDsah);
                    }
                }
            }

            // Result codes in the inclusive range from ManifestAccess_Denied to
            // InstalledProductProperties_NotFound are rebuilt as an AELoadinActionResult from the
            // numeric code; any other result is passed to Done as it is.
            if (taskActionResult.ResultCode >= (int)EAELoadinActionFailureCode.ManifestAccess_Denied &&
                            taskActionResult.ResultCode <= (int)EAELoadinActionFailureCode.InstalledProductProperties_NotFound)
            {
                TaskActionResult objtaskActionResult = new AELoadinActionResult((EAELoadinActionFailureCode)taskActionResult.ResultCode);
                procInfo.Done(objtaskActionResult);
                return;
            }
            else
            {
                procInfo.Done(taskActionResult);
            }
        }

        /// <summary>
        /// Returns the cached policy for the task GUID, or loads it by PolicyName from the
        /// reporting database and caches it with the path of a freshly written alert icon bitmap.
        /// It returns null and caches nothing when the database has no such policy, so a later call
        /// tries again. The first lock guards only the if statement that follows it; the second
        /// re-checks the key because another thread may have filled it in between, and the database
        /// read runs inside that lock, so only one load happens at a time.
        /// </summary>
        private Policy GetPolicyAndSaveAlertIconFile(ReassignPolicyActionParams taskActionParams, out string alertFilePath)
        {
            Policy retPolicy = null;
            alertFilePath = string.Empty;
            bool bResult = false;

            lock (_RdbLock)
            if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
            {
                PolicyData objPolicyData = _TaskToPolicyData[taskActionParams.PolicyTaskGuid];
                retPolicy = objPolicyData.Policy;
                alertFilePath = objPolicyData.PolicyAlertImagePath;
                return retPolicy;
            }

            lock (_RdbLock)
            {
                if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
                {
                    PolicyData objPolicyData = _TaskToPolicyData[taskActionParams.PolicyTaskGuid];
                    retPolicy = objPolicyData.Policy;
                    alertFilePath = objPolicyData.PolicyAlertImagePath;
                    return retPolicy;
                }

                ReportingDatabaseHandler objRdb = new ReportingDatabaseHandler(m_coreServer.RDBConnectionString);
                retPolicy = objRdb.GetPolicyInfo(taskActionParams.PolicyName);

                if (retPolicy != null)
                {
                    PolicyData objPolicyData = new PolicyData();

                    if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
                    {
                        objPolicyData = _TaskToPolicyData[taskActionParams.PolicyTaskGuid];
                    }
                    else
                    {
                        _TaskToPolicyData.Add(taskActionParams.PolicyTaskGuid, objPolicyData);
                    }

                    objPolicyData.Policy = retPolicy;

                    if (retPolicy.Settings.AlertsSettings.Image != null)
                    {
                        // A new GUID gives each load its own file, such as <temp
                        // folder>\<guid>_AlertIcon.bmp; if saving fails the path is cached empty
                        // and no icon is sent.
                        alertFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "_AlertIcon.bmp");
                        // String.Join with an empty separator concatenates the parts of Image into
                        // one Base64 string.
                        bResult = SaveBitmap(String.Join("", retPolicy.Settings.AlertsSettings.Image), alertFilePath);
                        if (!bResult)
                            alertFilePath = string.Empty;
                    }
                    objPolicyData.PolicyAlertImagePath = alertFilePath;
                }
            }
            return retPolicy;
        }

        /// <summary>
        /// Decodes the Base64 text, loads it as a GDI+ Bitmap and writes it out in BMP format,
        /// replacing any file already at the path; returns false on any exception, such as invalid
        /// Base64, unreadable image data or an I/O error.
        /// </summary>
        private bool SaveBitmap(string strImageString, string alertFilePath)
        {
            bool bResult = false;
            try
            {
                if (File.Exists(alertFilePath))
                {
                    File.Delete(alertFilePath);
                }

                byte[] bMap = Convert.FromBase64String(strImageString);
                MemoryStream s = new MemoryStream(bMap, 0, bMap.Length);

                Bitmap srcObj = new Bitmap(s);
                srcObj.Save(alertFilePath, ImageFormat.Bmp);
                bResult = true;
            }
            catch (Exception)
            {
            }
            return bResult;
        }

        /// <summary>
        /// Sets result from the ReturnValue and ResultCode out parameters; the (int) unboxing
        /// throws if either value is missing or not a boxed int. On a positive ReturnValue it waits
        /// for the status reported under SetAEConfigActionId rather than under this action's ID.
        /// </summary>
        private void SetResultCode(ref TaskActionResult result, object[] objOutArray, ReassignPolicyActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
        {
            int iReturnValue = -1;
            int iResultCode = -1;

            iReturnValue = (int)(base.NetComm.RetrieveParamValue(objOutArray, "ReturnValue"));
            iResultCode = (int)(base.NetComm.RetrieveParamValue(objOutArray, "ResultCode"));

            if (iReturnValue > 0)
            {
                // Number of wait steps: TaskTimeOutPeriod divided by iWaitTimeSpanForTask and
                // truncated toward zero, so a timeout of 300 with a span of 20 in the same unit
                // gives 15 steps.
                int count = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);
                TaskSynchronizationHelper objTaskSyncHelper = new TaskSynchronizationHelper(objDsah);
                
                result = objTaskSyncHelper.WaitForTaskStatus(count, workstationId, AELoadinConstants.SetAEConfigActionId.ToString());
            }
            else
            {
                // On a non-positive ReturnValue, any code other than WMI_AUTH_FAILED and 1001
                // becomes a generic failure, and every such case is traced with both values.
                if (AEActionProcessorsConstants.WMI_AUTH_FAILED == iResultCode) // WMI Authentcation Failed
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
                }
                else if (1001 == iResultCode) // Invalid
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.InvalidLicenseToSet);
                }
                else
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                }
                m_tracer.Trace("SetConfig Failed : ReturnValue = " + iReturnValue + " and ResultCode = " + iResultCode);
            }
        }

        public override ActionId ActionId
        {
            get { return m_thisActionId; }
        }
        #region ITaskEventSubscriber Members

        /// <summary>
        /// Reacts only to tasks whose action ID equals this processor's, skipping events whose
        /// status or parameters are missing. Deleting the cached bitmap and dropping the entry
        /// means the next run for the same policy task GUID reloads the policy and writes a new
        /// file. When no icon was saved, the path is empty, File.Exists returns false and only the
        /// entry is removed. The lock covers only the if statement that follows it.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            TaskStatus taskStatus = m_coreServer.TaskProcessor.GetTaskStatus(taskId);

            if (taskStatus == null || taskStatus.TaskActionParams == null)
                return;

            if (!taskStatus.TaskActionParams.ActionId.Equals(m_thisActionId))
                return;

            ReassignPolicyActionParams objTaskActionParams = taskStatus.TaskActionParams as ReassignPolicyActionParams;
            lock (_RdbLock)
            if (objTaskActionParams != null && _TaskToPolicyData.ContainsKey(objTaskActionParams.PolicyTaskGuid)) //remove alert icon bitmap
            {
                string alertFilePath = _TaskToPolicyData[objTaskActionParams.PolicyTaskGuid].PolicyAlertImagePath;
                if (File.Exists(alertFilePath))
                {
                    File.Delete(alertFilePath);
                }

                _TaskToPolicyData.Remove(objTaskActionParams.PolicyTaskGuid);
            }
        }
       
        #endregion

    }
}
