using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What a task does: the action it runs and the task's name. Each product's subclass adds the
    /// action's own settings and clones them.
    /// </summary>
    [Serializable]
    public abstract class TaskActionParams
    {
        private ActionId m_ActionId;
        private string m_TaskName;
        // Set by the console (by reflection) from the loadin's ActionInfo before enqueueing.
        private ActionInfo m_ActionInfo;

        protected TaskActionParams(ActionId actionId)
        {
            m_ActionId = actionId;
            m_TaskName = string.Empty;
            m_ActionInfo = null;
        }

        protected TaskActionParams(TaskActionParams src)
        {
            m_ActionId = src.m_ActionId;
            m_TaskName = src.m_TaskName;
            m_ActionInfo = src.m_ActionInfo;
        }

        public ActionId ActionId
        {
            get { return m_ActionId; }
        }

        public string TaskName
        {
            get { return m_TaskName; }
            set { m_TaskName = value; }
        }

        public ActionInfo ActionInfo
        {
            get { return m_ActionInfo; }
        }

        public abstract TaskActionParams Clone();
    }
}
