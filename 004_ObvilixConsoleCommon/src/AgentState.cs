namespace Obvilix.Console.Common
{
    using System;

    [Serializable]
    [Flags]
    public enum AgentState
    {
        /// <summary>
        /// Each value is a distinct bit, so states combine: Managed | Discovered = 10.
        /// </summary>
        Unknown = 1,
        Managed = 2,
        Uninstalled = 4,
        Discovered = 8,
        LeftForAnotherConsole = 16,

        // The names the data store's workstation management uses.
        Installed = Managed,
        DistributedAgent = Discovered,
        NewLDAP = 32
    }
}
