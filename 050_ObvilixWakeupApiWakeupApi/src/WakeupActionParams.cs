using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The parameters of a wake-up task: how long to wait for the workstations to come up, and
    /// whether coming up is judged by their answering a ping. Kept as named values, the form the
    /// server stores task parameters in.
    /// </summary>
    [Serializable]
    public class WakeupActionParams : TaskActionData
    {
        public const string MaxWaitTimeKey = "MaxWaitTime";
        public const string WaitForPingKey = "WaitForPing";

        public WakeupActionParams(TimeSpan maxWaitTime, bool waitForPing)
            : base(CoreLoadinConstants.wakeupActionId)
        {
            Set(MaxWaitTimeKey, maxWaitTime);
            Set(WaitForPingKey, waitForPing);
        }

        public WakeupActionParams(WakeupActionParams src)
            : base(src)
        {
        }

        public TimeSpan MaxWaitTime
        {
            get { return Get<TimeSpan>(MaxWaitTimeKey); }
        }

        public bool WaitForPing
        {
            get { return Get<bool>(WaitForPingKey); }
        }

        public override TaskActionParams Clone()
        {
            return new WakeupActionParams(this);
        }
    }
}
