using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Common.Alerts;
using Obvilix.Server.Common;

namespace Obvilix.Core.Server
{
    /// <summary>
    /// The hosted AlertsManager.svc: the console's calls go to the server's alerts manager, and the
    /// manager's alert and alert model events are published to the consoles as
    /// "AlertManager/Alert" and "AlertManager/AlertModel", in the form AlertsManagerClient reads.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class AlertsManagerServer : IAlertsManagerContract, IEventPublisher
    {
        private static Tracing g_tracer = new Tracing("CoreServer", "AlertsManagerServer");

        private const AlertEvent.EAlertEventType AllAlertEvents =
            AlertEvent.EAlertEventType.AddAlert | AlertEvent.EAlertEventType.DeleteAlert |
            AlertEvent.EAlertEventType.UpdateAlertStatus | AlertEvent.EAlertEventType.Status |
            AlertEvent.EAlertEventType.ModelChanged | AlertEvent.EAlertEventType.DeletedWorkstations;

        private const AlertModelEvent.EAlertModelEventType AllAlertModelEvents =
            AlertModelEvent.EAlertModelEventType.Create | AlertModelEvent.EAlertModelEventType.Update |
            AlertModelEvent.EAlertModelEventType.Delete;

        private Alerts.AlertsManager m_alertsManager;
        private ICoreServer m_coreServer;
        // When each alert model's last e-mail went out; also serializes the sends on the one
        // SMTP client of the e-mail manager.
        private readonly Dictionary<AlertModelId, DateTime> m_lastAlertEmail = new Dictionary<AlertModelId, DateTime>();

        public AlertsManagerServer(Alerts.AlertsManager alertsManager, ICoreServer coreServer)
        {
            g_tracer.Assert(null != alertsManager, "Must not construct AlertsManagerServer with null AlertsManager.");
            g_tracer.Assert(null != coreServer, "Must not construct AlertsManagerServer with null core server.");
            m_alertsManager = alertsManager;
            m_coreServer = coreServer;
        }

        public event Action<object, PublishedEventArgs> OnEvent;

        /// <summary>
        /// Initializes the alerts manager (models, then alerts) and starts publishing its events.
        /// </summary>
        public void Initialize()
        {
            m_alertsManager.Initialize();
            m_alertsManager.SubscribeToAlertEvents(null, AllAlertEvents, HandleAlertEvent);
            m_alertsManager.SubscribeToAlertModelEvents(null, AllAlertModelEvents, HandleAlertModelEvent);
        }

        public void Shutdown()
        {
            m_alertsManager.UnsubscribeFromAlertEvents(null, AllAlertEvents, HandleAlertEvent);
            m_alertsManager.UnsubscribeFromAlertModelEvents(null, AllAlertModelEvents, HandleAlertModelEvent);
        }

        #region IAlertsManagerContract
        public Alert AddAlert(AlertInfo alertInfo)
        {
            return m_alertsManager.AddAlert(alertInfo);
        }

        public bool DeleteAlert(LockId key, List<AlertId> ids)
        {
            return m_alertsManager.DeleteAlert(key, ids);
        }

        public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
        {
            return m_alertsManager.UpdateAlertStatus(key, ids, newStatus);
        }

        public Alert GetAlertById(AlertId id)
        {
            return m_alertsManager.GetAlertById(id);
        }

        public List<AlertId> GetAlerts()
        {
            return m_alertsManager.GetAlerts();
        }

        public void AddAlertModel(AlertModel alertModel)
        {
            m_alertsManager.AddAlertModel(alertModel);
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            return m_alertsManager.DeleteAlertModel(key, id);
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            return m_alertsManager.UpdateAlertModel(key, alertModel);
        }

        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
        {
            return m_alertsManager.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription);
        }

        public AlertModel GetAlertModelById(AlertModelId modelId)
        {
            return m_alertsManager.GetAlertModelById(modelId);
        }

        public List<AlertModel> GetAlertModels()
        {
            return m_alertsManager.GetAlertModels();
        }

        public string GetAlertModelProductDisplayName(AlertModelId modelId)
        {
            return m_alertsManager.GetAlertModelProductDisplayName(modelId);
        }

        public LockId Lock(List<AlertModelId> ids)
        {
            return m_alertsManager.Lock(ids);
        }

        public bool IsLocked(List<AlertModelId> ids)
        {
            return m_alertsManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            return m_alertsManager.Unlock(key, ids);
        }

        public LockId Lock(List<AlertId> ids)
        {
            return m_alertsManager.Lock(ids);
        }

