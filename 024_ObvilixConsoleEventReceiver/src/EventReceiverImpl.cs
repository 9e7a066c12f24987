using System.ServiceModel;

namespace Obvilix.Console.EventReceiver
{
    /// <summary>
    /// The one service object the host serves every call with: each report goes through the
    /// EventReceiver to the strategy chosen by the "MessageHandlerStrategy" setting (queue or
    /// direct).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EventReceiverImpl : IEventReceiverContract
    {
        private EventReceiver m_eventReceiver;
        private IEventReceiverContract m_strategy;

        public EventReceiverImpl(EventReceiver eventReceiver, IEventReceiverContract strategy)
        {
            m_eventReceiver = eventReceiver;
            m_strategy = strategy;
        }

        public bool ReportLogEvents(string eventInfoXml)
        {
            return m_eventReceiver.Receive("log events", () => m_strategy.ReportLogEvents(eventInfoXml));
        }

        public bool ReportStatus(string statusInfoXml)
        {
            return m_eventReceiver.Receive("status", () => m_strategy.ReportStatus(statusInfoXml));
        }
    }
}
