using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.EventReceiver
{
    /// <summary>
    /// What the service does for every report whatever the message handling strategy: it traces the
    /// report and keeps a failure of the strategy from reaching the workstation as a SOAP fault. The
    /// workstation gets false instead and sends the report again later.
    /// </summary>
    public class EventReceiver
    {
        private Tracing m_tracer = new Tracing("CoreConsole", "EventReceiver");

        public bool Receive(string reportKind, Func<bool> handleReport)
        {
            m_tracer.Trace("EventReceiver: received " + reportKind + " report.");
            try
            {
                return handleReport();
            }
            catch (Exception ex)
            {
                m_tracer.Error("EventReceiver: could not take a " + reportKind + " report.", ex);
                return false;
            }
        }
    }
}
