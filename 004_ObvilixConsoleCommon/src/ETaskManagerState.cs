namespace Obvilix.Console.Common
{
    /// <summary>
    /// State codes the task manager logs for a task action; a successful action is logged as
    /// ActivityCompleted.
    /// </summary>
    public enum ETaskManagerState
    {
        ActivityCompleted
    }
}
