/*
 * Checks an Anti-Executable license key by calling into the native aeclh.dll validator. The
 * constructor stores the key, product version, product code, install date and supported-products
 * size. Each public query then builds a fresh Lic_ProductInfo from those stored values and
 * revalidates through one of two private wrappers, so every call goes to the native library and
 * nothing is cached. The wrappers reject blank input before any native call and convert the key to
 * a NUL-terminated ASCII char array. They turn any exception into a trace message plus the
 * Lic_VR_InvalidParameters result.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class AELicenseHelper
    {
        public const int LIC_PRODUCTCODE_MAXLEN = 3;
        public const int LIC_PRODUCTSPECIFICDATA_MAXSIZE = 4;
        public const int LIC_LICENSEKEY_MAXSIZE = 45;

        private Tracing m_Tracer;
        /// <summary>
        /// State captured once by the constructor and read by every query; nothing here changes it
        /// afterwards, so checking a different key needs a new instance.
        /// </summary>
        private string m_strLicenseKey;
        private string m_strProdTypeCode;
        private byte m_byteMajVer;
        private byte m_byteMinVer;
        /// <summary>
        /// Passed unchanged to the native validator as the install date.
        /// </summary>
        private long m_i64InstallDate;
        /// <summary>
        /// Passed to both native calls as i_nsupportedProductsSize.
        /// </summary>
        private byte m_byteProductsSize;

        /// <summary>
        /// CharSet.Ansi marshals the char[] key as single-byte characters; the wrappers pass the
        /// array from UnicodeToAnsiString, which ends in a NUL.
        /// </summary>
        [DllImport("aeclh.dll", EntryPoint = "ValidateLicense", CharSet = CharSet.Ansi)]
        public static extern Lic_ValidationResult ValidateLicense(char[] i_plicense, ref Lic_ProductInfo i_licProductInfo, byte i_nsupportedProductsSize, long i_iinstallDate, ref Lic_LicenseInfo o_pByteArrLicInfo);

        /// <summary>
        /// Takes the same inputs as ValidateLicense plus a string marshalled as a BSTR in both
        /// directions, which the native side can read and replace; IsValidLicense(ref ...) receives
        /// the expiry date through it.
        /// </summary>
        [DllImport("aeclh.dll", EntryPoint = "ValidateLicenseAndGetExpiryDate")]
        public static extern Lic_ValidationResult ValidateLicenseAndGetExpiryDate(char[] i_plicense, ref Lic_ProductInfo i_licProductInfo, byte i_nsupportedProductsSize, long i_iinstallDate, ref Lic_LicenseInfo 	o_pByteArrLicInfo, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string 	o_strExecutableList);


        /// <summary>
        /// Only stores its arguments; no validation happens until a query method is called.
        /// </summary>
        public AELicenseHelper(string i_strLicenseKey, byte i_byteMajVer, byte i_byteMinVer, string i_strProdTypeCode, long i_i64InstallDate, byte i_byteProductsSize)
        {
            m_Tracer = new Tracing("AntiExecutableLoadin", "AELicenseHelper");
            m_strLicenseKey = i_strLicenseKey;
            m_strProdTypeCode = i_strProdTypeCode;
            m_byteMajVer = i_byteMajVer;
            m_byteMinVer = i_byteMinVer;
            m_i64InstallDate = i_i64InstallDate;
            m_byteProductsSize = i_byteProductsSize;
        }
        
        /// <summary>
        /// Returns Lic_VR_InvalidParameters without calling native code when the key or the product
        /// code is null or whitespace. Otherwise the key is converted and passed to
        /// ValidateLicense, and that result is returned. If the call throws, the message is traced
        /// and the initial Lic_VR_InvalidParameters comes back, so callers cannot tell a thrown
        /// call from bad input.
        /// </summary>
        Lic_ValidationResult _ValidateLicense(string i_strlicense, ref Lic_ProductInfo i_licProductInfo, byte i_nsupportedProductsSize, long i_installDate, ref Lic_LicenseInfo o_Licinfo)
        {
            Lic_ValidationResult tRetValue = Lic_ValidationResult.Lic_VR_InvalidParameters ;

            if (i_strlicense == null || i_strlicense.Trim().Length == 0 || i_licProductInfo.productCode == null || i_licProductInfo.productCode.Trim().Length == 0)
            {
                return tRetValue;
            }
            try
            {
                char[] licenseKey = UnicodeToAnsiString(i_strlicense);
                tRetValue = ValidateLicense(licenseKey, ref i_licProductInfo, i_nsupportedProductsSize, i_installDate, ref o_Licinfo);                
            }
            catch (Exception ex)
            {
                object objEx = ex.Message;
                m_Tracer.Trace("Failed in AELicenseHelper::ValidateLicense() " + ex.Message);
            }
            return tRetValue;
        }

        /// <summary>
        /// Encodes through ASCIIEncoding, so any non-ASCII character becomes '?'. The byte buffer
        /// is one longer than the string, and that last byte is never written, which gives a
        /// trailing NUL char: "AB" becomes bytes 65, 66, 0 and then chars 'A', 'B', '\0'.
        /// </summary>
        char[] UnicodeToAnsiString(string strUnicodeString)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            Encoder asciiEncoder = asciiEncoding.GetEncoder();

            byte[] strBytes = new byte[strUnicodeString.Length + 1];            

            asciiEncoder.GetBytes(strUnicodeString.ToCharArray(), 0, strUnicodeString.Length, strBytes , 0 , true);


            return asciiEncoding.GetChars(strBytes);
        }

        /// <summary>
        /// True only for Lic_VR_Success; an expired or otherwise rejected key gives false here,
        /// unlike the overload below.
        /// </summary>
        public bool IsValidLicense()
        {
            bool bIsValidLic = false;
            Lic_LicenseInfo licInfo = new Lic_LicenseInfo();
            Lic_ProductInfo licProductInfo = new Lic_ProductInfo();
            licProductInfo.majorVersion = m_byteMajVer;
            licProductInfo.minorVersion = m_byteMinVer;
            licProductInfo.productCode = m_strProdTypeCode;
            
            if (this._ValidateLicense(m_strLicenseKey, ref licProductInfo, m_byteProductsSize, m_i64InstallDate, ref licInfo) == Lic_ValidationResult.Lic_VR_Success)
            {
                bIsValidLic = true;
            }
            return bIsValidLic;
        }

        /// <summary>
        /// Uses the expiry-date native call. Lic_VR_Success returns true and copies the key type
        /// out. Lic_VR_LicenseExpired also returns true, but it sets o_bIsExpired and leaves
        /// lic_KeyType as the caller passed it. Any other result returns false and touches neither.
        /// o_strExpiryDate holds whatever the native call wrote, and it stays unchanged when blank
        /// input stops the call.
        /// </summary>
        public bool IsValidLicense(ref Lic_LicenseKeyType lic_KeyType, ref string o_strExpiryDate, ref bool o_bIsExpired)
        {
            bool bIsValidLic = false;
            Lic_LicenseInfo licInfo = new Lic_LicenseInfo();
            Lic_ProductInfo licProductInfo = new Lic_ProductInfo();
            licProductInfo.majorVersion = m_byteMajVer;
            licProductInfo.minorVersion = m_byteMinVer;
            licProductInfo.productCode = m_strProdTypeCode;

            Lic_ValidationResult validationResult = _ValidateLicenseGetExpiryDate(m_strLicenseKey, ref licProductInfo, m_byteProductsSize, m_i64InstallDate, ref licInfo, ref o_strExpiryDate);

            if (validationResult == Lic_ValidationResult.Lic_VR_Success)
            {
                bIsValidLic = true;
                lic_KeyType = licInfo.licenseKeyType;
            }
            else if (Lic_ValidationResult.Lic_VR_LicenseExpired == validationResult)
            {
                bIsValidLic = true;
                o_bIsExpired = true;
            }
            return bIsValidLic;
        }

        /// <summary>
        /// o_iExpireDate is 0 unless validation succeeds, in which case it takes licInfo.expiryDate
        /// and the result is Lic_VR_Success. Every other outcome, including a rejected key, reports
        /// Lic_VR_InvalidParameters rather than the native result.
        /// </summary>
        public Lic_ValidationResult GetExpireDate(out int o_iExpireDate) 
        {
            Lic_ValidationResult tRetValue = Lic_ValidationResult.Lic_VR_InvalidParameters ;
            Lic_LicenseInfo licInfo;
            licInfo = new Lic_LicenseInfo();
            o_iExpireDate = 0;
            try
            {
                Lic_ProductInfo licProductInfo = new Lic_ProductInfo();
                licProductInfo.majorVersion = m_byteMajVer;
                licProductInfo.minorVersion = m_byteMinVer;
                licProductInfo.productCode = m_strProdTypeCode;
                if (Lic_ValidationResult.Lic_VR_Success == this._ValidateLicense(m_strLicenseKey, ref licProductInfo, m_byteProductsSize, m_i64InstallDate, ref licInfo))
                {
                    o_iExpireDate = licInfo.expiryDate;
                    tRetValue = Lic_ValidationResult.Lic_VR_Success;
                }
            }
            catch (Exception excp)
            {
                m_Tracer.Trace("Failed in AELicenseHelper::GetExpireDate() " + excp.Message);
            }
            return tRetValue;

        }

        /// <summary>
        /// Falls back to Lic_LT_Eval whenever validation does not succeed, so a rejected key reads
        /// as an evaluation key here.
        /// </summary>
        public Lic_LicenseKeyType GetLicenseType()
        {
            Lic_LicenseKeyType tRetValue = Lic_LicenseKeyType.Lic_LT_Eval;
            Lic_LicenseInfo licInfo;
            licInfo = new Lic_LicenseInfo();
            try
            {

                Lic_ProductInfo licProductInfo = new Lic_ProductInfo();
                licProductInfo.majorVersion = m_byteMajVer;
                licProductInfo.minorVersion = m_byteMinVer;
                licProductInfo.productCode = m_strProdTypeCode;

                if (Lic_ValidationResult.Lic_VR_Success == _ValidateLicense(m_strLicenseKey, ref licProductInfo, m_byteProductsSize, m_i64InstallDate, ref licInfo))
                {
                    tRetValue = licInfo.licenseKeyType;

                }
            }
            catch (Exception excp)
            {
                m_Tracer.Trace("Failed in AELicenseHelper::GetLicenseType() " + excp.Message);
            }
            return tRetValue;

        }

        /// <summary>
        /// Mirrors _ValidateLicense, with the same blank-input check and exception handling, but
        /// calls ValidateLicenseAndGetExpiryDate and passes o_strLicenseExpiryDate through to it.
        /// </summary>
        Lic_ValidationResult _ValidateLicenseGetExpiryDate(string i_strlicense, ref Lic_ProductInfo i_licProductInfo, byte i_nsupportedProductsSize, long i_installDate, ref Lic_LicenseInfo o_Licinfo, ref string o_strLicenseExpiryDate)
        {
            Lic_ValidationResult tRetValue = Lic_ValidationResult.Lic_VR_InvalidParameters;

            if (i_strlicense == null || i_strlicense.Trim().Length == 0 || i_licProductInfo.productCode == null || i_licProductInfo.productCode.Trim().Length == 0)
            {
                return tRetValue;
            }
            try
            {
                char[] licenseKey = UnicodeToAnsiString(i_strlicense);
                tRetValue = ValidateLicenseAndGetExpiryDate(licenseKey, ref i_licProductInfo, i_nsupportedProductsSize, i_installDate, ref o_Licinfo, ref o_strLicenseExpiryDate);
            }
            catch (System.Exception ex)
            {
                object objEx = ex.Message;
                m_Tracer.Trace("Failed in AELicenseHelper::ValidateLicense() " + ex.Message);
            }
            return tRetValue;
        }

    }


}
