/*
 * Grants exclusive locks on values of T through a LockManager<T> and ends any lock that is not
 * refreshed within LockTimeout. Each granted LockId maps in LockExpiry to its value and a
 * deadline: Lock stores it, RefreshLock pushes the deadline forward, and Unlock removes it. A
 * one-shot timer armed by the first lock runs OnTimer. OnTimer unlocks each entry past its
 * deadline, raises LockExpired with the value, and re-arms while entries remain. SyncLock guards
 * LockExpiry and the timer field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    public class RemoteLockManager<T> : IDisposable
    {
        /// <summary>
        /// A period of -1 ms makes the timer fire only once per arming.
        /// </summary>
        private static readonly TimeSpan NoRepeat = new TimeSpan(0, 0, 0, 0, -1);
        private static Tracing Tracer { get; set; }
        private Timer LockExpiryTimer { get; set; }
        private TimeSpan LockTimeout { get; set; }
        private Dictionary<LockId, KeyValuePair<T, DateTime>> LockExpiry { get; set; }
        private object SyncLock { get { return LockExpiry; } }
        private LockManager<T> LockManager { get; set; }
        private string TypeName { get; set; }
        private bool IsDisposed { get; set; }

        public event Action<T> LockExpired;

        static RemoteLockManager()
        {
            Tracer = new Tracing("CoreCommon", "LockManager");
        }

        public RemoteLockManager(TimeSpan timeout)
            : this(timeout, new LockManager<T>())
        {
        }

        public RemoteLockManager(TimeSpan timeout, LockManager<T> lockManager)
        {
            LockManager = lockManager;
            LockExpiry = new Dictionary<LockId, KeyValuePair<T, DateTime>>();
            LockTimeout = timeout;
            // Builds a readable name for traces. Type.Name keeps the arity suffix, so List<int>
            // gives List`1<Int32> and Dictionary<string, int> gives Dictionary`2<String><Int32>.
            TypeName = typeof(T).Name;
            foreach (var generic in typeof(T).GetGenericArguments())
            {
                TypeName += "<" + generic.Name + ">";
            }
        }

        ~RemoteLockManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                lock (SyncLock)
                {
                    IsDisposed = true;
                    ClearTimer();
                }
            }
        }

        /// <summary>
        /// Returns a new key when no part of t is locked, otherwise null. The check and the grant
        /// happen under one SyncLock hold, so two calls on this manager cannot both pass the check.
        /// The nested Lock(key, t) re-enters the same monitor, which Monitor allows.
        /// </summary>
        public LockId Lock(T t)
        {
            LockId key = null;
            lock (SyncLock)
            {
                if (LockManager.IsAnyPartLocked(t))
                {
                    Tracer.Trace("RemoteLockManager.Lock: Some part of " + TypeName + " (" + t.ToString() + ") is already locked.");
                }
                else
                {
                    Tracer.Trace("RemoteLockManager.Lock: No part of " + TypeName + " (" + t.ToString() + ") is already locked.  Locking.");
                    key = new LockId();
                    Lock(key, t);
                }
            }
            return key;
        }

        public bool IsAnyPartLocked(T t)
        {
            return LockManager.IsAnyPartLocked(t);
        }

        public bool IsLocked(LockId key, T t)
        {
            return LockManager.IsEveryPartLocked(key, t);
        }

        /// <summary>
        /// Returns true only when key holds every part of t. Two other cases are logged as errors
        /// and return false: a wrong key while t is partly locked, and a t with no locked part.
        /// </summary>
        public bool Unlock(LockId key, T t)
        {
            var unlocked = false;
            lock (SyncLock)
            {
                if (LockManager.IsEveryPartLocked(key, t))
                {
                    Tracer.Trace(string.Format("RemoteLockManager.Unlock: Unlocking {0} ({1}) with key {2}.", TypeName, t.ToString(), key));
                    Unlock(key);
                    unlocked = true;
                }
                else if (IsAnyPartLocked(t))
                {
                    Tracer.Error(string.Format("RemoteLockManager.Unlock: Could not unlock {0} ({1}).  The key {2} is not correct.", TypeName, t.ToString(), key));
                }
                else
                {
                    Tracer.Error(string.Format("RemoteLockManager.Unlock: Could not unlock {0} ({1}).  No elements were locked.", TypeName, t.ToString()));
                }
            }
            return unlocked;
        }

        /// <summary>
        /// Returns false for a key not in LockExpiry, such as one already expired or unlocked.
        /// Otherwise the deadline restarts from now and the stored value is kept: with a 30 s
        /// timeout, a refresh at 10 s sets the deadline to 40 s.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            lock (SyncLock)
            {
                KeyValuePair<T, DateTime> oldValue;
                if (LockExpiry.TryGetValue(key, out oldValue))
                {
                    Tracer.Trace(string.Format("RemoteLockManager {0} refreshing: {1}.", TypeName, key));
                    var value = MakeEntry(oldValue.Key);
                    LockExpiry[key] = value;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// When this is called directly, LockManager.Lock runs outside SyncLock, while the public
        /// Lock calls it already holding SyncLock. Storing an existing key overwrites its entry.
        /// </summary>
        protected void Lock(LockId key, T t)
        {
            if (key == null)
            {
                Tracer.Error(string.Format("RemoteLockManager.Lock: Could not lock {0}.  Key was null.", TypeName));
                return;
            }

            Tracer.Trace(string.Format("RemoteLockManager.Lock: Locking {0} ({1}) with key {2}.", TypeName, t.ToString(), key));
            LockManager.Lock(key, t);
            KeyValuePair<T, DateTime> entry;
            lock (SyncLock)
            {
                entry = MakeEntry(t);
                LockExpiry[key] = entry;
            }
            // Arms the timer only if none is pending, so the first pass runs LockTimeout after the
            // first lock, not after this one.
            SetTimer();
        }

        protected void Unlock(LockId key)
        {
            if (key == null)
            {
                Tracer.Error(string.Format("RemoteLockManager.Unlock: Could not unlock {0}.  Key was null.", TypeName));
                return;
            }

            Tracer.Trace(string.Format("RemoteLockManager.Unlock: Unlocking {0} with key {1}.", TypeName, key));
            lock (SyncLock)
            {
                LockExpiry.Remove(key);
            }
            LockManager.Unlock(key);
        }

        private KeyValuePair<T, DateTime> MakeEntry(T t)
        {
            // Deadlines use local DateTime.Now, which OnTimer compares against DateTime.Now.
            var time = DateTime.Now + LockTimeout;
            var lockInfo = new KeyValuePair<T, DateTime>(t, time);
            return lockInfo;
        }

        private void SetTimer()
        {
            Tracer.Trace("RemoteLockManager.SetTimer: Setting lock keep alive timer for " + TypeName + ".");
            if (LockExpiryTimer == null)
            {
                LockExpiryTimer = new Timer(OnTimer);
                // Worked case with a 30 s timeout: lock A at 0 s arms the timer for 30 s. Lock B
                // at 10 s, with deadline 40 s, survives that pass and is unlocked at the next one
                // near 60 s, so an unrefreshed lock can last up to about twice the timeout.
                LockExpiryTimer.Change(LockTimeout, NoRepeat);
            }
        }

        private void OnTimer(object state)
        {
            try
            {
                IEnumerable<KeyValuePair<LockId, KeyValuePair<T, DateTime>>> expired;
                lock (SyncLock)
                {
                    var now = DateTime.Now;
                    // ToList collects the matches while the lock is held. The handlers below run
                    // outside it.
                    expired = LockExpiry.Where(kvp => now > kvp.Value.Value).ToList();
                }
                // The handler list is read once, so subscribers added during the pass are first
                // called from the next pass.
                var action = LockExpired;
                foreach (var group in expired)
                {
                    lock (SyncLock)
                    {
                        KeyValuePair<T, DateTime> current;
                        // A key whose deadline differs from the snapshot was refreshed in between
                        // and is skipped. Only that case is skipped.
                        if (LockExpiry.TryGetValue(group.Key, out current) && current.Value != group.Value.Value)
                        {
                            continue;
                        }
                        Tracer.Trace(string.Format("RemoteLockManager<{0}>.OnTimer: Lock expired for {1}", TypeName, group));
                        Unlock(group.Key);
                    }
                    if (action != null)
                    {
                        // The handler runs outside SyncLock with the expired value. If it throws,
                        // the rest of this pass is abandoned, and the finally block still re-arms.
                        action(group.Value.Key);
                    }
                }
                Tracer.Trace("RemoteLockManager.OnTimer: Finished keep alive for " + TypeName + ".");
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("RemoteLockManager.OnTimer: Thread abort exception during keep alive.");
            }
            catch (Exception exception)
            {
                Tracer.Error("RemoteLockManager.OnTimer: Unhandled exception during keep alive for " + TypeName + ": ", exception);
            }
            finally
            {
                // The timer is rescheduled only while locks remain and the manager is not
                // disposed. The next Lock restarts it.
                lock (SyncLock)
                {
                    ClearTimer();
                    if (!IsDisposed && LockExpiry.Count > 0)
                    {
                        SetTimer();
                    }
                }
            }
        }

        private void ClearTimer()
        {
            if (LockExpiryTimer != null)
            {
                LockExpiryTimer.Dispose();
                LockExpiryTimer = null;
            }
        }
    }
}
