namespace Obvilix.Server.Scheduler
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading;
    using Obvilix.Console.SDK;

    /// <summary>
    /// The two ways a monthly trigger picks its day; each constructor sets exactly one of them.
    /// </summary>
    internal enum MonthlyTriggerCategory
    {
        OnDayOfTheMonth,     // EG: 24 day of every 1, 2, 3, 4 or 5 months
        OnDayOfTheWeek       // EG: the second sat of every 1, 2, 3, 4 or 5 months
    }

    [Serializable]
    public class MonthlyTriggerInfo : ScheduledTriggerInfo
    {
        /// <summary>
        /// Day of the month on which action will be fire.
        /// </summary>
        public int DayOfMonth { get; private set; }

        /// <summary>
        /// Week of the month on which action will be fire.
        /// </summary>
        public WhichWeek WeekOfTheMonth { get; private set; }

        /// <summary>
        /// Day of the week on which action will be fire.
        /// </summary>
        public DaysOfTheWeek Day { get; private set; }

        /// <summary>
        /// Months on which action will be fire.
        /// </summary>
        public MonthsOfTheYear Months { get; set; }

        private MonthlyTriggerCategory TriggerCategory { get; set; }
        /// <summary>
        /// Fires on day dayOfMonth of each selected month. Day and WeekOfTheMonth are set to ALL so
        /// only DayOfMonth decides the date.
        /// </summary>
        public MonthlyTriggerInfo(int dayOfMonth, MonthsOfTheYear months = MonthsOfTheYear.AllMonths, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            TriggerCategory = MonthlyTriggerCategory.OnDayOfTheMonth;

            DayOfMonth = dayOfMonth;
            Months = months;
            Day = DaysOfTheWeek.AllDays;
            WeekOfTheMonth = WhichWeek.AllWeeks;
        }

        /// <summary>
        /// Fires on the chosen weekday(s) of the chosen week(s) of each selected month. DayOfMonth
        /// is left at zero and is not read on this path.
        /// </summary>
        public MonthlyTriggerInfo(WhichWeek week, DaysOfTheWeek day, MonthsOfTheYear months = MonthsOfTheYear.AllMonths, DateTime? eventStartTime = null, DateTime? eventEndTime = null, int eventDuration = 0)
            : base(eventStartTime, eventEndTime, eventDuration)
        {
            TriggerCategory = MonthlyTriggerCategory.OnDayOfTheWeek;

            WeekOfTheMonth = week;
            Day = day;
            Months = months;
        }

        internal override List<EventInstance> CreateDeafultNumberOfInstances(List<ActionDefinition> actionsList)
        {
            // MAX_INSTANCES_COUNT is shared state, set only for the length of this call and reset
            // to -1 afterwards, so the call is not reentrant.
            MAX_INSTANCES_COUNT = Scheduler.MAX_INSTANCES_COUNT;
            // The default window is three years from now, shortened to EventEndTime when that
            // comes sooner.
            DateTime endTime = DateTime.Now.AddYears(3);
            if (EventEndTime != null)
            {
                if (endTime > EventEndTime.Value)
                {
                    endTime = EventEndTime.Value;
                }
            }

            List<EventInstance> instances = CreateEventInstances(DateTime.Now, endTime, actionsList, MAX_INSTANCES_COUNT);
            MAX_INSTANCES_COUNT = -1;
            return instances;
        }

        /// <summary>
        /// Returns null when the range is empty once startTime is clamped to EventStartTime.
        /// maxInstancesCount of -1 means no limit.
        /// </summary>
        internal override List<EventInstance> CreateEventInstances(DateTime startTime, DateTime endTime, List<ActionDefinition> actionsList, int maxInstancesCount = -1)
        {
            if (startTime < EventStartTime)
            {
                startTime = EventStartTime;
            }

            TimeSpan timeSpan = endTime.Subtract(startTime);

            if (timeSpan.Ticks < 0)
            {
                return null;
            }

            Calendar calendar = new GregorianCalendar();

            List<EventInstance> listOfEventInstances = new List<EventInstance>();
            DateTime currentDateTime = startTime;
            DateTime specifiedStartTime = startTime;
            // Steps one month at a time. After the first month, each month is scanned from its
            // first day at the event's time of day.
            while (currentDateTime <= endTime)
            {
                int currentMonth = calendar.GetMonth(currentDateTime);
                MonthsOfTheYear monthInWindow = GetCorrespondingMonth(currentMonth);
                if (IsScheduledMonth(monthInWindow))
                {
                    //Getting the fire date of action
                    List<DateTime> actionsFireTime = GetActionFireTimeIfPossible(currentDateTime, specifiedStartTime, endTime);

                    if (actionsFireTime != null && actionsFireTime.Count > 0)
                    {
                        foreach (DateTime actionTime in actionsFireTime)
                        {
                            listOfEventInstances.Add(new EventInstance(actionTime, EventDuration, actionsList));
                            // The inner break only leaves the foreach. The check below repeats the
                            // same test so the month loop stops as well.
                            if (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count)
                            {
                                break;
                            }
                        }
                        //break loop once required instances are generated
                        if (maxInstancesCount != -1 && maxInstancesCount == listOfEventInstances.Count)
                        {
                            break;
                        }
                    }
                }
                // Resetting to day 1 before AddMonths avoids clamping. For example, Jan 31 plus
                // one month gives Feb 28, and later months would then start from the 28th.
                currentDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, 1, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                currentDateTime = currentDateTime.AddMonths(1);
            }
            PrintInstanceDetails(listOfEventInstances);
            return listOfEventInstances;
        }

        /// <summary>
        /// Tries to get the action fire time in current month starting from specified month.
        /// action fire date and time will valid only if it will fall between specified start time and end time.
        /// </summary>
        private List<DateTime> GetActionFireTimeIfPossible(DateTime currentDateTime, DateTime specifiedStartTime, DateTime endTime)
        {
            List<DateTime> actionFireTimeList = new List<DateTime>();
            Calendar calendar = new GregorianCalendar();

            if (TriggerCategory == MonthlyTriggerCategory.OnDayOfTheMonth)
            {
                //This condition is to block that specified day from traveling to some another month as we are traveling from one month of day greater than 28 or 29 will mean next month.So this to check block that.

                int daysInCurrentMonth = calendar.GetDaysInMonth(currentDateTime.Year, currentDateTime.Month);
                int currentDay = currentDateTime.Day;
                // Skips months that are too short, for example DayOfMonth 31 in April. Also skips
                // the first month when its start day is already past DayOfMonth.
                if (DayOfMonth > daysInCurrentMonth || currentDay > DayOfMonth)
                {
                    // Either the specicified day doesn't exist or already passed from current month
                    return null;
                }

                DateTime fireTime = new DateTime(currentDateTime.Year, currentDateTime.Month, DayOfMonth, currentDateTime.Hour, currentDateTime.Minute, currentDateTime.Second);
                if (IsValidFireTime(ref fireTime, specifiedStartTime, endTime))
                {
                    actionFireTimeList.Add(new DateTime(fireTime.Year, fireTime.Month, DayOfMonth, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second));
                }
            }
            else if (TriggerCategory == MonthlyTriggerCategory.OnDayOfTheWeek)
            {
                int toCheckMonth = currentDateTime.Month;
                // Scans week by week until the date leaves this month. Both branches move
                // currentDateTime forward, so the loop ends.
                while (currentDateTime.Month == toCheckMonth)
                {
                    WhichWeek currentWeek = GetWeekOfTheMonth(currentDateTime);
                    int noOfWeeksInMonth = Weeks(currentDateTime.Year, currentDateTime.Month);
                    if (IsScheduledWeek(currentWeek, noOfWeeksInMonth))
                    {
                        DaysOfTheWeek day = GetCorrespondingDay(currentDateTime.DayOfWeek);
                        bool found = false;
                        while (!found)
                        {
                            day = GetCorrespondingDay(currentDateTime.DayOfWeek);
                            if (IsScheduledDay(day) && (WeekOfTheMonth != WhichWeek.Last || currentDateTime.AddDays(7).Month != toCheckMonth))
                            {
                                if (IsValidFireTime(ref currentDateTime, specifiedStartTime, endTime))
                                {
                                    actionFireTimeList.Add(currentDateTime);
                                }
                            }
                            currentDateTime = currentDateTime.AddDays(1);
                            // A week ends at Sunday, the first day of the next week, or at the end
                            // of the month.
                            if (currentDateTime.DayOfWeek == DayOfWeek.Sunday || currentDateTime.Month != toCheckMonth)
                            {
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        // move to the start of the next week
                        if (currentDateTime.DayOfWeek != DayOfWeek.Sunday)
                        {
                            while (currentDateTime.DayOfWeek != DayOfWeek.Sunday)
                            {
                                currentDateTime = currentDateTime.AddDays(1);
                            }
                        }
                        else
                        {
                            // find next week
                            currentDateTime = calendar.AddWeeks(currentDateTime, 1);
                        }
                    }
                }
            }
            return actionFireTimeList;
        }

        /// <summary>
        /// Checks if action to be perform is in specified range or not
        /// </summary>
        private bool IsValidFireTime(ref DateTime currentDateTime, DateTime specifiedStartTime, DateTime endTime)
        {
            if (currentDateTime > EventStartTime)
            {
                currentDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, EventStartTime.Hour, EventStartTime.Minute, EventStartTime.Second);
                if (specifiedStartTime > currentDateTime || currentDateTime > endTime)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks if given month is scheduled or not
        /// </summary>
        private bool IsScheduledMonth(MonthsOfTheYear month)
        {
            // Months is a flag set, so the month counts only when all of its bits are in Months.
            bool result = month == (Months & month);
            return result;
        }

        /// <summary>
        /// Checks if given week of the month is scheduled or not
        /// </summary>
        private bool IsScheduledWeek(WhichWeek week, int numberOfWeeksInMonth)
        {
            bool result = false;
            if (WeekOfTheMonth == WhichWeek.Last) //last week of the month
            {
                // The last week is the final seven days of the month. They lie in the last two
                // Sunday-started weeks, and the day loop keeps only those seven days.
                WhichWeek lastWeek = GetCorrespondingWeekOfTheMonth(numberOfWeeksInMonth);
                result = week == lastWeek || week == GetCorrespondingWeekOfTheMonth(numberOfWeeksInMonth - 1);
            }
            else if (WeekOfTheMonth == WhichWeek.AllWeeks) //Every week of the month
            {
                result = true;
            }
            else //specific week of the month
            {
                // A match against a WhichWeek flag set, so several weeks can be selected together.
                result = week == (WeekOfTheMonth & week);
            }
            return result;
        }

        /// <summary>
        /// Checks if given day of the week is scheduled or not
        /// </summary>
        private bool IsScheduledDay(DaysOfTheWeek day)
        {
            bool result = false;
            if (Day == DaysOfTheWeek.AllDays) //Every day of the week
            {
                result = true;
            }
            else //specific day of the week
            {
                result = day == (Day & day);
            }
            return result;
        }


        /// <summary>
        /// Finds the week of the month in which current date is present
        /// </summary>
        private WhichWeek GetWeekOfTheMonth(DateTime currentDateTime)
        {
            Calendar calendar = new GregorianCalendar();
            DateTime dt = new DateTime(currentDateTime.Year, currentDateTime.Month, 1);
            // Weeks are counted from Sunday. The result is 1 for the week holding the 1st, 2 for
            // the next week, and so on.
            int week1 = calendar.GetWeekOfYear(dt, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);

            int week2 = calendar.GetWeekOfYear(currentDateTime, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
            int relativeWeek = week2 - week1 + 1;

            WhichWeek currentWeek = GetCorrespondingWeekOfTheMonth(relativeWeek);
            return currentWeek;
        }

        /// <summary>
        /// This method receives an integer as a year and integer representing a month and returns an integer representing the number of weeks in the month.
        /// </summary>
        public static int Weeks(int year, int month)
        {
            DayOfWeek firstAllowable = DayOfWeek.Sunday;

            DateTime firstOfMonth = new DateTime(year, month, 1);
            int firstDay = (int)firstOfMonth.DayOfWeek;
            int firstAllowableDay = (int)firstAllowable;
            // The days of the month before its first Sunday. For example, if the 1st is a
            // Wednesday (3), daysBeforeFirstSunday = (7 - 3) % 7 = 4.
            int daysBeforeFirstSunday = ((firstAllowableDay + 7) - firstDay) % 7;

            // For a 31-day month starting on Wednesday: (31 - 4) / 7 = 3.86, plus 1 for the
            // partial first week = 4.86, which rounds up to 5 weeks.
            double result = (DateTime.DaysInMonth(year, month) - daysBeforeFirstSunday) / 7.0;
            if (daysBeforeFirstSunday != 0)
            {
                result++;
            }
            return (int)Math.Ceiling(result);
        }


    }
}
