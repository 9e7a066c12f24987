namespace Obvilix.Server.TaskProcessor
{
    // An enum to identify whether a "MonthlyDOWTrigger" is fired on a particular day of the month, or on a particular day of the week.
    internal enum MonthlyTriggerCategory
    {
        /// <summary>
        /// Selects which of the two monthly layouts a trigger uses.
        /// </summary>
        OnDayOfTheMonth = 0,
        OnDayOfTheWeek = 1,
    }
}
