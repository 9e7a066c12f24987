/*
 * Sets up a workstation's anti-executable agent in two remote WMI-style calls: first a license
 * key, if one is given, then the full policy configuration as XML, and reports one task result.
 * The policy comes from the reporting database, is found through the policy id in the
 * workstation's status data, and is cached per policy task guid together with a temporary bitmap
 * of the policy's alert image. That cache is shared by every thread running this action, guarded
 * by two locks. The bitmap is sent to the workstation before the config call. When a task of this
 * action finishes, its cache entry and bitmap file are dropped.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Xml.Linq;
using System.IO;
using System.Drawing;

namespace Obvilix.Console.MMC.AntiExecutable
{
    #region InitializeAEClientActionProcessor

    /// <summary>
    /// Runs one initialize action per workstation on a worker thread through
    /// ProcessActionThreadProc; the cache below outlives single calls and is emptied per task by
    /// OnTaskEvent.
    /// </summary>
    class InitializeAEClientActionProcessor : Obvilix.Console.SDK.ActionProcessor, ITaskEventSubscriber
    {
        private ActionId m_thisActionId = null;
        private ICoreServer m_coreServer;
        private Tracing m_tracer = new Tracing("AntiExecutableLoadin", "InitializeAEClientActionProcessor");

        /// <summary>
        /// Keyed by PolicyTaskGuid, so all workstations of one task share one policy load and one
        /// bitmap file; reads and writes take a lock on the dictionary itself.
        /// </summary>
        private Dictionary<string, PolicyData> _TaskToPolicyData;
        /// <summary>
        /// Held across the whole reporting-database load and across cleanup, so a load and a
        /// removal for the same guid never interleave.
        /// </summary>
        private object _RdbLock;



        public InitializeAEClientActionProcessor(ActionId actionId, INetworkCommunication netComm, ICoreServer i_coreServer)
            : base(netComm)
        {
            m_thisActionId = actionId;
            this.m_coreServer = i_coreServer;
            _RdbLock = new object();
            _TaskToPolicyData = new Dictionary<string, PolicyData>();

            // OnTaskEvent is called on task-finished events and checks the action id itself, so
            // cached policies and bitmap files stay until their task ends.
            m_coreServer.TaskProcessor.SubscribeToTaskEvents(null, ETaskEventType.TaskFinished, this);
        }
        // Logic added to set License key to the LoadIn service using WMI
        public override void ProcessActionThreadProc(Object actionThreadProcInfo)
        {
            ActionThreadProcInfo info = (ActionThreadProcInfo)actionThreadProcInfo;

            // Reported as is if no later step replaces it.
            TaskActionResult result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            bool bOnlyComVersionLow = false;

            bool bCompatible = WksInfoHelper.CheckVersionCompitablity(info.DataStoreAccessHelper, info.WorkstationId, ref bOnlyComVersionLow);
            // Only a full mismatch aborts; when the sole problem is a low version
            // (bOnlyComVersionLow) the action goes on.
            if (!bCompatible && !bOnlyComVersionLow)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.installError_DiffVersionFound);
                info.Done(result);
                return;
            }
            CWMIPasswordHandler wmiPasswordHandler = new CWMIPasswordHandler(info, this.NetComm);
            InitializeAEClientActionParams AEActionParams = (InitializeAEClientActionParams)info.TaskActionParams;

            // The license step runs only when at least one of the two keys is set; otherwise the
            // code goes straight to the policy step.
            if (!string.IsNullOrEmpty(AEActionParams.EntLicenseKey) || !string.IsNullOrEmpty(AEActionParams.ServerLicenseKey))
            {
                object[] arrInputParams = { "License", "string", "" };
                // PrepareInputParam takes result by ref and may set it; a false return skips the
                // license call.
                if (wmiPasswordHandler.PrepareInputParam(ref result, ref arrInputParams))
                {
                    if (AEActionParams != null)
                    {
                        if (!string.IsNullOrEmpty(AEActionParams.EntLicenseKey) || !string.IsNullOrEmpty(AEActionParams.ServerLicenseKey))
                        {
                            DataStoreAccessHelper datastoreAccessHelper = m_coreServer.CreateDataStoreAccessHelper();
                            // The fresh helper gets a time stamp for this workstation and is then
                            // passed to the result check that waits on task status.
                            TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, datastoreAccessHelper);

                            string strLicenseKey = "";
                            // A server OS takes ServerLicenseKey, any other takes EntLicenseKey;
                            // if only the other key was given, the string sent is empty.
                            if(IsWorkstationOSIsServer(info))
                                strLicenseKey = AEActionParams.ServerLicenseKey;
                            else
                                strLicenseKey = AEActionParams.EntLicenseKey;

                            // Fills the value slot of the name/type/value triple built above.
                            arrInputParams[2] = strLicenseKey;
                            object[] objOutArray = null;
                            CommunicationResult CR = this.NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, AELoadinConstants.AEWMINameSpace, AELoadinConstants.SetLicense, arrInputParams, out objOutArray);
                            if (CR.Failed)
                            {
                                result = TaskActionResult.CreateTaskCommunicationResult(CR);
                            }
                            else
                            {
                                SetLicenseResultCode(ref result, objOutArray, AEActionParams, info.WorkstationId, strLicenseKey,  datastoreAccessHelper);
                            }
                        }
                    }
                }
            }

            // Status data is asked for this one workstation only, so at most its own row is
            // expected.
            List<WorkstationId> listWksId = new List<WorkstationId>();
            listWksId.Add(info.WorkstationId);
            StatusDataResult statusDataValues = info.DataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, listWksId);

            // A workstation with no status row gets a failure result.
            if (statusDataValues.DataTable.Rows.Count == 0)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                info.Done(result);
                return;
            }
            // Takes the policy id from the first row's status policy-id column.
            int policyId = (int)statusDataValues.DataTable.Rows[0]["tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_PolicyId"];
            string alertFilePath;
            // Returns the cached policy for this task guid when present; alertFilePath is empty
            // when the policy has no image or the bitmap could not be saved.
            Policy policy = GetPolicyAndSaveAlertIconFile(policyId, AEActionParams, out alertFilePath);  
            if (policy == null)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.Error_Policy_NotFound);
                info.Done(result);
                return;
            }

            // Second remote call, same triple layout, carrying the config XML.
            object[] arrInputParamsConfig = { "ConfigXml", "string", "" };
            if (wmiPasswordHandler.PrepareInputParam(ref result, ref arrInputParamsConfig))
            {
                m_tracer.Assert(AEActionParams != null);
                if (AEActionParams != null)
                {
                    CommunicationResult CR = null;
                    // No bitmap, no file transfer; on a failed send the policy keeps its old image
                    // path and the config call still runs.
                    if(!string.IsNullOrEmpty(alertFilePath))
                    {
                        string downloadLocation = string.Empty;
                        CR = this.NetComm.SendFile(info.WorkstationId, info.ConnectionInfo, alertFilePath, true, 0, out downloadLocation);
                        if (CR.Failed)
                        {
                            result = TaskActionResult.CreateTaskCommunicationResult(CR);
                        }
                        else
                        {
                            // The Policy here is the cached instance, so this path is also set for
                            // later workstations of the same task until their own send overwrites
                            // it.
                            policy.Settings.AlertsSettings.ImagePath = downloadLocation;
                        }
                    }

                    string xmlString = policy.ToXmlString(PolicySaveLoadOptions.All);
                    XDocument document = XDocument.Parse(xmlString);
                    // Appends an initializer element with value 1 as the last child of the root.
                    document.Root.Add(new XElement(AELoadinConstants.PolicyInitializerId, 1));
                    // XDocument.ToString leaves out the XML declaration, so it is put back in
                    // front by hand.
                    xmlString = document.Declaration.ToString() + document.ToString();

                    arrInputParamsConfig[2] = xmlString;
                    DataStoreAccessHelper datastoreAccessHelper = m_coreServer.CreateDataStoreAccessHelper();
                    TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, datastoreAccessHelper);

                    object[] objOutArray = null;
                    CR = this.NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, AELoadinConstants.AEWMINameSpace, AELoadinConstants.SetConfig, arrInputParamsConfig, out objOutArray);
                    if (CR.Failed)
                    {
                        result = TaskActionResult.CreateTaskCommunicationResult(CR);
                    }
                    else
                    {
                        // Either waits for the agent to confirm the config or maps the returned
                        // codes to a failure result.
                        SetResultCode(ref result, objOutArray, AEActionParams, info.WorkstationId, datastoreAccessHelper);
                    }
                }
            }
            
            // Codes 7000 to 7038 are rebuilt as AELoadinActionResult with the same enum value;
            // e.g. a result whose code is 7005 becomes
            // AELoadinActionResult((EAELoadinActionFailureCode)7005). All other codes are passed
            // on unchanged.
            if ((result.ResultCode > 6999) && (result.ResultCode < 7039))
            {
                m_tracer.Trace("INSIDE SET Config Result code:" + result.ResultCode);
                TaskActionResult actionResult = new AELoadinActionResult((EAELoadinActionFailureCode)result.ResultCode);
                info.Done(actionResult);
            }
            else
            {
                info.Done(result);
            }
        }

        /// <summary>
        /// Checked twice: a quick look under the dictionary lock first, then again under the load
        /// lock, so one load and one bitmap file are made per task guid. An entry is added only
        /// once it is complete.
        /// </summary>
        private Policy GetPolicyAndSaveAlertIconFile(int policyId, InitializeAEClientActionParams taskActionParams, out string alertFilePath)
        {
            Policy policy = null;
            alertFilePath = string.Empty;
            // Fast path: only the short dictionary lock is taken when the entry already exists.
            lock (_TaskToPolicyData)
            {
                if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
                {
                    PolicyData policyData = _TaskToPolicyData[taskActionParams.PolicyTaskGuid];
                    policy = policyData.Policy;
                    alertFilePath = policyData.PolicyAlertImagePath;
                    return policy;
                }
            }


            lock (_RdbLock)
            {
                // Checked again because another thread may have finished the load while this one
                // waited for _RdbLock.
                if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
                {
                    PolicyData policyData = _TaskToPolicyData[taskActionParams.PolicyTaskGuid];
                    policy = policyData.Policy;
                    alertFilePath = policyData.PolicyAlertImagePath;
                    return policy;
                }

                ReportingDatabaseHandler reportDbHandler = new ReportingDatabaseHandler(m_coreServer.RDBConnectionString);

                // Settings are looked up by policy id and the policy by their name; when no
                // settings are found, the policy with the default name is loaded instead.
                PolicySettings policySetting = reportDbHandler.GetPolicySettings(policyId);
                if (policySetting != null)
                {
                    policy = reportDbHandler.GetPolicyInfo(policySetting.Name);
                }
                else
                {
                    policy = reportDbHandler.GetPolicyInfo(AELoadinConstants.defaultPolicyName);
                }

                // A null policy is not cached, so the next workstation of the task tries the
                // database again.
                if (policy != null)
                {
                    PolicyData policyData = new PolicyData();
                    if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
                    {
                        policyData = _TaskToPolicyData[taskActionParams.PolicyTaskGuid];
                    }
                    policyData.Policy = policy;

                    if (policy.Settings.AlertsSettings.Image != null)
                    {
                        // A new guid in the temp folder gives each load its own file, so tasks
                        // never share or overwrite a bitmap.
                        alertFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "_AlertIcon.bmp");
                        // The Image value is joined with no separator and decoded as base64; if
                        // saving fails the path is cleared, so no file is sent and the empty path
                        // is cached.
                        if (!SaveBitmap(string.Join("", policy.Settings.AlertsSettings.Image), alertFilePath))
                            alertFilePath = string.Empty;
                    }
                    policyData.PolicyAlertImagePath = alertFilePath;
                    lock (_TaskToPolicyData)
                    {
                        // The entry is stored only after policy and path are both set, so readers
                        // on the fast path never see half an entry.
                        _TaskToPolicyData[taskActionParams.PolicyTaskGuid] = policyData;
                    }
                }
            }
            
            return policy;
        }
        /// <summary>
        /// Deletes any file at the target path, decodes the base64 text, loads it as a bitmap and
        /// writes it in BMP format; any exception on the way returns false instead of throwing.
        /// </summary>
        private bool SaveBitmap(string strImageString, string alertFilePath)
        {
            bool BImageSaved = false;
            try
            {
                if (File.Exists(alertFilePath))
                {
                    File.Delete(alertFilePath);
                }

                byte[] b = Convert.FromBase64String(strImageString);
                MemoryStream imageStream = new MemoryStream(b, 0, b.Length);
                Bitmap memBitmap = new Bitmap(imageStream);
                memBitmap.Save(alertFilePath, System.Drawing.Imaging.ImageFormat.Bmp);
                BImageSaved = true;
            }
            catch (Exception)
            {
            }
            return BImageSaved;
        }
        /// <summary>
        /// True only for the four server types listed; a null info, an invalid OS type or any other
        /// type returns false, which selects the enterprise key.
        /// </summary>
        private bool IsWorkstationOSIsServer(ActionThreadProcInfo info)
        {
            bool bIsServerOsType = false;
            if (info == null)
            {
                return bIsServerOsType;
            }
            AEDBHandler objAEHandler = new AEDBHandler(info.DataStoreAccessHelper);
            WksOsInfo wksOsInfo = objAEHandler.GetWorkstationOsInfo(info.WorkstationId);
            if (wksOsInfo.OsType != OsType.InvalidOSType)
            {
                if ((wksOsInfo.OsType == OsType.WinServer2008) ||
                    (wksOsInfo.OsType == OsType.WinServer2008R2) ||
                    (wksOsInfo.OsType == OsType.WinServer2003) ||
                    (wksOsInfo.OsType == OsType.WinServer2012))
                {
                    bIsServerOsType = true;
                }
            }
            return bIsServerOsType;
        }
        /// <summary>
        /// Perform necessary result check to determine set config is sucessfuly or not
        /// </summary>
        private void SetResultCode(ref TaskActionResult result, object[] objOutArray, InitializeAEClientActionParams taskActionParams, WorkstationId workstationId, DataStoreAccessHelper objDsah)
        {
            int retVal = -1, retCode = -1;
            retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
            retCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
            // A positive ReturnValue means the agent accepted the call, so the result comes from
            // waiting on the task status.
            if (retVal > 0)
            {
                // Number of status polls is the timeout divided by the wait span, truncated: e.g.
                // a period of 305 with a span of 10 gives 30 runs.
                int totalRuns = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);

                TaskSynchronizationHelper objTaskSynchronizationHelper = new TaskSynchronizationHelper(objDsah);
                result = objTaskSynchronizationHelper.WaitForTaskStatus(totalRuns, workstationId, AELoadinConstants.SetAEConfigActionId.ToString());
            }
            else
            {
                // With no acceptance, 1244 maps to WMIAuthentication_Failed, 1001 to
                // InvalidLicenseToSet and every other code to failed.
                if (1244 == retCode)
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
                }
                else if (1001 == retCode)
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.InvalidLicenseToSet);
                }
                else
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                }
                m_tracer.Trace("SetConfig Failed : ReturnValue = " + retVal + " and ResultCode = " + retCode);
            }
        }

        // Used for both server and Enterpriese Keys
        private void SetLicenseResultCode(ref TaskActionResult result, object[] objOutArray, InitializeAEClientActionParams taskActionParams, WorkstationId workstationId, string i_strLicenseKey, DataStoreAccessHelper objDsah)
        {
            int retVal = -1, retCode = -1;
            retVal = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
            retCode = (int)NetComm.RetrieveParamValue(objOutArray, "ResultCode");
            // On acceptance the wait also gets the license key and the "LicenseKey" name, unlike
            // the config wait, which gets only the action id.
            if (retVal > 0)
            {
                TaskSynchronizationHelper objTaskSynchronizationHelper = new TaskSynchronizationHelper(objDsah);
                int totalRuns = (int)(taskActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);
                result = objTaskSynchronizationHelper.WaitForTaskStatus(i_strLicenseKey, totalRuns, workstationId, "LicenseKey");
            }
            else
            {
                if (1244 == retCode)
                {
                    // Unlike the other branches, this result is a GetAEConfigActionResult.
                    result = new GetAEConfigActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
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


        #region ITaskEventSubscriber Members

        /// <summary>
        /// Frees the cache entry of a finished task of this action: deletes its bitmap file and
        /// removes the entry.
        /// </summary>
        public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType)
        {
            TaskStatus taskStatus = m_coreServer.TaskProcessor.GetTaskStatus(taskId);
            // Events with no status or no params, and tasks of other actions, are ignored.
            if (taskStatus == null || taskStatus.TaskActionParams == null)
                return;

            if (!taskStatus.TaskActionParams.ActionId.Equals(m_thisActionId))
                return;

            InitializeAEClientActionParams taskActionParams = (taskStatus.TaskActionParams) as InitializeAEClientActionParams;
            if (taskActionParams != null)
            {
                // Locks are taken in the same order as in the load, _RdbLock first and then the
                // dictionary.
                lock (_RdbLock)
                {
                    if (_TaskToPolicyData.ContainsKey(taskActionParams.PolicyTaskGuid))
                    {
                        string strAlertPicPath = _TaskToPolicyData[taskActionParams.PolicyTaskGuid].PolicyAlertImagePath;
                        // File.Exists is false for an empty path, so an entry without a bitmap is
                        // only removed.
                        if (File.Exists(strAlertPicPath))
                        {
                            File.Delete(strAlertPicPath);
                        }
                        lock (_TaskToPolicyData)
                        {
                            _TaskToPolicyData.Remove(taskActionParams.PolicyTaskGuid);
                        }
                    }
                }
            }
        }

        #endregion
    }           
    #endregion InitializeAEClientActionProcessor

}
