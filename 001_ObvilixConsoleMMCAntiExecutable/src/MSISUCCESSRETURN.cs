namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Exit codes of msiexec that the install/upgrade processors tell apart.
    /// </summary>
    public enum MSISUCCESSRETURN
    {
        MSI_INSTALL_PASSED = 0,
        MSI_ERROR_INSTALL_FAILURE = 1603,
        MSI_INSTALL_FORCEDREBOOT = 1641,
        MSI_INSTALL_DEFERREBOOT = 3010
    }
}
