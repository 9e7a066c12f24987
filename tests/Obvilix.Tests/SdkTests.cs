using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests
{
    public class SdkTests
    {
        static readonly ProductId Product = new ProductId(new Guid("{11111111-2222-3333-4444-555555555555}"));

        // TaskFactory is abstract; its trigger and schedule makers are what is under test.
        class Factory : TaskFactory
        {
            public override TaskWorkstations CreateTaskWorkstations(IEnumerable<WorkstationId> workstations) { throw new NotSupportedException(); }
            public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour) { throw new NotSupportedException(); }
        }

        // A transport's result: code 0 is success.
        [Serializable]
        class CodeResult : CommunicationResult
        {
            public CodeResult(int code) : base(code) { }
            public override CommunicationResult Clone() { return new CodeResult(ResultCode); }
            public override bool Succeeded { get { return ResultCode == 0; } }
            public override bool Failed { get { return !Succeeded; } }
            public override string FailureMessage { get { return "error " + ResultCode; } }
        }

        // A loadin's server settings, as each loadin defines them.
        [Serializable]
        public class ScanSettings : ServerLoadinConfiguration
        {
            public int Depth { get; set; }
            public string Mode { get; set; }
        }

        static T RoundTrip<T>(T value, XmlObjectSerializer serializer)
        {
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void IdsKeepTheirIdentityOverTheWcfSerializers()
        {
            var task = new TaskId();
            var ids = new object[]
            {
                task, new FileId(), new ReportId(), new RuleId(), new GroupId(), new GroupId("Network/Lab", false),
                new AlertId(42), new AlertModelId(Product, 7), new ProductEventId(Product, 3u)
            };

            foreach (var id in ids)
            {
                var type = id.GetType();
                foreach (var serializer in new XmlObjectSerializer[] { new DataContractSerializer(type), new NetDataContractSerializer() })
                {
                    object copy = RoundTrip(id, serializer);
                    Assert.NotSame(id, copy);
                    Assert.Equal(id, copy);
                    Assert.Equal(id.GetHashCode(), copy.GetHashCode());
                }
            }

            // A task id read back from its printed form (a Guid column) is the same key.
            var map = new Dictionary<TaskId, string> { { task, "scan" } };
            Assert.Equal("scan", map[new TaskId(task.ToString())]);
            Assert.NotEqual(task, new TaskId());
        }

        [Fact]
        public void GroupIdsAreGuidsOrPathsAndNeverBoth()
        {
            var stored = new GroupId();
            var read = new GroupId(stored.ToString(), true);
            Assert.Equal(stored, read);
            Assert.True(read == stored);
            Assert.True(read.isGuid);

            // A path is not a Guid: the groups client falls back to reading it as a path.
            Assert.Throws<FormatException>(() => new GroupId("Network/Lab", true));
            var path = new GroupId("Network/Lab", false);
            Assert.False(path.isGuid);
            Assert.Equal("Network/Lab", path.ToString());
            Assert.Equal(path, new GroupId("Network/Lab", false));
            Assert.NotEqual(path, new GroupId("Network/lab", false));

            // A loadin's group is found by its product id's text.
            Assert.Equal(Product.ToString(), new GroupId(Product.Guid).ToString());

            // The same text as a Guid and as a path names two different groups.
            Assert.NotEqual(stored, new GroupId(stored.ToString(), false));
        }

        [Fact]
        public void ProductEventIdsMatchOnProductAndCodeWhicheverWayTheCodeIsGiven()
        {
            var id = new ProductEventId(Product, 12);
            Assert.Equal(id, new ProductEventId(Product, 12u));
            Assert.Equal(12u, id.EventId);
            Assert.Equal(12, id.EventCode);
            Assert.NotEqual(id, new ProductEventId(Product, 13));
            Assert.NotEqual(id, new ProductEventId(ObvilixCoreConstants.CoreLoadinProductId, 12));

            Assert.Equal(new AlertModelId(Product, 7), new AlertModelId(new ProductId(Product.Guid), 7));
            Assert.Equal(Product + ":7", new AlertModelId(Product, 7).ToString(true));
        }

        [Fact]
        public void ActionIdsWithoutAProductCompareHashAndPrintByTheirAction()
        {
            ActionId run = ActionId.Parse("run");
            Assert.Null(run.ProductId);
            Assert.Equal(run, ActionId.Parse("run"));
            Assert.NotEqual(run, new ActionId(Product, "run"));
            Assert.Contains(ActionId.Parse("run"), new HashSet<ActionId> { run });
            Assert.Equal("run", run.ToString(true));
        }

        [Fact]
        public void LoadinSettingsReadBackFromTheirFileEqualOnlyWhenUnchanged()
        {
            // The configuration repository writes each loadin's settings with XmlSerializer and,
            // when the file changes, reloads it and fires a change only if it differs.
            var saved = new ScanSettings { Product = Product, Depth = 3, Mode = "quick" };
            var xml = new System.Xml.Serialization.XmlSerializer(typeof(ScanSettings));
            var text = new StringWriter();
            xml.Serialize(text, saved);

            var read = (ScanSettings)xml.Deserialize(new StringReader(text.ToString()));
            read.Product = Product;
            Assert.Equal(3, read.Depth);
            Assert.Equal(saved, read);

            read.Mode = "full";
            Assert.NotEqual(saved, read);
        }

        [Fact]
        public void OneTimeTriggerFiresOnlyIfItsTimeIsAhead()
        {
            var factory = new Factory();
            DateTime next;

            DateTime ahead = DateTime.Now.AddHours(2);
            var future = factory.CreateOneTimeTrigger(ahead);
            Assert.True(future.GetNextRunTime(out next));
            Assert.Equal(ahead, next);
            Assert.False(future.Recurrent);

            Assert.False(factory.CreateOneTimeTrigger(DateTime.Now.AddMinutes(-1)).GetNextRunTime(out next));
            Assert.Equal(DateTime.MaxValue, next);
        }

        [Fact]
        public void DailyTriggerFiresEveryIntervalFromItsFirstDay()
        {
            var factory = new Factory();
            DateTime first = DateTime.Now.AddDays(-3).AddMinutes(-1);
            DateTime next;

            // Fired 3 days ago and every 2 days since: once yesterday, next in a day.
            DailyTrigger everyOtherDay = factory.CreateDailyTrigger(first, 2);
            Assert.True(everyOtherDay.GetNextRunTime(out next));
            Assert.Equal(first.AddDays(4), next);
            Assert.Equal(TimeSpan.FromDays(2), everyOtherDay.MinimumRecurrenceInterval);

            Assert.True(factory.CreateDailyTrigger(first).GetNextRunTime(out next));
            Assert.Equal(first.AddDays(4), next);

            // A start still ahead is the first firing.
            DateTime later = DateTime.Now.AddDays(5);
            Assert.True(factory.CreateDailyTrigger(later, 3).GetNextRunTime(out next));
            Assert.Equal(later, next);
        }

        [Fact]
        public void MonthlyTriggersSkipDaysAMonthLacksAndFindTheWeekOfTheMonth()
        {
            var factory = new Factory();
            var start = new DateTime(2031, 1, 1, 9, 30, 0);
            DateTime next;

            // The 31st of February..April: February has none, so 31 March.
            var monthly = factory.CreateMonthlyTrigger(start, MonthsOfTheYear.February | MonthsOfTheYear.March | MonthsOfTheYear.April, new[] { 31 });
            Assert.True(monthly.GetNextRunTime(out next));
            Assert.Equal(new DateTime(2031, 3, 31, 9, 30, 0), next);

            Assert.True(factory.CreateMonthlyTrigger(start, new[] { 15 }).GetNextRunTime(out next));
            Assert.Equal(new DateTime(2031, 1, 15, 9, 30, 0), next);

            // January 2031: the 24th is its fourth Friday, the 31st its last.
            var lastFriday = factory.CreateMonthlyDayOfTheWeekTrigger(start, DaysOfTheWeek.Friday, WhichWeek.Last);
            Assert.True(lastFriday.GetNextRunTime(out next));
            Assert.Equal(new DateTime(2031, 1, 31, 9, 30, 0), next);

            var secondMonday = factory.CreateMonthlyDayOfTheWeekTrigger(start, DaysOfTheWeek.Monday, WhichWeek.Second, MonthsOfTheYear.AllMonths);
            Assert.True(secondMonday.GetNextRunTime(out next));
            Assert.Equal(new DateTime(2031, 1, 13, 9, 30, 0), next);
            Assert.Equal(TimeSpan.FromDays(28), secondMonday.MinimumRecurrenceInterval);
        }

        [Fact]
        public void ScheduleRunsAtItsSoonestEnabledTriggerAndSurvivesTheStateFile()
        {
            var factory = new Factory();
            TaskSchedule schedule = factory.CreateTaskSchedule();
            DateTime soon = DateTime.Now.AddHours(1);
            DateTime later = DateTime.Now.AddDays(3);

            var disabled = factory.CreateOneTimeTrigger(DateTime.Now.AddMinutes(10));
            disabled.Enabled = false;
            schedule.Add(disabled);
            schedule.Add(factory.CreateDailyTrigger(later, 2));
            schedule.Add(factory.CreateOneTimeTrigger(soon));

            DateTime next;
            Assert.True(schedule.GetNextRunTime(out next));
            Assert.Equal(soon, next);
            Assert.True(schedule.Recurrent);
            Assert.Equal(TimeSpan.FromDays(2), schedule.MinimumRecurrenceInterval);

            string file = Path.GetTempFileName();
            try
            {
                var task = new TaskId();
                TaskSchedule.SerializeToFile(new Dictionary<TaskId, TaskSchedule> { { task, schedule } }, file);
                Dictionary<TaskId, TaskSchedule> read = TaskSchedule.DeserializeFromFile(file);
                Assert.Equal(schedule.ToList(), read[new TaskId(task.ToString())].ToList());
                Assert.False(read[task][0].Enabled);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A trigger a loadin defines without marking it serializable.
        class UnmarkedTrigger : Trigger
        {
            public override bool Recurrent { get { return false; } }
            public override TimeSpan MinimumRecurrenceInterval { get { return TimeSpan.MaxValue; } }
            public override bool GetNextRunTime(out DateTime dateTime) { dateTime = DateTime.MaxValue; return false; }
        }

        [Fact]
        public void AStateFileThatCannotBeWrittenKeepsTheSchedulesSavedBefore()
        {
            var factory = new Factory();
            TaskSchedule saved = factory.CreateTaskSchedule();
            saved.Add(factory.CreateDailyTrigger(DateTime.Now.AddDays(1), 1));
            TaskSchedule unwritable = factory.CreateTaskSchedule();
            unwritable.Add(new UnmarkedTrigger());

            string file = Path.GetTempFileName();
            try
            {
                var task = new TaskId();
                TaskSchedule.SerializeToFile(new Dictionary<TaskId, TaskSchedule> { { task, saved } }, file);
                TaskSchedule.SerializeToFile(new Dictionary<TaskId, TaskSchedule> { { task, saved }, { new TaskId(), unwritable } }, file);

                Dictionary<TaskId, TaskSchedule> read = TaskSchedule.DeserializeFromFile(file);
                Assert.NotNull(read);
                Assert.Equal(saved.ToList(), read[task].ToList());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void AlertSubscriptionsCoverTheKindsAskedFor()
        {
            Assert.True(AlertEvent.IncludesEventType(AlertEvent.EAlertEventType.AddAlert | AlertEvent.EAlertEventType.Status, AlertEvent.EAlertEventType.Status));
            Assert.False(AlertEvent.IncludesEventType(AlertEvent.EAlertEventType.AddAlert, AlertEvent.EAlertEventType.DeleteAlert));

            // The server raises Create/Update/Delete; the console subscribes and switches on
            // Added/Updated/Deleted.
            Assert.True(AlertModelEvent.IncludesEventType(AlertModelEvent.EAlertModelEventType.Added, AlertModelEvent.EAlertModelEventType.Create));
            Assert.Equal(AlertModelEvent.EAlertModelEventType.Deleted, AlertModelEvent.EAlertModelEventType.Delete);

            var ids = new List<AlertId> { new AlertId(5) };
            Assert.Null(new AlertEvent(AlertEvent.EAlertEventType.DeleteAlert, ids, null, null).DeletedWks);
            var gone = new List<WorkstationId> { new WorkstationId() };
            Assert.Same(gone, new AlertEvent(AlertEvent.EAlertEventType.DeletedWorkstations, gone).DeletedWks);

            var behaviour = new AlertBehaviour();
            IList<string> mails;
            // The alerts store records an action without destinations as an empty one.
            behaviour.AddAction(AlertBehaviour.EActionType.SendEmail, string.Empty);
            Assert.True(behaviour.ContainsAction(AlertBehaviour.EActionType.SendEmail));
            Assert.False(behaviour.TryGetDestinations(AlertBehaviour.EActionType.SendEmail, out mails));
            behaviour.AddAction(AlertBehaviour.EActionType.SendEmail, "a@example.org");
            behaviour.AddAction(AlertBehaviour.EActionType.SendEmail, "a@example.org");
            Assert.True(behaviour.TryGetDestinations(AlertBehaviour.EActionType.SendEmail, out mails));
            Assert.Equal(new[] { "a@example.org" }, mails);
            Assert.False(behaviour.ContainsAction(AlertBehaviour.EActionType.LogToDisk));
        }

        [Fact]
        public void ActionResultsCarryTheCommunicationOutcome()
        {
            TaskActionResult failed = TaskActionResult.CreateTaskCommunicationResult(new CodeResult(9));
            Assert.Equal(9, failed.ResultCode);
            Assert.False(failed.Succeeded);
            Assert.True(failed.Failed);
            Assert.Equal("error 9", failed.Clone().FailureMessage);
            Assert.True(TaskActionResult.CreateTaskCommunicationResult(new CodeResult(0)).Succeeded);

            var done = new TaskActionLogEntry(7);
            done.Set("files", 3);
            Assert.True(done.Succeeded);
            var copy = (TaskActionLogEntry)done.Clone();
            Assert.Equal(3, copy.Get<int>("files"));
            Assert.False(new TaskActionLogEntry(12, "no disk").Succeeded);
        }

        [Fact]
        public void TaskNameScheduleAndCloneFollowTheTask()
        {
            var data = new TaskActionData(new ActionId(Product, "scan")) { TaskName = "Nightly scan" };
            data.Set("depth", 2);
            var task = new Task(data, new TaskWorkstations(new List<WorkstationInfo>()), ETaskTense.future);
            Assert.Equal("Nightly scan", task.Name);
            Assert.False(task.IsScheduled);

            var schedule = new Factory().CreateTaskSchedule();
            schedule.Add(new Factory().CreateOneTimeTrigger(DateTime.Now.AddDays(1)));
            task.Schedule = schedule;
            Assert.True(task.IsScheduled);

            // A firing runs as a clone under its own id, with its own copy of the settings.
            Task fired = task.Clone();
            Assert.NotEqual(task.Id, fired.Id);
            ((TaskActionData)fired.Configuration).Set("depth", 5);
            Assert.Equal(2, ((TaskActionData)task.Configuration).Get<int>("depth"));

            // The status is what the task processor's WCF contract hands clients.
            TaskStatus status = RoundTrip(task.Status, new NetDataContractSerializer());
            Assert.Equal(task.Id, status.Id);
            Assert.Equal("Nightly scan", status.Name);
            Assert.Equal(2, ((TaskActionData)status.TaskActionParams).Get<int>("depth"));
            Assert.Equal(schedule.ToList(), status.Schedule.ToList());
            Assert.Equal(task.TaskProcessStartTime.Add(task.Behaviour.ActiveTime), status.ExpiryTime);
        }

        [Fact]
        public void AMacOfMajorVersionTenIsMacOsX()
        {
            string error;
            OsInfo mac = OsInfo.GetOsInfo("v2-T-Mac-10-7-0-11B26", out error);
            Assert.Equal(Obvilix.Console.SDK.OperatingSystem.MacOSX, mac.OS);
        }
    }
}
