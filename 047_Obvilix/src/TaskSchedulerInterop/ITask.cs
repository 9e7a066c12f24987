using System;
using System.Runtime.CompilerServices;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// Defines the frame and pages of a property sheet.
    /// </summary>
    internal struct PropSheetHeader
    {
        /// <summary>
        /// The dwSize field of this structure contains the size of the PROPSHEETHEADER structure that will be passed to the PropertySheet function.
        /// </summary>
        public uint dwSize;
        /// <summary>
        /// This field contains a set of bit flags that indicate the attributes of the property sheet.
        /// </summary>
        public uint dwFlags;
        /// <summary>
        /// Window handle of the parent window.
        /// </summary>
        public System.IntPtr hwndParent;
        
        /// <summary>
        /// Instance handle used to load icon, caption and page resources given as resource titles.
        /// </summary>
        public System.IntPtr hInstance;
        /// <summary>
        /// Icon handle or resource identifier (resource title of the form "#nnn"). This field is used if the PSH_USEICONID flag is set in dwFlags.
        /// </summary>
        public System.IntPtr hIcon;
        /// <summary>
        /// ANSI string for the Null-terminated caption for the property sheet or resource identifier (resource title of the form "#nnn"). This field is used if the PSH_PROPTITLE flag is set in dwFlags.
        /// </summary>
        public string pszCaption;
        /// <summary>
        /// The nPages field indicates the number of pages that belong to the property sheet.
        /// </summary>
        public uint nPages;
        /// <summary>
        /// This field specifies the zero-based index or identifier of the initial active page. Pages are numbered starting from zero, in the order in which they appear in the pages array. 
        /// </summary>
        public uint nStartPage;
        /// <summary>
        /// Pointer to an array of pages (PROPSHEETPAGE structures) to display in the property sheet, or resource titles of the form "#nnn"). The pallocedPages field can be used instead of this field.
        /// </summary>
        public System.IntPtr phpage;
        /// <summary>
        /// Pointer to the callback function.
        /// </summary>
        public System.IntPtr pfnCallback;
        /// <summary>
        /// Handle of the watermark.
        /// </summary>
        public System.IntPtr hbmWatermark;
        /// <summary>
        /// Palette (HPALETTE) for the bitmap in the watermark.
        /// </summary>
        public System.IntPtr hplWatermark;
        /// <summary>
        /// Handle of the header bitmap. 
        /// </summary>
        public System.IntPtr hbmHeader;
    }

    /// <summary>
    /// PropSheetHeader flags.
    /// </summary>
    [Flags]
    internal enum PropSheetFlags : uint
    {
        /// <summary>
        /// PSH_DEFAULT
        /// </summary>
        PSH_DEFAULT = 0x00000000,
        /// <summary>
        /// PSH_PROPTITLE
        /// </summary>
        PSH_PROPTITLE = 0x00000001,
        /// <summary>
        /// PSH_USEHICON
        /// </summary>
        PSH_USEHICON = 0x00000002,
        /// <summary>
        /// PSH_USEICONID
        /// </summary>
        PSH_USEICONID = 0x00000004,
        /// <summary>
        /// PSH_PROPSHEETPAGE
        /// </summary>
        PSH_PROPSHEETPAGE = 0x00000008,
        /// <summary>
        /// PSH_WIZARDHASFINISH
        /// </summary>
        PSH_WIZARDHASFINISH = 0x00000010,
        /// <summary>
        /// PSH_WIZARD
        /// </summary>
        PSH_WIZARD = 0x00000020,
        /// <summary>
        /// PSH_USEPSTARTPAGE
        /// </summary>
        PSH_USEPSTARTPAGE = 0x00000040,
        /// <summary>
        /// PSH_NOAPPLYNOW
        /// </summary>
        PSH_NOAPPLYNOW = 0x00000080,
        /// <summary>
        /// PSH_USECALLBACK
        /// </summary>
        PSH_USECALLBACK = 0x00000100,
        /// <summary>
        /// PSH_HASHELP
        /// </summary>
        PSH_HASHELP = 0x00000200,
        /// <summary>
        /// PSH_MODELESS
        /// </summary>
        PSH_MODELESS = 0x00000400,
        /// <summary>
        /// PSH_RTLREADING
        /// </summary>
        PSH_RTLREADING = 0x00000800,
        /// <summary>
        /// PSH_WIZARDCONTEXTHELP
        /// </summary>
        PSH_WIZARDCONTEXTHELP = 0x00001000,
        /// <summary>
        /// PSH_WIZARD97
        /// </summary>
        PSH_WIZARD97 = 0x01000000,
        /// <summary>
        /// PSH_WATERMARK
        /// </summary>
        PSH_WATERMARK = 0x00008000,
        /// <summary>
        /// PSH_USEHBMWATERMARK
        /// </summary>
        PSH_USEHBMWATERMARK = 0x00010000,
        /// <summary>
        /// PSH_USEHPLWATERMARK
        /// </summary>
        PSH_USEHPLWATERMARK = 0x00020000,
        /// <summary>
        /// PSH_STRETCHWATERMARK
        /// </summary>
        PSH_STRETCHWATERMARK = 0x00040000,
        /// <summary>
        /// PSH_HEADER
        /// </summary>
        PSH_HEADER = 0x00080000,
        /// <summary>
        /// PSH_USEHBMHEADER
        /// </summary>
        PSH_USEHBMHEADER = 0x00100000,
        /// <summary>
        /// PSH_USEPAGELANG
        /// </summary>
        PSH_USEPAGELANG = 0x00200000,
    }
}
