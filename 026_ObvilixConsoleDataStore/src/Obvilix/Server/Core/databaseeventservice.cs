/*
 * Turns datastore change notifications and workstation computed-status changes into
 * PublishedEventArgs raised through OnEvent. Subscribe attaches the handlers and Unsubscribe
 * detaches them. Dispose calls Unsubscribe, then disposes the datastore. Nothing is published
 * until Subscribe has been called.
 */
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System;
using System.Linq;

namespace Obvilix.Server.Core
{
  public class DatabaseEventService : IEventPublisher, IDisposable
  {
    #region Conn stuff
    private DataStoreAccessHelper DataStore { get; set; }
    private IAdvancedWorkstationStatusProvider StatusProvider { get; set; }

    public DatabaseEventService(DataStoreAccessHelper datastore, IAdvancedWorkstationStatusProvider statusProvider)
    {
      StatusProvider = statusProvider;
      DataStore = datastore;
    }

    /// <summary>
    /// Dispose(false) does nothing here, because all cleanup sits in the isDisposing branch.
    /// </summary>
    ~DatabaseEventService()
    {
      Dispose(false);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool isDisposing)
    {
      // Setting DataStore to null makes any later Dispose call skip the cleanup, so the datastore
      // is disposed at most once.
      if (isDisposing)
      {
        if (DataStore != null)
        {
          Unsubscribe();
          DataStore.Dispose();
          DataStore = null;
        }
      }
    }

    public void Subscribe()
    {
      StatusProvider.ComputedStatusChanged += ComputedStoreChanged;
      // Four notification kinds share HandleDatabaseEvent. Deletion gets its own handler because
      // only it carries the deleted workstations.
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.RegisterWorkStationAndInsertDetail);
      DataStore.SubscribeToLksNotifications(HandleWorkstationDeleteEvent, EnterpiseNotification.DeleteWorkstations);
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.UpdateWorkStatus);
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.UpdateComputedWorkstationStatus);
      DataStore.SubscribeToLksNotifications(HandleDatabaseEvent, EnterpiseNotification.UpdateActiveTable);
    }

    public void Unsubscribe()
    {
      StatusProvider.ComputedStatusChanged -= ComputedStoreChanged;
      // There is one removal call per HandleDatabaseEvent subscription made in Subscribe.
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleDatabaseEvent);
      DataStore.UnsubscribeFromNotifications(HandleWorkstationDeleteEvent);
    }
    #endregion conn stuff

    #region IMessageChannel
    public event Action<object, PublishedEventArgs> OnEvent;

    private void ComputedStoreChanged(object sender, StatusChangedArgs args)
    {
      // Copying the delegate to a local keeps it from turning null between the check and the call
      // if the last listener detaches.
      var onEvent = this.OnEvent;
      if (onEvent != null)
      {
        // The type is fixed at 0 rather than taken from an EventType. The payload lists the guid
        // of each changed workstation.
        ServerEventInfo info = new ServerEventInfo { ["type"] = 0 };
        info.Put(args.Workstations.Select(w => w.guid), "workstations");
        PublishedEventArgs ee = new PublishedEventArgs("DataStoreAccess/ComputedStatusChange", info);
        onEvent(this, ee);
      }
    }
    private void HandleDatabaseEvent(object sender, ChangeEventArgs args)
    {
      var onEvent = OnEvent;
      if (onEvent != null)
      {
        // The event name is the prefix plus the string form of args.EventType. The payload carries
        // only its integer value.
        PublishedEventArgs ee = new PublishedEventArgs("DataStoreAccess/" + args.EventType,
          new ServerEventInfo { ["type"] = (int)args.EventType });

        onEvent(this, ee);
      }
    }
    private void HandleWorkstationDeleteEvent(object sender, ChangeEventArgs args)
    {
      var onEvent = OnEvent;
      if (onEvent != null)
      {
        ServerEventInfo info = new ServerEventInfo { ["type"] = (int)args.EventType };
        // The payload lists the guid of each deleted workstation under "workstations".
        info.Put(args.DeletedWks.Select(w => w.guid), "workstations");
        PublishedEventArgs ee = new PublishedEventArgs("DataStoreAccess/" + args.EventType, info);

        onEvent(this, ee);
      }
    }
    #endregion IMessageChannel


  }
}
