namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections;

    /// <summary>
    /// Orders action instances by expected fire time; instances of different actions due at the
    /// same time are kept apart by their event and action, so the sorted set holds both.
    /// </summary>
    [Serializable]
    internal class ActionInstanceComparator : IComparer
    {
        public int Compare(object x, object y)
        {
            return CompareInstances((ActionInstance)x, (ActionInstance)y);
        }

        internal static int CompareInstances(ActionInstance x, ActionInstance y)
        {
            int result = x.ExpectedFireTime.CompareTo(y.ExpectedFireTime);
            if (result == 0)
            {
                result = x.ActionDefinition.OwnerEvent.CompareTo(y.ActionDefinition.OwnerEvent);
            }
            if (result == 0)
            {
                result = string.CompareOrdinal(x.ActionDefinition.ActionName, y.ActionDefinition.ActionName);
            }
            if (result == 0)
            {
                result = x.ActionDefinition.RelativeTime.CompareTo(y.ActionDefinition.RelativeTime);
            }
            if (result == 0)
            {
                result = x.ActionDefinition.RelativeTimeType.CompareTo(y.ActionDefinition.RelativeTimeType);
            }
            return result;
        }
    }
}
