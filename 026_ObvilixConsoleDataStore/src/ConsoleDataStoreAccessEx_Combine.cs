/*
 * Keeps outside subscribers to StatusInsertUpdate in a private delegate chain and attaches two
 * local handlers to the base class events only while that chain is non-empty. When the base raises
 * StatusInsertUpdate, one handler forwards the call to the chain. When the base raises
 * LogEventsInsert, the other handler calls GetLogEventsLastProductId. Adding and removing
 * subscribers both run under g_eventsLock.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Data.SqlClient;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Implements the IDataStoreAccess interface
    /// </summary>
    public class ConsoleDataStoreAccessEx_Combine : ConsoleDataStoreAccess_Transactions
    {
        /// <summary>
        /// Chain of outside subscribers; it is null when nobody is subscribed, and that is the
        /// signal to detach from the base events.
        /// </summary>
        private DataStoreAccessHelper.DBChanged m_StatusInsertUpdateSubscribers;
        private DataStoreAccessHelper.DBChanged m_localStatusInsertUpdateHandler;
        private DataStoreAccessHelper.DBChanged m_localLogEventsInsertUpdateHandler;

        /// <summary>
        /// Class C'tor
        /// </summary>
        protected ConsoleDataStoreAccessEx_Combine(bool bNotify) : base(bNotify)
        {
            m_localLogEventsInsertUpdateHandler = ((object sender, ChangeEventArgs arg) =>GetLogEventsLastProductId());
            m_localStatusInsertUpdateHandler    = ((object sender, ChangeEventArgs arg) =>
                {
                    // With no subscribers left, a base raise that is still in flight is dropped
                    // silently.
                    if (m_StatusInsertUpdateSubscribers!=null)
                    {
                        m_StatusInsertUpdateSubscribers(sender,arg);
                    }
                });
        }

        public override event DataStoreAccessHelper.DBChanged StatusInsertUpdate
        {
            add
            {
                lock (g_eventsLock)
                {
                    m_StatusInsertUpdateSubscribers += value;
                    // An invocation list of length one means this add brought in the first
                    // subscriber, so the local handlers are attached once and not again for later
                    // adds.
                    if (m_StatusInsertUpdateSubscribers.GetInvocationList().Length==1)
                    {
                        base.StatusInsertUpdate  += m_localStatusInsertUpdateHandler;
                        base.LogEventsInsert     += m_localLogEventsInsertUpdateHandler;
                    }
                }
            }
            remove
            {
                lock (g_eventsLock)
                {
                    m_StatusInsertUpdateSubscribers -= value;
                    // Removing the last delegate leaves the chain null, so the handlers are
                    // detached. Removing a delegate that is not in the chain leaves it unchanged.
                    if (m_StatusInsertUpdateSubscribers==null)
                    {
                        base.StatusInsertUpdate -= m_localStatusInsertUpdateHandler;
                        base.LogEventsInsert    -= m_localLogEventsInsertUpdateHandler;
                    }
                }
            }
        }
    }
}
