/*
 * Provides a database manager client bound to the "DatabaseManager.svc" endpoint. It can report
 * whether the core service holds a configured data store.
 */
using Obvilix.Common.Services;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC
{
    public class DatabaseManager : DatabaseManagerProxyClient
    {
        private CoreServiceClient CoreClient { get; set; }
        
        private bool Disposed { get;set; }

        internal DatabaseManager(CoreServiceClient coreClient)
            : base(coreClient, "DatabaseManager.svc")
        {
            Disposed = false;

            CoreClient = coreClient;
        }

        public bool IsConfigured()
        {
            var dataStoreDetails = CoreClient.Configuration.DataStoreConfig;
            // A missing data-store configuration counts as not configured, so this returns false
            // instead of failing.
            return dataStoreDetails != null && dataStoreDetails.Configured;
        }
    }
}
