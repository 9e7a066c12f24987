namespace Obvilix.Console.SDK.ServerManagement
{
    /// <summary>
    /// The server-side updater of workstation agents, as the task processor's files name it.
    /// </summary>
    public interface IAgentUpdater
    {
    }
}
