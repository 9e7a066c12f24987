/*
 * Gathers the constants the action processors pass to remote management calls on workstations: WMI
 * namespace paths with a version suffix, method and parameter names, installer product and package
 * names, and an error code. ReassignPolicyActionProcessor, for example, combines managementPath
 * with method_SetConfig for its remote call and compares WMI_AUTH_FAILED against the ResultCode it
 * gets back.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class AEActionProcessorsConstants
    {
        /// <summary>
        /// Namespace that receives SetConfig for policy reassignment; managementPathv1 and
        /// ProductUpdater_managementPath follow the same root-and-suffix form for other providers.
        /// </summary>
        public const string managementPath = "root\\Obvilix|AntiExecutable_v2|";
        public const string managementPathv1 = "root\\Obvilix|AntiExecutable_v1|";
        public const string ProductUpdater_managementPath = "root\\Obvilix|ProductUpdater_2|";        

        public const string Wmi_ManagementPath = "\\root\\cimv2";
        public const int iNoOfAttempt = 3;

        /// <summary>
        /// Unlike its neighbours this is an instance field, not a const, so it can only be read
        /// through an object of this class; it starts with the same text as managementPath.
        /// </summary>
        public string NewManagementPath = "root\\Obvilix|AntiExecutable_v2|";
        public const string method_SetConfig = "SetConfig";
        public const string method_GetConfig = "GetConfig";
        public const string method_ChangeMode = "ChangeMode";
        public const string method_SetMaintenanceMode = "SetMaintenanceMode"; // Not in 3.0
        public const string method_GetMode = "GetMode";
        public const string method_SetWhiteList = "SetWhiteList"; // Not in 3.0
        public const string method_SetBlackList = "SetBlackList"; // Not in 3.0
        public const string method_GetProductCode = "GetProductCode";
        public const string method_SetLicense = "SetLicense";
        public const string method_PU_UninstallByName = "UninstallByName";
        public const string method_PU_SendFile = "SendFile";
        public const string method_PU_Install = "Install";
        public const string method_PU_RemoveFile = "RemoveFile";
        public const string method_IsAdmin = "IsAdmin";

        // Inparams and out params 
        public const string In_IsAdmin_UserName = "UserName";

        // 2.5- In-paramterters, 3.0- Out-parameters
        public const string In_SetLicense_License = "License"; 
        public const string method_ReScan = "ReScan";

        //Installation Parameters For AE 3.0 
        public const string ProductName_ASE = "Obvilix Anti-Executable Server Enterprise Edition";
        public const string ProductName_AEE = "Obvilix Anti-Executable Enterprise Edition"; 
        public const string MsiName_ASE_32Bit = "AESrvEnt_32-bit_en.msi";
        public const string MsiName_ASE_64Bit = "AESrvEnt_64-bit_en.msi";
        public const string MsiName_AEE_32Bit = "AEEnt_32-bit_en.msi";
        public const string MsiName_AEE_64Bit = "AEEnt_64-bit_en.msi";
       
        // Restore & Maintenance Mode for AE 3.2 
        public const string method_SetTEMode = "SetTEMMode";
        public const string method_GetInvocationId = "GetInvocationId";

        // Error Handling
        public const int WMI_AUTH_FAILED = 1244;

    }
}
