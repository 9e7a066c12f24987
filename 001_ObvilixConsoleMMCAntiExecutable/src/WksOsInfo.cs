/*
 * A value pair of OS type and bitness. AEDBHandler fills it from a workstation's OsInfo status
 * string and uses it to choose an installer.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using Obvilix.Console.Common;
    /// <summary>
    /// Workstation OS info structure
    /// </summary>
    public struct WksOsInfo
    {
        public OsType OsType;
        public OsBits OsBits;

        internal WksOsInfo(OsType   i_OsType,
                            OsBits  i_OsBits)
        {
            this.OsType = i_OsType;
            this.OsBits = i_OsBits;
        }
    }
}
