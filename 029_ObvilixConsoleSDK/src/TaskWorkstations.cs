/*
 * Tracks every workstation a task targets, keyed by WorkstationId, with each entry's state and
 * action result, plus an optional group id. Workstations enter as pending through the constructors
 * or addWorkstations. Their state then moves through UpdateStatus or the indexer, and the summary,
 * filter and all-succeeded or all-failed members read it back. Custom serialization writes a
 * version 24 record that includes the group id, and reads other records as version 23, which hold
 * only the dictionary. Only UpdateStatus locks the dictionary; the other members use it without a
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class TaskWorkstations : ISerializable
    {
        /// <summary>
        /// Key name of the format version entry; the version number itself is written in Serialize
        /// and switched on in the constructor.
        /// </summary>
        [NonSerialized]
        static private readonly string SerializationVersionID = "FCC_TASK_VERSION_ID";
        Dictionary<WorkstationId, WorkstationTaskStatus> m_workstations;
        /// <summary>
        /// Stays null unless a caller sets GroupId or a version 24 record supplies one.
        /// </summary>
        GroupId m_GroupId = null;

        protected TaskWorkstations(SerializationInfo info, StreamingContext context) 
        {
            string sTypeName = this.GetType().Name;
            // Keys have no prefix for this exact class and the "TaskWorkstations+" prefix for any
            // derived type, so a record must be read back by an object of the same kind that wrote
            // it.
            string prefix = ((sTypeName == "TaskWorkstations") ? "" : "TaskWorkstations+");
            m_GroupId = null;

            // here we examine to version number to handle backward and forward compatibility
            int iFormatVersion = 0;
            // A record with no version entry makes GetInt32 throw, and the catch then reads it as
            // version 23.
            try
            {
                iFormatVersion = info.GetInt32(prefix + TaskWorkstations.SerializationVersionID);

                // Version 24 adds the group id; every other number, older or newer, is read as 23.
                switch (iFormatVersion)
                {
                    case 24:
                        Deserialize24(prefix, info);
                        break;
                    default:
                        Deserialize23(prefix, info);
                        break;
                }
            }
            catch (Exception)
            {
                // no usable version data was found so we assume it to be version 23
                Deserialize23(prefix, info);
            }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            string sTypeName = this.GetType().Name;
            string prefix = ((sTypeName == "TaskWorkstations") ? "" : "TaskWorkstations+");

            Serialize(prefix, info);
        }

        /// <summary>
        /// Reads only the workstation dictionary; the type parameter is the key prefix.
        /// </summary>
        private void Deserialize23(string type, SerializationInfo info)
        {
            m_workstations = (Dictionary<WorkstationId, WorkstationTaskStatus>)
                info.GetValue(
                    type + "m_workstations",
                    typeof(Dictionary<WorkstationId, WorkstationTaskStatus>));
        }

        /// <summary>
        /// Reads the group id first, then the part shared with version 23.
        /// </summary>
        private void Deserialize24(string type, SerializationInfo info)
        {
            m_GroupId = (GroupId)
                info.GetValue(
                    type + "m_GroupId",
                    typeof(GroupId));

            Deserialize23(type, info);
        }

        /// <summary>
        /// Always writes version 24, so the deserializing constructor reads back everything written
        /// here.
        /// </summary>
        private void Serialize(string type, SerializationInfo info)
        {
            info.AddValue(type + TaskWorkstations.SerializationVersionID, 24);
            info.AddValue(type + "m_workstations", m_workstations);
            info.AddValue(type + "m_GroupId", m_GroupId);
        }

        private TaskWorkstations() { }

        /// <summary>
        /// A null sequence gives an empty task. A repeated Id keeps the last WorkstationInfo, and
        /// every entry starts pending with no action result.
        /// </summary>
        public TaskWorkstations(IEnumerable<WorkstationInfo> workstations)
        {
            m_workstations = new Dictionary<WorkstationId, WorkstationTaskStatus>();
            if (workstations != null)
            {
                foreach (WorkstationInfo wi in workstations)
                    m_workstations[wi.Id] = new WorkstationTaskStatus(wi, EWksState.pending);
            }
            m_GroupId = null;
        }

        /// <summary>
        /// Each status is copied through its own copy constructor, so state changes on the copy
        /// leave src unchanged; the group id reference is shared.
        /// </summary>
        public TaskWorkstations(TaskWorkstations src)
        {
            m_GroupId = src.m_GroupId;
            m_workstations = new Dictionary<WorkstationId, WorkstationTaskStatus>();
            foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> wt in src.m_workstations)
                m_workstations[wt.Key] = new WorkstationTaskStatus(wt.Value);
        }

        public GroupId GroupId
        {
            set { m_GroupId = value; }
            get { return m_GroupId; }
        }

        public int Count
        {
            get { return m_workstations.Count; }
        }

        /// <summary>
        /// True for an empty set; otherwise the loop stops at the first entry that is not in the
        /// succeeded state.
        /// </summary>
        public bool AllWorkstationsSucceeded
        {
            get 
            {
                bool bSucceeded = true;
                foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> wt in m_workstations)
                {
                    if (wt.Value.WksState != EWksState.succeeded)
                    {
                        bSucceeded = false;
                        break;
                    }
                }
                return bSucceeded;
            }
        }

        /// <summary>
        /// Anything that has not succeeded counts here, so pending, active, cannot-run and invalid
        /// entries all keep this true, and so does an empty set.
        /// </summary>
        public bool AllWorkstationsFailed
        {
            get
            {
                bool bFailed = true;
                foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> wt in m_workstations)
                {
                    if (wt.Value.WksState == EWksState.succeeded)
                    {
                        bFailed = false;
                        break;
                    }
                }
                return bFailed;
            }
        }

        /// <summary>
        /// Returns the dictionary's own struct enumerator; adding new workstations during the loop
        /// makes the enumerator throw.
        /// </summary>
        public Dictionary<WorkstationId, WorkstationTaskStatus>.Enumerator GetEnumerator()
        {
            return m_workstations.GetEnumerator();
        }

        /// <summary>
        /// Getting an absent id throws KeyNotFoundException. Setting adds or replaces the entry
        /// without taking the lock that UpdateStatus uses.
        /// </summary>
        public WorkstationTaskStatus this[WorkstationId wksId]
        {
            set { m_workstations[wksId] = value; }
            get { return m_workstations[wksId]; }
        }

        public bool ContainsWorkstation(WorkstationId wksId)
        {
            return m_workstations.ContainsKey(wksId);
        }
        
        /// <summary>
        /// The id must already be present or the lookup throws KeyNotFoundException; only the state
        /// changes, and the action result is kept.
        /// </summary>
        public void UpdateStatus(WorkstationId wksId, EWksState eNewStatus)
        {
            Monitor.Enter(m_workstations);
            try
            {
                m_workstations[wksId].WksState = eNewStatus;
            }
            finally
            {
                Monitor.Exit(m_workstations);
            }
        }

        /// <summary>
        /// Private helper that builds a new array on each call, in dictionary enumeration order.
        /// </summary>
        WorkstationTaskStatus[] GetWorkstationsByStatus(EWksState status)
        {
            List<WorkstationTaskStatus> wksList = new List<WorkstationTaskStatus>();
            foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> wt in m_workstations)
            {
                if (wt.Value.WksState == status)
                    wksList.Add(wt.Value);
            }
            return wksList.ToArray();
        }

        /// <summary>
        /// Recounts from scratch on each call and overwrites all six ref arguments, whatever they
        /// held. Entries in the invalid state raise only the total: with states pending, succeeded
        /// and invalid, the results are 3, 1, 0, 1, 0, 0.
        /// </summary>
        public void GetSummary(ref int totalWks, ref int pendingWks, ref int activeWks, ref int succeededWks, ref int failedWks, ref int cannotRun)
        {
            int iTotal = 0;
            int iPending = 0;
            int iActive = 0;
            int iSucceeded = 0;
            int iFailed = 0;
            int iCanRun = 0;
            foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> wt in m_workstations)
            {
                iTotal++;
                switch(wt.Value.WksState)
                {
                    case EWksState.pending:
                        iPending++;
                        break;
                    case EWksState.active:
                        iActive++;
                        break;
                    case EWksState.succeeded:
                        iSucceeded++;
                        break;
                    case EWksState.failed:
                        iFailed++;
                        break;
                    case EWksState.cannotRun:
                        iCanRun++;
                        break;
                }
            }

            totalWks = iTotal;
            pendingWks = iPending;
            activeWks = iActive;
            succeededWks = iSucceeded;
            failedWks = iFailed;
            cannotRun = iCanRun;
        }
        /// <summary>
        /// Builds a new array on each call, but the items are the live status objects, so changing
        /// one changes this task.
        /// </summary>
        public WorkstationTaskStatus[] All
        {
            get
            {
                List<WorkstationTaskStatus> wksList = new List<WorkstationTaskStatus>();

                foreach (KeyValuePair<WorkstationId, WorkstationTaskStatus> wt in m_workstations)
                {
                    wksList.Add(wt.Value);
                }
                return wksList.ToArray();
            }
        }

        public WorkstationTaskStatus[] Pending
        {
            get
            {
                return GetWorkstationsByStatus(EWksState.pending);
            }
        }

        public WorkstationTaskStatus[] Active
        {
            get
            {
                return GetWorkstationsByStatus(EWksState.active);
            }
        }

        public WorkstationTaskStatus[] Succeeded
        {
            get
            {
                return GetWorkstationsByStatus(EWksState.succeeded);
            }
        }

        public WorkstationTaskStatus[] Failed
        {
            get
            {
                return GetWorkstationsByStatus(EWksState.failed);
            }
        }

        public WorkstationTaskStatus[] CannotRun
        {
            get
            {
                return GetWorkstationsByStatus(EWksState.cannotRun);
            }
        }

        /// <summary>
        /// Returns a snapshot list of the ids; later additions or removals are not reflected in it.
        /// </summary>
        public List<WorkstationId> WorkstationIds
        {
            get 
            {
                List<WorkstationId> wksList = new List<WorkstationId>();
                Dictionary<WorkstationId, WorkstationTaskStatus>.KeyCollection keys = m_workstations.Keys;

                foreach (WorkstationId id in keys)
                    wksList.Add(id);
                return wksList;
            }
        }

        /// <summary>
        /// An id already present is replaced by a fresh pending entry, losing its previous state
        /// and action result. A null list does nothing.
        /// </summary>
        public void addWorkstations(List<WorkstationInfo> wksInfoList)
        {
            if (wksInfoList != null)
            {
                foreach (WorkstationInfo wi in wksInfoList)
                    m_workstations[wi.Id] = new WorkstationTaskStatus(wi, EWksState.pending);
            }
        }

        /// <summary>
        /// Null ids and ids not in the task are skipped, and a null list does nothing.
        /// </summary>
        public void removeWorkstations(List<WorkstationId> workstations)
        {
            if (workstations != null)
            {
                foreach (WorkstationId wksId in workstations)
                {
                    if (wksId != null && m_workstations.ContainsKey(wksId))
                    {
                        m_workstations.Remove(wksId);
                    }
                }
            }
        }
    }
}