        public bool IsLocked(List<AlertId> ids)
        {
            return m_alertsManager.IsAnyPartLocked(ids);
        }

        public bool Unlock(LockId key, List<AlertId> ids)
        {
            return m_alertsManager.Unlock(key, ids);
        }

        /// <summary>
        /// The alerts manager's locks do not expire, so there is nothing to refresh.
        /// </summary>
        public bool RefreshLock(LockId key)
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Deleted-workstation events carry the workstation Guids; the others the alert ids, the
        /// old and new alert where the values are alerts, and the new status as an int.
        /// </summary>
        private void HandleAlertEvent(object sender, AlertEvent alertEvent)
        {
            Alert added = alertEvent.NewValue as Alert;
            if (alertEvent.EventType == AlertEvent.EAlertEventType.AddAlert && added != null
                && ServerConfig.Instance.Alerts.EnableAlertsEmailNotification)
            {
                // Mailed off the thread that added the alert, which holds the history's lock.
                ThreadPool.QueueUserWorkItem(state => SendAlertEmail(m_alertsManager.GetAlertModelById(added.Info.ModelId), added));
            }
            var info = new ServerEventInfo();
            info["type"] = (int)alertEvent.EventType;
            if (alertEvent.EventType == AlertEvent.EAlertEventType.DeletedWorkstations)
            {
                info.Put(alertEvent.DeletedWks.Select(w => w.guid), "deletedWorkstations");
            }
            else
            {
                info.Put(alertEvent.AlertIds.Select(a => a.Value), "ids");
                if (alertEvent.OldValue is Alert)
                {
                    info.Put("old", (Alert)alertEvent.OldValue);
                }
                if (alertEvent.NewValue is Alert)
                {
                    info.Put("new", (Alert)alertEvent.NewValue);
                }
                else if (alertEvent.NewValue is int)
                {
                    info.Put("status", (int)alertEvent.NewValue);
                }
            }
            Publish("AlertManager/Alert", info);
        }

        /// <summary>
        /// Mails a new alert to the SendEmail destinations of its model through the server's
        /// e-mail manager when EnableAlertsEmailNotification is set, at most once per
        /// AlertsEmailThrottleMS for each model. A failure is traced.
        /// </summary>
        public void SendAlertEmail(AlertModel model, Alert alert)
        {
            IList<string> destinations;
            AlertsConfig config = ServerConfig.Instance.Alerts;
            if (!config.EnableAlertsEmailNotification || model == null
                || !model.AlertBehaviour.TryGetDestinations(AlertBehaviour.EActionType.SendEmail, out destinations))
            {
                return;
            }
            lock (m_lastAlertEmail)
            {
                DateTime last;
                if (m_lastAlertEmail.TryGetValue(model.AlertModelId, out last) && DateTime.UtcNow - last < config.AlertsEmailThrottleMS)
                {
                    g_tracer.Trace("Alert e-mail of " + model.ShortName + " held back: one went out " + (DateTime.UtcNow - last) + " ago.");
                    return;
                }
                try
                {
                    IEmailManager mail = m_coreServer.EmailManager;
                    EmailMessage message = mail.CreateEmailMessage();
                    message.Subject = model.ShortName;
                    message.Body = alert.DateTime + ": " + alert.Info.Description;
                    message.Recipients = destinations.Select(address =>
                    {
                        EmailRecipient recipient = mail.CreateEmailRecipient();
                        recipient.RecipientAddress = address;
                        return recipient;
                    }).ToArray();
                    mail.SendEmailMessage(message, SendMethod.UseSmtpServer);
                    m_lastAlertEmail[model.AlertModelId] = DateTime.UtcNow;
                }
                catch (Exception e)
                {
                    g_tracer.Error("Cannot send the e-mail of alert " + alert.Id + ".", e);
                }
            }
        }

        private void HandleAlertModelEvent(object sender, AlertModelEvent alertModelEvent)
        {
            var info = new ServerEventInfo();
            info["type"] = (int)alertModelEvent.EventType;
            info.Put("id", alertModelEvent.AlertModelId);
            if (alertModelEvent.OldValue != null)
            {
                info.Put("old", alertModelEvent.OldValue);
            }
            if (alertModelEvent.NewValue != null)
            {
                info.Put("new", alertModelEvent.NewValue);
            }
            Publish("AlertManager/AlertModel", info);
        }

        private void Publish(string name, ServerEventInfo info)
        {
            Action<object, PublishedEventArgs> handler = OnEvent;
            if (handler != null)
            {
                handler(this, new PublishedEventArgs(name, info));
            }
        }
    }
}
