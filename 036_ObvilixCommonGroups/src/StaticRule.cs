/*
 * Provides a rule that matches a fixed set of workstation ids, but only for workstations on which
 * the core product clause also holds. The id set is the serialized state. Every read and write
 * locks on the set itself, and Workstations returns a copy so callers can enumerate it outside the
 * lock. The core product clause is left out of serialization and built lazily on first use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Timers;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Represents Static list of workstations
    /// </summary>
    [Serializable]
    [DataContract]
    public class StaticRule : RuleBase
    {
        // Hide the existence of the core product clause
        [NonSerialized]
        private Clause m_HasCoreInstalled;
        /// <summary>
        /// Created on first access, with the same StatusFlags status item the factory uses for the
        /// core product. Because the field is NonSerialized, a deserialized rule builds it again
        /// here.
        /// </summary>
        private Clause HasCoreInstalled
        {
            get
            {
                if (m_HasCoreInstalled == null)
                {
                    StatusItemId StatusItem = new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, "StatusFlags", true);
                    m_HasCoreInstalled = new ProductClause(StatusItem, EClauseOperations.Equals);
                }
                return m_HasCoreInstalled;
            }
        }

        private HashSet<WorkstationId> m_staticWorkstations;

        /// <summary>
        /// This private property is the DataMember, so data-contract serialization stores the
        /// workstation set through it.
        /// </summary>
        [DataMember]
        private HashSet<WorkstationId> StaticWorkstations
        {
            get { return m_staticWorkstations; }
            set { m_staticWorkstations = value; }
        }

        /// <summary>
        /// Locks on the set instance itself. Replacing StaticWorkstations through its setter
        /// changes which object later callers lock on.
        /// </summary>
        private object WorkstationsListSync
        {
            get { return StaticWorkstations; }
        }

        internal StaticRule()
            : base()
        {
            m_HasCoreInstalled = null;
            StaticWorkstations = new HashSet<WorkstationId>();
        }

        public Boolean Contains(WorkstationId workstation)
        {
            lock (WorkstationsListSync)
            {
                return StaticWorkstations.Contains(workstation);
            }
        }

        public Int32 WorkstationCount
        {
            get
            {
                return StaticWorkstations.Count;
            }
        }

        /// <summary>
        /// Returns a snapshot copy made under the lock. Later adds and removes do not show up in
        /// it.
        /// </summary>
        public IEnumerable<WorkstationId> Workstations
        {
            get
            {
                lock (WorkstationsListSync)
                {
                    return new HashSet<WorkstationId>(StaticWorkstations);
                }
            }
        }

        public void AddWorkstation(WorkstationId workstation)
        {
            lock (WorkstationsListSync)
            {
                StaticWorkstations.Add(workstation);
            }
        }

        /// <summary>
        /// Adds the whole sequence under one lock. Duplicates are ignored by the HashSet.
        /// </summary>
        public void AddWorkstations(IEnumerable<WorkstationId> workstations)
        {
            lock (WorkstationsListSync)
            {
                foreach (WorkstationId workstation in workstations)
                {
                    StaticWorkstations.Add(workstation);
                }
            }
        }

        /// <summary>
        /// Returns false when the id was not in the set.
        /// </summary>
        public Boolean RemoveWorkstation(WorkstationId workstation)
        {
            bool retValue = false;
            lock (WorkstationsListSync)
            {
                retValue = StaticWorkstations.Remove(workstation);
            }
            return retValue;
        }

        /// <summary>
        /// Keeps removing every id even after one is missing, and returns true only if each id was
        /// present. For example, with the set {A, B}, removing {A, C} drops A and returns false. An
        /// empty sequence returns true.
        /// </summary>
        public Boolean RemoveWorkstations(IEnumerable<WorkstationId> workstations)
        {
            bool retValue = true;
            lock (WorkstationsListSync)
            {
                foreach (WorkstationId workstation in workstations)
                {
                    retValue = StaticWorkstations.Remove(workstation) ? retValue : false;
                }
            }
            return retValue;
        }

        /// <summary>
        /// The Where is lazy. Each enumeration of the result tests the statuses again against the
        /// set as it is at that moment.
        /// </summary>
        public override IEnumerable<Obvilix.Console.SDK.WorkstationStatus> Evaluate(IEnumerable<Obvilix.Console.SDK.WorkstationStatus> workstationStatus)
        {
            IEnumerable<Obvilix.Console.SDK.WorkstationStatus> returnValue = System.Linq.Enumerable.Where(workstationStatus, status =>
            {
                return Evaluate(status);
            });
            return returnValue;
        }

        /// <summary>
        /// Only membership is checked under the lock. The core product check runs afterwards, with
        /// no lock held.
        /// </summary>
        public override bool Evaluate(Obvilix.Console.SDK.WorkstationStatus status)
        {
            bool listed;
            lock (WorkstationsListSync)
            {
                listed = StaticWorkstations.Contains(status.WorkstationId);
            }
            return listed && HasCoreInstalled.Evaluate(status);
        }
    }
}
