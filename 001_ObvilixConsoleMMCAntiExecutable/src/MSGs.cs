namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Core product log messages that the Anti-Executable loadin waits for in the log history.
    /// </summary>
    public enum MSGs
    {
        Core_Message_SendFile_Complete = 1600
    }
}
