using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.Scheduler;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The scheduler's trigger rules (041): which instances a trigger yields in a window, the
    /// next run a scheduled event gets, and the conflicts counted between events.
    /// </summary>
    public class SchedulerTriggerTests
    {
        static EventDefinition NewEvent(TriggerInfo trigger)
        {
            var factory = new SchedulerFactoryImpl();
            var calendar = factory.CreateCalendar("test");
            var eventDefinition = factory.CreateEvent("event", calendar, trigger, "product", new TaskId());
            eventDefinition.AddAction(factory.CreateAction("action", eventDefinition, TimeSpan.Zero, string.Empty));
            return eventDefinition;
        }

        static List<DateTime> Starts(EventDefinition eventDefinition, DateTime from, DateTime to)
        {
            return eventDefinition.CreateInstances(from, to).Select(i => i.StartTime).ToList();
        }

        [Fact]
        public void DailyTriggerKeepsItsIntervalCountedFromTheFirstStart()
        {
            var daily = NewEvent(new DailyTriggerInfo(2, new DateTime(2026, 1, 1, 10, 0, 0)));

            Assert.Equal(new[] { new DateTime(2026, 1, 5, 10, 0, 0), new DateTime(2026, 1, 7, 10, 0, 0), new DateTime(2026, 1, 9, 10, 0, 0) },
                Starts(daily, new DateTime(2026, 1, 4), new DateTime(2026, 1, 10)));
        }

        [Fact]
        public void WeeklyTriggerFiresOnTheChosenDaysOfEveryNthWeek()
        {
            // 2026-01-05 is a Monday; every second week on Monday and Wednesday.
            var weekly = NewEvent(new WeeklyTriggerInfo(DaysOfTheWeek.Monday | DaysOfTheWeek.Wednesday, 2, new DateTime(2026, 1, 5, 9, 0, 0)));

            Assert.Equal(new[] { 5, 7, 19, 21 }, Starts(weekly, new DateTime(2026, 1, 1), new DateTime(2026, 1, 31)).Select(d => d.Day));
        }

        [Fact]
        public void WeeklyTriggerKeepsItsIntervalAcrossTheNewYear()
        {
            // Every second Monday from Monday 2025-12-29: January 12 and 26, not 5 and 19.
            var weekly = NewEvent(new WeeklyTriggerInfo(DaysOfTheWeek.Monday, 2, new DateTime(2025, 12, 29, 9, 0, 0)));

            Assert.Equal(new[] { 12, 26 }, Starts(weekly, new DateTime(2026, 1, 5), new DateTime(2026, 1, 31)).Select(d => d.Day));
        }

        [Fact]
        public void YearlyTriggerOnFebruary29FallsOnFebruary28InOtherYears()
        {
            var yearly = NewEvent(new YearlyTriggerInfo(1, new DateTime(2024, 2, 29, 8, 0, 0)));

            Assert.Equal(new[] { new DateTime(2025, 2, 28, 8, 0, 0), new DateTime(2026, 2, 28, 8, 0, 0) },
                Starts(yearly, new DateTime(2025, 1, 1), new DateTime(2026, 12, 31)));
        }

        [Fact]
        public void MonthlyTriggerSkipsMonthsWithoutTheDay()
        {
            var monthly = NewEvent(new MonthlyTriggerInfo(31, MonthsOfTheYear.AllMonths, new DateTime(2026, 1, 1, 8, 0, 0)));

            Assert.Equal(new[] { 1, 3, 5 }, Starts(monthly, new DateTime(2026, 1, 1), new DateTime(2026, 6, 1)).Select(d => d.Month));
        }

        [Fact]
        public void MonthlyTriggerOnAWeekdayFiresOnThatWeekdayOfTheChosenWeek()
        {
            // The second Saturday of February and March 2026 (Feb 14, Mar 14); January is not chosen.
            var monthly = NewEvent(new MonthlyTriggerInfo(WhichWeek.Second, DaysOfTheWeek.Saturday,
                MonthsOfTheYear.February | MonthsOfTheYear.March, new DateTime(2026, 1, 1, 8, 0, 0)));

            Assert.Equal(new[] { new DateTime(2026, 2, 14, 8, 0, 0), new DateTime(2026, 3, 14, 8, 0, 0) },
                Starts(monthly, new DateTime(2026, 1, 1), new DateTime(2026, 3, 31)));
        }

        [Fact]
        public void MonthlyTriggerOnTheLastWeekdayFiresOnItsLastOccurrence()
        {
            // The last Friday of January (a five-week month), February (four weeks) and March 2026.
            var monthly = NewEvent(new MonthlyTriggerInfo(WhichWeek.Last, DaysOfTheWeek.Friday, MonthsOfTheYear.AllMonths, new DateTime(2026, 1, 1, 8, 0, 0)));

            Assert.Equal(new[] { new DateTime(2026, 1, 30, 8, 0, 0), new DateTime(2026, 2, 27, 8, 0, 0), new DateTime(2026, 3, 27, 8, 0, 0) },
                Starts(monthly, new DateTime(2026, 1, 1), new DateTime(2026, 3, 31)));
        }

        [Fact]
        public void OneTimeTriggerOutsideTheWindowYieldsNoInstance()
        {
            var once = NewEvent(new FixedTimeTriggerInfo(new DateTime(2026, 1, 1, 8, 0, 0)));

            Assert.Empty(once.CreateInstances(new DateTime(2026, 1, 2), new DateTime(2026, 2, 1)));
            Assert.Single(once.CreateInstances(new DateTime(2025, 12, 31), new DateTime(2026, 2, 1)));
        }

        /// <summary>
        /// The scheduler is internal to the library, so it is driven through reflection.
        /// </summary>
        class CoreScheduler : IDisposable
        {
            readonly object scheduler;
            // This scheduler keeps its events and misfired actions in the server's own
            // CoreSchedules.bin. The file is put back at dispose, so a Core Server started later
            // never fires these events, which have no task.
            readonly string schedulesFile = ServerConstants.ServerConfigPath + "CoreSchedules.bin";
            readonly byte[] savedSchedules;

            public CoreScheduler()
            {
                savedSchedules = File.Exists(schedulesFile) ? File.ReadAllBytes(schedulesFile) : null;
                Type type = typeof(EventDefinition).Assembly.GetType("Obvilix.Server.Scheduler.Scheduler", true);
                scheduler = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { new Tracing("CoreServer", "SchedulerTests"), false }, null);
            }

            object Call(string name, Type[] types, object[] args)
            {
                return scheduler.GetType().GetMethod(name, types).Invoke(scheduler, args);
            }

            public int Schedule(EventDefinition eventDefinition, DateTime detectConflictsUntil)
            {
                var args = new object[] { eventDefinition, 0, null, detectConflictsUntil };
                Call("ScheduleEvent", new[] { typeof(EventDefinition), typeof(int).MakeByRefType(), typeof(Obvilix.Server.Calendar), typeof(DateTime?) }, args);
                return (int)args[1];
            }

            public List<EventsConflictInfo> GetConflicts(DateTime start, DateTime end)
            {
                return (List<EventsConflictInfo>)Call("GetConflicts", new[] { typeof(DateTime), typeof(DateTime), typeof(List<Obvilix.Server.Calendar>) }, new object[] { start, end, null });
            }

            public void Remove(EventDefinition eventDefinition)
            {
                Call("RemoveEvent", new[] { typeof(EventDefinition), typeof(Obvilix.Server.Calendar) }, new object[] { eventDefinition, null });
            }

            public void Dispose()
            {
                ((IDisposable)scheduler).Dispose();
                if (savedSchedules != null)
                    File.WriteAllBytes(schedulesFile, savedSchedules);
                else
                    File.Delete(schedulesFile);
            }
        }

        [Fact]
        public void ScheduledEventGetsTheNextUpcomingRunAndConflictsAreCounted()
        {
            DateTime start = DateTime.Today.AddDays(1).AddHours(10);
            using (var scheduler = new CoreScheduler())
            {
                var first = NewEvent(new DailyTriggerInfo(1, start.AddDays(-3)));
                var sameTime = NewEvent(new DailyTriggerInfo(1, start));
                var otherTime = NewEvent(new DailyTriggerInfo(1, start.AddHours(5)));
                DateTime detectUntil = start.AddDays(2).AddHours(1);

                Assert.Equal(0, scheduler.Schedule(first, detectUntil));
                // The daily run started three days ago: the next run is today's or tomorrow's 10:00.
                Assert.Equal(DateTime.Now.Hour < 10 ? start.AddDays(-1) : start, first.TriggerInfo.NextRunTime);

                Assert.Equal(3, scheduler.Schedule(sameTime, detectUntil));
                Assert.Equal(0, scheduler.Schedule(otherTime, detectUntil));

                // Over the whole window each 10:00 instance of the two events conflicts with the other.
                var all = scheduler.GetConflicts(start, detectUntil);
                Assert.Equal(6, all.Count);
                Assert.DoesNotContain(all, c => c.ConflictedEvents.Keys.Single().OwnerEventID.Equals(otherTime.EventId));

                scheduler.Remove(first);
                scheduler.Remove(sameTime);
                scheduler.Remove(otherTime);
            }
        }
    }
}
