/*
 * Datastore access that uses a filter built by the groups manager's factory and sends change
 * notifications through the core client's datastore client.
 */
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC {

  public class FilteredDataStoreAccess : ConsoleDataStoreAccessEx_Filter {

    #region construction
    internal FilteredDataStoreAccess (CoreServiceClient coreClient, bool enableNotification, DataStoreAccessHelper datastore) : base(enableNotification, coreClient.GroupsManager.Factory.CreateFilter(), datastore) {
      CoreClient = coreClient;
    }
    #endregion


    protected override void NotifySubscribers (EnterpiseNotification notifyType, ChangeEventArgs args) {
      var receiver = GetEventDelegate (notifyType);
      // Nothing is dispatched when no handler is registered for this notification type.
      if (receiver != null) {
        CoreClient.DataStoreClient.PerformCallback (receiver, notifyType, args);
      }
    }

    #region properties 

    private CoreServiceClient CoreClient { get; set; }

    #endregion 
  }
}
