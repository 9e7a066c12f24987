/*
 * Static helpers that read a workstation's recorded version from the datastore and make remote
 * calls against that workstation. GetWorkstationVersion underlies every version test: IsAERemoved,
 * IsOlderOrEmptyVersion (which also picks the remote namespace), CheckVersionCompitablity, and the
 * password decision in CWMIPasswordHandler. GetWksMode, GetWksProductName and IsWksHasValidLicense
 * share one pattern. Each builds a name/type/value list, lets PrepareInputParam append the
 * password triple, and calls the remote method. The returned values are then mapped into a
 * TaskActionResult passed by ref. UninstallWorkstation chains GetWksProductName, the remote
 * uninstall and the reboot wait.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class WksInfoHelper
    {
        #region Members
        /// <summary>
        /// Set by the constructor; none of the static helpers read it.
        /// </summary>
        public DataStoreAccessHelper m_objDataStoreAccessHelper;

        private Tracing m_Tracer = new Tracing("Anti-Executable Loadin", "OSInformation");
        #endregion

        #region Constructor
        public WksInfoHelper(DataStoreAccessHelper i_DBHelper)
        {
            m_objDataStoreAccessHelper = i_DBHelper;
        }
        #endregion

        #region Static Functions
        /// <summary>
        /// Returns false only when the remote call throws. The CommunicationResult and output array
        /// are discarded, so a call that reports failure without throwing still returns true.
        /// </summary>
        public static bool DisableProtection(Object[] objInputArray, ActionThreadProcInfo info, INetworkCommunication NetComm, String i_strObvilixNameSpace)
        {
            bool bret = true;

            try
            {
                Object[] objOutArray;
                NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, i_strObvilixNameSpace, "ChangeMode", objInputArray, out objOutArray);
            }
            catch (System.Management.ManagementException)
            {
                bret = false;
            }
            catch (Exception)
            {
                bret = false;
            }

            return bret;
        }

        /// <summary>
        /// Returns true unless the remote call or a cast throws. bDisable is only ever lowered to
        /// false, never raised, so callers pass it in as true. It is lowered only when ReturnValue
        /// is positive and the state blocks the action: eEnable or eTEMode for uninstall, plus
        /// eMaintenance otherwise.
        /// </summary>
        public static bool GetOlderVersionProtectionMode(Object[] args, ActionThreadProcInfo info, INetworkCommunication NetComm, ref bool bDisable, String i_strObvilixNameSpace, bool bForUninstallation)
        {
            bool bret = true;

            bool bReturnValue = false;
            EModeStates eState = EModeStates.eInvalid;
            try
            {
                Object[] objOutArray;
                NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, i_strObvilixNameSpace, "GetMode", args, out objOutArray);
                // Both casts unbox. A value of another type throws, and the catch turns that into
                // a false return.
                eState = (EModeStates)NetComm.RetrieveParamValue(objOutArray, "State");
                int iReturnValue = (int)NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
                bReturnValue = iReturnValue > 0 ? true : false;


                if (bReturnValue)
                {
                    if (bForUninstallation)
                    {
                        if (EModeStates.eEnable == eState || EModeStates.eTEMode == eState)
                        {
                            bDisable = false;
                        }

                    }
                    else
                    {
                        if (EModeStates.eEnable == eState || EModeStates.eMaintenance == eState || EModeStates.eTEMode == eState)
                        {
                            bDisable = false;
                        }
                    }
                }
            }
            catch (System.Management.ManagementException)
            {
                bret = false;
            }
            catch (Exception)
            {
                bret = false;
            }
            return bret;
        }

        /// <summary>
        /// When no name is found, result is whatever GetWksProductName set. If UninstallByName
        /// fails, result holds the communication failure. Any msiResult other than a forced reboot
        /// gives uninstallError_MethodFailed. Otherwise result is the outcome of the reboot wait.
        /// </summary>
        public static void UninstallWorkstation(ActionThreadProcInfo info, ref TaskActionResult result, INetworkCommunication NetComm, String i_strObvilixNameSpace, DataStoreAccessHelper i_objDsah)
        {
            string i_zUninstallName = GetWksProductName(info, ref result, NetComm, i_strObvilixNameSpace);

            if (string.IsNullOrEmpty(i_zUninstallName) == false)
            {
                // This will let console know that the workstation has done the last action on this task, so we don't need to restart polling again
                TaskSynchronizationHelper.SetRecentTimeStamp(info.WorkstationId, i_objDsah);

                object[] objInputArray = new object[]{
                        "msiProductName", "string", i_zUninstallName
                };
                //Proceed with successful Install and Get Method call sequence.
                Object[] objResultArray;
                CommunicationResult Uninstallreturn = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|ProductUpdater_2|", "UninstallByName", objInputArray, out objResultArray);

                if (Uninstallreturn.Failed)
                {
                    result = TaskActionResult.CreateTaskCommunicationResult(Uninstallreturn);
                    return;
                }
                int iMsiInstallReturn = (int)NetComm.RetrieveParamValue(objResultArray, "msiResult");
                // Only the forced-reboot code leads to the reboot wait. Every other code,
                // MSI_INSTALL_PASSED included, is reported as uninstallError_MethodFailed.
                if (iMsiInstallReturn != (int)MSISUCCESSRETURN.MSI_INSTALL_FORCEDREBOOT)
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.uninstallError_MethodFailed);
                    return;
                }

                //Wait for Reboot operation to complete.
                UninstallAEActionParams uninstallAEActionParams = (UninstallAEActionParams)info.TaskActionParams;
                TaskSynchronizationHelper syncHelper = new TaskSynchronizationHelper(i_objDsah);
                // Same truncating division as the upgrade path; a period of 610 with a span of 30
                // gives 20 waits.
                int iWaitTime = (int)(uninstallAEActionParams.TaskTimeOutPeriod / AELoadinConstants.iWaitTimeSpanForTask);  //Calculate the number of time spans to wait for.
                result = syncHelper.WaitForWksRebootCompletion(info.WorkstationId, iWaitTime, false);
            }
        } 

        //This function makes sure that a valid Obvilix license exists on the workstation. Uninstlalation is allowed only if such a license exists.
        public static bool IsWksHasValidLicense(ActionThreadProcInfo info, ref TaskActionResult result, INetworkCommunication NetComm)
        {
            // Returns true only when ReturnValue is positive, ResultCode is not 1244, and the
            // product code is "AEE" or "ASE". Unlike GetWksProductName, it always queries the
            // default namespace rather than one passed in.
            bool bsuccess = false;

            Object[] InputParam = null;
            CWMIPasswordHandler wmiHandler = new CWMIPasswordHandler(info, NetComm);
            if (wmiHandler.PrepareInputParam(ref result, ref InputParam) == false)
            {
                return bsuccess;
            }

            //Get the target workstation information
            Object[] objResultArray;
            CommunicationResult cret = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "GetProductCode", InputParam, out objResultArray);

            if (cret.Failed)
            {
                result = TaskActionResult.CreateTaskCommunicationResult(cret);
                return bsuccess;
            }

            // Verify the results
            int iReturnValue = (int)NetComm.RetrieveParamValue(objResultArray, "ReturnValue");
            int iResultCode = (int)NetComm.RetrieveParamValue(objResultArray, "ResultCode");

            // A negative ReturnValue is checked before ResultCode. A zero ReturnValue with any
            // ResultCode other than 1244 returns false and leaves result as PrepareInputParam left
            // it.
            if (iReturnValue < 0)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                return bsuccess;
            }

            string szProductCode = (string)NetComm.RetrieveParamValue(objResultArray, "ProductCode");

            if (1244 == iResultCode)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
            }
            else if (iReturnValue != 0)
            {
                //Both AE and AE Server is valid for removal
                if (szProductCode.Equals("AEE") || szProductCode.Equals("ASE"))
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                    bsuccess = true;
                }
                else
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.WksHasInvalidLicense);
                    return bsuccess;
                }
            }

            return bsuccess;
        }

        /// <summary>
        /// Maps the product code to a fixed installer product name for UninstallByName, querying
        /// the namespace the caller passes. "AEE" and "ASE" each give their own name. Any other
        /// code gives null with WksHasInvalidLicense. A zero or negative ReturnValue gives null
        /// with failed, and a failed call gives null with the communication result.
        /// </summary>
        public static string GetWksProductName(ActionThreadProcInfo info, ref TaskActionResult result, INetworkCommunication NetComm, String i_strObvilixNameSpace)
        {
            string strName = null;
            Object[] InputParam = null;

            //Get the target workstation information
            CWMIPasswordHandler wmiHandler = new CWMIPasswordHandler(info, NetComm);
            if (wmiHandler.PrepareInputParam(ref result, ref InputParam) == false)
            {
                return strName;
            }

            Object[] objResultArray;
            CommunicationResult cret = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, i_strObvilixNameSpace, "GetProductCode", InputParam, out objResultArray);

            if (cret.Failed)
            {
                result = TaskActionResult.CreateTaskCommunicationResult(cret);
                return strName;
            }

            // Verify the results
            int iReturnValue = -1;
            int iResultCode = -1;
            iReturnValue = (int)NetComm.RetrieveParamValue(objResultArray, "ReturnValue");

            string szProductCode = (string)NetComm.RetrieveParamValue(objResultArray, "ProductCode");

            if (iReturnValue < 0)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                return strName;
            }

            if (1244 == iResultCode)
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.WMIAuthentication_Failed);
            }
            else if (iReturnValue != 0)
            {
                //Both AE and AE Server is valid for removal
                if (szProductCode.Equals("AEE") || szProductCode.Equals("ASE"))
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                    if (szProductCode.Equals("AEE"))
                    {
                        strName = "Obvilix Anti-Executable Enterprise Edition";
                    }
                    else
                    {
                        strName = "Obvilix Anti-Executable Server Enterprise Edition";
                    }
                }
                else
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.WksHasInvalidLicense);
                    strName = null;
                }
            }
            else
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                strName = null;
            }

            return strName;
        }
        /// <summary>
        /// Returns the reported state only when the call succeeds with a positive ReturnValue;
        /// otherwise it returns eInvalid. result becomes uninstallError_ProtectionEnable for
        /// eEnable, eMaintenance or eTEMode and no_failure for other states. Callers that accept
        /// maintenance must therefore act on the returned state, not on result. When
        /// PrepareInputParam fails, the state is eInvalid and result is whatever it set.
        /// </summary>
        public static EModeStates GetWksMode(EMode eModeName, ActionThreadProcInfo info, ref TaskActionResult result, INetworkCommunication NetComm)
        {
            EModeStates eState = EModeStates.eInvalid;

            Object[] objInputArray = new object[]{
                        "Mode", "int", (int)eModeName
                };
            CWMIPasswordHandler wmiHandler = new CWMIPasswordHandler(info, NetComm);
            if (wmiHandler.PrepareInputParam(ref result, ref objInputArray) == true)
            {

                bool bReturnValue = false;
                Object[] objResultArray;
                CommunicationResult GetReturn = NetComm.InvokeRemoteMethod(info.WorkstationId, info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "GetMode", objInputArray, out objResultArray);
                if (GetReturn.Failed)
                {
                    result = TaskActionResult.CreateTaskCommunicationResult(GetReturn);
                }
                else
                {
                    // Verify the results
                    eState = (EModeStates)NetComm.RetrieveParamValue(objResultArray, "State");
                    int iReturnValue = (int)NetComm.RetrieveParamValue(objResultArray, "ReturnValue");
                    bReturnValue = iReturnValue > 0 ? true : false;
                    if (bReturnValue == true)
                    {
                        result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                        if (EModeStates.eEnable == eState || EModeStates.eMaintenance == eState || EModeStates.eTEMode == eState)
                        {
                            result = new AELoadinActionResult(EAELoadinActionFailureCode.uninstallError_ProtectionEnable);
                        }
                    }
                    else
                    {
                        eState = EModeStates.eInvalid;
                        result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                    }
                }
            }

            return eState;
        }

        /// <summary>
        /// Queries status data for this single workstation and returns the value of the first
        /// status item whose id text is "Version". A workstation with no status entry, or with no
        /// such item, gives an empty string. The value is cast to string, so any other type throws.
        /// </summary>
        public static String GetWorkstationVersion(DataStoreAccessHelper i_DataStoreAccessHelper, WorkstationId i_WorkstationId)
        {
            List<WorkstationId> wksids = new List<WorkstationId>();
            wksids.Add(i_WorkstationId);
            StatusDataResult sdr = i_DataStoreAccessHelper.GetStatusData(wksids);

            WorkstationStatus wkstatus = new WorkstationStatus(i_WorkstationId);
            if (sdr.Data.TryGetValue(i_WorkstationId, out wkstatus) == false)
            {
                return "";
            }

            String strVersion = "";
            foreach (StatusItem si in wkstatus.StatusItems)
            {
                if (si.StatusItemId.ToString().Equals("Version"))
                {
                    strVersion = (string)si.Value;
                    break;
                }
            }
            return strVersion;
        }

        /// <summary>
        /// True only for a usable version (non-empty and not "1700") whose Build exceeds 517, so
        /// 518 gives true and 517 gives false. bEmptyVersion is only ever set to true, and only for
        /// an empty or "1700" version, so the caller must initialise it.
        /// </summary>
        public static bool CheckVersionCompitablity(DataStoreAccessHelper i_DataStoreAccessHelper, WorkstationId i_WorkstationId, ref bool bEmptyVersion)
        {
            String version = WksInfoHelper.GetWorkstationVersion(i_DataStoreAccessHelper, i_WorkstationId);
            if (string.IsNullOrEmpty(version) == false && version.Equals("1700") == false)
            {
                VersionNumber remoteVersion = new VersionNumber(version);
                if (remoteVersion.Build > 517)
                {
                    return true;
                }
            }

            if (string.IsNullOrEmpty(version) || version.Equals("1700"))
            {
                bEmptyVersion = true;
            }

            return false;
        }

        /// <summary>
        /// Starts as older with the default namespace, so an empty or "1700" version stays older. A
        /// usable version is older when its Build is below the Build of AssemblyVersion, and a
        /// Build below 407 also selects the older namespace string. With an assembly build of 500,
        /// remote 400 is older on the old namespace, 450 is older on the default one, and 500 is
        /// current.
        /// </summary>
        public static bool IsOlderOrEmptyVersion(DataStoreAccessHelper i_DataStoreAccessHelper, WorkstationId i_WorkstationId, out String i_strObvilixNameSpace)
        {
            bool bOlderVersion = true;
            i_strObvilixNameSpace = "root\\Obvilix|AntiExecutable_v2|";  //By default set to new namespace

            //Ver check to for the backward compatibility
            String version = WksInfoHelper.GetWorkstationVersion(i_DataStoreAccessHelper, i_WorkstationId);
            if (string.IsNullOrEmpty(version) == false && version.Equals("1700") == false)
            {
                VersionNumber remoteVersion = new VersionNumber(version);
                VersionNumber blendVersion = new VersionNumber(AELoadinConstants.AssemblyVersion);
                if (remoteVersion.Build >= blendVersion.Build)
                {
                    bOlderVersion = false;
                }
                if (remoteVersion.Build < 407)
                {
                    i_strObvilixNameSpace = "root\\Obvilix|AntiExecutable_v1|";    //Use the old NameSpace for older builds
                }
            }
            return bOlderVersion;
        }

        /// <summary>
        /// A missing status version, or the literal "1700", counts as removed. The same test makes
        /// WMIAuthRequired false and IsOlderOrEmptyVersion true.
        /// </summary>
        public static bool IsAERemoved(DataStoreAccessHelper i_DataStoreAccessHelper, WorkstationId i_WorkstationId)
        {
            String version = WksInfoHelper.GetWorkstationVersion(i_DataStoreAccessHelper, i_WorkstationId);
            if (string.IsNullOrEmpty(version) || version.Equals("1700"))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
