/*
 * Keeps a table of claims on values of type T, each claim stored under a new LockId, and refuses a
 * claim that the collision strategy says overlaps one already held. Lock tests the candidate
 * against every held value and stores it under the same monitor, so the test and the insert happen
 * together. Unlock removes a key only when the subset strategy says the given value lies within
 * what that key holds. Both strategies default to Equals, and the static List helpers let a
 * manager of lists lock sets of elements instead. The dictionary itself serves as the monitor for
 * every read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Obvilix.Console.Common;
using System.Threading;

namespace Obvilix.Common.Services
{
    public class LockManager<T>
    {
		static LockManager()
		{
			Tracer = new Tracing("CoreCommon", "LockManager");
		}

        public LockManager()
        {
            LockMap = new Dictionary<LockId, T>();
            // Each generic argument adds one bracketed part: List<string> yields "List`1<String>",
            // and Dictionary<int,string> yields "Dictionary`2<Int32><String>".
            TypeName = typeof(T).Name;
            foreach (Type genericType in typeof(T).GetGenericArguments())
            {
                TypeName += "<" + genericType.Name + ">";
            }
            // With these defaults, two values clash only when they are equal, and Unlock needs the
            // exact value that was locked.
            CollisionDetector = DefaultEqualityDetector;
            SubsetDetector = DefaultEqualityDetector;
        }

        /// <summary>
        /// Both strategies are called with the candidate first and the held value second.
        /// </summary>
        public LockManager(CollisionDetectorStrategy collisionDetector, CollisionDetectorStrategy subsetDetector)
            : this()
        {
            CollisionDetector = collisionDetector;
            SubsetDetector = subsetDetector;
        }

		protected static Tracing Tracer { get; set; }
		/// <summary>
		/// SyncLock hands out the map itself, so derived code that locks SyncLock shares the one
		/// monitor.
		/// </summary>
		protected object SyncLock { get { return LockMap; } }
		
		private Dictionary<LockId, T> LockMap { get; set; }

        protected string TypeName { get; set; }

        protected CollisionDetectorStrategy CollisionDetector { get; set; }

        protected CollisionDetectorStrategy SubsetDetector { get; set; }

        public delegate bool CollisionDetectorStrategy(T first, T second);

        public LockId Lock(T t)
        {
            // The key stays null when the claim is refused, so callers see null instead of an
            // exception.
            LockId key = null;
            // The overlap test and the store share one lock, so two callers cannot both pass
            // IsAnyPartLocked and then store overlapping values; the nested lock inside
            // IsAnyPartLocked is reentrant and does not block.
            lock (SyncLock)
            {
                if (IsAnyPartLocked(t))
                {
                    Tracer.Trace("LockManager.Lock: A subset of " + TypeName + " is already locked.  Not locking.");
                }
                else
                {
                    Tracer.Trace("LockManager.Lock: Locking " + TypeName + ".");
                    key = new LockId();
                    Lock(key, t);
                }
            }
            return key;
        }

        public bool IsEveryPartLocked(LockId key, T t)
        {
            if (key == null)
            {
                Tracer.Error("LockManager.IsEveryPartLocked: Key was null.");
                return false;
            }
            T lockedT;

            bool result;
            lock (SyncLock)
            {
                // Only the lookup is under the lock; SubsetDetector runs on the value read out.
                result = LockMap.TryGetValue(key, out lockedT);
            }
            if (!result)
            {
                Tracer.Trace("LockManager.IsEveryPartLocked: Did not find key " + key.ToString() + ".");
            }
            // With the list subset strategy, unlocking [a] against a held [a, b] passes, while [c]
            // does not.
            return result && SubsetDetector(t, lockedT);
        }

        public bool IsAnyPartLocked(T t)
        {
            bool result = false;

            lock (SyncLock)
            {
                foreach (T lockedT in LockMap.Values)
                {
                    if (CollisionDetector(t, lockedT))
                    {
                        Tracer.Trace("LockManager.IsAnyPartLocked: Found collision for " + TypeName + ".");
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public bool Unlock(LockId key, T t)
        {
            bool result = false;
            lock (SyncLock)
            {
                // Only a key that holds a superset is removed. Otherwise the second test just
                // picks the log level: a held value with the wrong key is an error, an unheld
                // value is a trace. Both of these return false.
                if (IsEveryPartLocked(key, t))
                {
                    Tracer.Trace("LockManager.Unlock: Every part of " + TypeName + " was locked for key " + key.ToString() + ".  Unlocking.");
                    Unlock(key);
                    result = true;
                }
                else if (IsAnyPartLocked(t))
                {
                    Tracer.Error(string.Format("LockManager.Unlock: The key {0} for {1} ({2}) is not correct.", key, TypeName, t.ToString()));
                }
                else
                {
                    Tracer.Trace("LockManager.Unlock: " + TypeName + " (" + t.ToString() + ") is not locked.");
                }
            }
            return result;
        }

        /// <summary>
        /// This overload stores or replaces under key without locking itself; the public Lock calls
        /// it from inside the lock.
        /// </summary>
        internal virtual void Lock(LockId key, T t)
        {
            if (key != null)
            {
                LockMap[key] = t;
            }
            else
            {
                Tracer.Error("Lock: Key was null.");
            }
        }

        internal virtual void Unlock(LockId key)
        {
            if (key != null)
            {
                LockMap.Remove(key);
            }
            else
            {
                Tracer.Error("Unlock: Key was null.");
            }
        }

        private static bool DefaultEqualityDetector(T first, T second)
        {
            return first.Equals(second);
        }

        /// <summary>
        /// Checks multiset equality: each item of first removes one match from a copy of second, so
        /// duplicates count. For example, [a, a] against [a, b] fails at the second a, and [a]
        /// against [a, a] fails on the leftover item.
        /// </summary>
        public static bool ListEqualityDetectorStrategy<T2>(List<T2> first, List<T2> second)
        {
            List<T2> copyOfSecond = new List<T2>(second);
            foreach (T2 item in first)
            {
                if (!copyOfSecond.Remove(item))
                {
                    Tracer.Trace("LockManager.ListEqualityDetectorStrategy: An item in first did not exist in second.");
                    return false;
                }
            }
            if (copyOfSecond.Count != 0)
            {
                Tracer.Trace("LockManager.ListEqualityDetectorStrategy: An item in second did not exist in first.");
                return false;
            }
            Tracer.Trace("LockManager.ListEqualityDetectorStrategy: First and second are equal.");
            return true;
        }

        /// <summary>
        /// Uses the same removal as the equality check but skips the leftover test, so [a] is a
        /// subset of [a, b] while [a, a] is not.
        /// </summary>
        public static bool ListSubsetDetectorStrategy<T2>(List<T2> first, List<T2> second)
        {
            List<T2> copyOfSecond = new List<T2>(second);
            foreach (T2 item in first)
            {
                if (!copyOfSecond.Remove(item))
                {
                    Tracer.Trace("LockManager.ListSubsetDetectorStrategy: An item in first did not exist in second.");
                    return false;
                }
            }
            Tracer.Trace("LockManager.ListSubsetDetectorStrategy: First is a subset of second.");
            return true;
        }

        /// <summary>
        /// Returns true when any item of first appears in second; an empty first never collides, so
        /// an empty list can always be locked.
        /// </summary>
        public static bool ListCollisionDetectorStrategy<T2>(List<T2> first, List<T2> second)
        {
            bool result = false;
            foreach (T2 item in first)
            {
                if (second.Contains(item))
                {
                    result = true;
                    break;
                }
            }
            if (result)
            {
                Tracer.Trace("LockManager.ListCollisionDetectorStrategy: First and second overlap.");
            }
            else
            {
                Tracer.Trace("LockManager.ListCollisionDetectorStrategy: First and second are mutually exclusive.");
            }
            return result;
        }
    }
}
