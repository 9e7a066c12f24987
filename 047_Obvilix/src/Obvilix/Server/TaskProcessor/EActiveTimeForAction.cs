/*
 * Time units for an action's active period, plus a not-available value.
 */
namespace Obvilix.Server.TaskProcessor
{
    internal enum EActiveTimeForAction
    {
        ActiveTime_Days = 0,

        ActiveTime_Hours = 1,

        ActiveTime_Minutes = 2,

        ActiveTime_NotAvailable,
    }
}
