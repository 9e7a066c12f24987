/*
 * Blocks the calling thread while it polls a workstation's reported state through AEDBHandler,
 * until that state shows an expected result or a time limit runs out. Each public wait method
 * sleeps for AELoadinConstants.iStatusPullingTimeDelayInSeconds, adds that delay to an elapsed
 * counter and reads a status item or event. It stops when the elapsed seconds equal the limit or
 * the check passes. Private helpers turn raw status strings into pass or fail, using bit tests on
 * StatusFlags for reboot and installation, and event-number matching on a named status item or on
 * LastEvent for task completion.
 */
using System;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System.ServiceModel;
using System.Threading;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class TaskSynchronizationHelper
    {
        /// <summary>
        /// Created from the data-store helper in the constructor and used for every status and
        /// event read.
        /// </summary>
        AEDBHandler m_aeDBHandler = null;
        Tracing m_Tracer;

        public TaskSynchronizationHelper(DataStoreAccessHelper i_dsah)
        {
            m_Tracer = new Tracing("AntiExecutableLoadin", "SynchronizeWksAction");
            m_aeDBHandler = new AEDBHandler(i_dsah);
        }


        /// <summary>
        /// Records the latest event time before polling, so only a matching event logged after it
        /// counts as the reboot. Completion means GetWksRebootStatus is true; for an installation,
        /// a failed AV scan flag then changes the result to Error_AVScanFailed. The time-limit test
        /// runs before the completion test, so a poll that reaches the limit returns
        /// commonError_WksActionTimeOut even if that same poll saw completion.
        /// </summary>
        public TaskActionResult WaitForWksRebootCompletion(WorkstationId i_WorkstationId, int i_iTaskTimeOut , bool i_bInstallation)
        {          


            bool bRebootComplete = false;

            int iTimeOut = 0;
            bool bAVScanFailed = false;
            DateTime? dtEventTime = new Nullable<DateTime>();
            TaskActionResult SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);


            m_aeDBHandler.GetLastEventTime(i_WorkstationId , out dtEventTime);

            do
            {

                // The sleep comes first, so even a workstation that is already done is checked
                // only after one full delay.
                System.Threading.Thread.Sleep(AELoadinConstants.iStatusPullingTimeDelayInSeconds * 1000);
                iTimeOut += AELoadinConstants.iStatusPullingTimeDelayInSeconds;


                bRebootComplete = this.GetWksRebootStatus(i_WorkstationId, dtEventTime  , i_bInstallation, out bAVScanFailed);
                
                if (iTimeOut == i_iTaskTimeOut)
                {
                    SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.commonError_WksActionTimeOut);
                    break;
                }

                if (bRebootComplete)
                {
                    if (i_bInstallation)
                    {
                        if (bAVScanFailed)
                        {
                             SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.Error_AVScanFailed);
                        }
                    }
                }

            }
            while (bRebootComplete == false);

            

            return SyncTaskResult ;
        }

        /// <summary>
        /// Polls only StatusFlags, with no event check. bInstallationFailed starts as true and is
        /// rewritten only when StatusFlags has a value. The loop ends when bit 64 is set, and if
        /// bit 128 is clear on that poll the result becomes Error_AVScanFailed.
        /// </summary>
        public TaskActionResult WaitForDeferInstallation(WorkstationId i_WorkstationId, int i_iTaskTimeOut)
        {



            bool bRebootComplete = false;

            int iTimeOut = 0;
            bool bInstallationFailed = true ;            
            TaskActionResult SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);


            do
            {

                System.Threading.Thread.Sleep(AELoadinConstants.iStatusPullingTimeDelayInSeconds * 1000);
                iTimeOut += AELoadinConstants.iStatusPullingTimeDelayInSeconds;


                bRebootComplete = this.GetWksInstallationStatus(i_WorkstationId, true , ref  bInstallationFailed  );

                if (iTimeOut == i_iTaskTimeOut)
                {
                    SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.commonError_WksActionTimeOut);
                    break;
                }

                if (bRebootComplete)
                {                    
                    if (bInstallationFailed)
                    {
                        SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.Error_AVScanFailed);
                    }                    
                }

            }
            while (bRebootComplete == false);



            return SyncTaskResult;
        }

        /// <summary>
        /// Requires event 1300 from AELoadinConstants.ObvilixCoreProductId for this workstation
        /// after i_dtStartTime before StatusFlags is read at all. Until then it returns false, and
        /// o_bAVScanFailed stays true.
        /// </summary>
        private bool GetWksRebootStatus(WorkstationId i_WorkstationId,Nullable<DateTime> i_dtStartTime, bool i_bInstallation , out bool o_bAVScanFailed)
        {
            bool bRetValue = false;
            o_bAVScanFailed = true;
            
            bool bResult = false ;
            
            //Check for the reboot completion event in the Event log table
            bResult = m_aeDBHandler.IsDesiredEventReceived(AELoadinConstants.ObvilixCoreProductId, 
                                                                                1300, 
                                                                                i_WorkstationId, i_dtStartTime);

            if (bResult)
            {
                bRetValue = GetWksInstallationStatus(i_WorkstationId, i_bInstallation, ref o_bAVScanFailed);
            }            
            return bRetValue;
        }

        /// <summary>
        /// Reads the latest StatusFlags value as an int, with 0 when parsing fails. For an
        /// installation it returns whether bit 64 is set, and sets o_bAVScanFailed to true when bit
        /// 128 is clear: "192" gives true and false, and "64" gives true and true. Otherwise it
        /// returns true when bit 64 is clear and leaves o_bAVScanFailed unchanged. A null or empty
        /// value returns false and changes nothing.
        /// </summary>
        private bool GetWksInstallationStatus(WorkstationId i_WorkstationId , bool i_bInstallation , ref bool o_bAVScanFailed)
        {
            bool bRetValue = false;

            string strStatusFlag = null;
            int iStatusFlag = 0;
            strStatusFlag = m_aeDBHandler.GetStatusItemRecentValue(i_WorkstationId, "StatusFlags");
            if (!string.IsNullOrEmpty(strStatusFlag))
            {
                int.TryParse(strStatusFlag, out iStatusFlag);

                bool bResult = (iStatusFlag & 64) == 0 ? false : true;                

                if (i_bInstallation)
                {
                    o_bAVScanFailed = (iStatusFlag & 128) != 0 ? false : true;
                    bRetValue = bResult;
                }
                else
                {
                    bRetValue = !bResult;
                }
            }
            return bRetValue;
        }

        /// <summary>
        /// Ends when CheckTaskStatus finds the expected event number in the named status item. The
        /// result stays no_failure in that case and is replaced only by a timeout.
        /// </summary>
        public TaskActionResult WaitForTaskStatus(Boolean i_bIsEnable , int i_iTaskTimeOut, WorkstationId i_WorkstationId, string i_strStatusName, int i_iModeState)
        {
            int iStatusPullingTimeDelayInSeconds = AELoadinConstants.iStatusPullingTimeDelayInSeconds;
            int iTimeOut = 0;
            TaskActionResult SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
            bool bCompareStatusResult = false;
            
            do
            {
                System.Threading.Thread.Sleep(iStatusPullingTimeDelayInSeconds * 1000);
                iTimeOut += iStatusPullingTimeDelayInSeconds;

                string strStatus = m_aeDBHandler.GetStatusItemRecentValue(i_WorkstationId, i_strStatusName);

                bCompareStatusResult = CheckTaskStatus( i_bIsEnable, strStatus, i_strStatusName, i_iModeState);


                if (iTimeOut == i_iTaskTimeOut)
                {
                    SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.commonError_WksActionTimeOut);
                    break;
                }                                



            } while (bCompareStatusResult == false);                        
            return SyncTaskResult;


        }

        /// <summary>
        /// Done when the named status value equals i_strLicenseKey exactly, using ordinal,
        /// case-sensitive string.Equals. A null status never matches, and a null i_strLicenseKey
        /// throws NullReferenceException on the first poll.
        /// </summary>
        public TaskActionResult WaitForTaskStatus(string i_strLicenseKey, int i_iTaskTimeOut, WorkstationId i_WorkstationId, string i_strStatusName)
        {
            int iStatusPullingTimeDelayInSeconds = AELoadinConstants.iStatusPullingTimeDelayInSeconds;            
            int iTimeOut = 0;            
            TaskActionResult SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
            bool bCompareStatusResult = false;


            do
            {
                System.Threading.Thread.Sleep(iStatusPullingTimeDelayInSeconds * 1000);
                iTimeOut += iStatusPullingTimeDelayInSeconds;

                string strStatus = m_aeDBHandler.GetStatusItemRecentValue(i_WorkstationId, i_strStatusName);



                if (i_strLicenseKey.Equals(strStatus))
                {
                    bCompareStatusResult = true;
                }

                if (iTimeOut == i_iTaskTimeOut)
                {
                    SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.commonError_WksActionTimeOut);
                    break;
                }

            } while (bCompareStatusResult == false);
            return SyncTaskResult;


        }


        /// <summary>
        /// Here the result comes from CheckTaskStatus, which reads LastEvent and may set a failed
        /// result. An unrecognized task name never completes, so only the time limit ends the wait.
        /// </summary>
        public TaskActionResult WaitForTaskStatus(int i_iTaskTimeOut , WorkstationId i_WorkstationId , string strExecutedTaskName)
        {
            int iStatusPullingTimeDelayInSeconds = AELoadinConstants.iStatusPullingTimeDelayInSeconds;            
            int iTimeOut = 0;
            
            TaskActionResult SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);

            bool bCompareStatusResult = false;
            do
            {

                System.Threading.Thread.Sleep(iStatusPullingTimeDelayInSeconds * 1000);
                iTimeOut += iStatusPullingTimeDelayInSeconds;
                if (this.CheckTaskStatus(ref SyncTaskResult, i_WorkstationId, strExecutedTaskName))
                {
                    bCompareStatusResult = true;
                }

                if (iTimeOut == i_iTaskTimeOut)
                {
                    SyncTaskResult = new AELoadinActionResult(EAELoadinActionFailureCode.commonError_WksActionTimeOut);
                    break;
                }

            } while (bCompareStatusResult == false);

            return SyncTaskResult;


        }

        /// <summary>
        /// Parses LastEvent as an int, with 0 on failure, and matches it against the event for
        /// i_strTaskName. SetAEConfig and Alert both wait for ConfigChange_Succeeded,
        /// ApplyWhiteList and InitiateLCLScan wait for WLOrReScan_Succeeded, and ApplyBlackList
        /// waits for BlackListChange_Succeeded. i_refResult is replaced only when a match ends the
        /// task.
        /// </summary>
        private bool CheckTaskStatus(ref TaskActionResult i_refResult , WorkstationId i_workstationId , string i_strTaskName)
        {
            bool bTaskDone = false;
            int iTask = 0;            
            string strStatus = m_aeDBHandler.GetStatusItemRecentValue(i_workstationId, "LastEvent");
            int.TryParse(strStatus, out iTask);

            switch (i_strTaskName)
            {
                case "SetAEConfig":
                    if (iTask == (int)EAntiExecutableEvent.ConfigChange_Succeeded)
                    {
                        i_refResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                        bTaskDone = true;
                    }
                    break;
                

                case "Alert":
                    if (iTask == (int)EAntiExecutableEvent.ConfigChange_Succeeded)
                    {
                        i_refResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                        bTaskDone = true;
                    }
                    break;

                case "ApplyWhiteList":
                    if (iTask == (int)EAntiExecutableEvent.WLOrReScan_Succeeded)
                    {
                        i_refResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                        bTaskDone = true;
                    }
                    break;

                case "ApplyBlackList":
                    if (iTask == (int)EAntiExecutableEvent.BlackListChange_Succeeded)
                    {
                        i_refResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                        bTaskDone = true;
                    }
                    break;

                case "InitiateLCLScan":
                    
                    if (iTask == (int)EAntiExecutableEvent.WLOrReScan_Succeeded)
                    {
                        i_refResult = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);
                        bTaskDone = true;
                    }
                    // InitiateLCLScan is the only task that also ends on a failure event,
                    // returning done with the failed code.
                    if (iTask == (int)EAntiExecutableEvent.ReScan_Failed  )
                    {
                        i_refResult = new AELoadinActionResult(EAELoadinActionFailureCode.failed);
                        bTaskDone = true;
                    }
                    break;
            }





            return bTaskDone;
        }


        /// <summary>
        /// Calls GetStatusData with a one-element workstation list and keeps nothing from the call.
        /// </summary>
        public static void SetRecentTimeStamp(WorkstationId i_workstationId, DataStoreAccessHelper i_dsah)
        {
            List<WorkstationId> wksToGetDataFrom = new List<WorkstationId>();
            wksToGetDataFrom.Add(i_workstationId);
            i_dsah.GetStatusData(wksToGetDataFrom);
        }

        /// <summary>
        /// Parses the status as an int, with 0 on failure, and compares it with the event for the
        /// named item and the requested state. StealthMode, Logging and KeyboardMouse pick the
        /// enabled or disabled event from i_bIsEnable. An unknown status name returns false.
        /// </summary>
        private bool CheckTaskStatus(bool i_bIsEnable , string i_strStatus , string i_strStatusName , int i_iModeState)
        {
            int iStatusNumber = 0;
            int.TryParse(i_strStatus, out iStatusNumber);


            bool bCompareResult = false;
            switch (i_strStatusName)
            {
                // For Protection in eInvalid mode, i_bIsEnable chooses between ProtectionEnabled
                // and ProtectionDisabled. eMaintenance and eTEMode ignore i_bIsEnable and expect
                // MaintenanceEnabled or TEModeEnabled, and any other mode leaves the result false.
                case "Protection":
                    if (i_iModeState == (int)EModeStates.eInvalid)
                    {
                        if (i_bIsEnable)
                        {
                            bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.ProtectionEnabled;
                        }
                        else
                        {
                            bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.ProtectionDisabled;
                        }
                    }
                    if (i_iModeState == (int)EModeStates.eMaintenance)
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.MaintenanceEnabled;
                    }
                    if (i_iModeState == (int)EModeStates.eTEMode)
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.TEModeEnabled ;
                    }
                    break;

                case "StealthMode":
                    if (i_bIsEnable)
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.StealthModeEnabled;
                    }
                    else
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.StealthModeDisabled;
                    }                    
                    break;

                case  "Logging":
                    if (i_bIsEnable)
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.LoggingEnabled;
                    }
                    else
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.LoggingDisabled;
                    }                    
                    break;

                case "KeyboardMouse":
                    if (i_bIsEnable)
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.KeyboardMouseEnabled;
                    }
                    else
                    {
                        bCompareResult = iStatusNumber == (int)EAntiExecutableEvent.KeyboardMouseDisabled;
                    }                    
                    break;

            }



            return bCompareResult;
        }



    }
}
