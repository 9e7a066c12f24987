/*
 * Serves recent status by reading recent persisted rows, computing status only for the keys those
 * rows carry, and merging both results through Merger.
 */
using System;
using Obvilix.Console.Common;

namespace Obvilix.Core.Server
{
	using System.Linq;

	using Obvilix.Console.DataStore;
    using Obvilix.Console.SDK;

    public class CombinedDataStorePerCall : CombinedStatusDataStore
    {
        #region Constructor

        public CombinedDataStorePerCall(DataStoreAccessBase persisted, DataStoreAccessBase computed)
            : base(
                persisted, computed)
        {
        }

        public override Obvilix.Console.SDK.Datastore.StatusDataResult GetStatusDataRecent()
        {
            var persisted = Persisted.GetStatusDataRecent();
            // The persisted result must come first, since its keys decide which items get
            // computed.
            var computed = Computed.GetStatusData(persisted.Data.Keys.ToList());
            return Merger.Merge(persisted, computed);
        }

        #endregion
    }
}
