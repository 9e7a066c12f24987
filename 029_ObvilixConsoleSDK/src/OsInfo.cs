using System;
using System.Text;


using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>OS information extracted from information.txt.</summary>
    public abstract class OsInfo
    {
        static ResourceMgr m_resourceMgr = null;
        protected static Tracing m_tracer = new Tracing("CoreServer", "OsInfo");
        protected string RawOsInfo { get; set; }

        protected static bool InitResourceManager()
        {
            // The static manager is built on first use and kept. There is no lock, so two threads
            // racing here may each build one.
            if(m_resourceMgr == null)
            {
                m_tracer.Trace("Going to initialize ResourceManager for OsInfo...");
                string resourceBaseName = "Obvilix.Console.Common.CoreResources";
                System.Reflection.Assembly asmPluginContainingResources = null;

                try
                {
                    //reference a type from the desired assembly
                    asmPluginContainingResources = System.Reflection.Assembly.Load(new System.Reflection.AssemblyName("ConsoleCommon"));
                }
                catch (Exception e)
                {
                    // A load failure is swallowed; GetString then returns its placeholder text.
                    asmPluginContainingResources = null;
                }

                if(asmPluginContainingResources != null && m_resourceMgr == null)
                {
                    m_resourceMgr = new ResourceMgr(resourceBaseName, asmPluginContainingResources, m_tracer);
                    m_tracer.Trace("ResourceManager initialized for OsInfo...");
                }
            }

            return (m_resourceMgr != null);
        }

        protected static System.String GetString(string key)
        {
            // This placeholder is returned when the resource assembly cannot be loaded, so callers
            // always get a non-null string from this method.
            string resourceString = "*** ResourceManager not initialized ***";
            if(m_resourceMgr == null)
            {
                if( OsInfo.InitResourceManager())
                {
                    resourceString = m_resourceMgr.GetString(key);
                }
            }
            else
            {
                resourceString = m_resourceMgr.GetString(key);
            }
            return resourceString;
        }

        protected abstract bool ParseOsInfo(string[] osInfoItems, int startIndex, out string errorMessage);

        protected virtual void ResetOsInfo()
        {
            this.Major = String.Empty;
            this.Minor = String.Empty;
            this.Build = String.Empty;
            this.CoreVersionId = String.Empty;
            this.OS = OperatingSystem.InvalidOS;
            this.OsName = String.Empty;
            this.TimeZoneInfo = String.Empty;
            this.LocaleCountryCode = String.Empty;
        }

        public string Major { get; internal set; }
        public string Minor { get; internal set; }
        public string Build { get; internal set; }
        public string CoreVersionId { get; internal set; }
        public OperatingSystem OS { get; protected set; }
        public int OsBits { get; protected set; }
        public string OsName { get; protected set; }
        public string TimeZoneInfo { get; protected set; }
        public string LocaleCountryCode { get; protected set; }

        /// <summary>
        /// Returns OsInfo object for the workstation, as populated by shield core in osinfo.txt.
        /// Gets OsInfoString and parses it to extract important OS version.
        /// This is useful for deciding whether an OS version is supported by a shield.
        /// </summary>
        /// <param name="wksId">WorkstationId for which to retrive OS info</param>
        /// <param name="dataStoreAccessHelper">Object to access mtktty data store</param>
        /// <param name="errorMessage">[OUT param] Contains the error message, if any, when the function fails</param>
        /// <returns>
        /// Object containing OS Version related information for the workstation.
        /// Returns NULL, if data couldn't be retrieved or parsing failed. 
        /// </returns>
        public static OsInfo GetOsInfo(WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper, out string errorMessage)
        {
            errorMessage = String.Empty;

            string osInfoString = String.Empty;
            OsInfo osInfo = null;

            // When the string cannot be fetched, errorMessage is whatever GetOsInfoString set,
            // which is empty after a caught exception.
            if (GetOsInfoString(wksId, dataStoreAccessHelper, out osInfoString, out errorMessage)
                && !String.IsNullOrEmpty(osInfoString))
            {
                osInfo = GetOsInfo(osInfoString, out errorMessage);
            }

            return osInfo;
        }

        /// <summary>
        /// Extracts OS Version information from given OSInfo string.
        /// </summary>
        /// <param name="osInfoString">OS Information string as generated by Shield Core.</param>
        /// <param name="errorMessage">[OUT param] Contains the error message, if any, when the function fails</param>
        /// <returns>
        /// Object containing OS Version related information for the workstation.
        /// Returns NULL, if data couldn't be retrieved or parsing failed. 
        /// </returns>
        public static OsInfo GetOsInfo(string osInfoString, out string errorMessage)
        {
            errorMessage = String.Empty;
            OsInfo osInfo = null;
            bool success = false;

            // Empty or whitespace-only input is refused before parsing, so ParseOsInfoString never
            // gets an empty string.
            if (String.IsNullOrEmpty(osInfoString) || osInfoString.Trim().Length == 0)
            {
                errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                return null;
            }

            try
            {
                success = ParseOsInfoString(osInfoString, out osInfo, out errorMessage);            
            }
            catch(Exception e)
            {
                success = false;
                m_tracer.Error("An exception occured while trying to extract OsInfo from string " + osInfoString , e);
            }
            finally
            {
                // Any failure, whether reported or thrown, leaves the caller with null rather than
                // a partly filled object.
                if(! success)
                    osInfo = null;
            }

            return osInfo;
        }

        /// <summary>
        /// Returns OsInfo String from Data Store for given workstation.
        /// Data is obtained from Shield Core's OsInfo.Txt
        /// </summary>
        /// <param name="wksId">WorkstationId for which to retrive OS info</param>
        /// <param name="dataStoreAccessHelper">Object to access mtktty data store</param>
        /// <param name="osInfoString">[OUT param] Contains the Data Store based OsInfo string.</param>
        /// <param name="errorMessage">[OUT param] Contains the error message, if any, when the function fails</param>
        /// <returns>true, if OsInfo is successfully obtained from Data Store, else false.</returns>
        private static bool GetOsInfoString(WorkstationId wksId, DataStoreAccessHelper dataStoreAccessHelper, out string osInfoString, out string errorMessage)
        {
            bool success = false;
            osInfoString = String.Empty;
            errorMessage = String.Empty;

            if (dataStoreAccessHelper == null || wksId == null)
            {
                errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                return false;            
            }

            // ConsoleCore PluginId
            string c_osInfoStatusItemId = "OsInfo";
            // Status data is read under this fixed product id, so the "OsInfo" item must be stored
            // by the product with this id to be found.
            ProductId c_consoleCoreProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));

            try{

                StatusDataResult statusDataResult = dataStoreAccessHelper.GetStatusData(c_consoleCoreProductId, new List<WorkstationId>() { wksId });
                WorkstationStatus workstationStatus = new WorkstationStatus(wksId);
                // When the workstation is missing, TryGetValue sets the out value to null and the
                // object created on the line above is discarded.
                statusDataResult.Data.TryGetValue(wksId, out workstationStatus);

                if (workstationStatus != null)
                {
                    foreach (StatusItem statusItem in workstationStatus.StatusItems)
                    {
                        // Only the first "OsInfo" item with a non-null value is used; later
                        // duplicates are ignored.
                        if (statusItem.StatusItemId.ToString().Equals(c_osInfoStatusItemId) && statusItem.Value != null)
                        {
                            success = true;
                            osInfoString = statusItem.Value.ToString();
                            break;
                        }
                    }   //for statusItem
                }   //workstationStatus != null
            }
            catch(Exception e)
            {
                // The exception is only traced, so the caller sees false with an empty error
                // message.
                m_tracer.Trace("Failed to get OsInfo string for workstation id " + wksId.ToString(), e);
            }

            return success;
        }

        /// <summary>
        /// Extracts OS Version information from given OSInfo string - sets it into respective private data members.
        /// </summary>
        /// <param name="osInfoString">OS Information string as generated by Shield Core.</param>
        /// <param name="osInfo">OsInfo object with parsed info.</param>
        /// <param name="errorMessage">[OUT param] Contains the error message, if any, when the function fails</param>
        /// <returns>true, if OsInfo string is successfully interpretted, else false.</returns>
        private static bool ParseOsInfoString(string osInfoString, out OsInfo osInfo, out string errorMessage)
        {
            errorMessage = String.Empty;
            osInfo = null;
            // Splitting on '-' gives the format version at index 0 and a "T" flag at index 1, so
            // "v1-T-..." passes this check and "v1-F-..." fails.
            string[] osInfoItems = osInfoString.Split('-');

            if (osInfoItems == null || osInfoItems.Length < 2)
            {
                errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
            }
            else if (String.Compare(osInfoItems[1], "T", true) != 0)
            {
                errorMessage = GetString("tag_cl_GetOsInfoFailedOnWksError");
            }

            //Is there any error?
            if (!String.IsNullOrEmpty(errorMessage))
            {
                return false;
            }

            bool success = false;

            int startIndex = 2;

            //Based on the OS abbreviation, decide which concrete class instance should be constructed and assigned to base class osInfo obj.
            switch (osInfoItems[0]) //Osinfo format version id. 
            {
                case "v1":
                    osInfo = new WindowsOsInfo();
                    break;
                case "v2":
                case "v3":
                    startIndex = 3;
                    // When the family item is neither "Win" nor "Mac", osInfo stays null and no
                    // error message is set, so the method still returns false because success was
                    // never set.
                    if (osInfoItems.Length < 3)
                    {
                        errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                    }
                    else if (String.Compare(osInfoItems[2], "Win", true) == 0)
                        osInfo = new WindowsOsInfo();
                    else if (String.Compare(osInfoItems[2], "Mac", true) == 0)
                        osInfo = new MacOsInfo();
                    break;
                default:
                    errorMessage = GetString("tag_cl_InvalidOsInfoSyntaxError");
                    break;
            }

            //If concrete obj of a derived class is constructed, construct base class too
            if (osInfo != null)
            {
                // Reset runs before parsing, so every field left unset by the parser keeps its
                // reset value: empty strings, InvalidOS and, for Windows, -1 integers.
                osInfo.ResetOsInfo();

                osInfo.CoreVersionId = osInfoItems[0];
                success = osInfo.ParseOsInfo(osInfoItems, startIndex, out errorMessage);
            }

            // A parser that returns true but sets an error message still counts as a failure.
            return success && String.IsNullOrEmpty(errorMessage);
        }
    }

    /// <summary>
    /// This class will not include "Servicepack" as of now
    /// </summary> 
    public class WindowsOsInfo : OsInfo
    {
        const int VER_NT_WORKSTATION       = 0x0000001;
        const int VER_NT_DOMAIN_CONTROLLER = 0x0000002;
        const int VER_NT_SERVER            = 0x0000003;

        public int  SuiteMask     { get; internal set; }
        public int  ProductType   { get; internal set; }
        public int  PlatformId    { get; internal set; }

        public int ServicePackMajor { get; internal set; }
        public int ServicePackMinor { get; internal set; }
        public String ServicePack { get; private set; }

        public bool IsServerEdition { get; private set; }

        protected override void ResetOsInfo()
        {
            this.SuiteMask = -1;
            this.ProductType = -1;
            this.PlatformId = -1;
            this.ServicePackMajor = -1;
            this.ServicePackMinor = -1;
            this.IsServerEdition = false;
            this.ServicePack = String.Empty;

            base.ResetOsInfo();
        }

        /// <summary>Extracts OS Version information from given OSInfo string - sets it into respective private data members.</summary>
        /// <param name="osInfoItems">All items obtained from splitting OSInfo string by '-'.</param>
        /// <param name="startIndex">Item to start checking at location "osInfoItems", since all Version of OSInfo need not start at same location.</param>
        /// <returns>true, if all info is successfull parsed from OSInfoString, else false.</returns>
        protected override bool ParseOsInfo(string[] osInfoItems, int startIndex, out string errorMessage)
        {
            errorMessage = String.Empty;
            int index = startIndex;

            //Extract fields from the OSInfoString and set it into respective private data members. 
            //Major.Minor.Build.PlatformID.SvcPackMajor.SvcPackMinor.SuiteMask.ProductType.timeZone.countryLocale
            //12.01.3628.02.2600.005.00000010.00000001
            this.Major = osInfoItems[index++];
            this.Minor = osInfoItems[index++];
            this.Build = osInfoItems[index++];

            int iTemp = 0;
            // A number that does not parse becomes 0, because TryParse sets its out value to 0 on
            // failure; the -1 from the reset is therefore lost.
            Int32.TryParse(osInfoItems[index++], out iTemp);
            this.PlatformId = iTemp;

            Int32.TryParse(osInfoItems[index++], out iTemp);
            this.ServicePackMajor = iTemp;

            Int32.TryParse(osInfoItems[index++], out iTemp);
            this.ServicePackMinor = iTemp;

            Int32.TryParse(osInfoItems[index++], out iTemp);
            this.SuiteMask = iTemp;

            Int32.TryParse(osInfoItems[index++], out iTemp);
            this.ProductType = iTemp;

            Int32.TryParse(osInfoItems[index++], out iTemp);
            this.OsBits = iTemp;

            // For example, a major of 3 and a minor of 0 gives "3", and a major of 3 and a minor
            // of 1 gives "3.1".
            this.ServicePack = this.ServicePackMajor.ToString() + (ServicePackMinor > 0 ? "." + ServicePackMinor : "");

            bool success = false;
            
            // Only major versions 10, 6 and 5 are recognised; any other major version fails with
            // the invalid-version message.
            switch (this.Major)
            {
                case "10":
                    success = this.HandleWin10OnwardsOS();
                    break;
                case "6":
                    success = this.HandleVistaOnwardsOS();
                    break;
                case "5":
                    success = this.HandleOsEarlierToVista();
                    break;
            }   //switch Major

            if (! success)
            {
                errorMessage = GetString("tag_cl_InvalidOsVersionInfoError");
            }
            else
            {
                // The bit-width label is added only after a name has been chosen, and only for a
                // width of exactly 32 or 64.
                if (OsBits == 32)
                {
                    OsName += " " + GetString("tag_cl_OsBits32");
                }
                else if (OsBits == 64)
                {
                    OsName += " " + GetString("tag_cl_OsBits64");
                }
            
                //Old Cores wouldn't have TZ and Locale, so checking
                if(osInfoItems.Length == 14)
                {
                    TimeZoneInfo = osInfoItems[12];
                    LocaleCountryCode = osInfoItems[13];
                }
            }

            return success;
        }

        private bool HandleOsEarlierToVista()
        {
            bool success = false;
            //OS: Before Vista
            //  Windows 2000       [ Major:'5' Minor:'0'  Build:'2195'  PlatformID'2' ]
            //  Windows XP         [ Major:'5' Minor:'1'  Build:'2600'  PlatformID'2' ]
            //  Windows 2003 Server[ Major:'5' Minor:'2'  Build:'3790'  PlatformID'2' ]
            //  Windows XP 64 bit  [ Major:'5' Minor:'2'  Build:'3790'  PlatformID'2' ]
            switch (this.Minor)
            {
                case "0":
                    this.OS = OperatingSystem.Windows2000;
                    this.OsName = GetString("tag_cl_OsTypeWin2K");
                    success = true;
                    break;
                case "1":
                    this.OS = OperatingSystem.WindowsXP;
                    this.OsName = GetString("tag_cl_OsTypeWinXp");
                    success = true;
                    break;
                case "2":
                    // Minor 2 is shared by the 64-bit XP workstation and Server 2003; only a
                    // 64-bit workstation product type picks XP64.
                    if (this.OsBits == 64 && this.ProductType == VER_NT_WORKSTATION)
                    {
                        this.OS = OperatingSystem.WindowsXP64;
                        this.OsName = GetString("tag_cl_OsTypeWinXp");
                        success = true;
                    }
                    else
                    {
                        this.OS = OperatingSystem.Windows2003;
                        IsServerEdition = true;
                        this.OsName = GetString("tag_cl_OsTypeServer2003");
                        success = true;
                    }
                    break;
            }   //switch Minor

            return success;
        }

        private bool HandleWin10OnwardsOS()
        {
            bool success = false;

            // Every product type other than workstation, including domain controller, is reported
            // as the 2016 server.
            if( this.ProductType == VER_NT_WORKSTATION)
            {
                this.OS = OperatingSystem.Windows10;
                this.OsName = GetString("tag_cl_OsTypeWin10");
                success = true;
            }
            else
            {
                this.OS = OperatingSystem.Windows2016;
                this.OsName = GetString("tag_cl_OsTypeWinServer2016");
                success = true;
            }

            return success;
        }

        private bool HandleVistaOnwardsOS()
        {
            bool success = false;

            //NOTE: Because all Windows OS work with Build # other than specified below...
            //      pr;ease update this as per new WIndows OS being released in future.

            switch (this.Minor)
            {
                case "0":
                    if(this.ProductType == VER_NT_WORKSTATION)
                    {
                        this.OS = OperatingSystem.WindowsVista;
                        this.OsName = GetString("tag_cl_OsTypeVista");
                        success = true;
                    }
                    else
                    {
                        this.OS = OperatingSystem.Windows2008;
                        IsServerEdition = true;
                        this.OsName = GetString("tag_cl_OsTypeServer2008");
                        success = true;
                    }
                    break;

                case "1":
                    if(this.ProductType == VER_NT_WORKSTATION)
                    {
                        this.OS = OperatingSystem.Windows7;

                        // Build 7100 gets its own name; any other build on minor 1 falls back to
                        // the plain Windows 7 name.
                        if (this.Build.Equals("7100"))
                        {
                            this.OsName = GetString("tag_cl_OsTypeWin7RC1");
                            success = true;
                        }
                        else
                        {
                            this.OsName = GetString("tag_cl_OsTypeWin7");
                            success = true;
                        }
                    }
                    else
                    {
                        this.OS = OperatingSystem.Windows2008;
                        IsServerEdition = true;
                        this.OsName = GetString("tag_cl_OsTypeServer2008R2");
                        success = true;
                    }
                    break;

                case "2":
                    if(this.ProductType == VER_NT_WORKSTATION)
                    {
                        this.OS = OperatingSystem.Windows8;

                        //For Win8, Build is expected as 8400; as Jan 2012 - keeping it generic for other Builds too
                        if (this.Build.Equals("8400"))
                        {
                            this.OsName = GetString("tag_cl_OsTypeWin8RP");
                            success = true;
                        }
                        else
                        {
                            this.OsName = GetString("tag_cl_OsTypeWin8");
                            success = true;
                        }
                    }
                    else
                    {
                        this.OS = OperatingSystem.Windows2012;

                        if (this.Build.Equals("8400"))
                        {
                            this.OsName = GetString("tag_cl_OsTypeWinServer2012RP");
                            success = true;
                        }
                        else
                        {
                            this.OsName = GetString("tag_cl_OsTypeWinServer2012");
                            success = true;
                        }
                    }
                    break;

                case "3":
                    if(this.ProductType == VER_NT_WORKSTATION)
                    {
                        this.OS = OperatingSystem.Windows8_1;

                        // For minor 3, only build 9600 succeeds; any other build sets OS but fails
                        // the parse and leaves OsName empty.
                        if (this.Build.Equals("9600"))
                        {
                            this.OsName = GetString("tag_cl_OsTypeWin8_1");
                            success = true;
                        }
                    }
                    else
                    {
                        this.OS = OperatingSystem.Windows2012R2;

                        if (this.Build.Equals("9600"))
                        {
                            this.OsName = GetString("tag_cl_OsTypeWinServer2012R2");
                            success = true;
                        }
                    }
                    break;
            }   //switch Minor

            return success;
        }
    }   //WindowsOsInfo

    public class MacOsInfo : OsInfo
    {
        public string Revision { get; internal set; }

        protected override void ResetOsInfo()
        {
            this.Revision = String.Empty;
            base.ResetOsInfo();
        }

        //Example: Major:'10' Minor:'7' Revision:'0' OsBuild:'11B26'
        protected override bool ParseOsInfo(string[] osInfoItems, int startIndex, out string errorMessage)
        {
            errorMessage = String.Empty;
            
            // Check none of the Info items are empty
            if (osInfoItems.Length < (startIndex + 4))
            {
                return false;
            }

            string Major = osInfoItems[startIndex];
            string Minor = osInfoItems[startIndex + 1];
            string Revision = osInfoItems[startIndex + 2];
            string Build = osInfoItems[startIndex + 3];

            string productName = "";
            // Int32.Parse throws on a non-numeric major; GetOsInfo catches the exception and
            // returns null.
            if (Int32.Parse(Major) == 10)
            {
                OS = OperatingSystem.MacOSX;
                productName = GetString("tag_cl_MacOsXName");
            }
            else
            {
                OS = OperatingSystem.MacOS;
                productName = GetString("tag_cl_MacOs_NotX_Name");
            }

            this.Major = Major;
            this.Minor = Minor;
            this.Revision = Revision;
            this.Build = Build;
            // For example, 10, 7, 0 and 11B26 give "<name> 10.7.0 (11B26)".
            this.OsName = string.Format("{0} {1}.{2}.{3} ({4})", productName, Major, Minor, Revision, Build);
            
            return true;
        }
    }   //MacOsInfo

}
