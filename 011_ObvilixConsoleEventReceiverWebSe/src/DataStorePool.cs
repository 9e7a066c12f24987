/*
 * Keeps a fixed set of data store access helpers and lends each one to a single thread at a time.
 * A semaphore counts the free helpers, and a dictionary guarded by a lock maps each helper to the
 * managed thread id holding it, or to -1 when it is free. Callers take a helper with either
 * WaitOne overload, check for null, and give it back with Release from the same thread, because
 * Release checks the recorded owner before freeing the slot and the semaphore count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.EventReceiverWebService
{
    public class DataStorePool
    {
        #region Member Variables
        private Tracing _tracer = new Tracing("CoreConsole", "SoapReceiver");
        private int _poolSize;
        private Semaphore _semaphore;
        private object _lock = new object();
        /// <summary>
        /// A value of -1 marks a free helper; any other value is the ManagedThreadId of the thread
        /// that took it.
        /// </summary>
        private Dictionary<DataStoreAccessHelper, int> _dataStores = new Dictionary<DataStoreAccessHelper, int>();
        #endregion

        #region Constructor and Destructor
        public DataStorePool(int poolSize)
        {
            _poolSize = poolSize;
            // Initial and maximum counts both equal the pool size, so every helper starts free and
            // the count cannot rise above the pool size.
            _semaphore = new Semaphore(_poolSize, _poolSize);

            for (int i = 0; i < _poolSize; i++)
            {
                _dataStores.Add(ConsoleDataStoreAccess.CreateServerDataStoreAccess(false), -1);
            }

            _tracer.Trace("DataStorePool: Created pool of size: " + _poolSize.ToString());
        } 
        #endregion

        #region Public Methods
        public DataStoreAccessHelper WaitOne()
        {
            _tracer.Trace("DataStorePool: WaitOne entered for thread: " + Thread.CurrentThread.ManagedThreadId.ToString());
            DataStoreAccessHelper dataStore = null;
            try
            {
                // Blocks with no limit until a count is free; holding a count means an entry
                // marked -1 is expected when the lock is taken.
                if (_semaphore.WaitOne())
                {
                    try
                    {
                        lock (_lock)
                        {
                            // First throws InvalidOperationException if no entry is -1; the catch
                            // below traces it and the method returns null.
                            dataStore = ( _dataStores.First(delegate( KeyValuePair<DataStoreAccessHelper, int> kvp ) { return kvp.Value.Equals( -1 ); } ) ).Key;
                            _dataStores[dataStore] = Thread.CurrentThread.ManagedThreadId;
                        }
                    }
                    catch
                    {
                        _tracer.Error("DataStorePool: Semaphore available for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " but no DataStoreAccessHelper available in pool.");
                    }
                }
            }
            catch
            {
                // Failures are only traced, never rethrown, so null is the sole sign that no
                // helper was obtained.
                _tracer.Error("DataStorePool: Unexpected exception for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " while waiting for DataStorePool.");
            }
            _tracer.Trace("DataStorePool: WaitOne for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " returning dataStore hash: " + (dataStore == null ? "null" : dataStore.GetHashCode().ToString()));
            return dataStore;
        }
        public DataStoreAccessHelper WaitOne(TimeSpan timeout)
        {
            _tracer.Trace("DataStorePool: WaitOne entered for thread: " + Thread.CurrentThread.ManagedThreadId.ToString());
            DataStoreAccessHelper dataStore = null;
            try
            {
                // Returns false once the timeout passes, leaving dataStore null; with a pool of 2
                // and both helpers held, a third call waits for the timeout and then gets null.
                if (_semaphore.WaitOne(timeout))
                {
                    try
                    {
                        lock (_lock)
                        {
                            dataStore = (_dataStores.First(delegate(KeyValuePair<DataStoreAccessHelper, int> kvp) { return kvp.Value.Equals(-1); })).Key;
                            _dataStores[dataStore] = Thread.CurrentThread.ManagedThreadId;
                        }
                    }
                    catch
                    {
                        _tracer.Error("DataStorePool: Semaphore available for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " but no DataStoreAccessHelper available in pool.");
                    }
                }
            }
            catch
            {
                _tracer.Error("DataStorePool: Unexpected exception for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " while waiting for DataStorePool.");
            }
            _tracer.Trace("DataStorePool: WaitOne for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " returning dataStore hash: " + (dataStore == null ? "null" : dataStore.GetHashCode().ToString()));
            return dataStore;
        }
        /// <summary>
        /// Returns the count before release as reported by Semaphore.Release, -1 when the helper is
        /// unknown or held by another thread, or the pool size if releasing throws.
        /// </summary>
        public int Release(DataStoreAccessHelper dataStore)
        {
            // A null argument throws here, before the lock is taken.
            _tracer.Trace("DataStorePool: Release entered for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " and dataStore hash: " + dataStore.GetHashCode().ToString());
            Int32 iReturn = -1;
            lock (_lock)
            {
                // Only the thread recorded by WaitOne may return a helper; a second Release of the
                // same helper finds -1 and is rejected, so the semaphore is not released twice.
                if (_dataStores.ContainsKey(dataStore) && _dataStores[dataStore] == Thread.CurrentThread.ManagedThreadId)
                {
                    _tracer.Trace("DataStorePool: Found key in use for dataStore hash: " + dataStore.GetHashCode().ToString());
                    try
                    {
                        _tracer.Trace("DataStorePool: About to release semaphore for thread: " + Thread.CurrentThread.ManagedThreadId.ToString() + " and dataStore hash: " + dataStore.GetHashCode().ToString());
                        // With a pool of 3 and one helper held, the count is 2, so 2 is returned.
                        iReturn = _semaphore.Release();
                        // The slot is marked free only after the semaphore release succeeds; if it
                        // throws, the entry keeps its owner id.
                        _dataStores[dataStore] = -1;
                    }
                    catch
                    {
                        iReturn = _poolSize;
                        _tracer.Warning("DataStorePool: Unexpected exception releasing semaphore for thread: " + Thread.CurrentThread.ManagedThreadId.ToString());
                    }
                }
                else
                {
                    _tracer.Warning("DataStorePool: DataStoreAccessHelper not in pool, not in use, or not owned by thread: " + Thread.CurrentThread.ManagedThreadId.ToString());
                }
            }
            return iReturn;
        }
        #endregion

    }
}
