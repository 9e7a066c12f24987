namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Bit positions in the agent's StatusFlags item that the policy groups test with a
    /// BitClause (positions 6 and 7, values 64 and 128, are the install and scan bits
    /// TaskSynchronizationHelper reads).
    /// </summary>
    public enum AEWksFlags
    {
        Initialized = 1,
        MigratedAE = 2
    }
}
