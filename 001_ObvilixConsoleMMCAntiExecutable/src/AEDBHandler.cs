/*
 * Reads Anti-Executable status for workstations from the console data store and turns it into
 * simple answers: a protection state code, yes/no checks, counts of workstations under
 * maintenance, and single status values. It also checks a license key against each workstation's
 * matching installer. For that it reads the workstation's OsInfo status string, parses it into an
 * OS type and bitness, and picks an MSI whose product code and version feed the license check.
 * Every query goes through the shared DataStoreAccessHelper. Most methods trace exceptions and
 * return their default value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Data;
using Obvilix.SDKLicensing;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using ConsoleDataStore = Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Gets DB Properties ,license key etc
    /// </summary>
    /// 
    public class AEDBHandler
    {
        
        // Class Members

        private DataStoreAccessHelper   m_objDataStoreAccessHelper;
        /// <summary>
        /// Collects workstations whose license check failed in IsValidateLicenseKey. It is created
        /// empty in the constructor and never cleared by this class, so it keeps adding up across
        /// calls unless a caller replaces it through InvalidWksIdListById.
        /// </summary>
        private List<WorkstationId>     m_InvalidLicWorkStationsListById;
        private Tracing                     m_Tracer;
        
        // public methods 
        public AEDBHandler(DataStoreAccessHelper i_DBHelper)
        {
             m_Tracer                           =  new Tracing("AntiExecutableLoadin", "AEDBHandler");
             m_objDataStoreAccessHelper         = i_DBHelper;
             m_InvalidLicWorkStationsListById   = new List<WorkstationId>() ;            
        }
       /// <summary>
        /// Get ProtectionState
        /// </summary> 
        /// <param name="i_selectedWorkstations"></param>
        /// <returns></returns>
        internal int GetWktProtectionState(List<WorkstationId> i_selectedWorkstations)
        {
            // -1 is returned when the list is empty or any step throws, for example a missing row
            // or a non-numeric cell.
            int iState = -1;
            try
            {
             if (i_selectedWorkstations.Count > 0)
             {

                StatusDataResult objStatDataRes = m_objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, i_selectedWorkstations);
                // Only the first row of the result is read, so with several workstations the state
                // reflects whichever row comes first.
                string sValue = objStatDataRes.DataTable.Rows[0][AELoadinConstants.AE_PROTECTION_COLUMN_NAME].ToString();
                int iValue = int.Parse(sValue);
                // Maps protection messages to a three-value code: secured gives 2, unsecured gives
                // 0, and any other message (such as maintenance) gives 1.
                if ((int)AEMessageIDs.MessageIDs.MSG_AES_PROTECTION_SECURED == iValue)
                {
                    iState = 2;
                }
                else if ((int)AEMessageIDs.MessageIDs.MSG_AES_PROTECTION_UNSECURED == iValue)
                {
                    iState = 0;
                }
                else
                {
                    iState = 1;
                }
               }
            }
            catch (Exception expP)
            {
             m_Tracer.Trace("Failed in AEDBHandler::GetWktProtectionState(). " + expP.Message);
            }

            return iState;
        }
        /// <summary>
        /// To check for Deep Freeze version compatibility
        /// </summary> 
        /// <param name="i_selectedWorkstations"></param>
        /// <returns></returns>
        internal bool IsDFVersionIncompatible(List<WorkstationId> i_selectedWorkstations)
        {
            bool bDFincompatible = false;
            try
            {
             String sValue;
           
             // The check runs only for exactly one selected workstation. Zero or several
             // workstations return false without querying.
             if (i_selectedWorkstations.Count == 1)
            {
                     StatusDataResult objStatDataRes = m_objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, i_selectedWorkstations);
                     sValue                          = objStatDataRes.DataTable.Rows[0][AELoadinConstants.AE_DFREEZE_STATUS_COLUMN_NAME].ToString();
                 // A non-numeric cell makes int.Parse throw. The catch then traces it and the
                 // method returns false.
                 if (int.Parse(sValue) == (int)AEScheduleTask.DFState.DF_STATE_INCOMPATIBLE_VERSION)
                 {
                   bDFincompatible = true;
                 }
            }
           }
          catch (Exception expP)
           {
           m_Tracer.Trace("Failed in AEDBHandler::IsDFVesrsionIncompatible(). " + expP.Message);
            }
           return (bDFincompatible);
        }
        /// <summary>
        /// Is Fave installed on the workstation
        /// </summary>
        /// <param name="i_selectedWorkstations"></param>
        /// <returns></returns>
        internal bool IsFaveInstalled(List<WorkstationId> i_selectedWorkstations)
        {
            bool bFaveInstalled = false;
            string sValue;
            try
            {
                // As with the Deep Freeze check, only a single selected workstation is queried. A
                // status value of exactly 1 means installed.
                if (i_selectedWorkstations.Count == 1)
                {
                    StatusDataResult objStatDataRes = m_objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, i_selectedWorkstations);
                    sValue = objStatDataRes.DataTable.Rows[0][AELoadinConstants.AE_FAV_STATUS_COLUMN_NAME].ToString();
                    if (int.Parse(sValue) == 1)
                    {
                        bFaveInstalled = true;
                    }
                }
            }
            catch (Exception exp)
            {
                m_Tracer.Trace("Failed in AEDBHandler::IsFaveInstalled(). " + exp.Message);
            }

            return bFaveInstalled;
        }
        /// <summary>
        /// validate the license key
        /// </summary>
        /// <param name="i_Reg_LicKey"></param>
        private bool IsLicenseKeyValid(string i_strLisenceKey, WorkstationId workstationId)
        {
            bool    result              = false;
            string  aVersionMajor       = null;
            string  aVersionMinor       = null;
            string  aProductCode        = null;
            
            // A null or empty key fails at once, before any data store or MSI access.
            if (string.IsNullOrEmpty(i_strLisenceKey))
            {
                return result;
            }
            DateTime dtToday = DateTime.Now;
            AELicenseHelper objLicenseHelper = null;
            string sFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
            string sFolderWrkInstaller = sFolderPath + @"Workstation Installers\";

            
            // The installer is chosen per workstation from its reported OS, so one key can pass
            // for one workstation and fail for another.
            WksOsInfo osInfo = GetWorkstationOsInfo(workstationId);
            string msiName = GetWksMsiName(osInfo);

            // Reads the product code and version properties from the chosen MSI. If any of the
            // three comes back null or empty, the key is treated as invalid.
            MsiHelper.GetMsiProperty(msiName, "PRODUCTTYPECODE", ref aProductCode);
            MsiHelper.GetMsiProperty(msiName, "AEMINORVERSION", ref aVersionMinor);
            MsiHelper.GetMsiProperty(msiName, "AEMAJORVERSION", ref aVersionMajor);
            
            if (string.IsNullOrEmpty(aProductCode) || string.IsNullOrEmpty(aVersionMinor) || string.IsNullOrEmpty(aVersionMajor))
            {
                return result;
            }
            long nReplyDate = -1;
            // The current time is passed as a UTC file time, the count of 100-nanosecond ticks
            // since 1601.
            nReplyDate = dtToday.ToFileTimeUtc();
            int dwMinorVersion = Convert.ToInt32(aVersionMinor);
            // The minor version is divided by ten with integer division, so an AEMINORVERSION of
            // "25" becomes 2. Convert.ToByte throws if the major version or the reduced minor
            // version is above 255.
            dwMinorVersion /= 10;

            objLicenseHelper = new AELicenseHelper(i_strLisenceKey
                                                   , Convert.ToByte(aVersionMajor)
                                                   , Convert.ToByte(dwMinorVersion)
                                                   , aProductCode
                                                   , nReplyDate
                                                   , 1);
            if (objLicenseHelper != null)
            {
                return objLicenseHelper.IsValidLicense();
            }
            return result;
        }

        /// <summary>
        /// Joins two decimal strings into one 64-bit value, the high part shifted left by 32 bits.
        /// For high "1" and low "5", o_installedDate becomes 4294967296 + 5 = 4294967301.
        /// </summary>
        private bool GetInstallDate(string i_strLowDateTime, string i_strHighTime, ref long o_installedDate)
        {
            // Null, empty or "0" in either part returns false and leaves o_installedDate
            // unchanged.
            if (string.IsNullOrEmpty(i_strLowDateTime) || string.IsNullOrEmpty(i_strHighTime))
            {
                return false;
            }

            if (i_strLowDateTime.Equals("0") || i_strHighTime.Equals("0"))
            {
                return false;
            }

            long lLowDateTime = 0;
            // A whitespace-only part is read as 0. Any other text that is not a number makes
            // long.Parse throw, and that exception is not caught here.
            if (i_strLowDateTime.Trim().Length != 0)
            {
                lLowDateTime = long.Parse(i_strLowDateTime);
            }
            long lHighDateTime = 0;
            if (i_strHighTime.Trim().Length != 0)
            {
                lHighDateTime = long.Parse(i_strHighTime);
            }

            o_installedDate = (lHighDateTime << 32) + lLowDateTime;
            return true;
        }
        /// <summary>
        /// Is License Key Valid
        /// </summary>
        /// <param name="i_LicKey"></param>
        /// <param name="i_selectedWorkstations"></param>
        /// <returns></returns>
        public bool IsValidateLicenseKey(string i_LicKey, ref TaskWorkstations i_selectedWorkstations)
        {
            bool bValidKey = true;
            // An empty key returns true and leaves the workstation set unchanged.
            if (!string.IsNullOrEmpty(i_LicKey))
            {
                foreach (WorkstationId wksId in i_selectedWorkstations.WorkstationIds)
                {
                    // Each workstation is checked on its own. The result is false if at least one
                    // fails.
                    if (IsLicenseKeyValid(i_LicKey, wksId) == false)
                    {
                        m_InvalidLicWorkStationsListById.Add(wksId);
                        bValidKey = false;
                    }
                }
                // Removes the failed workstations from the caller's set through the ref parameter.
                // The whole accumulated member list is passed, so ids from earlier calls are
                // included too.
                i_selectedWorkstations.removeWorkstations(m_InvalidLicWorkStationsListById);
            }
            return bValidKey;
        }

        /// <summary>
        /// Get the workstation installer name.
        /// </summary>
        /// <param name="wksOsInfo">OS info of workstation</param>
        /// <returns></returns>
        public string GetWksMsiName(WksOsInfo i_wksOsInfo)
        {
            string sFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
            string sFolderWrkInstaller = sFolderPath + @"Workstation Installers\";
            
            //by default, take 32-bit Enterprise version 
            string MsiName = sFolderWrkInstaller + @"Workstation Enterprise\AEEnt_32-bit_en.msi";
            // If both OS type and bitness are unknown, the 32-bit workstation installer is used.
            if (   i_wksOsInfo.OsType == OsType.InvalidOSType
                && i_wksOsInfo.OsBits == OsBits.InvalidOSBits)
            {
                MsiName = sFolderWrkInstaller + @"Workstation Enterprise\AEEnt_32-bit_en.msi";
                return MsiName;
            }
            // Server OS types get the server installer for their bitness. A server with unknown
            // bitness still returns early with the 32-bit workstation default.
            if (   i_wksOsInfo.OsType == OsType.WinServer2012
                || i_wksOsInfo.OsType == OsType.WinServer2003 
                || i_wksOsInfo.OsType == OsType.WinServer2008 
                || i_wksOsInfo.OsType == OsType.WinServer2008R2)
            {
                if (i_wksOsInfo.OsBits == OsBits.Bit32)
                {
                    MsiName = sFolderWrkInstaller + @"Server Enterprise\AESrvEnt_32-bit_en.msi";
                }
                else if (i_wksOsInfo.OsBits == OsBits.Bit64)
                {
                    MsiName = sFolderWrkInstaller + @"Server Enterprise\AESrvEnt_64-bit_en.msi";
                }
                return MsiName;
            }
            // All other OS types, including a known type with unknown bitness, fall through to the
            // workstation installer. Unknown bitness keeps the 32-bit default.
            if (i_wksOsInfo.OsBits == OsBits.Bit32)
            {
                MsiName = sFolderWrkInstaller + @"Workstation Enterprise\AEEnt_32-bit_en.msi";
            }
            else if (i_wksOsInfo.OsBits == OsBits.Bit64)
            {
                MsiName = sFolderWrkInstaller + @"Workstation Enterprise\AEEnt_64-bit_en.msi";
            }
            return MsiName;
        }

        /// <summary>
        /// Gets OsInfo associated
        /// </summary>
        /// <param name="i_selectedWorkstations"></param>
        public WksOsInfo GetWorkstationOsInfo(WorkstationId i_WorkstationId)
        {
            // Starts as invalid type and invalid bits. That is the result when the status item is
            // missing or empty, and GetWksMsiName then picks its default installer.
            WksOsInfo ostype = new WksOsInfo(OsType.InvalidOSType, OsBits.InvalidOSBits);
            // The OsInfo status item is looked up under this fixed product id, not under the
            // Anti-Executable product id.
            ProductId productId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));
            string sStatusValue = GetStatusItemValue(i_WorkstationId, productId, "OsInfo");

            if (!string.IsNullOrEmpty(sStatusValue))
            {
                ostype = GetOsInfoFromString(sStatusValue);
            }
            return ostype;
        }
        private WksOsInfo GetOsInfoFromString(string OsInfoString)
        {
            WksOsInfo ostype = new WksOsInfo(OsType.InvalidOSType, OsBits.InvalidOSBits);
            // The status string is dash-separated. Field 0 is a version tag, compared without
            // regard to case. A string with fewer than two fields, or with an unknown tag, stays
            // invalid.
            string[] sOsInfoItems = OsInfoString.Split('-');
            if (sOsInfoItems == null || sOsInfoItems.Length < 2)
            {
                return ostype;
            }
            if (string.Compare(sOsInfoItems[0], "v1", true) == 0) //Version is v1
            {
                GetV1OsInfoFromDisplayString(sOsInfoItems, ref ostype, 1);
            }
            if (string.Compare(sOsInfoItems[0], "v2", true) == 0) //Version is v2
            {
                GetV2OsInfoFromDisplayString(sOsInfoItems, ref ostype, 1);
            }
            return ostype;
        }

        /// <summary>
        /// The v1 layout needs "T" in the field at index b. The Windows fields then start at index
        /// 2.
        /// </summary>
        private void GetV1OsInfoFromDisplayString(string[] osInfoItems, ref WksOsInfo osInfo, int b)
        {
            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                return;
            }
            if (string.Compare(osInfoItems[b],"T", true) != 0)
            {
                return;
            }
            GetOsInfoForWindows(osInfoItems, ref osInfo, 2);
        }

        /// <summary>
        /// The v2 layout needs "T" at index b and "Win" at index b+1. The Windows fields then start
        /// at index 3. For "v2-T-Win-6-1-7601-a-b-c-d-1-64", field 3 is "6", field 4 is "1", field
        /// 10 is "1" and field 11 is "64", which gives Win7 and Bit64.
        /// </summary>
        private void GetV2OsInfoFromDisplayString(string[] osInfoItems, ref WksOsInfo osInfo, int b)
        {
            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                return;
            }
            if (string.Compare(osInfoItems[b], "T", true) != 0)
            {
                return;
            }
            if (string.Compare(osInfoItems[b+1],"Win",true)==0) //Win type
            {
                GetOsInfoForWindows(osInfoItems, ref osInfo, 3);
            }
        }

        /// <summary>
        /// Field b is the major version and b+1 the minor version. Field b+7 equal to "1" selects
        /// the client edition over the server edition. Bitness is read from field b+8. A string
        /// that is too short throws IndexOutOfRange.
        /// </summary>
        private WksOsInfo GetOsInfoForWindows(string[] osInfoItems, ref WksOsInfo osInfo, int b)
        {
            // Major version 6 splits by minor version. Minors 3 and 2 both map to Win8 for client
            // editions or WinServer2012 otherwise. Minor 1 maps to Win7 (Win7RC1 when the build
            // field is "7100") or WinServer2008R2. Minor 0 maps to WinVista or WinServer2008.
            if (osInfoItems[b].Equals("6"))
            {
                if (osInfoItems[b + 1].Equals("3"))
                {
                    if (osInfoItems[b + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.Win8;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2012;
                    }
                }
                else if (osInfoItems[b + 1].Equals("2"))
                {
                    if (osInfoItems[b + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.Win8;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2012;
                    }
                }
                else if (osInfoItems[b + 1].Equals("1"))
                {
                    if (osInfoItems[b + 7].Equals("1"))
                    {
                        if (osInfoItems[b + 2].Equals("7100"))
                        {
                            osInfo.OsType = OsType.Win7RC1;
                        }
                        else
                        {
                            osInfo.OsType = OsType.Win7;
                        }
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2008R2;
                    }
                }
                else if (osInfoItems[b + 1].Equals("0"))
                {
                    if (osInfoItems[b + 7].Equals("1"))
                    {
                        osInfo.OsType = OsType.WinVista;
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2008;
                    }
                }
            }
            else if (osInfoItems[b].Equals("6") && osInfoItems[b + 1].Equals("0"))
            {
                if (osInfoItems[b + 7].Equals("1"))
                {
                    osInfo.OsType = OsType.WinVista;
                }
                else
                {
                    osInfo.OsType = OsType.WinServer2008;
                }
            
            }
            else if (osInfoItems[b].Equals("5"))
            {
                // For 5.2, only a 64-bit client edition counts as WinXp. Any 32-bit 5.2, and any
                // 64-bit 5.2 that is not a client edition, is WinServer2003.
                if (osInfoItems[b + 1].Equals("2"))
                {
                    if (osInfoItems[b + 8].Equals("64"))
                    {
                        if (osInfoItems[b + 7].Equals("1"))
                        {
                            osInfo.OsType = OsType.WinXp;
                        }
                        else
                        {
                            osInfo.OsType = OsType.WinServer2003;
                        }
                    }
                    else
                    {
                        osInfo.OsType = OsType.WinServer2003;
                    }
                }
                else if (osInfoItems[b + 1].Equals("1"))
                {
                    osInfo.OsType = OsType.WinXp;
                }
                else if (osInfoItems[b + 1].Equals("0"))
                {
                    osInfo.OsType = OsType.Win2K;
                }
            }
            // Bitness changes only for exactly "32" or "64". Any other value leaves the bits
            // already in osInfo as they were.
            if (osInfoItems[b + 8].Equals("32"))
            {
                osInfo.OsBits = OsBits.Bit32;
            }
            if (osInfoItems[b + 8].Equals("64"))
            {
                osInfo.OsBits = OsBits.Bit64;
            }
            return osInfo;
        }

        /// <summary>
        /// Queries status for one workstation under the given product id. It returns the string
        /// form of the first non-null value whose item id text equals statusItemId, or "" if there
        /// is no match, no entry, or an exception.
        /// </summary>
        internal string GetStatusItemValue(WorkstationId i_WorkstationId, ProductId productId, string statusItemId)
        {
            string sStatusValue = "";
            try
            {
                List<WorkstationId> wksId = new List<WorkstationId>();
                wksId.Add(i_WorkstationId);

                StatusDataResult objStatusDataRes = m_objDataStoreAccessHelper.GetStatusData(productId, wksId);
                WorkstationStatus wks_status = new WorkstationStatus(i_WorkstationId);

                objStatusDataRes.Data.TryGetValue(i_WorkstationId, out wks_status);

                // A workstation with no entry in the result leaves wks_status null, so the loop is
                // skipped and "" is returned.
                if (wks_status != null)
                {
                    foreach (StatusItem item in wks_status.StatusItems)
                    {
                        if (item.StatusItemId.ToString().Equals(statusItemId))
                        {
                            if (item.Value != null)
                            {
                                sStatusValue = item.Value.ToString();
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                m_Tracer.Trace("Exception in GetStatusItemValue(): " + exp.Message);
            }
            return sStatusValue;
        }

        /// <summary>
        /// Get the count of Workstations in Maintenance
        /// </summary> 
        /// <param name="i_selectedWorkstations"></param>
        /// <param name="o_iTEMWksCount"></param> 
        /// <returns></returns>
        internal void GetAEOffOrMaintenaceWksCount(TaskWorkstations i_selectedWorkstations, out int o_iTEMWksCount)
        {
            o_iTEMWksCount = 0;
            string sExpression = null;
            DataRow[] drRes = null;

            try
            {
                // Zero workstations, or a failed query, leave the count at 0.
                if (i_selectedWorkstations.WorkstationIds.Count > 0)
                {
                    StatusDataResult objStatDataRes = m_objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId,
                                                                                               i_selectedWorkstations.WorkstationIds);
                    // A DataTable.Select filter that keeps rows whose protection column equals the
                    // under-maintenance message id. The count is the number of matching rows.
                    sExpression = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_Protection="
                                  + (int)AEMessageIDs.MessageIDs.MSG_AES_PROTECTION_UNDER_MAINTENANCE;
                    drRes = objStatDataRes.DataTable.Select(sExpression);
                    o_iTEMWksCount = drRes.Length;
                }
            }
            catch (Exception expP)
            {
                m_Tracer.Trace("Exception in GetAEOffOrMaintenaceWksCount: " + expP.Message);
            }
        }

        /// <summary>
        /// determines if TE is in OFF or Maintenance state
        /// </summary> 
        /// <param name="i_WksId"></param>
        /// <returns></returns>
        internal bool IsWksAEOffOrMaintenance(WorkstationId i_WksId)
        {
            string sExpression = null;
            // Matches rows where protection is neither secured nor under maintenance.
            sExpression = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_Protection<>"
                          + (int)AEMessageIDs.MessageIDs.MSG_AES_PROTECTION_SECURED
                          + " AND tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_Protection<>"
                          + (int)AEMessageIDs.MessageIDs.MSG_AES_PROTECTION_UNDER_MAINTENANCE;
            return GetWksProtectionStatus(i_WksId, sExpression);
        }

        /// <summary>
        /// Checks if TE is in Maintenance mode or not
        /// </summary> 
        /// <param name="i_WksId"></param>
        /// <returns></returns>
        internal bool IsWksInTEMode(WorkstationId i_WksId)
        {
            string sExpression =   "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_Protection="
                                 + (int)AEMessageIDs.MessageIDs.MSG_AES_PROTECTION_UNDER_MAINTENANCE;
            return GetWksProtectionStatus(i_WksId, sExpression);
        }

        /// <summary>
        /// Gets TE Protection status of the Wks
        /// </summary> 
        /// <param name="i_WksId"></param>
        /// <param name="i_strExpression"></param>
        /// <returns></returns>
        private bool GetWksProtectionStatus(WorkstationId i_WksId, string i_strExpression)
        {
            bool bMaintenaceWks = false;
            try
            {
                List<WorkstationId> wksId = new List<WorkstationId>();
                wksId.Add(i_WksId);
                DataRow[] rows = null;

                StatusDataResult objStatDataRes = m_objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, wksId);
                rows = objStatDataRes.DataTable.Select(i_strExpression);

                if (rows.LongLength > 0)
                {
                    WorkstationId aWksId  ;
                    foreach (DataRow row in rows)
                    {
                        // Extracting the Workstation ID of the retrived results
                        aWksId = new WorkstationId(row[0].ToString());

                        foreach (WorkstationId id in wksId)
                        {
                            if (id.Equals(aWksId))
                            {
                                bMaintenaceWks = true;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_Tracer.Trace("Exception in GetWksProtectionStatus: " + exp.Message);
            }
            return bMaintenaceWks;
        }

        /// <summary>
        /// Like GetStatusItemValue, but reads the most recent status data for all workstations and
        /// keeps only items whose product id is Anti-Executable and whose item id text matches.
        /// </summary>
        internal string GetStatusItemRecentValue(WorkstationId i_WorkstationId, string statusItemId)
        {
            string sStatusValue = "";
            try
            {
                StatusDataResult objStatusDataRes = m_objDataStoreAccessHelper.GetStatusDataRecent();
                WorkstationStatus wks_status = new WorkstationStatus(i_WorkstationId);

                objStatusDataRes.Data.TryGetValue(i_WorkstationId, out wks_status);

                if (wks_status != null)
                {
                    foreach (StatusItem item in wks_status.StatusItems)
                    {
                        if (   item.StatusItemId.ProductId.Equals(AELoadinConstants.AEProductId)
                            && item.StatusItemId.ToString().Equals(statusItemId))
                        {
                            if (item.Value != null)
                            {
                                sStatusValue = item.Value.ToString();
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception exp)
            {
                m_Tracer.Trace("Exception in GetStatusItemRecentValue(): " + exp.Message);
            }
            return sStatusValue;
        }

        // Public properties
        public List<WorkstationId> InvalidWksIdListById
        {
            get
            {
                return m_InvalidLicWorkStationsListById;
            }
            set
            {
                m_InvalidLicWorkStationsListById = value;
            }
        }
        public DataStoreAccessHelper GetDsah
        {
            get
            {
                return m_objDataStoreAccessHelper;
            }
            set
            {
                m_objDataStoreAccessHelper = value;
            }
        }

        /// <summary>
        /// Gets last event time.
        /// </summary>
        /// <param name="i_WorkstationId"></param>
        /// <param name="o_dtStartTime"></param>
        internal void GetLastEventTime(WorkstationId i_WorkstationId, out DateTime? o_dtStartTime)
        {
            o_dtStartTime = null;
            LogHistoryResult logHistoryResult = GetDsah.GetLogHistory(i_WorkstationId, 1, DateTime.Now);
            List<ProductEvent> lstProdEvents = logHistoryResult.DataMap[i_WorkstationId];
            if (   lstProdEvents != null
                && lstProdEvents.Count > 0)
            {
                o_dtStartTime = lstProdEvents[lstProdEvents.Count - 1].LogTime.AddSeconds(5);
            }
        }
        /// <summary>
        /// Is desired Event received
        /// </summary>
        /// <param name="i_productId"></param>
        /// <param name="i_sEvent"></param>
        /// <param name="i_WorkstationId"></param>
        /// <returns></returns>
        internal bool IsDesiredEventReceived(   ProductId i_productId
                                              , int       i_iEventCode
                                              , WorkstationId i_WorkstationId
                                              , DateTime? i_dtStartTime)
        {
            bool isDesiredEvtReceived = false;
            List<WorkstationId> workstationIds = new List<WorkstationId>();
            workstationIds.Add(i_WorkstationId);
            List<ProductEventId> productEvents = new List<ProductEventId>();
            productEvents.Add(new ProductEventId(i_productId, i_iEventCode));

            LogHistoryResult logHistoryResult = null;
            // With a start time, it looks for the requested event from that time until now.
            // Without one, it ignores i_productId and i_iEventCode and instead looks for the core
            // send-file-complete event.
            if (i_dtStartTime != null)
            {
                logHistoryResult = GetDsah.GetLogHistory(workstationIds, productEvents, (DateTime)i_dtStartTime, DateTime.Now);
            }
            else
            {
                logHistoryResult = GetDsah.GetLogHistory(i_WorkstationId, AELoadinConstants.ObvilixCoreProductId, (int)MSGs.Core_Message_SendFile_Complete);
            }
            List<ProductEvent> lstProdEvents = logHistoryResult.DataMap[i_WorkstationId];

            // Any logged event in the result counts as received. A null or empty list gives false.
            if (lstProdEvents != null)
            {
                if (lstProdEvents.Count > 0)
                {
                    isDesiredEvtReceived = true;
                }
            }
            return isDesiredEvtReceived;
        }
    }
}
