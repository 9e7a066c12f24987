/*
 * Carries the workstations added to and removed from a filter result. Each list is copied into its
 * own set, so duplicates collapse and later changes to the caller's sequences don't show through.
 */
using System.Collections.Generic;
using Obvilix.Console.SDK;

using Obvilix.Console.Common;
namespace Obvilix.Common.Groups.ContentManager
{
    internal class FilterResultChangeEventArgs
    {
        private HashSet<WorkstationId> m_WorkstationsAdded;
        private HashSet<WorkstationId> m_WorkstationsRemoved;
        public IEnumerable<WorkstationId> WorkstationsAdded
        {
            get { return this.m_WorkstationsAdded; }
        }

        public IEnumerable<WorkstationId> WorkstationRemoved
        {
            get { return this.m_WorkstationsRemoved; }
        }

        /// <summary>
        /// A null argument makes the HashSet constructor throw.
        /// </summary>
        public FilterResultChangeEventArgs(IEnumerable<WorkstationId> added, IEnumerable<WorkstationId> removed)
        {
            this.m_WorkstationsAdded = new HashSet<WorkstationId>(added);
            this.m_WorkstationsRemoved = new HashSet<WorkstationId>(removed);
        }
    }
}
