/*
 * Names operating-system versions and word sizes, each with a readable DescriptionAttribute label.
 * Members after the first take implicit values, while each invalid marker is an explicit negative
 * number.
 */
using System;
using System.ComponentModel;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public enum OsType
    {
        [Description("Windows XP")]
        WinXp = 1896,
        /// <summary>
        /// Implicit numbering makes WinVista 1897 and so on up to WinServer2012 at 1905; inserting
        /// a member shifts every later value.
        /// </summary>
        [Description("Windows Vista")]
        WinVista,
        [Description("Windows Server 2003")]
        WinServer2003,
        [Description("Windows Server 2008")]
        WinServer2008,
        [Description("Windows 2000")]
        Win2K,
        [Description("Windows 7RC1")]
        Win7RC1,
        [Description("Windows 7")]
        Win7,
        [Description("Windows Server 2008R2")]
        WinServer2008R2,
        [Description("Windows 8")]
        Win8,
        [Description("Windows Server 2012")]
        WinServer2012,
        [Description("Invalid OS Type")]
		InvalidOSType = -9191
    };

    public enum OsBits
    {
        [Description("32 Bit OS")]
        Bit32 = 2166,
        /// <summary>
        /// Implicitly 2167.
        /// </summary>
        [Description("64 bit OS")]
        Bit64,
        [Description("Invalid OS Bits")]
        InvalidOSBits = -2121
    };
}
