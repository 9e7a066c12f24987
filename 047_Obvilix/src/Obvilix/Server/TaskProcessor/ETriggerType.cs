/*
 * Trigger kinds for a task's schedule, plus a not-available value.
 */
namespace Obvilix.Server.TaskProcessor
{
    internal enum ETriggerType
    {
        RunOnce = 0,

        RunDaily = 1,

        RunWeekly = 2,

        RunMonthly = 3,

        RunMonthlyDOW = 4,

        EtriggerType_NotAvailable = 5
    }
}
