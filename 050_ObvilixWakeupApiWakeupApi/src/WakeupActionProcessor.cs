using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core's wake-up action. The suite's files only ask it for the parameters of a wake-up
    /// task; the processor that sends the packets comes with the core action handler, which the
    /// loadin manager loads from the core loadin's DLL.
    /// </summary>
    public class WakeupActionProcessor
    {
        /// <summary>
        /// The parameters of a wake-up that waits up to maxWaitTime for the workstations, judging
        /// them up by a ping when waitForPing is set.
        /// </summary>
        public static TaskActionData GetActionParams(TimeSpan maxWaitTime, bool waitForPing)
        {
            return new WakeupActionParams(maxWaitTime, waitForPing);
        }
    }
}
