/*
 * Records one workstation's part in a task: a private copy of its WorkstationInfo, its EWksState,
 * and a TaskActionResult that stays null until one is assigned.
 */
using System;
using System.Security.Permissions;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    [Serializable]
    public class WorkstationTaskStatus
    {
        static private Tracing m_tracer = new Tracing("CoreConsole", "CoreLoadin");

        WorkstationInfo m_wksInfo;
        EWksState m_wksState;
        TaskActionResult m_actionResult;

        public WorkstationTaskStatus(
            WorkstationInfo wksInfo,
            EWksState state)
        {
            m_wksInfo = new WorkstationInfo(wksInfo);
            m_wksState = state;
            m_actionResult = null;
        }

        /// <summary>
        /// The workstation info is rebuilt and a non-null action result is cloned, so the copy's
        /// state and result can be replaced without touching src.
        /// </summary>
        public WorkstationTaskStatus(WorkstationTaskStatus src)
        {
            m_wksInfo = new WorkstationInfo(src.m_wksInfo);
            m_wksState = src.m_wksState; 
            if (src.m_actionResult != null)
            {
                m_actionResult = src.m_actionResult.Clone();
            }
            else
            {
                m_actionResult = null;
            }
        }

        /// <summary>
        /// Setting the state leaves ActionResult as it is; Reset clears both.
        /// </summary>
        public EWksState WksState
        {
            set
            {
                m_wksState = value;
            }

            get
            {
                return m_wksState;
            }
        }

        public string WorkstationDisplayName
        {
            get
            {
                return m_wksInfo.DisplayName;
            }
        }

        public WorkstationId WorkstationId
        {
            get
            {
                return m_wksInfo.Id;
            }
        }

        /// <summary>
        /// Sets the state and drops the action result together, so the entry cannot keep a result
        /// from its previous state.
        /// </summary>
        public void Reset(EWksState state)
        {
            m_wksState = state;
            m_actionResult = null;
        }

        public TaskActionResult ActionResult
        {
            get
            {
                return m_actionResult;
            }
            
            set
            {
                m_actionResult = value;
            }
        }

    }
}
