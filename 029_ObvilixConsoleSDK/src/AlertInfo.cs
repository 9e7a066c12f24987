using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// What an alert is about: the alert model it is raised under, the workstations it concerns
    /// and its text.
    /// </summary>
    [Serializable]
    public class AlertInfo
    {
        private AlertModelId m_modelId;
        private List<WorkstationId> m_workstationIds;
        private string m_description;

        public AlertInfo(AlertModelId modelId, List<WorkstationId> workstationIds, string description)
        {
            m_modelId = modelId;
            m_workstationIds = workstationIds ?? new List<WorkstationId>();
            m_description = description;
        }

        public AlertModelId ModelId
        {
            get { return m_modelId; }
        }

        public List<WorkstationId> WorkstationIds
        {
            get { return m_workstationIds; }
        }

        public string Description
        {
            get { return m_description; }
        }
    }
}
