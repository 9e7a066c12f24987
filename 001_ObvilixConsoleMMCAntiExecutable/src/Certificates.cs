/*
 * Describes a decoded license and the results of checking one: key type, covered product and
 * version, expiry as a date or a day count, order details and a short product-specific string. The
 * structs use the default sequential layout and nest each other by value. The ByValTStr fields
 * make the marshaler copy strings into fixed inline character buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public struct Lic_LicenseInfo
    {
        #region data
        public Lic_LicenseKeyType licenseKeyType;
        public Lic_ProductInfo supportedProduct;
        public int expiryDate;
        public UInt16 expiryDays;
        public Lic_OrderInfo orderInfo;
        /// <summary>
        /// SizeConst counts the terminating null, so at most four characters are marshaled and
        /// longer strings are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=5)]
        public String productSpecificData;
        #endregion data
    }
    
    public enum Lic_LicenseKeyType : uint
    {
        /// <summary>
        /// First and None both equal 0, so a First-to-Last range check admits None; the result
        /// codes give None its own value.
        /// </summary>
        Lic_LT_First = 0,
        Lic_LT_None = 0,

        Lic_LT_Standard = 1,
        Lic_LT_Eval = 2,
        Lic_LT_NotForResale = 3,
        Lic_LT_Subscription = 4,
        Lic_LT_Subscription_Eval = 5,
        Lic_LT_Subscription_NotForResale = 6,

        Lic_LT_Last = 6
    }
    
    public struct Lic_OrderInfo
    {
        #region data
        public int recipientId;
        public Byte regionCode;
        public UInt32 orderNumber;
        #endregion data
    }
    
    public struct Lic_ProductInfo
    {
        #region data
        /// <summary>
        /// With the terminator counted, a product code marshals as at most three characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public String productCode;
        public Byte majorVersion;
        public Byte minorVersion;
        #endregion data
    }
    
    public enum Lic_ValidationResult
    {
        Lic_VR_Success = 0,
        Lic_VR_InternalError = 1,
        Lic_VR_InvalidParameters = 2,
        Lic_VR_LicenseUndecodable = 3,
        Lic_VR_ProductCodeMismatch = 4,
        Lic_VR_ProductVersionMismatch = 5,
        Lic_VR_LicenseExpired = 6,
        Lic_VR_LicenseKeyTypeWasNone = 7,
        Lic_VR_LicenseKeyTypeOutOfRange = 8,
        Lic_VR_ProductSupportedWasNone = 9,
        Lic_VR_ProductVersionRequired = 10,
        Lic_VR_ProductVersionNotRequired = 11,
        Lic_VR_ExpiryDateRequired = 12,
        Lic_VR_ExpiryDateNotRequired = 13,
        Lic_VR_ExpiryDaysRequired = 14,
        Lic_VR_ExpiryDaysNotRequired = 15,
        Lic_VR_RegionCodeOutOfRange = 16,
        Lic_VR_OrderNumberOutOfRange = 17
    }
}
