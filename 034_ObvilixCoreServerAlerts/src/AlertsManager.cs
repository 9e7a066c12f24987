using System;
using System.Collections.Generic;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common.Alerts;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// The server's alerts manager: alert models go to the AlertModelManager, alerts to the
    /// AlertHistoryManager, both over the live store and the reporting store. Events raised by the
    /// two managers reach the subscribers registered here.
    /// </summary>
    public class AlertsManager : IAlertsManager
    {
        private static Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        private AlertModelManager m_alertModelManager;
        private AlertHistoryManager m_alertHistoryManager;
        private AlertSubscriptionManager<AlertEventHandler> m_alertSubscriptionManager;
        private AlertModelSubscriptionManager<AlertModelEventHandler> m_alertModelSubscriptionManager;

        /// <summary>
        /// Nothing reaches the database until Initialize.
        /// </summary>
        public AlertsManager(LoadinManagerServer loadinManager)
        {
            g_tracer.Assert(null != loadinManager, "Must not construct AlertsManager with null LoadinManagerServer.");
            LoadinManager = loadinManager;

            AlertsDataStoreAccess dataStoreAccess = new AlertsDataStoreAccess();
            AlertsReportingDataStoreaAccess reportingDataStoreAccess = new AlertsReportingDataStoreaAccess();
            m_alertModelManager = new AlertModelManager(loadinManager, this, dataStoreAccess, reportingDataStoreAccess);
            m_alertHistoryManager = new AlertHistoryManager(this, m_alertModelManager, dataStoreAccess, reportingDataStoreAccess);

            m_alertSubscriptionManager = new AlertSubscriptionManager<AlertEventHandler>();
            m_alertModelSubscriptionManager = new AlertModelSubscriptionManager<AlertModelEventHandler>();
        }

        public LoadinManagerServer LoadinManager { get; private set; }

        /// <summary>
        /// Syncs the models of the loadins into the stores, then expires old alerts and starts the
        /// daily expiry. The models come first, since adding an alert looks up its model.
        /// </summary>
        public void Initialize()
        {
            m_alertModelManager.Initialize();
            m_alertHistoryManager.Initialize();
        }

        #region Alerts
        public Alert AddAlert(AlertInfo alertInfo)
        {
            return m_alertHistoryManager.AddAlert(alertInfo);
        }

        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            return m_alertHistoryManager.DeleteAlert(key, ids);
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            return m_alertHistoryManager.UpdateAlertStatus(key, ids, newStatus);
        }

        public Alert GetAlertById(AlertId id)
        {
            return m_alertHistoryManager.GetAlertById(id);
        }

        public List<AlertId> GetAlerts()
        {
            return m_alertHistoryManager.GetAlerts();
        }
        #endregion

        #region AlertModels
        public void AddAlertModel(AlertModel alertModel)
        {
            m_alertModelManager.AddAlertModel(alertModel);
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            return m_alertModelManager.DeleteAlertModel(key, id);
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            return m_alertModelManager.UpdateAlertModel(key, alertModel);
        }

        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            return m_alertModelManager.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription);
        }

        public AlertModel GetAlertModelById(AlertModelId modelId)
        {
            return m_alertModelManager.GetAlertModelById(modelId);
        }

        public List<AlertModel> GetAlertModels()
        {
            return m_alertModelManager.GetAlertModels();
        }

        public string GetAlertModelProductDisplayName(AlertModelId id)
        {
            return m_alertModelManager.GetAlertModelProductDisplayName(id);
        }
        #endregion

        #region Subscriptions
        public void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
        {
            m_alertSubscriptionManager.SubscribeToAlertEvents(alertId, eventType, callback);
        }

        public void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
        {
            m_alertSubscriptionManager.UnsubscribeFromAlertEvents(alertId, eventType, callback);
        }

        public void SubscribeToAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
        {
            m_alertModelSubscriptionManager.SubscribeToEvents(id, eventType, callback);
        }

        public void UnsubscribeFromAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
        {
            m_alertModelSubscriptionManager.UnsubscribeFromEvents(id, eventType, callback);
        }

        /// <summary>
        /// Called by the managers after a change; the subscribers of the event run in turn on the
        /// calling thread.
        /// </summary>
        internal void NotifyAlertSubscribers(AlertEvent alertEvent)
        {
            foreach (AlertEventHandler handler in m_alertSubscriptionManager.GetSubscribers(alertEvent))
            {
                handler(this, alertEvent);
            }
        }

        internal void NotifyAlertModelSubscribers(AlertModelEvent alertModelEvent)
        {
            foreach (AlertModelEventHandler handler in m_alertModelSubscriptionManager.GetSubscribers(alertModelEvent))
            {
                handler(this, alertModelEvent);
            }
        }
        #endregion

        #region ILockable<List<AlertModelId>>
        public LockId Lock(List<AlertModelId> ids)
        {
            return m_alertModelManager.Lock(ids);
        }

        public bool IsAnyPartLocked(List<AlertModelId> ids)
        {
            return m_alertModelManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            return m_alertModelManager.Unlock(key, ids);
        }
        #endregion

        #region ILockable<List<AlertId>>
        public LockId Lock(List<AlertId> ids)
        {
            return m_alertHistoryManager.Lock(ids);
        }

        public bool IsAnyPartLocked(List<AlertId> ids)
        {
            return m_alertHistoryManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            return m_alertHistoryManager.Unlock(key, ids);
        }
        #endregion
    }
}
