/*
 * Task factory for the server's task processor, whose collaborators are plugged in as delegates: a
 * data store opener for workstation names, a getter for the default action behaviour and a
 * resolver for the task owner. The CreateTask overloads funnel into the internal five-argument
 * one. That overload fills in a missing behaviour and owner from the delegates before the base
 * factory builds the task. The setters must run before tasks are created; otherwise workstation
 * lists come back empty, tasks come back null, or owners are left unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.CoreServer.Communication;
using Obvilix.CoreServer;
using Obvilix.Core.Server;

namespace Obvilix.Server.TaskProcessor
{
    public class TaskFactoryBase : TaskFactory
    {
        /// <summary>
        /// Shared by every method here for errors, asserts and trace messages.
        /// </summary>
        private Tracing m_tracer = new Tracing("CoreServer", "TaskProcessor");

        private GetDataStoreAccessDelegate m_getDataStoreAccessDelegate;
        private GetActionBehaviourDelegate m_getActionBehaviourDelegate;
        private ImprovedGetCurrentUserDelegate m_improvedGetCurrentUserDelegate;

        public override TaskSchedule CreateTaskSchedule()
        {
            // New schedules start with the current time as NextRunTime, so GetNextRunTime reports
            // that they have a run time.
            return new WindowsSchedulerTaskSchedule(DateTime.Now);
        }

        /// <summary>
        /// Names each requested workstation from one bulk read of all workstation names. Ids
        /// missing from the store are traced and left out, so the result can be shorter than the
        /// input.
        /// </summary>
        public override TaskWorkstations CreateTaskWorkstations(System.Collections.Generic.IEnumerable<WorkstationId> workstations)
        {
            if (m_getDataStoreAccessDelegate == null)
            {
                m_tracer.Error("Error creating task worksktations, there is no datastore!  "
                    + "Returning empty workstation list.");
                return new TaskWorkstations(new List<WorkstationInfo>());
            }

            List<WorkstationInfo> list = new List<WorkstationInfo>();

            // The helper is disposed when the block ends, including when the lookup throws.
            using (DataStoreAccessHelper dataStore = m_getDataStoreAccessDelegate())
            {
                Dictionary<WorkstationId, string> results = dataStore.GetAllWksNames();

                string name;
                foreach (WorkstationId workstation in workstations)
                {
                    if (results.TryGetValue(workstation, out name))
                    {
                        list.Add(new WorkstationInfo(workstation, name));
                    }
                    else
                    {
                        m_tracer.Trace("Could not find name for workstation " + workstation);
                    }
                }
            }
            m_tracer.Trace(string.Format("Generated workstation list for {0} workstations.", list.Count));

            return new TaskWorkstations(list);
        }

        /// <summary>
        /// With no behaviour given, the five-argument overload asks the behaviour delegate for one.
        /// </summary>
        public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense)
        {
            return CreateTask(configuration, workstations, tense, null);
        }

        public override Task CreateTask(TaskActionParams configuration, TaskWorkstations workstations, ETaskTense tense, ActionBehaviour taskActionBehaviour)
        {
            // The owner is resolved before the behaviour check, so it is looked up even when no
            // task ends up being created.
            User taskOwner = GetTaskOwner(configuration.ActionId);
            return CreateTask(configuration, workstations, tense, taskActionBehaviour, taskOwner);
        }

        // Create task with owner.. does the task factory really know the task owner?  Fishy.. I insist 
        // you do not use this method.
        internal Task CreateTask(
          TaskActionParams configuration,
          TaskWorkstations workstations,
          ETaskTense tense,
          ActionBehaviour taskActionBehaviour,
          User taskOwner)
        {
            Task task = null;

            // A behaviour supplied by the caller takes precedence; the delegate is consulted only
            // when it is null.
            if (taskActionBehaviour == null)
            {
                m_tracer.Assert((null != m_getActionBehaviourDelegate), "null != m_getActionBehaviourDelegate 1");

                if (m_getActionBehaviourDelegate != null)
                    taskActionBehaviour = m_getActionBehaviourDelegate(configuration.ActionId, tense);
            }

            // If no behaviour can be found, the method returns null instead of a task, so callers
            // must handle null.
            if (taskActionBehaviour != null)
            {
                task = base.CreateTask(configuration, workstations, tense);

                m_tracer.Assert(
                  (null != taskOwner),
                  "CreateTask");

                // A null owner is asserted but tolerated; the task then keeps whatever owner the
                // base factory gave it.
                if (taskOwner != null)
                    task.Owner = taskOwner;
                task.Behaviour = taskActionBehaviour;
            }

            return task;
        }

        /// <summary>
        /// Prefers the delegate that receives the action id. Otherwise it falls back to
        /// m_getCurrentUserDelegate and wraps the returned name in a User, and it returns null when
        /// neither delegate is set.
        /// </summary>
        private User GetTaskOwner(ActionId action)
        {
            User taskOwner = null;
            if (m_improvedGetCurrentUserDelegate == null)
            {
                m_tracer.Assert((null != m_getCurrentUserDelegate), "m_getCurrentUserDelegate should not be null");

                if (m_getCurrentUserDelegate != null)
                {
                    string currentUser = m_getCurrentUserDelegate();
                    taskOwner = new User(currentUser);
                }
            }
            else
            {
                taskOwner = m_improvedGetCurrentUserDelegate(action);
            }
            return taskOwner;
        }

        /// <summary>
        /// Once set, this delegate takes precedence over m_getCurrentUserDelegate in GetTaskOwner.
        /// </summary>
        public void SetImprovedGetCurrentUser(ImprovedGetCurrentUserDelegate improvedGetCurrentUser)
        {
            m_improvedGetCurrentUserDelegate = improvedGetCurrentUser;
        }

        public void SetTaskActionBehaviourGetter(GetActionBehaviourDelegate getActionBehaviourDelegate)
        {
            m_getActionBehaviourDelegate = getActionBehaviourDelegate;
        }

        public void SetDataStoreAccessCreator(GetDataStoreAccessDelegate getDataStoreAccessDelegate)
        {
            m_getDataStoreAccessDelegate = getDataStoreAccessDelegate;
        }

        public delegate ActionBehaviour GetActionBehaviourDelegate(ActionId action, ETaskTense tense);
        public delegate DataStoreAccessHelper GetDataStoreAccessDelegate();
        public delegate User ImprovedGetCurrentUserDelegate(ActionId action);
    }
}
