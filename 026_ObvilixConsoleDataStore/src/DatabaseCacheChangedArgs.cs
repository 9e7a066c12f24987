using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Args for the new database change notification
    /// </summary>
    public class DatabaseCacheChangedArgs : ChangeEventArgs
    {
        /// <summary>
        /// Retrieve info about which workstations have been updated
        /// </summary>
        public List<WorkstationId> RecentlyChangedWorkstations { get { return DeletedWks; } }

        /// <summary>
        /// Equivalent to the base constructor
        /// </summary>
        /// <param name="workstations">The list of workstations that have been updated</param>
        public DatabaseCacheChangedArgs(List<WorkstationId> workstations)
            : base(EnterpiseNotification.StatusTableChanged, workstations) { }
    }
}
