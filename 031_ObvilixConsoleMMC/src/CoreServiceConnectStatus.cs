/*
 * Presents connection progress and a nested loadin progress as one combined status. Work totals,
 * completed work and time left are summed from both parts, cancellation is true if either part is
 * cancelled, and the message joins both texts. AddWork and CompleteWork change only the outer
 * part, while Cancel reaches both.
 */
using System;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.LoadinCommon;

namespace Obvilix.Console.MMC
{
    public class CoreServiceConnectStatus : LoadinManagerStatus
    {
        public virtual LoadinManagerStatus LoadinStatus { get;protected set; }

        public override long TotalWork { get { return base.TotalWork + LoadinStatus.TotalWork; } protected set { base.TotalWork = value; } }

        public override long WorkCompleted { get { return base.WorkCompleted + LoadinStatus.WorkCompleted; } protected set { base.WorkCompleted = value; } }

        public override TimeSpan EstimatedTimeLeft { get { return base.EstimatedTimeLeft + LoadinStatus.EstimatedTimeLeft; } protected set { base.EstimatedTimeLeft = value; } }

        /// <summary>
        /// The nested message is appended after ": " only when it is non-empty, so clearing it
        /// leaves just the outer message.
        /// </summary>
        public override string Message { get { return String.IsNullOrEmpty(LoadinStatus.Message) ? base.Message : base.Message + ": " + LoadinStatus.Message; } set { base.Message = value; } }

        public override bool Cancelled { get { return base.Cancelled || LoadinStatus.Cancelled; } protected set { base.Cancelled = value; } }

        public CoreServiceConnectStatus()
        {
            LoadinStatus = new LoadinManagerStatus();
        }

        public override void Cancel()
        {
            base.Cancel();
            LoadinStatus.Cancel();
        }

        public override void AddWork(long amount)
        {
            base.TotalWork += amount;
        }

        public override void CompleteWork(long amount)
        {
            base.WorkCompleted += amount;

            // WorkCompleted and TotalWork here are the combined getters, so the nested loadin work
            // counts on both sides of the check.
            if (WorkCompleted > TotalWork) throw new Exception();

            var elapsed = DateTime.Now-Start;
            if (elapsed.TotalSeconds>0)
            {
                CompletionRate = WorkCompleted/elapsed.TotalSeconds;
                // For example, 500 units done in 10 seconds gives a rate of 50 per second, and a
                // WorkRemaining of 1000 then gives 20 seconds; the int cast drops any fraction of
                // a second.
                EstimatedTimeLeft = new TimeSpan(0,0,(int) (WorkRemaining/CompletionRate));
            }
        }
    }
}
