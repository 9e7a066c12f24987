/*
 * Removes the software from a workstation as a task action and finishes with a single info.Done
 * call. A workstation with no usable recorded version counts as already removed and succeeds at
 * once. Older builds have their protection mode queried with a password-augmented parameter list,
 * and are uninstalled unless that query shows protection on. Current builds are uninstalled only
 * in the disable or maintenance state.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class UninstallAEActionProcessor : Obvilix.Console.SDK.ActionProcessor
    {
        private static Tracing m_tracer = new Tracing("AntiExecutableLoadin", "UninstallAEActionProcessor");
        protected INetworkCommunication netcomm;
        private ICoreServer m_coreServer;

        public UninstallAEActionProcessor(INetworkCommunication wmiHelper, ICoreServer i_coreServer)
            : base(wmiHelper)
        {
            this.netcomm = wmiHelper;
            m_coreServer = i_coreServer;
        }

        /// <summary>
        /// result starts as failed, so any path that never replaces it reports failure. Every
        /// return path calls info.Done exactly once.
        /// </summary>
        public override void ProcessActionThreadProc(object obj)
        {
            //Local Variables
            TaskActionResult result = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
            ActionThreadProcInfo info = (ActionThreadProcInfo)obj;

            //Has AE already been removed
            if (WksInfoHelper.IsAERemoved(info.DataStoreAccessHelper, info.WorkstationId))
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                info.Done(result);
                return;
            }

            bool bDisable = true;
            String strObvilixNameSpace;
            // Also picks the remote namespace, switching to the older string below build 407. The
            // older-version path and UninstallWorkstation both use it.
            bool isOlderVersion = WksInfoHelper.IsOlderOrEmptyVersion(info.DataStoreAccessHelper, info.WorkstationId, out strObvilixNameSpace);

            DataStoreAccessHelper temp_DataStoreAccessHelper = m_coreServer.CreateDataStoreAccessHelper(false);
            if (isOlderVersion)   // Need to disable it
            {
                CWMIPasswordHandler pwdHandler = new CWMIPasswordHandler(info, netcomm);

                // Queries the protection mode. PrepareInputParam may append the password triple to
                // this list.
                Object[] InputParam = new Object[] { "Mode", "int", (int)EMode.eProtection };
                if (pwdHandler.PrepareInputParam(ref result, ref InputParam) == false)
                {
                    info.Done(result);
                    return;
                }
                // Only a completed query reporting eEnable or eTEMode blocks removal. If the
                // remote call throws, GetOlderVersionProtectionMode returns false and the
                // uninstall goes ahead.
                if ((WksInfoHelper.GetOlderVersionProtectionMode(InputParam, info, netcomm, ref bDisable, strObvilixNameSpace, true)) && bDisable == false)
                {
                    result = new AELoadinActionResult(EAELoadinActionFailureCode.uninstallError_ProtectionEnable);
                    info.Done(result);
                    return;
                }

                WksInfoHelper.UninstallWorkstation(info, ref result, netcomm, strObvilixNameSpace, temp_DataStoreAccessHelper);
            }
            else
            {
                // GetWksMode already sets result, using uninstallError_ProtectionEnable for
                // enable, maintenance or eTEMode. Disable and maintenance go on to
                // UninstallWorkstation, which overwrites result. Every other state keeps
                // GetWksMode's result as the final one.
                EModeStates eState = WksInfoHelper.GetWksMode(EMode.eProtection, info, ref result, netcomm);
                if (EModeStates.eDisable == eState || EModeStates.eMaintenance == eState)
                {
                    WksInfoHelper.UninstallWorkstation(info, ref result, netcomm, strObvilixNameSpace, temp_DataStoreAccessHelper);
                }
            }

            // Codes below installError_ProgramBlocked or above uninstallError_MSIAlreadyInProcess
            // are reported unchanged. Codes inside that range are rebuilt as an
            // AELoadinActionResult carrying the same value.
            if (result.ResultCode < (int)EAELoadinActionFailureCode.installError_ProgramBlocked || result.ResultCode > (int)EAELoadinActionFailureCode.uninstallError_MSIAlreadyInProcess)
            {
                info.Done(result);
                return;
            }

            //Process result codes
            TaskActionResult retResult = new AELoadinActionResult((EAELoadinActionFailureCode)(result.ResultCode));
            info.Done(retResult);
        }

        public override ActionId ActionId
        {
            get
            {
                return AELoadinConstants.UninstallAntiExecutableActionId;
            }
        }
    }
}
