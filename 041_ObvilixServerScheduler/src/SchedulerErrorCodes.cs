/*
 * Serializable result codes returned by IScheduler's ScheduleEvent, RemoveEvent and
 * ImportCalendar; the values run consecutively from 4097.
 */
namespace Obvilix.Server.Scheduler
{
    using System;

    [Serializable]
    public enum SchedulerErrorCodes
    {
        Succeeded = 4097,
        Failed = 4098,
        CalendarAlreadyExists = 4099,
        CalendarDoesNotExist = 4100,
        EventAlreadyExists = 4101,
        EventDoesNotExist = 4102,
        ActionAlreadyExists = 4103,
        ActionDoesNotExist = 4104
    }
}
