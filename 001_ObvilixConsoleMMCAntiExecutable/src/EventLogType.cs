namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Codes AntiExecutableLoadin gives an agent event log record from its description; only
    /// the two central-list codes carry a file path.
    /// </summary>
    public enum EventLogType
    {
        CCLWhiteListed = 8,
        CCLBlacklisted = 9
    }
}
