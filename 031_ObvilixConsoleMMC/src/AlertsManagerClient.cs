/*
 * Keeps a console-side client for the remote alerts service: alert and alert-model commands,
 * queries and locks are forwarded through RemoteCall, and a thread-locked cache keeps alerts
 * already fetched by id. Published "AlertManager/Alert" events are parsed into AlertEvent objects,
 * applied to the cache, and then passed on to the AlertsManagerProxy subscribers. Alert-model
 * events skip the cache and are passed straight on. Locks taken here are registered with a
 * RemoteLockClient, which is given this client as the IRemoteLock whose RefreshLock it can call.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Threading;
using Obvilix.Core.Common.Alerts;

namespace Obvilix.Console.MMC
{
    class AlertsManagerClient : WcfDuplexClient<IAlertsManagerContract>, IRemoteLock
    {
        static private Tracing g_tracer = new Tracing("CoreConsole", "AlertsManager");

        private AlertsManagerProxy m_alertsManagerProxy;

        /// <summary>
        /// Maps AlertId to the last Alert seen for it; every member takes m_Sync, so the cache can
        /// be read by callers and updated by event handlers on different threads.
        /// </summary>
        private class AlertsCache
        {
            private object m_Sync;
            private Dictionary<AlertId, Alert> Alerts { get; set; }
            public AlertsCache()
            {
                m_Sync = new object();
                Alerts = new Dictionary<AlertId, Alert>();
            }
            public bool Any()
            {
                lock (m_Sync)
                    return Alerts.Any();
            }
            /// <summary>
            /// Builds a new list under the lock, so callers can enumerate it while events keep
            /// changing the dictionary.
            /// </summary>
            public List<AlertId> GetAll()
            {
                lock (m_Sync)
                    return Alerts.Values.Select(a => a.Id).ToList(); // Return a copy
            }
            public Alert GetAlert(AlertId id)
            {
                Alert result = null;
                lock (m_Sync)
                {
                    if (Alerts.TryGetValue(id, out result))
                        return result;
                }
                return null;
            }
            /// <summary>
            /// A null alert is ignored, so a remote lookup that returned null adds no entry; an
            /// existing id is overwritten.
            /// </summary>
            public void CacheAlert(Alert alert)
            {
                if (alert != null)
                {
                    lock (m_Sync)
                    {
                        Alerts[alert.Id] = alert;
                    }
                }
            }
            public void Clear()
            {
                lock (m_Sync)
                {
                    Alerts.Clear();
                }
            }
            /// <summary>
            /// Applies one event to the cache and returns the ids whose cached Alert now differs,
            /// so the caller can tell the UI to refresh them; alerts removed from the cache are not
            /// returned.
            /// </summary>
            public IEnumerable<AlertId> Update(AlertEvent alertEvent)
            {
                List<AlertId> updatedAlerts = new List<AlertId>();

                // CacheAlert and Alerts.Remove below take m_Sync again while it is held here; C#
                // lock is re-entrant for the same thread, so this nesting does not block.
                lock (m_Sync)
                {
                    //  Delete workstations is slighty different because AlertId is not be enough to validate if the alert is in
                    //  the cache because the value may not containt the workstation, it was created by other console. This code 
                    //  is to address this scenario and update the cache properly.
                    if (alertEvent.DeletedWks != null)
                    {
                        //  We are mixing two structures to make possible LINQ operations. We want to 
                        //  find all the alerts add the non deleted workstations and delete/update the 
                        //  cache.

                        var workstationsToRemove = from alert in Alerts.Values.ToList()
                                                   select new
                                                   {
                                                       alert,
                                                       removedWorkstations = alertEvent.DeletedWks.Intersect(alert.Info.WorkstationIds)
                                                   };
                        
                        var workstationsToUpdate = from a in workstationsToRemove
                                                   where a.removedWorkstations.Any()
                                                   select new 
                                                   {
                                                       Alert = a.alert,
                                                       Workstations = a.alert.Info.WorkstationIds.ToList(),
                                                       DeletedWorkstations = a.removedWorkstations
                                                   };

                        foreach (var alert in workstationsToUpdate)
                        {
                            foreach (var deletedWorkstation in alert.DeletedWorkstations)
                            {
                                alert.Workstations.Remove(deletedWorkstation);
                            }
                            // Example: an alert on workstations {A, B} with B deleted keeps {A}
                            // and is rebuilt; an alert on {B} alone ends up empty and is dropped
                            // from the cache.
                            if (alert.Workstations.Any()) //  we have workstations in the alert, we need to remove the deleted workstations and notify UI
                            {
                                var info = new AlertInfo(alert.Alert.Info.ModelId, alert.Workstations, alert.Alert.Info.Description);
                                // A new Alert with the same id, time and status replaces the
                                // cached one rather than editing its Info.
                                var updatedAlert = new Alert(alert.Alert.Id, info, alert.Alert.DateTime);
                                updatedAlert.Status = alert.Alert.Status;

                                CacheAlert(updatedAlert);
                                updatedAlerts.Add(updatedAlert.Id);
                            }
                            else // we don't have any other workstation in the alert     
                            {
                                Alerts.Remove(alert.Alert.Id);
                            }
                        }
                    }

                    // Updated Alerts
                    if (alertEvent.EventType == AlertEvent.EAlertEventType.Status)
                    {
                        // For status events NewValue holds the status set in HandleAlertEvent, not
                        // an alert.
                        var status = (Alert.EStatus)alertEvent.NewValue;
                        foreach (var id in alertEvent.AlertIds)
                        {
                            // Ids that are not cached are skipped, so only alerts this console
                            // already holds are reported as updated.
                            if (Alerts.Keys.Contains(id))
                            {
                                // The cached instance is changed in place, so Alert objects
                                // already returned by GetAlertById show the new status.
                                Alerts[id].Status = status;
                                updatedAlerts.Add(id);
                            }
                        }
                    }
                    else //  AlertModel
                    {
                        foreach (var id in alertEvent.AlertIds)
                        {
                            Alerts.Remove(id);
                        }
                    }
                }

                return updatedAlerts;       
            }
            /// <summary>
            /// Keeps only cached alerts whose ids are in the given list. It builds a new dictionary
            /// and swaps it in under the lock.
            /// </summary>
            internal void Intersect(List<AlertId> alerts)
            {
                lock (m_Sync)
                {
                    var cache = new Dictionary<AlertId, Alert>();

                    var values = Alerts.Values.Select(alert => alert.Id).Intersect(alerts);
                    foreach (var id in values)
                    {
                        cache.Add(id, Alerts[id]);
                    }
                    Alerts = cache;
                }
            }
        }

        /// <summary>
        /// One cache per client instance; it is filled only by GetAlertById and changed only by
        /// published alert events.
        /// </summary>
        private AlertsCache AlertCache { get; set; }

        private RemoteLockClient LockClient { get; set; }
        private CoreServiceClient CoreClient { get; set; }

        /// <summary>
        /// Asserts the three arguments through the tracer, subscribes both event handlers, then
        /// sets the fields they read.
        /// </summary>
        public AlertsManagerClient(CoreServiceClient wcfFactory, 
                                   string objectName, 
                                   AlertsManagerProxy alertsManagerProxy) :
            base(wcfFactory, objectName)
        {
            g_tracer.Assert(null != wcfFactory, "Must not construct AlertsManagerServer with null WcfObjectFactory.");
            g_tracer.Assert(null != objectName, "Must not construct AlertsManagerServer with null objectName.");
            g_tracer.Assert(null != alertsManagerProxy, "Must not construct AlertsManagerServer with null AlertsManager.");

            wcfFactory.ServiceEvents.Subscribe("AlertManager/Alert", HandleAlertEvent);
            wcfFactory.ServiceEvents.Subscribe("AlertManager/AlertModel", HandleAlertModelEvent);

            CoreClient = wcfFactory;
            // Passing this as the IRemoteLock lets the lock client call RefreshLock for keys it
            // monitors, at the console's keep-alive interval.
            LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);

            m_alertsManagerProxy = alertsManagerProxy;
            AlertCache = new AlertsCache();
        }

        public Alert AddAlert(AlertInfo alertInfo)
        {
            return RemoteCall(service => service.AddAlert(alertInfo)).Execute();
        }

        /// <summary>
        /// Write calls take the LockId returned by Lock. A failed remote call reports false rather
        /// than throwing.
        /// </summary>
        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            return RemoteCall(service => service.DeleteAlert(key, ids)).OnError(() => false).Execute();
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            return RemoteCall(service => service.UpdateAlertStatus(key, ids, newStatus)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Cache first; on a miss the service is asked and the result cached, so later calls for
        /// the same id return the cached alert until an event changes or removes it.
        /// </summary>
        public Alert GetAlertById(AlertId id)
        {
            Alert alert = AlertCache.GetAlert(id);
            if (alert == null)
            {
                alert = RemoteCall(service => service.GetAlertById(id)).Execute();
                AlertCache.CacheAlert(alert);
            }
            return alert;
        }

        public List<AlertId> GetAlerts()
        {
            // The service is asked first; the cache only answers when the remote call fails, and a
            // remote result is never cached here.
            var alerts = RemoteCall(service => service.GetAlerts()).OnError(() => (List<AlertId>)null).Execute();
            if (alerts != null)
                return alerts;

            if (AlertCache.Any())
                return AlertCache.GetAll();

            // On a remote failure with an empty cache an empty list is returned instead of an exception.
            return new List<AlertId>();
        }


        public void AddAlertModel(AlertModel alertModel)
        {
            RemoteCall(service => service.AddAlertModel(alertModel)).Execute();
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            return RemoteCall(service => service.DeleteAlertModel(key, id)).OnError(()=>false).Execute();
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            return RemoteCall(service => service.UpdateAlertModel(key, alertModel)).OnError(() => false).Execute();
        }

        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            return RemoteCall(service => service.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription)).OnError(() => false).Execute();
        }

        public AlertModel GetAlertModelById(AlertModelId id)
        {
            return RemoteCall(service => service.GetAlertModelById(id)).Execute();
        }

        /// <summary>
        /// A failed call yields an empty list, so callers cannot tell a failure from having no
        /// models.
        /// </summary>
        public List<AlertModel> GetAlertModels()
        {
            return RemoteCall(service => service.GetAlertModels()).OnError(() => new List<AlertModel>()).Execute();
        }

        public string GetAlertModelProductDisplayName(AlertModelId id)
        {
            // Falls back to String.Empty when the call fails.
            return RemoteCall(service => service.GetAlertModelProductDisplayName(id)).OnError(() => String.Empty).Execute();
        }

        /// <summary>
        /// The key is registered for keep-alive inside the remote delegate, so only a key the
        /// service actually returned is monitored; unlike the queries, no OnError fallback is
        /// given.
        /// </summary>
        public LockId Lock(List<AlertModelId> ids)
        {
            return RemoteCall(service =>
            {
                LockId key = service.Lock(ids);
                LockClient.MonitorKey(key);
                return key;
            }).Execute();
        }

        public bool IsLocked(List<AlertModelId> ids)
        {
            return RemoteCall(service => service.IsLocked(ids)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Monitoring stops before the remote unlock is tried, so a failed unlock still stops this
        /// client refreshing the key.
        /// </summary>
        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            LockClient.RemoveMonitor(key);

            return RemoteCall(service => service.Unlock(key, ids)).OnError(() => false).Execute();
        }

  
        /// <summary>
        /// Same lock flow as the AlertModelId overload, for alerts; both overloads share the one
        /// LockClient.
        /// </summary>
        public LockId Lock(List<AlertId> ids)
        {
            return RemoteCall(service =>
            {
                LockId key = service.Lock(ids);
                LockClient.MonitorKey(key);
                return key;
            }).Execute();
        }

        public bool IsLocked(List<AlertId> ids)
        {
            return RemoteCall(service => service.IsLocked(ids)).OnError(() => false).Execute();
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            LockClient.RemoveMonitor(key);

            return RemoteCall(service => service.Unlock(key, ids)).OnError(() => false).Execute();
        }

        /// <summary>
        /// Turns the published detail dictionary into an AlertEvent. A DeletedWorkstations event
        /// carries workstation Guids; every other type carries alert ids and old/new values.
        /// </summary>
        private void HandleAlertEvent(object sender, PublishedEventArgs args)
        {
            AlertEvent alertEvent;

            var eventType = (AlertEvent.EAlertEventType)args.Details["type"];

            if (eventType == AlertEvent.EAlertEventType.DeletedWorkstations)
            {
                var workstations = args.Details.GetList<Guid>("deletedWorkstations").Select(g => new WorkstationId(g)).ToList();
                alertEvent = new AlertEvent(eventType, workstations);
            }
            else
            {
                var alertIds = args.Details.GetList<long>("ids").Select(e => new AlertId(e)).ToList();
                object newValue = args.Details.GetAlert("new");
                var oldValue = args.Details.GetAlert("old");
                if (eventType == AlertEvent.EAlertEventType.Status)
                {
                    // For status changes the "status" detail replaces the "new" alert as NewValue,
                    // which AlertsCache.Update then casts to Alert.EStatus.
                    newValue = args.Details.GetAlertStatus("status");
                }

                alertEvent = new AlertEvent(eventType, alertIds, oldValue, newValue);
            } 

            // Example: if deleting workstation B leaves alert 7 with workstation A, Update returns
            // [7]. Subscribers then get a Status event for 7 first, followed by the original
            // DeletedWorkstations event.
            var updatedAlerts = AlertCache.Update(alertEvent);
            if (updatedAlerts.Any())
            {
                var e = new AlertEvent(AlertEvent.EAlertEventType.Status, updatedAlerts.ToList(), null, null);
                SynchronizedInvoke(() => m_alertsManagerProxy.NotifyAlertEventSubscribers(e));
            }

            SynchronizedInvoke(() => m_alertsManagerProxy.NotifyAlertEventSubscribers(alertEvent));
        }



        /// <summary>
        /// Alert-model events are not cached here. Old and new models are read using the
        /// ProductInfo of the core client's loadins, and the event is forwarded as it stands.
        /// </summary>
        private void HandleAlertModelEvent(object sender, PublishedEventArgs args)
        {
            var id = args.Details.GetAlertModelId("id");
            var eventType = (AlertModelEvent.EAlertModelEventType)args.Details["type"];
            var newValue = args.Details.GetAlertModel("new", CoreClient.Loadins.Select(l => l.ProductInfo));
            var oldValue = args.Details.GetAlertModel("old", CoreClient.Loadins.Select(l => l.ProductInfo));

            var alertModelEvent = new AlertModelEvent(eventType, id, oldValue, newValue);

            SynchronizedInvoke(() => m_alertsManagerProxy.NotifyAlertModelEventSubscribers(alertModelEvent));
        }

        /// <summary>
        /// Called through IRemoteLock to keep a lock alive; a failed call reports true.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            return RemoteCall(service => service.RefreshLock(key)).OnError(() => true).Execute();
        }
    }
}
