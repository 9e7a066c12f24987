namespace Obvilix.Server.Scheduler
{
    using System.Collections.Generic;

    /// <summary>
    /// Walks action instances in fire-time order.
    /// </summary>
    internal class ActionIterator : SchedulerIterator<ActionInstance>
    {
        public ActionIterator(List<ActionInstance> actionInstances)
            : base(actionInstances, (x, y) => x.ExpectedFireTime.CompareTo(y.ExpectedFireTime))
        {
        }
    }
}
