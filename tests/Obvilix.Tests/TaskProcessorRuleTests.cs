using System;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The task processor's retry rules (047): the back-off of a workstation that failed and the
    /// unit an action's active time is shown in.
    /// </summary>
    public class TaskProcessorRuleTests
    {
        /// <summary>
        /// The back-off helper is internal to the library, so it is driven through reflection.
        /// </summary>
        class Backoff
        {
            readonly object backoff;

            public Backoff(AutoResetEvent handle, Func<int, TimeSpan> delay)
            {
                Type type = typeof(EditActionBehaviour).Assembly.GetType("Obvilix.Server.TaskProcessor.BackoffInfo", true);
                Delegate compute = Delegate.CreateDelegate(type.GetNestedType("ComputeBackoff"), delay.Target, delay.Method);
                backoff = Activator.CreateInstance(type, handle, compute);
            }

            object Get(string name) { return backoff.GetType().GetProperty(name).GetValue(backoff, null); }
            object Call(string name, params object[] args) { return backoff.GetType().GetMethod(name).Invoke(backoff, args); }

            public bool ServiceNotStarted(int errorCode) { return (bool)Call("ServiceNotStarted", errorCode); }
            public void WorkstationOffline() { Call("WorkstationOffline"); }
            public void Cancel() { Call("Cancel"); }
            public bool IsComingOnline { get { return (bool)Get("IsComingOnline"); } }
            public bool Ready { get { return (bool)Get("Ready"); } }
            public TimeSpan RetryDelay { get { return (TimeSpan)Get("RetryDelay"); } }
        }

        [Fact]
        public void AgentNotStartedIsRetriedUntilTheLimitForTheSameErrorCode()
        {
            var backoff = new Backoff(new AutoResetEvent(false), failCount => TimeSpan.FromMinutes(failCount));

            // The server allows three consecutive failures with one error code.
            Assert.True(backoff.ServiceNotStarted(5));
            Assert.True(backoff.ServiceNotStarted(5));
            Assert.False(backoff.ServiceNotStarted(5));
            // Another code starts the count again; going offline clears it.
            Assert.True(backoff.ServiceNotStarted(7));
            Assert.True(backoff.IsComingOnline);
            backoff.WorkstationOffline();
            Assert.False(backoff.IsComingOnline);
            Assert.Equal(TimeSpan.FromMinutes(5), backoff.RetryDelay);
            backoff.Cancel();
        }

        [Fact]
        public void ABackOffSignalsTheRetryWhenItsDelayHasPassed()
        {
            var handle = new AutoResetEvent(false);
            var backoff = new Backoff(handle, failCount => TimeSpan.FromMilliseconds(300 * failCount));

            backoff.WorkstationOffline();

            Assert.False(backoff.Ready);
            Assert.True(handle.WaitOne(5000));
            Assert.True(backoff.Ready);
        }

        [Fact]
        public void ALongTimerWithAPeriodCallsBackAgain()
        {
            int ticks = 0;
            var twice = new ManualResetEvent(false);
            var timer = new LongTimer(_ => { if (Interlocked.Increment(ref ticks) == 2) twice.Set(); }, null, TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50));
            try
            {
                Assert.True(twice.WaitOne(5000));
            }
            finally
            {
                timer.Dispose();
            }
        }

        class Subscriber : ITaskEventSubscriber
        {
            public Action<ETaskEventType> OnEvent;
            public void OnTaskEvent(TaskId taskId, Task task, ETaskEventType taskEventType) { OnEvent(taskEventType); }
        }

        [Fact]
        public void AnEventThatArrivesWhileDelayedEventsAreDeliveredIsDeliveredLater()
        {
            // The delaying observer is internal to the library, so it is driven through reflection.
            Type type = typeof(EditActionBehaviour).Assembly.GetType("Obvilix.Server.TaskProcessor.DelayedTaskEventObserver", true);
            object observer = Activator.CreateInstance(type, TimeSpan.FromMilliseconds(200), new Tracing("CoreServer", "TaskProcessor"), ETaskEventType.NONE);
            TaskId task = new TaskId(Guid.NewGuid().ToString());
            Action<ETaskEventType> notify = e => type.GetMethod("NotifySubscribers", new[] { typeof(TaskId), typeof(ETaskEventType) }).Invoke(observer, new object[] { task, e });
            int deliveries = 0;
            var completed = new ManualResetEvent(false);
            var subscriber = new Subscriber();
            subscriber.OnEvent = e =>
            {
                // The task completes while the delayed delivery is under way.
                if (Interlocked.Increment(ref deliveries) == 2)
                    notify(ETaskEventType.TaskCompleted);
                if ((e & ETaskEventType.TaskCompleted) != 0)
                    completed.Set();
            };
            type.GetMethod("AddSubscription").Invoke(observer, new object[] { null, ETaskEventType.All, subscriber });

            notify(ETaskEventType.StateChanged);    // delivered at once
            notify(ETaskEventType.StateChanged);    // delivered by the timer

            Assert.True(completed.WaitOne(5000));
        }

        [Theory]
        [InlineData(200 * 60, EditActionBehaviour.EActiveTimeForAction.ActiveTime_Days)]    // more than a week
        [InlineData(48 * 60, EditActionBehaviour.EActiveTimeForAction.ActiveTime_Days)]     // whole days
        [InlineData(30 * 60, EditActionBehaviour.EActiveTimeForAction.ActiveTime_Hours)]    // a day or more, not whole days
        [InlineData(120, EditActionBehaviour.EActiveTimeForAction.ActiveTime_Hours)]        // whole hours
        [InlineData(90, EditActionBehaviour.EActiveTimeForAction.ActiveTime_Minutes)]
        public void ActiveTimeIsShownInTheLargestWholeUnit(int minutes, EditActionBehaviour.EActiveTimeForAction expected)
        {
            Assert.Equal(expected, EditActionBehaviour.GetActiveTimeCategory(TimeSpan.FromMinutes(minutes)));
        }
    }
}
