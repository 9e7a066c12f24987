/*
 * Keeps a set of remote lock keys alive by calling RefreshLock on the given IRemoteLock service
 * for each monitored key, on a one-shot timer that re-arms itself. MonitorKey adds a key and
 * starts the timer if none is pending, and RemoveMonitor drops a key. Each tick copies the keys
 * under SyncLock and refreshes them outside it. Its finally block then disposes the timer and arms
 * a new one only while keys remain and the client is not disposed, so ticks never overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Common.Services
{
    public class RemoteLockClient : IDisposable
    {
        private Tracing Tracer { get; set; }
        private Timer KeepAliveTimer { get; set; }
        private TimeSpan KeepAliveFrequency { get; set; }
        private IRemoteLock Service { get; set; }
        private List<LockId> RemoteKeys { get; set; }
        private bool IsDisposed { get; set; }
        /// <summary>
        /// The key list doubles as the monitor object. It is assigned only in the constructor, so
        /// every lock statement uses the same instance.
        /// </summary>
        private object SyncLock { get { return RemoteKeys; } }

        public RemoteLockClient(TimeSpan frequency, IRemoteLock service)
        {
            Tracer = new Tracing("Core", "LockManager");
            RemoteKeys = new List<LockId>();
            KeepAliveFrequency = frequency;
            Service = service;
        }

        ~RemoteLockClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path does work. Setting IsDisposed under SyncLock means a tick
        /// already running sees it in its finally block and does not re-arm.
        /// </summary>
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

        public void MonitorKey(LockId key)
        {
            if (key == null)
            {
                Tracer.Trace("MonitorKey: Skipping null key");
                return;
            }
            lock (SyncLock)
            {
                // A key added twice is held twice and refreshed twice per tick.
                RemoteKeys.Add(key);
            }
            SetTimer();
        }

        public void RemoveMonitor(LockId key)
        {
            if (key == null)
            {
                Tracer.Trace("RemoveMonitor: Skipping null key");
                return;
            }
            lock (SyncLock)
            {
                // Removes every entry equal to key by ==, so duplicates all go. The timer keeps
                // running until a tick finds the list empty.
                RemoteKeys.RemoveAll(k => k == key);
            }
        }

        private void SetTimer()
        {
            Tracer.Trace("Setting timer for remote lock keep alive");
            if (KeepAliveTimer == null)
            {
                // A period of -1 ms makes the timer fire once after KeepAliveFrequency, and
                // OnTimer re-arms it.
                var doNotRepeat = TimeSpan.FromMilliseconds(-1);
                KeepAliveTimer = new Timer(OnTimer);
                KeepAliveTimer.Change(KeepAliveFrequency, doNotRepeat);
            }
        }

        private void OnTimer(object state)
        {
            try
            {
                IEnumerable<LockId> clone;
                lock (SyncLock)
                {
                    // Copying under the lock lets the service calls run without blocking
                    // MonitorKey or RemoveMonitor.
                    clone = RemoteKeys.ToArray();
                }
                foreach (var key in clone)
                {
                    // An exception here ends the pass, and the remaining keys wait for the next
                    // tick.
                    Service.RefreshLock(key);
                }
                Tracer.Trace(string.Format("Finished keep alive for {0} locks", clone.Count()));
            }
            catch (ThreadAbortException)
            {
                Tracer.Trace("Ignoring thread abort exception during remote lock client");
            }
            catch (Exception exception)
            {
                Tracer.Error("Unhandled exception in remote lock client", exception);
            }
            finally
            {
                lock (SyncLock)
                {
                    ClearTimer();
                    if (!IsDisposed && RemoteKeys.Count > 0)
                    {
                        SetTimer();
                    }
                }
            }
        }

        private void ClearTimer()
        {
            if (KeepAliveTimer != null)
            {
                KeepAliveTimer.Dispose();
                KeepAliveTimer = null;
            }
        }
    }
}
