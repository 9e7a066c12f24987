/*
 * Keeps a history of alerts in two stores, an operational one (m_alertDataStoreAccess) and a
 * reporting one (m_alertReportingDataStoreAccess), and tells subscribers through AlertsManager
 * when alerts are added, deleted or change status. The constructor only wires in its
 * collaborators. Initialize must run before any public method does work: it expires old alerts,
 * marks the object Ready, starts a daily expiry timer and subscribes to alert config changes.
 * Every public method takes m_lockObj, so timer callbacks, config callbacks and callers are
 * serialised. Deleting alerts or changing their status needs a key from Lock that covers every id
 * passed; the caller releases it with Unlock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// Acts as the alert history for AlertsManager and as the ILockable for alert id lists, handing
    /// lock work to its LockManager once the object is Ready.
    /// </summary>
    class AlertHistoryManager : ILockable<List<AlertId>>
    {

        /// <summary>
        /// Moves from NotReady to Ready only inside Initialize, and nothing here sets it back, so a
        /// Ready object stays Ready.
        /// </summary>
        enum EState
        {
            NotReady,
            Ready
        }

        // To allow all methods to be called with a lock, should the caller wish to
        Object m_lockObj;
        /// <summary>
        /// Operational store: it assigns alert ids, and DeleteAlert, UpdateAlertStatus and the
        /// change events use its results.
        /// </summary>
        AlertsDataStoreAccess m_alertDataStoreAccess;
        /// <summary>
        /// Reporting store: it gets a copy of each added alert, deletion and status change, and
        /// serves GetAlertsHistory. Its return values are never used to build events.
        /// </summary>
        AlertsReportingDataStoreaAccess m_alertReportingDataStoreAccess;
        /// <summary>
        /// Used to reach the loadins and to send every AlertEvent to subscribers.
        /// </summary>
        AlertsManager m_alertsManager;
        AlertModelManager m_alertModelManager;
        /// <summary>
        /// Holds the per-id locks that callers must take before DeleteAlert or UpdateAlertStatus
        /// will act on those ids.
        /// </summary>
        LockManager<List<AlertId>> m_lockManager;
        EState m_state;
        /// <summary>
        /// Kept in a field so the daily expiry timer stays referenced for as long as this object
        /// lives.
        /// </summary>
        System.Threading.Timer m_expiryTimer;
        /// <summary>
        /// Static and shared by every instance; its trace category is the AlertsManager one.
        /// </summary>
        static Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        /// <summary>
        /// Lets code in the same assembly reach the lock manager without going through this
        /// object's state checks.
        /// </summary>
        internal LockManager<List<AlertId>> HistoryLockManager { get { return m_lockManager; } }

        /// <summary>
        /// The object starts NotReady, so every public method only logs and returns its fallback
        /// value until Initialize has run.
        /// </summary>
        public AlertHistoryManager(AlertsManager alertsManager, AlertModelManager alertModelManager, AlertsDataStoreAccess alertDataStoreAccess, AlertsReportingDataStoreaAccess alertDataStoreAccessForRDB)
        {
            g_tracer.Assert(null != alertsManager,        "Must not construct AlertHistoryManager with null AlertsManager.");
            g_tracer.Assert(null != alertModelManager,  "Must not construct AlertHistoryManager with null AlertModelManager.");
            g_tracer.Assert(null != alertDataStoreAccess, "Must not construct AlertHistoryManager with null AlertsDataStoreAccess.");

            m_lockObj = new Object();
            m_alertDataStoreAccess = alertDataStoreAccess;
            m_alertReportingDataStoreAccess = alertDataStoreAccessForRDB;
            m_alertsManager = alertsManager;
            m_alertModelManager = alertModelManager;
            // The list collision and subset strategies decide how the lock manager compares one id
            // list with another when it grants, checks and releases locks.
            m_lockManager = new LockManager<List<AlertId>>(LockManager<List<AlertId>>.ListCollisionDetectorStrategy, LockManager<List<AlertId>>.ListSubsetDetectorStrategy);
            m_state = EState.NotReady;
        }

        /// <summary>
        /// Only raises an assertion. All fields stay at their defaults, m_lockObj included, so an
        /// object built this way cannot be used.
        /// </summary>
        public AlertHistoryManager()
        {
            g_tracer.Assert(false, "AlertHistoryManager: Must not use default constructor.");
        }

        /// <summary>
        /// Runs at most once: a second call only logs. Expiry runs before the state becomes Ready
        /// because ExpireOldAlerts does not check the state itself.
        /// </summary>
        public void Initialize()
        {
            lock(m_lockObj)
            {
                if (EState.Ready == m_state)
                {
                    g_tracer.Trace("AlertHistoryManager: Initialize called in wrong state.");
                    return;
                }

                ExpireOldAlerts();

                m_state = EState.Ready;

                g_tracer.Trace("Setting expiry interval timer in AlertHistoryManager.");
                // Midnight at the start of the next local day. Called at 15:00, the first due time
                // below is 9 hours away, and after that the timer fires every 24 hours.
                DateTime Tomorrow = DateTime.Today.Date + new TimeSpan(1, 0, 0, 0);
                m_expiryTimer = new System.Threading.Timer(new System.Threading.TimerCallback(OnExpiryTimerFired), null,
                                                                            Tomorrow - DateTime.Now, new TimeSpan(24, 0, 0));

                // Subscribing after the state becomes Ready means a config change that arrives at
                // once passes the handler's Ready check.
                ServerConfig.Subscribe(EWatchableServerProperties.Alerts, OnAlertsConfigChanged);
            }
        }

        /// <summary>
        /// Ignored before Initialize. When the config value changes, loadins are switched on or off
        /// only if AlertsEnabled flipped. Expiry always runs again, so new expiry-day settings take
        /// effect at once instead of at the next midnight.
        /// </summary>
        public void OnAlertsConfigChanged(object sender, Obvilix.Console.Common.PropertyChangedEventArgs args)
        {
            g_tracer.Trace("Alert configuration changed in server config.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: OnAlertsConfigChanged called in wrong state.");
                    return;
                }

                if (args.OldValue != args.NewValue)
                {
                    // Both values are cast with as, so the code below relies on both being
                    // AlertsConfig instances.
                    AlertsConfig OldAlertsConfig = args.OldValue as AlertsConfig;
                    AlertsConfig NewAlertsConfig = args.NewValue as AlertsConfig;
                    if (OldAlertsConfig.AlertsEnabled != NewAlertsConfig.AlertsEnabled)
                    {
                        NotifyLoadinsToEnableDisableAlertsDetection(NewAlertsConfig.AlertsEnabled);
                    }
                    ExpireOldAlerts();
                }
            }
        }

        /// <summary>
        /// For each loadin that has at least one alert model, sends one map that sets every model
        /// id to the same flag. If two models share an id, the indexer leaves a single entry for
        /// it. A loadin that throws is logged and skipped, and the loop goes on with the rest.
        /// </summary>
        private void NotifyLoadinsToEnableDisableAlertsDetection(bool enableAlertsDetection)
        {
            foreach (Loadin loadin in m_alertsManager.LoadinManager.Loadins)
            {
                if (loadin.AlertModels != null && loadin.AlertModels.Count > 0)
                {
                    try
                    {
                        Dictionary<AlertModelId, bool> alertModelIdStatusMap = new Dictionary<AlertModelId, bool>();
                        foreach (AlertModel alertModel in loadin.AlertModels)
                        {
                            alertModelIdStatusMap[alertModel.AlertModelId] = enableAlertsDetection;
                        }
                        loadin.ConfigureAlertDetection(alertModelIdStatusMap);
                    }
                    catch (Exception e)
                    {
                        g_tracer.Warning("Failed to disable alerts detection for loadin: " + loadin.ProductInfo.DisplayName, e);
                    }
                }
            }
        }
        /// <summary>
        /// Raised by the timer on a thread-pool thread. Taking m_lockObj keeps expiry from running
        /// at the same time as any other call on this object.
        /// </summary>
        public void OnExpiryTimerFired(object state)
        {
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: OnExpiryTimerFired called in wrong state.");
                    return;
                }

                ExpireOldAlerts();
            }
        }

        /// <summary>
        /// Returns null when not Ready, when alerts are turned off in server config, when the
        /// model's behaviour has no DisplayAsPopup action, or when the operational store fails.
        /// Throws ArgumentException if AlertModelManager does not know the model. On success it
        /// returns the alert with its store-assigned id.
        /// </summary>
        public Alert AddAlert(AlertInfo alertInfo)
        {
            g_tracer.Trace("AlertHistoryManager.AddAlert entered.");
            lock (m_lockObj)
            {
                Alert numberedAlert = null;

                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: AddAlert called in wrong state.");
                    return numberedAlert;
                }

                AlertModel alertModel = m_alertModelManager.GetAlertModelById(alertInfo.ModelId);
                // Looked up before the checks below and may be null. It decides only whether the
                // reporting store also records this alert.
                AlertModel rDBAlertModel = m_alertReportingDataStoreAccess.GetAlertModelById(alertInfo.ModelId);

                if (null == alertModel)
                {
                    g_tracer.Warning("AlertsHistoryManager trying to add alert for which the model cannot be found. AlertInfo: " + alertInfo.ToString());
                    throw new ArgumentException("AlertModel does not exist", "alertInfo");
                }

                if (ServerConfig.Instance.Alerts.AlertsEnabled == true && alertModel.AlertBehaviour.ContainsAction(AlertBehaviour.EActionType.DisplayAsPopup))
                {

                    // The underlying datastore can do the id numbering for us.
                    try
                    {
                        numberedAlert = m_alertDataStoreAccess.AddAlert(alertInfo);
                    }
                    catch (DataStoreException ex)
                    {
                        g_tracer.Error("DataStoreException while adding alert.", ex);
                    }

                    // The event is sent only when the operational store returned an alert. The
                    // reporting write below still happens either way.
                    if (null == numberedAlert)
                    {
                        // probably a datastore error
                        g_tracer.Error("Adding alert to datastore returned null.");


                    }
                    else
                    {
                        // Let callers know we updated the alerts list.
                        List<AlertId> alertList = new List<AlertId> { numberedAlert.Id };
                        // The event carries a one-item id list and the new alert as its payload.
                        AlertEvent e = new AlertEvent(AlertEvent.EAlertEventType.AddAlert, alertList, null, numberedAlert);
                        m_alertsManager.NotifyAlertSubscribers(e);
                    }
                    if (rDBAlertModel != null)
                    {
                        // Added even if the operational add failed. Its result is discarded, and
                        // an exception from this call is not caught here.
                        m_alertReportingDataStoreAccess.AddAlert(alertInfo);
                    }
                }
                return numberedAlert;
            }
        }

        /// <summary>
        /// Returns false when not Ready, when either argument is null, or when key does not hold
        /// every id. Otherwise it deletes from the operational store, then from the reporting
        /// store, and returns true even if nothing was deleted. The lock is not released here, so
        /// the caller still calls Unlock.
        /// </summary>
        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.DeleteAlert entered.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: DeleteAlert called in wrong state.");
                    return false;
                }

                if (null == key || null == ids)
                {
                    g_tracer.Warning("AlertHistoryManager: DeleteAlert called with null parameters.");
                    return false;
                }

                // The state was checked just above, so this call does not take the helper's
                // NotReady branch, which returns true.
                if (!IsEveryPartLocked(key, ids))
                {
                    g_tracer.Error(string.Format("Cannot remove alerts because the key {0} is invalid.", key));
                    return false;
                }

                // The event lists only the ids the operational store reports as deleted. Ids
                // missing there are left out, even though the reporting store is still asked to
                // delete them.
                List<AlertId> deletedAlerts = DeleteAlerts(ids, true).ToList();
                DeleteAlerts(ids, false);

                AlertEvent alertEvent = new AlertEvent(AlertEvent.EAlertEventType.DeleteAlert, deletedAlerts, null, null);
                m_alertsManager.NotifyAlertSubscribers(alertEvent);
                return true;
            }
        }

        // In the remote case, key may be null, so we can't use it to release the lock.
        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            // Has the same entry checks as DeleteAlert. Both stores are updated with the requested
            // status, but subscribers hear only about ids the operational store reports as
            // changed.
            g_tracer.Trace("AlertHistoryManager.UpdateAlertStatus entered.");
            bool result = true;
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: UpdateAlertStatus called in wrong state.");
                    return false;
                }

                if (null == key || null == ids)
                {
                    g_tracer.Warning("AlertHistoryManager: UpdateAlertStatus called with null parameters.");
                    return false;
                }

                if (!IsEveryPartLocked(key, ids))
                {
                    g_tracer.Error(string.Format("Cannot update alert status because the key {0} is invalid.", key));
                    return false;
                }

                // The underlying datastore tells us which ids actually changed, by popping the others out of the list.
                List<AlertId> changedDSIds = m_alertDataStoreAccess.UpdateAlertStatus(ids, newStatus).ToList();
                // The reporting store's result is ignored and does not affect the event or the
                // return value.
                m_alertReportingDataStoreAccess.UpdateAlertStatus(ids, newStatus);

                // Did we change any?
                if (true == changedDSIds.Any())
                {
                    // Let callers know we updated the alerts list.
                    AlertEvent alertEvent = new AlertEvent(AlertEvent.EAlertEventType.UpdateAlertStatus, changedDSIds, null, (int)newStatus);
                    // The new status travels as its int value in the event payload. With no
                    // changed ids, no event is sent.
                    m_alertsManager.NotifyAlertSubscribers(alertEvent);
                }
            }
            // result is never reassigned, so reaching this line always returns true. Failures show
            // up only through the early false returns.
            return result;
        }

        /// <summary>
        /// Returns null when not Ready, for a null id, when the store finds nothing, or after a
        /// DataStoreException, which is logged and not rethrown.
        /// </summary>
        public Alert GetAlertById(AlertId id)
        {
            lock (m_lockObj)
            {
                Alert alert = null;
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertById called in wrong state.");
                    return alert;
                }

                if (null == id)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertById called with null parameters.");
                    return alert;
                }
                try
                {
                    alert = m_alertDataStoreAccess.GetAlertById(id);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting updating alert by id: " + id.ToString() + ".", ex);
                }
                return alert;
            }
        }

        /// <summary>
        /// The only query that reads the reporting store. Status and Severity must be non-null,
        /// while alertModelId and wksList are passed through unchecked, so their meaning when null
        /// is up to that store.
        /// </summary>
        public
        List<Alert> GetAlertsHistory(DateTime startDate,
                                     DateTime endDate,
                                     List<Alert.EStatus> Status,
                                     List<AlertModel.ESeverity> Severity,
                                     AlertModelId alertModelId,
                                     List<WorkstationId> wksList)
        {

            g_tracer.Trace("AlertHistoryManager.GetAlertsHistory entered.");
            lock (m_lockObj)
            {
                // Like every query below, it returns an empty list when not Ready or after a
                // DataStoreException, so callers cannot tell a failure from a query with no
                // matches.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlerts called in wrong state.");
                    return alerts;
                }

                if (null == Status || null == Severity )
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsHistory called with null parameters.");
                    return alerts;
                }

                try
                {
                    alerts = m_alertReportingDataStoreAccess.GetAlertsHistory(startDate, endDate, Status, Severity, alertModelId, wksList);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alert history.", ex);
                }
                return alerts;
            }
        }

        public
        List<AlertId> GetAlerts()
        {
            g_tracer.Trace("AlertHistoryManager.GetAlerts entered.");
            lock (m_lockObj)
            {
                // Returns ids only, not Alert objects, taken from the operational store.
                List<AlertId> alerts = new List<AlertId>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlerts called in wrong state.");
                    return alerts;
                }
            
                try
                {
                    alerts = m_alertDataStoreAccess.GetAlerts();
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts.", ex);
                }
                return alerts;
            }
        }

        // Get alerts with date communted on their server
        public
        List<Alert> GetAlertsByDateRange(DateTime startDate, DateTime endDate)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByDateRange entered.");
            lock (m_lockObj)
            {
                // The start and end dates are passed as given, so whether the bounds are inclusive
                // is decided by the operational store.
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByDateRange called in wrong state.");
                    return alerts;
                }

                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByDateRange(startDate, endDate);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by date range.", ex);
                }
                return alerts;
            }
        }

        // Get alerts with date comuted on their server
        public
        List<Alert> GetAlertsOlderThanDate(DateTime endDate)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsOlderThanDate entered.");
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsOlderThanDate called in wrong state.");
                    return alerts;
                }

                try
                {
                    // DateTime.MinValue as the start makes this an open-ended range up to endDate,
                    // the same query the ODB expiry uses.
                    alerts = m_alertDataStoreAccess.GetAlertsByDateRange(DateTime.MinValue, endDate);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by date range.", ex);
                }
                return alerts;
            }
        }

        // Get alerts with date comuted on their server
        public
        List<Alert> GetAlertsNewerThanDate(DateTime startDate)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsNewerThanDate entered.");
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsNewerThanDate called in wrong state.");
                    return alerts;
                }

                try
                {
                    // DateTime.MaxValue as the end makes the range open-ended after startDate.
                    alerts = m_alertDataStoreAccess.GetAlertsByDateRange(startDate, DateTime.MaxValue);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by date range.", ex);
                }
                return alerts;
            }
        }

        public
        List<Alert> GetAlertsByStatus(Alert.EStatus status)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByStatus entered.");
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByStatus called in wrong state.");
                    return alerts;
                }

                try
                {
                    // A single status is sent to the operational store as is.
                    alerts = m_alertDataStoreAccess.GetAlertsByStatus(status);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by status.", ex);
                }
                return alerts;
            }
        }

        public
        List<Alert> GetAlertsBySeverity(AlertModel.ESeverity severity)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsBySeverity entered.");
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsBySeverity called in wrong state.");
                    return alerts;
                }

                try
                {
                    // Filters on the alert model's severity, through the operational store.
                    alerts = m_alertDataStoreAccess.GetAlertsBySeverity(severity);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by severity.", ex);
                }
                return alerts;
            }
        }

        public
        List<Alert> GetAlertsByOwner(User owner)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByOwner entered.");
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByOwner called in wrong state.");
                    return alerts;
                }

                // A null owner returns an empty list without querying the store.
                if (null == owner)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByOwner called with null parameters.");
                    return alerts;
                }
                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByOwner(owner);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by owner.", ex);
                }
                return alerts;
            }
        }

        public
        List<Alert> GetAlertsByWorkstations(List<WorkstationId> workstationIds)
        {
            g_tracer.Trace("AlertHistoryManager.GetAlertsByWorkstations entered.");
            lock (m_lockObj)
            {
                List<Alert> alerts = new List<Alert>();
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByWorkstations called in wrong state.");
                    return alerts;
                }

                // A null list returns an empty list. An empty list is passed to the store as is.
                if (null == workstationIds)
                {
                    g_tracer.Warning("AlertHistoryManager: GetAlertsByWorkstations called with null parameters.");
                    return alerts;
                }
                try
                {
                    alerts = m_alertDataStoreAccess.GetAlertsByWorkstations(workstationIds);
                }
                catch (DataStoreException ex)
                {
                    g_tracer.Error("DataStoreException while getting alerts by workstations.", ex);
                }
                return alerts;
            }
        }


        #region ICoreAlertHistory Locking Methods
        /// <summary>
        /// Returns null when not Ready. Otherwise it returns whatever key the lock manager grants
        /// for this id list; callers pass that key to DeleteAlert or UpdateAlertStatus and later to
        /// Unlock.
        /// </summary>
        public LockId Lock(List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.Lock entered.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: Lock called in wrong state.");
                    return null;
                }

                return HistoryLockManager.Lock(ids);
            }
        }

        /// <summary>
        /// When not Ready it reports true, so callers treat the ids as unavailable rather than
        /// free.
        /// </summary>
        public bool IsAnyPartLocked(List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.IsLocked entered.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: IsLocked called in wrong state.");
                    return true;
                }

                return HistoryLockManager.IsAnyPartLocked(ids);
            }
        }


        /// <summary>
        /// Returns false when not Ready. Otherwise the lock manager decides whether key matches the
        /// given ids.
        /// </summary>
        public bool Unlock(LockId key, List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.Unlock entered.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: Unlock called in wrong state.");
                    return false;
                }

                return HistoryLockManager.Unlock(key, ids);
            }
        }

        /// <summary>
        /// Takes m_lockObj again even though its callers already hold it. Monitor locks can be
        /// re-entered by the same thread, so this does not block. Unlike the public checks, it
        /// returns true when not Ready.
        /// </summary>
        bool IsEveryPartLocked(LockId key, List<AlertId> ids)
        {
            g_tracer.Trace("AlertHistoryManager.IsEveryPartLocked entered.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertHistoryManager: IsEveryPartLocked called in wrong state.");
                    return true;
                }

                return HistoryLockManager.IsEveryPartLocked(key, ids);
            }
        }

        #endregion ICoreAlertHistory Locking Methods

        /// <summary>
        /// The IsODB flag picks the store: true means the operational store, false the reporting
        /// store. The store's own result is returned, which for the operational store is the ids it
        /// deleted.
        /// </summary>
        private IEnumerable<AlertId> DeleteAlerts(IEnumerable<AlertId> alerts,bool IsODB)
        {
            if (IsODB == true)
                return m_alertDataStoreAccess.DeleteAlerts(alerts);
            else
              return  m_alertReportingDataStoreAccess.DeleteAlerts(alerts);

        }

        /// <summary>
        /// Called only while m_lockObj is held, from Initialize, the config handler and the timer.
        /// The operational store is expired first, then the reporting store, each with its own
        /// expiry-day setting.
        /// </summary>
        private void ExpireOldAlerts()
        {
            g_tracer.Trace("AlertHistoryManager.ExpireOldAlerts entered.");
            DeleteAlertsFromODB();
            DeleteAlertsFromRDB();
        }

        /// <summary>
        /// The cutoff is local midnight today minus AlertsRDBExpiryDays. For example, at day 40
        /// with 30 expiry days it is day 10, and alerts up to that point are deleted. No event is
        /// sent for this store, and a failed query leaves it untouched until the next run.
        /// </summary>
        private void DeleteAlertsFromRDB()
        {
            List<Alert> alerts = null;
            DateTime dateTo = DateTime.Today - new TimeSpan(ServerConfig.Instance.Alerts.AlertsRDBExpiryDays, 0, 0, 0);

            try
            {
                alerts = m_alertReportingDataStoreAccess.GetAlertsByDateRange(DateTime.MinValue, dateTo);
            }
            catch (DataStoreException ex)
            {
                g_tracer.Error("DataStoreException while getting alerts by date range.", ex);
            }
            if (null != alerts)
            {
                // Deletes without checking the lock manager, so expiry also removes alerts that a
                // caller currently holds locked.
                DeleteAlerts(alerts.Select(a => a.Id), false);
            }
        }

        /// <summary>
        /// Uses the same cutoff rule with AlertsODBExpiryDays. It deletes what the operational
        /// store returns for that range and tells subscribers about the ids actually deleted.
        /// </summary>
        private void DeleteAlertsFromODB()
        {
            List<Alert> alerts = null;
            DateTime dateTo = DateTime.Today - new TimeSpan(ServerConfig.Instance.Alerts.AlertsODBExpiryDays, 0, 0, 0);

            try
            {
                alerts = m_alertDataStoreAccess.GetAlertsByDateRange(DateTime.MinValue, dateTo);
            }
            catch (DataStoreException ex)
            {
                g_tracer.Error("DataStoreException while getting alerts by date range.", ex);
            }
            if (null != alerts)
            {
                List<AlertId> deletedAlerts = DeleteAlerts(alerts.Select(a => a.Id), true).ToList();

                // Sent whenever the range query succeeded, even if no alert was old enough and the
                // id list is empty. A failed query sends nothing.
                AlertEvent alertEvent = new AlertEvent(AlertEvent.EAlertEventType.DeleteAlert, deletedAlerts, null, null);
                m_alertsManager.NotifyAlertSubscribers(alertEvent);
            }
        }
    }
}
