namespace Obvilix.Server.Scheduler
{
    using System;

    /// <summary>
    /// One firing of an action definition for one event instance.
    /// </summary>
    [Serializable]
    public class ActionInstance
    {
        public ActionInstance(ActionDefinition actionDefinition, EventInstance eventInstance)
        {
            ActionDefinition = actionDefinition;
            ExpectedFireTime = actionDefinition.GetFireTime(eventInstance);
            ActualFireTime = ExpectedFireTime;
            CurrentState = InternalTriggerState.Pending;
        }

        public ActionDefinition ActionDefinition { get; private set; }

        public DateTime ExpectedFireTime { get; private set; }

        public DateTime ActualFireTime { get; set; }

        public bool IsMisfiredEvent { get; set; }

        public InternalTriggerState CurrentState { get; set; }

        /// <summary>
        /// Instances are rebuilt from their definitions on every reload, so two are the same when
        /// they fire the same action of the same event at the same time.
        /// </summary>
        public override bool Equals(object obj)
        {
            ActionInstance other = obj as ActionInstance;
            return other != null && ActionInstanceComparator.CompareInstances(this, other) == 0;
        }

        public override int GetHashCode()
        {
            return ExpectedFireTime.GetHashCode() ^ ActionDefinition.OwnerEvent.GetHashCode();
        }
    }
}
