using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core's wake-up action: the parameters of a wake-up task, and the processor the core
    /// action handler gives for it, which sends the magic packet to each of the workstation's
    /// adapters the ways ConsoleConstants' defaults name and, where the task asks, waits for the
    /// workstation to answer a ping.
    /// </summary>
    public class WakeupActionProcessor : ActionProcessor2
    {
        private static readonly Tracing s_Tracer = new Tracing("CoreConsole", "CoreLoadin");

        public WakeupActionProcessor(INetworkCommunication netComm)
            : base(netComm)
        {
        }

        /// <summary>
        /// The parameters of a wake-up that waits up to maxWaitTime for the workstations, judging
        /// them up by a ping when waitForPing is set.
        /// </summary>
        public static TaskActionData GetActionParams(TimeSpan maxWaitTime, bool waitForPing)
        {
            return new WakeupActionParams(maxWaitTime, waitForPing);
        }

        public override ActionId ActionId
        {
            get { return CoreLoadinConstants.wakeupActionId; }
        }

        /// <summary>
        /// A workstation with no adapter whose address could be read (a malformed MAC address is
        /// skipped when its status is read) fails, as every send failing does.
        /// </summary>
        public override TaskActionLogEntry Execute(ActionThreadProcInfo threadInfo)
        {
            List<IpAdapter> adapters = threadInfo.ConnectionInfo.IpAdapters ?? new List<IpAdapter>();
            SWolConfig config = new SWolConfig();
            config.m_WolTechniquesToUse = ConsoleConstants.DefaultWolTechniquesToUse;
            config.m_WolPorts = ConsoleConstants.DefaultWolPorts;
            config.m_WolIps = ConsoleConstants.DefaultWolIPs;
            config.m_WolResends = ConsoleConstants.DefaultWolResends;

            s_Tracer.Trace(string.Format("Waking up {0} through {1} adapter(s)", threadInfo.WorkstationId, adapters.Count));
            WolActionFailureCode sent = WolHelper.WakeupWorkstation(adapters, config, s_Tracer);
            if (sent != WolActionFailureCode.no_failure)
            {
                return new TaskActionLogEntry((int)sent, ConsoleResourceMgr.GetString("tag_wol_FailedSendWOL"));
            }

            WakeupActionParams parameters = threadInfo.TaskActionParams as WakeupActionParams;
            if (parameters != null && parameters.WaitForPing && !AnswersPing(adapters, parameters.MaxWaitTime, threadInfo))
            {
                return new TaskActionLogEntry((int)WolActionFailureCode.failed, ConsoleResourceMgr.GetString("tag_clar_WakeupValidator_ActionNotConfirmed"));
            }
            return new TaskActionLogEntry((int)WolActionFailureCode.no_failure);
        }

        /// <summary>
        /// Pings the adapters' addresses (the SDK's ping) until one answers, the wait is over or
        /// the task is cancelled.
        /// </summary>
        private static bool AnswersPing(List<IpAdapter> adapters, TimeSpan maxWaitTime, ActionThreadProcInfo threadInfo)
        {
            DateTime end = DateTime.Now + maxWaitTime;
            Ping ping = new Ping();
            do
            {
                foreach (IpAdapter adapter in adapters)
                {
                    if (ping.PingHost(adapter.IPAddress.ToString()).eError == PingResp.PingError.success)
                    {
                        return true;
                    }
                }
                Thread.Sleep(1000);
            } while (DateTime.Now < end && !threadInfo.abortFlag);
            return false;
        }
    }
}
