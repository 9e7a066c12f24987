namespace Obvilix.Server.Scheduler
{
    using System;

    /// <summary>
    /// The various states that a scheduled trigger can be in.
    /// </summary>
    [Serializable]
    public enum InternalTriggerState
    {
        Pending = 0,
        Acquired = 1,
        Executing = 2,
        Complete = 3,

        /// <summary>
        /// States 4 to 6 and 7 follow the ones above. The numbers are serialized, so the values
        /// must stay fixed.
        /// </summary>
        Paused = 4,
        Blocked = 5,
        PausedAndBlocked = 6,

        Error = 7
    }
}
