namespace Obvilix.Server.Scheduler
{
    using System;

    /// <summary>
    /// Handed to the fire callback: the action fired and its instance.
    /// </summary>
    [Serializable]
    public class SchedulerEventArgs : EventArgs
    {
        public SchedulerEventArgs(ActionDefinition actionDefinition, ActionInstance actionInstance)
        {
            ActionDefinition = actionDefinition;
            ActionInstance = actionInstance;
        }

        public ActionDefinition ActionDefinition { get; private set; }

        public ActionInstance ActionInstance { get; private set; }
    }
}
