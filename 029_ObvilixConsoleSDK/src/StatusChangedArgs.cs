using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The new status of the workstations whose status changed.
    /// </summary>
    public class StatusChangedArgs : EventArgs
    {
        private readonly List<WorkstationStatus> m_Status;

        public StatusChangedArgs(IEnumerable<WorkstationStatus> status)
        {
            m_Status = new List<WorkstationStatus>(status);
        }

        public IEnumerable<WorkstationStatus> Status
        {
            get { return m_Status; }
        }

        /// <summary>
        /// The workstations whose status changed, in the order of Status.
        /// </summary>
        public IEnumerable<WorkstationId> Workstations
        {
            get { return m_Status.Select(status => status.WorkstationId); }
        }
    }
}
