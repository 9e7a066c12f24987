/*
 * Wraps six base data-access calls (one status update, four status reads and one event log) in a
 * loop. The loop retries when a DataStoreException's ORIGINALDESCRIPTION contains "deadlock". The
 * two writes, UpdateStatus and LogProductEvent, sleep 500 ms between tries and rethrow after the
 * last deadlock. The four reads retry at once, and after the last deadlock they log an error and
 * return null. A DataStoreException that is not a deadlock is rethrown on the first try, and other
 * exception types pass through without being caught.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;

namespace Obvilix.Console.DataStore
{
    public class ConsoleDataStoreAccess_Transactions : ConsoleDataStoreAccess
    {
        /// <summary>
        /// Total number of attempts, including the first, so there are at most three retries.
        /// </summary>
        static readonly int MaxRetryForDeadlock=4;

        protected ConsoleDataStoreAccess_Transactions(bool notify) : base(notify)
        {
        }

        public override int UpdateStatus(WorkstationStatus workstationStatus)
        {
            int rows = 0;
            // For example, if the first three tries deadlock, about 1.5 s is spent sleeping. If
            // the fourth try deadlocks too, it is traced and thrown.
            for (int iTry = 1; iTry <= MaxRetryForDeadlock; ++iTry)
            {
                try
                {
                    rows = base.UpdateStatus( workstationStatus );
                    break;
                }
                catch (DataStoreException err)
                {
                    if (iTry < MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.UpdateStatus(): Deadlocked transaction occured. Exception: " + err.ORIGINALDESCRIPTION);
                        Thread.Sleep(500);
                        continue;
                    }
                    // Only traces; the throw below runs on the last try whether or not the error
                    // was a deadlock.
                    if (iTry == MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                     {
                         m_tracer.Trace("In CDSA_Transactions.UpdateStatus(): Repeated deadlocking. Exception:" + err.ORIGINALDESCRIPTION, err);
                     }
                    throw err;
                }
            }
            // This point is reached only after a successful break, because every failing path
            // throws.
            return rows;
        }

        public override StatusDataResult GetStatusData(List<WorkstationId> workstationGuids)
        {
            // Stays null if all attempts deadlock, so callers of the read methods must handle a
            // null result.
            StatusDataResult statusDataResult = null;
            for (int iTry = 1; iTry <= MaxRetryForDeadlock; ++iTry)
            {
                try
                {
                    statusDataResult = base.GetStatusData( workstationGuids );
                    break;
                }
                catch (DataStoreException err)
                {
                    if (iTry < MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusData(): Deadlocked transaction occured. Exception: " + err.ORIGINALDESCRIPTION);
                        // The read methods retry immediately, without the 500 ms pause used by the
                        // writes.
                        continue;
                    }
                    if (iTry == MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Error("In CDSA_Transactions.GetStatusData(): Repeated deadlocking. Exception:" + err.ORIGINALDESCRIPTION, err);
                        // After the last deadlock the error is logged and swallowed, and null is
                        // returned instead of an exception.
                        break;
                    }
                    throw err;
                }
            }
            return statusDataResult;
        }

        public override StatusDataResult GetStatusDataAll()
        {
            StatusDataResult statusDataResult = null;
            for (int iTry = 1; iTry <= MaxRetryForDeadlock; ++iTry)
            {
                try
                {
                    statusDataResult = base.GetStatusDataAll();
                    break;
                }
                catch (DataStoreException err)
                {
                    if (iTry < MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusDataAll(): Deadlocked transaction occured. Exception: " + err.ORIGINALDESCRIPTION);
                        continue;
                    }
                    if (iTry == MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Error("In CDSA_Transactions.GetStatusDataAll(): Repeated deadlocking. Exception:" + err.ORIGINALDESCRIPTION, err);
                        break;
                    }
                    throw err;
                }
            }
            return statusDataResult;
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            StatusDataResult statusDataResult = null;
            for (int iTry = 1; iTry <= MaxRetryForDeadlock; ++iTry)
            {
                try
                {
                    statusDataResult = base.GetStatusDataRecent();
                    break;
                }
                catch (DataStoreException err)
                {
                    if (iTry < MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusDataRecent(): Deadlocked transaction occured. Exception: " + err.ORIGINALDESCRIPTION);
                        continue;
                    }
                    if (iTry == MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Error("In CDSA_Transactions.GetStatusDataRecent(): Repeated deadlocking. Exception:" + err.ORIGINALDESCRIPTION, err);
                        break;
                    }
                    throw err;
                }
            }
            return statusDataResult;
        }

        public override StatusDataResult GetStatusDataRecent2(params StatusItemId[] prm)
        {
            StatusDataResult statusDataResult = null;
            for (int iTry = 1; iTry <= MaxRetryForDeadlock; ++iTry)
            {
                try
                {
                    statusDataResult = base.GetStatusDataRecent2(prm);
                    break;
                }
                catch (DataStoreException err)
                {
                    if (iTry < MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.GetStatusDataRecent2(): Deadlocked transaction occured. Exception: " + err.ORIGINALDESCRIPTION);
                        continue;
                    }
                    if (iTry == MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Error("In CDSA_Transactions.GetStatusDataRecent2(): Repeated deadlocking. Exception:" + err.ORIGINALDESCRIPTION, err);
                        break;
                    }
                    throw err;
                }
            }
            return statusDataResult;
        }

        public override int LogProductEvent(WorkstationId workstationId, ProductEvent productEvent)
        {
            int rows = 0;
            for (int iTry = 1; iTry <= MaxRetryForDeadlock; ++iTry)
            {
                try
                {
                    rows = base.LogProductEvent(workstationId, productEvent);
                    break;
                }
                catch (DataStoreException err)
                {
                    if (iTry < MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.LogProductEvent(): Deadlocked transaction occured. Exception: " + err.ORIGINALDESCRIPTION);
                        // Same pause-and-retry rule as UpdateStatus.
                        Thread.Sleep(500);
                        continue;
                    }
                    if (iTry == MaxRetryForDeadlock && IsDeadlockText(err.ORIGINALDESCRIPTION))
                    {
                        m_tracer.Trace("In CDSA_Transactions.LogProductEvent(): Repeated deadlocking. Exception:" + err.ORIGINALDESCRIPTION, err);
                    }
                    throw err;
                }
            }
            return rows;
        }
        /// <summary>
        /// Null or empty text counts as not a deadlock, so that exception is rethrown at once.
        /// </summary>
        private bool IsDeadlockText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // The match is case-sensitive: "deadlock" matches, but "Deadlock" alone does not.
            return text.Contains("deadlock");
        }
    }
}
