/*
 * Builds a data-store accessor over a given DataStoreAccessClient, passes the notification flag to
 * the base class and stores the core service client.
 */
using System;
using Obvilix.Common;
using Obvilix.Common.Security;
using Obvilix.Console.CoreCommon;
using Obvilix.Console.DataStore;

namespace Obvilix.Console.MMC
{
    public class DataStoreAccessor : DataStoreAccess
    {
        private CoreServiceClient CoreClient { get; set; }

        internal DataStoreAccessor(CoreServiceClient coreClient, Boolean enableNotification, DataStoreAccessClient client)           
        
            : base(enableNotification, client)
        {
            CoreClient = coreClient;
        }
    }
}
