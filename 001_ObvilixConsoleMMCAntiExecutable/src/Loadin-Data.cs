using System;
using Microsoft.Win32;
using Obvilix.SDKHelper;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Class PolicyData.
    /// </summary>
    public class PolicyData
    {
        public Policy Policy { get; set; }

        /// <summary>
        /// The image path is held as given. No existence or format check happens here.
        /// </summary>
        public string PolicyAlertImagePath { get; set; }
    }
    [Serializable]
    /// <summary>
    /// Class LICENSEINFO.
    /// </summary>
    public class LICENSEINFO
    {
        /// <summary>
        /// Binary serialization of a [Serializable] class records private field names. Renaming any
        /// field here stops previously stored LICENSEINFO data from mapping back onto it.
        /// </summary>
        private string _strVersion;
        private string _strKey;
        private string _strTypeCode;
        private int _iMAJORVERSION;
        private int _iMINORVERSION;
        /// <summary>
        /// Install and expiry dates are each held as two strings, a high part and a low part. This
        /// class never combines or checks them, so callers must keep each pair consistent.
        /// </summary>
        private string _strInstallDateHigh;
        private string _strInstallDateLow;
        private string _strExpiryDateHigh;
        private string _strExpiryDateLow;

        /// <summary>
        /// Gets or sets the VERSION.
        /// </summary>
        /// <value>The VERSION.</value>
        public string VERSION
        {
            get
            {
                return _strVersion;
            }
            set
            {
                _strVersion = value;
            }
        }

        /// <summary>
        /// Gets or sets the KEY.
        /// </summary>
        /// <value>The KEY.</value>
        public string KEY
        {
            get
            {
                return _strKey;
            }
            set
            {
                _strKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the TYPECODE.
        /// </summary>
        /// <value>The TYPECODE.</value>
        public string TYPECODE
        {
            get
            {
                return _strTypeCode;
            }
            set
            {
                _strTypeCode = value;
            }
        }

        /// <summary>
        /// Gets or sets the MAJORVERSION.
        /// </summary>
        /// <value>The MAJORVERSION.</value>
        public int MAJORVERSION
        {
            get
            {
                return _iMAJORVERSION;
            }
            set
            {
                _iMAJORVERSION = value;
            }
        }

        /// <summary>
        /// Gets or sets the MINORVERSION.
        /// </summary>
        /// <value>The MINORVERSION.</value>
        public int MINORVERSION
        {
            get
            {
                return _iMINORVERSION;
            }
            set
            {
                _iMINORVERSION = value;
            }
        }

        /// <summary>
        /// Gets or sets the INSTALLDATEHIGH.
        /// </summary>
        /// <value>The INSTALLDATEHIGH.</value>
        public string INSTALLDATEHIGH
        {
            get
            {
                return _strInstallDateHigh;
            }
            set
            {
                _strInstallDateHigh = value;
            }
        }

        /// <summary>
        /// Gets or sets the INSTALLDATELOW.
        /// </summary>
        /// <value>The INSTALLDATELOW.</value>
        public string INSTALLDATELOW
        {
            get
            {
                return _strInstallDateLow;
            }
            set
            {
                _strInstallDateLow = value;
            }
        }

        /// <summary>
        /// Gets or sets the EXPIRYDATEHIGH.
        /// </summary>
        /// <value>The EXPIRYDATEHIGH.</value>
        public string EXPIRYDATEHIGH
        {
            get
            {
                return _strExpiryDateHigh;
            }
            set
            {
                _strExpiryDateHigh = value;
            }
        }

        /// <summary>
        /// Gets or sets the EXPIRYDATELOW.
        /// </summary>
        /// <value>The EXPIRYDATELOW.</value>
        public string EXPIRYDATELOW
        {
            get
            {
                return _strExpiryDateLow;
            }
            set
            {
                _strExpiryDateLow = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class REMINDER.
    /// </summary>
    public class REMINDER
    {
        private bool _bEnabled;
        private int _iInterval;
        private int _iUnit;

        /// <summary>
        /// Gets or sets the ENABLED.
        /// </summary>
        /// <value>The ENABLED.</value>
        public bool ENABLED
        {
            get
            {
                return _bEnabled;
            }
            set
            {
                _bEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the INTERVAL.
        /// </summary>
        /// <value>The INTERVAL.</value>
        public int INTERVAL
        {
            // INTERVAL and UNIT are plain ints with no validation. An unset REMINDER holds 0 for
            // both and false for ENABLED.
            get
            {
                return _iInterval;
            }
            set
            {
                _iInterval = value;
            }
        }

        /// <summary>
        /// Gets or sets the UNIT.
        /// </summary>
        /// <value>The UNIT.</value>
        public int UNIT
        {
            get
            {
                return _iUnit;
            }
            set
            {
                _iUnit = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class PROTECTION.
    /// </summary>
    public class PROTECTION
    {
        /// <summary>
        /// PROTECTIONMODE accepts any int and defaults to 0 when never set.
        /// </summary>
        private int _iProtectionMode;
        private bool _bKbdMouseState;
        private REMINDER _REMINDER;

        /// <summary>
        /// Initializes a new instance of the <see cref="PROTECTION"/> class.
        /// </summary>
        internal PROTECTION()
        {
            // Building the reminder here means a newly constructed PROTECTION never has a null
            // REMINDER. The setter below still accepts null, so code reading REMINDER from an
            // assigned or deserialized object cannot rely on this.
            _REMINDER = new REMINDER();
        }

        /// <summary>
        /// Gets or sets the PROTECTIONMODE.
        /// </summary>
        /// <value>The PROTECTIONMODE.</value>
        public int PROTECTIONMODE
        {
            get
            {
                return _iProtectionMode;
            }
            set
            {
                _iProtectionMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the KBD MOUSE STATE.
        /// </summary>
        /// <value>The KBD MOUSE STATE.</value>
        public bool KBDMOUSESTATE
        {
            get
            {
                return _bKbdMouseState;
            }
            set
            {
                _bKbdMouseState = value;
            }
        }

        /// <summary>
        /// Gets or sets the REMINDER.
        /// </summary>
        /// <value>The REMINDER.</value>
        public REMINDER REMINDER
        {
            get
            {
                return _REMINDER;
            }
            set
            {
                _REMINDER = value;
            }
        }
    }
    /// <summary>
    /// Class AccessUser.
    /// </summary>
    [Serializable]
    public class AccessUser
    {
        private bool _bEnabled;
        private int _iUser;

        /// <summary>
        /// Gets or sets the ENABLED.
        /// </summary>
        /// <value>The ENABLED.</value>
        public bool ENABLED
        {
            get
            {
                return _bEnabled;
            }
            set
            {
                _bEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the USER.
        /// </summary>
        /// <value>The USER.</value>
        public int USER
        {
            get
            {
                return _iUser;
            }
            set
            {
                _iUser = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class Log.
    /// </summary>
    public class Log
    {
        private bool _bEnabled;
        /// <summary>
        /// LogFilse and LogFileSize accept any int, including zero or negatives, and both default
        /// to 0.
        /// </summary>
        private int _iLogFiles;
        private int _iLogFileSize;

        /// <summary>
        /// Gets or sets the ENABLED.
        /// </summary>
        /// <value>The ENABLED.</value>
        public bool ENABLED
        {
            get
            {
                return _bEnabled;
            }
            set
            {
                _bEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the log files.
        /// </summary>
        /// <value>The log files.</value>
        public int LogFilse
        {
            get
            {
                return _iLogFiles;
            }
            set
            {
                _iLogFiles = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the log file.
        /// </summary>
        /// <value>The size of the log file.</value>
        public int LogFileSize
        {
            get
            {
                return _iLogFileSize;
            }
            set
            {
                _iLogFileSize = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class TEMode.
    /// </summary>
    public class TEMode
    {
        private AccessUser _AccessUser;
        private Log _Temlog;

        /// <summary>
        /// Initializes a new instance of the <see cref="TEMode"/> class.
        /// </summary>
        internal TEMode()
        {
            // Both children are created up front so a new TEMode never exposes a null AccessUser
            // or log. Their setters still accept null.
            _AccessUser = new AccessUser();
            _Temlog = new Log();
        }

        /// <summary>
        /// Gets or sets the access user.
        /// </summary>
        /// <value>The access user.</value>
        public AccessUser AccessUser
        {
            get
            {
                return _AccessUser;
            }
            set
            {
                _AccessUser = value;
            }
        }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>The log.</value>
        public Log log
        {
            get
            {
                return _Temlog;
            }
            set
            {
                _Temlog = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class PASSWORDS.
    /// </summary>
    public class PASSWORDS
    {
        /// <summary>
        /// Password strings are fields of a [Serializable] type, so serializing a PASSWORDS object
        /// writes them in whatever form they are held. Nothing here transforms them.
        /// </summary>
        private bool _bAEAdminPswdEnabled;
        private string _strAEAdminPswd;
        private bool _bAETrustedPswdEnabled;
        private string _strAETrustedPswd;

        /// <summary>
        /// Gets or sets the AEADMINPSWDENABLED.
        /// </summary>
        /// <value>The AEADMINPSWDENABLED.</value>
        public bool AEADMINPSWDENABLED
        {
            get
            {
                return _bAEAdminPswdEnabled;
            }
            set
            {
                _bAEAdminPswdEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the AEADMINPSWD.
        /// </summary>
        /// <value>The AEADMINPSWD.</value>
        public string AEADMINPSWD
        {
            get
            {
                return _strAEAdminPswd;
            }
            set
            {
                _strAEAdminPswd = value;
            }
        }

        /// <summary>
        /// Gets or sets the AETUSERPSWD.
        /// </summary>
        /// <value>The AETUSERPSWD.</value>
        public string AETUSERPSWD
        {
            get
            {
                return _strAETrustedPswd;
            }
            set
            {
                _strAETrustedPswd = value;
            }
        }

        /// <summary>
        /// Gets or sets the AETUSERPSWDENABLED.
        /// </summary>
        /// <value>The AETUSERPSWDENABLED.</value>
        public bool AETUSERPSWDENABLED
        {
            get
            {
                return _bAETrustedPswdEnabled;
            }
            set
            {
                _bAETrustedPswdEnabled = value;
            }
        }
    }

    [Serializable]
    /// <summary>
    /// Class ALERTMODE.
    /// </summary>
    public class ALERTMODE
    {
        private bool _bAlertModeEnabled;
        /// <summary>
        /// BITMAPPATH, WLTEXT and BLTEXT stay null until they are assigned.
        /// </summary>
        private string _strBitMapPath;
        private string _strWLText;
        private string _strBLText;

        /// <summary>
        /// Gets or sets the ALERTMODEENABLED.
        /// </summary>
        /// <value>The ALERTMODEENABLED.</value>
        public bool ALERTMODEENABLED
        {
            get
            {
                return _bAlertModeEnabled;
            }
            set
            {
                _bAlertModeEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the BITMAPPATH.
        /// </summary>
        /// <value>The BITMAPPATH.</value>
        public string BITMAPPATH
        {
            get
            {
                return _strBitMapPath;
            }
            set
            {
                _strBitMapPath = value;
            }
        }

        /// <summary>
        /// Gets or sets the WLTEXT.
        /// </summary>
        /// <value>The WLTEXT.</value>
        public string WLTEXT
        {
            get
            {
                return _strWLText;
            }
            set
            {
                _strWLText = value;
            }
        }

        /// <summary>
        /// Gets or sets the BLTEXT.
        /// </summary>
        /// <value>The BLTEXT.</value>
        public string BLTEXT
        {
            get
            {
                return _strBLText;
            }
            set
            {
                _strBLText = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class DFCOMPATIBILITYMODE.
    /// </summary>
    public class DFCOMPATIBILITYMODE
    {
        private bool _bDFCompEnabled;
        /// <summary>
        /// No range check is applied, so any int, including negatives or values above 100, is
        /// stored as given.
        /// </summary>
        private int _iPercentage;

        /// <summary>
        /// Gets or sets the DFCOMPENABLED.
        /// </summary>
        /// <value>The DFCOMPENABLED.</value>
        public bool DFCOMPENABLED
        {
            get
            {
                return _bDFCompEnabled;
            }
            set
            {
                _bDFCompEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the PERCENTAGE.
        /// </summary>
        /// <value>The PERCENTAGE.</value>
        public int PERCENTAGE
        {
            get
            {
                return _iPercentage;
            }
            set
            {
                _iPercentage = value;
            }
        }
    }
    [Serializable]
    /// <summary>
    /// Class AEUserInfo.
    /// </summary>
    public class AEUserInfo
    {
        /// <summary>
        /// These public fields are the serialized state of AEUserInfo. Renaming them changes the
        /// stored member names and breaks reading data written earlier.
        /// </summary>
        public string _AEUser;
        public bool _bUser;

    }
    [Serializable]
    /// <summary>
    /// Class ConfigECLItem.
    /// </summary>
    public class ConfigECLItem
    {
        /// <summary>
        /// Auto-properties serialize through compiler-generated backing fields named after the
        /// property, so renaming a property here also changes the stored member name.
        /// </summary>
        public int Trusted { get; set; }

        public string Signature { get; set; }

        public string PathName { get; set; }

        public string DateAdded { get; set; }

        public string Comment { get; set; }

        public string Type { get; set; }

        public string Publisher { get; set; }

        public string SerialNumber { get; set; }

        public string ProductName { get; set; }

        public string FileName { get; set; }

        public string FileVersion { get; set; }

        public bool IsDLL { get; set; }

        /// <summary>
        /// IsAllowed is kept separately from Trusted and Type, and nothing in this class keeps them
        /// in agreement.
        /// </summary>
        public bool IsAllowed { get; set; }
    }
}
