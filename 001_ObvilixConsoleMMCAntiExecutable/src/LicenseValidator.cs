/*
 * Validates a license key against the running assembly's version and records the outcome in the
 * instance's properties. The instance method first tries the key with product code "ASE" and, if
 * that fails, with "AEE", passing each attempt to the static overload. The static overload builds
 * an AELicenseHelper from the key, the major version, a patch number taken from the minor version,
 * and yesterday's date, then returns the helper's expiry text reformatted. Properties are written
 * only when a key is accepted, so a rejected key leaves earlier values in place.
 */
using System;
using Obvilix.Core.LoadinServiceExtensions;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class LicenseValidator
    {
        #region ----- Properties ------

        public Lic_LicenseKeyType LicenseKeyType { get; set; }

        public DateTime ExpiryDate { get; set; }

        public bool IsLicenseExpired { get; set; }

        public bool IsLicenseHasExpiryDate { get; set; }

        public string LicenseTypeDisplayName { get; set; }

        #endregion ----- /Properties ------
        #region  ----- Constructor ------

        public LicenseValidator()
        {
            // ExpiryDate starts at DateTime.MinValue and keeps that value unless a later
            // successful validation supplies a parsable expiry date.
            ExpiryDate = new DateTime();
        }

        #endregion ----- /Constructor ------

        #region ----- Public Methods -----
        /// <summary>
        /// Returns false for a null or empty key, for a key that matches neither product code, or
        /// when any exception is thrown; the first product code that matches sets
        /// LicenseTypeDisplayName.
        /// </summary>
        public bool IsLicenseKeyValid(string licenseKey)
        {
            bool result = false;
            Version v = new Version(AELoadinConstants.AssemblyVersion);
            string strMajorVersion = v.Major.ToString();
            string strMinorVersion = v.Minor.ToString();
            try
            {
                if (string.IsNullOrEmpty(licenseKey))
                    return result;

                string expiryDate = "";
                bool isLicExpired = false;
                Lic_LicenseKeyType licKeyType = Lic_LicenseKeyType.Lic_LT_First;
                if (IsLicenseKeyValid(licenseKey, "ASE", ref licKeyType, ref expiryDate, ref isLicExpired))
                {
                    LicenseTypeDisplayName = "Anti-Executable Server Enterprise";
                    result = true;
                }

                // This check runs only when "ASE" did not match, so a key that satisfies both
                // codes gets the server display name.
                if (!result && IsLicenseKeyValid(licenseKey, "AEE", ref licKeyType, ref expiryDate, ref isLicExpired))
                {
                    LicenseTypeDisplayName = "Anti-Executable Enterprise";
                    result = true;
                }

                if (result)
                {
                    LicenseKeyType = licKeyType;
                    // Standard and NotForResale licenses count as having no expiry date; every
                    // other accepted type has one.
                    IsLicenseHasExpiryDate = (LicenseKeyType != Lic_LicenseKeyType.Lic_LT_NotForResale && LicenseKeyType != Lic_LicenseKeyType.Lic_LT_Standard);
                    DateTime dtTemp = new DateTime();
                    // The expiry text comes back from the static overload as a long date string;
                    // if it is empty or does not parse, ExpiryDate keeps its earlier value.
                    if (!string.IsNullOrEmpty(expiryDate) && DateTime.TryParse(expiryDate, out dtTemp))
                    {
                        ExpiryDate = dtTemp;
                    }
                    IsLicenseExpired = isLicExpired;
                }

            }
            catch (Exception)
            {
            }

            return result;

        }
        #endregion ----- /Public Methods -----

        #region ---- Static Method ------

        /// <summary>
        /// Returns true only when the helper accepts the key. The ref outputs carry the helper's
        /// license type, expiry text and expired flag, and the expiry text is rewritten as a long
        /// date when it parses.
        /// </summary>
        public static bool IsLicenseKeyValid(string i_strLisenceKey, string i_strProductCode, ref Lic_LicenseKeyType o_licenseKeyType, ref string o_strExpiryDate, ref bool o_bIsLicenseExpired)
        {
            bool result = false;

            Version v = new Version(AELoadinConstants.AssemblyVersion);
            string strMajorVersion = v.Major.ToString();
            string strMinorVersion = v.Minor.ToString();
            try
            {
                if (string.IsNullOrEmpty(i_strLisenceKey))
                    return result;

                if (string.IsNullOrEmpty(i_strProductCode) || string.IsNullOrEmpty(strMinorVersion) || string.IsNullOrEmpty(strMajorVersion))
                    return result;

                int iPatchVersion = Convert.ToInt32(strMinorVersion);
                // The patch number is the minor version divided by ten with integer truncation;
                // for example, minor 25 gives 2 and minor 9 gives 0.
                iPatchVersion = iPatchVersion / 10;
                DateTime CurrentTime = DateTime.Now;
                // The reference time is one day before now, converted to an OLE Automation day
                // number and rounded to the nearest whole value by Convert.ToInt64.
                Int64 lCurrentTime = Convert.ToInt64(CurrentTime.Subtract(new TimeSpan(1, 0, 0, 0)).ToOADate());
                AELicenseHelper licenseHelper = new AELicenseHelper(i_strLisenceKey,
                                                                        Convert.ToByte(strMajorVersion),
                                                                        Convert.ToByte(iPatchVersion),
                                                                        i_strProductCode,
                                                                        lCurrentTime,
                                                                        1);

                if (licenseHelper != null)
                {
                    result = licenseHelper.IsValidLicense(ref o_licenseKeyType, ref o_strExpiryDate, ref o_bIsLicenseExpired);
                    if (result && !string.IsNullOrEmpty(o_strExpiryDate))
                    {
                        // Change date stamp format in local system time zone 
                        DateTime dtTemp = new DateTime();
                        // The expiry text is left as it is when it cannot be parsed.
                        if (DateTime.TryParse(o_strExpiryDate, out dtTemp))
                        {
                            o_strExpiryDate = dtTemp.ToLongDateString();
                        }
                    }
                }

            }
            catch (Exception)
            {
            }

            return result;
        } 
        #endregion  ----- /Static Method ------
    }
}
