/*
 * Serializable two-value choice between an event's start and its end as the reference point.
 */
namespace Obvilix.Server.Scheduler
{
    using Obvilix.Console.SDK;

    [System.Serializable]
    public enum RelativeTimeType
    {
        FromEventStart = 0,
        FromEventEnd = 1
    }
}
