using System;
using System.Collections.Generic;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.EventReceiver
{
    /// <summary>
    /// The "direct" message handling strategy: a report is parsed and written to the database at
    /// once, through a data store taken from the pool, instead of waiting in the message queue.
    /// A report that cannot be parsed is refused; a write failure reaches the EventReceiver, which
    /// refuses the report too.
    /// </summary>
    public class EventReceiverDirectToDb : IEventReceiverContract
    {
        private Tracing m_tracer = new Tracing("CoreConsole", "EventReceiverDirectToDb");
        private WorkstationMessageParser m_parser = new WorkstationMessageParser();
        private DataStorePool m_pool;

        /// <summary>
        /// The quit event belongs to the host, which signals it when the receiver stops.
        /// </summary>
        public EventReceiverDirectToDb(AutoResetEvent quitEvent, DataStorePool pool)
        {
            QuitEvent = quitEvent;
            m_pool = pool;
        }

        public AutoResetEvent QuitEvent { get; private set; }

        public bool ReportLogEvents(string eventInfoXml)
        {
            return Write(() => m_parser.ParseLogEvents(eventInfoXml));
        }

        public bool ReportStatus(string statusInfoXml)
        {
            return Write(() => m_parser.ParseStatusMessages(statusInfoXml));
        }

        /// <summary>
        /// The parser leaves a null in the list for each entry it could not read; those are
        /// dropped.
        /// </summary>
        private bool Write(Func<List<WorkstationMessage>> parse)
        {
            List<WorkstationMessage> messages;
            try
            {
                messages = parse().FindAll(m => m != null);
            }
            catch (Exception ex)
            {
                m_tracer.Warning("EventReceiverDirectToDb: dropped a report that could not be parsed.", ex);
                return false;
            }

            DataStoreAccessHelper dataStore = m_pool.WaitOne();
            if (dataStore == null)
            {
                return false;
            }
            try
            {
                foreach (WorkstationMessage message in messages)
                {
                    if (message.Status != null)
                    {
                        dataStore.UpdateStatus(message.Status);
                    }
                    else if (message.LogEvent != null)
                    {
                        dataStore.LogProductEvent(message.WorkstationId, message.LogEvent);
                    }
                }
            }
            finally
            {
                m_pool.Release(dataStore);
            }
            return true;
        }
    }
}
