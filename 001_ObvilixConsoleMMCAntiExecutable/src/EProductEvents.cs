namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Agent product events the Anti-Executable processors look up in the log history.
    /// </summary>
    public enum EProductEvents
    {
        eScanExpiryProductType = 147
    }
}
