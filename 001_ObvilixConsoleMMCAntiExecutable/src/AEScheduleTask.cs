namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Values of the agent's Status_DeepFreezeState item.
    /// </summary>
    public static class AEScheduleTask
    {
        public enum DFState
        {
            DF_STATE_COMPATIBLE = 0,
            DF_STATE_INCOMPATIBLE_VERSION = 1
        }
    }
}
