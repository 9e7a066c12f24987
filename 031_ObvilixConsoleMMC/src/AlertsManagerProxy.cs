using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.SDK;
using Obvilix.Core.Common.Alerts;
using Obvilix.Console.Common;
using Obvilix.Common.Loadins;
using System.ServiceModel;

namespace Obvilix.Console.MMC
{
	/// <summary>
	/// Provides access to Obvilix alerts
	/// </summary>
	public class AlertsManagerProxy : IAlertsManager, IDisposable
	{
		/// <summary>
		/// CTor.  Requires a non-null core client.
		/// </summary>
		public AlertsManagerProxy (CoreServiceClient coreClient)
		{
			// This Assert only traces and does not throw, so a null client still reaches the lines
			// below. The dereference is deferred until the client is actually used.
			g_tracer.Assert(coreClient != null, "Must not construct AlertsManagerProxy with null CoreServiceClient."); 
			m_alertsClient = new AlertsManagerClient(coreClient, g_alertsServiceName, this);
			m_coreClient = coreClient; 
			m_alertSubscriptionManager = new AlertSubscriptionManager<AlertEventHandler>();
			m_alertModelSubscriptionManager = new AlertModelSubscriptionManager<AlertModelEventHandler>();
			m_lockObj = new object();
			m_alertModels = new Dictionary<AlertModelId, AlertModel>();
			// The cache is filled once at construction and is then kept current only by model
			// events arriving through NotifyAlertModelEventSubscribers. If this returns null, the
			// proxy starts with an empty cache.
			List<AlertModel> initialAlertModels = m_alertsClient.GetAlertModels();
			if (initialAlertModels != null)
			{
				foreach (AlertModel model in initialAlertModels)
				{
					// Duplicate ids in the initial list are not overwritten. The first model wins
					// and the later ones are only traced.
					AddModelToCache(model);
				}
			}
		}

		/// <summary>
		/// Adds a new alert to the alert module.  Each alert is associated with a particular alert model and specifies the current value of each of the model's variables.  Note that most users will not call this method directly, but instead will subscribe to model or behaviour events.
		/// </summary>
		public Alert AddAlert(AlertInfo alertInfo)
		{
			return m_alertsClient.AddAlert(alertInfo); 
		}

		/// <summary>
		/// Attempts to delete the alerts specified by the given ids.  Returns true on success.  The alerts must be locked by calling Lock.  When finished, the client should release the lock by calling Unlock. 
		/// </summary>
		public bool DeleteAlert(LockId key, List<AlertId> ids)
		{
			return m_alertsClient.DeleteAlert(key, ids); 
		}

		/// <summary>
		/// Updates the status of the alerts specified by ids to the given status.  Returns true on success.  The alerts must be locked by calling Lock.  When finished, the client should release the lock by calling Unlock. 
		/// </summary>
		public bool UpdateAlertStatus(LockId key, List<AlertId> ids, Alert.EStatus newStatus)
		{
			return m_alertsClient.UpdateAlertStatus(key, ids, newStatus); 
		}

		/// <summary>
		/// Attempts to retrieve an alert by ID.  If no alert is found with the given ID, returns null.
		/// </summary>
		public Alert GetAlertById(AlertId id)
		{
			return m_alertsClient.GetAlertById(id); 
		}

		/// <summary>
		/// Gets the ids of all existing alerts. 
		/// </summary>
		public List<AlertId> GetAlerts()
		{
			return m_alertsClient.GetAlerts(); 
		}

		/// <summary>
		/// Adds an alert model.  Each alert model represents a distinct type/format of alert that can be emitted by a product.  CoreServiceClient.RequestProductAlert is the recommended way to emit a product alert.
		/// </summary>
		public void AddAlertModel(AlertModel alertModel)
		{
			m_alertsClient.AddAlertModel(alertModel);
		}

		/// <summary>
		/// Attempts to delete the model identified by the alert model id.  Returns true on success.  The model must be locked by calling Lock.  When finished, the client should release the lock by calling Unlock.  Note that the alert model's product must be installed in order to delete a model. 
		/// </summary>
		public bool DeleteAlertModel(LockId key, AlertModelId id)
		{
			return m_alertsClient.DeleteAlertModel(key, id); 
		}

		/// <summary>
		/// Attempts to update the alert model specified by the given alert model parameter.  Returns true on success.  The alert model must already exist with that alert model's id.   The model must be locked by calling Lock.  When finished, the client should release the lock by calling Unlock. 
		/// </summary>
		public bool UpdateAlertModel(LockId key, AlertModel alertModel)
		{
			return m_alertsClient.UpdateAlertModel(key, alertModel); 
		}

		/// <summary>
		/// Updates the destinations for a given alert model and alert type in the database.  Returns true on success.  The model must be locked by calling Lock.  When finished, the client should release the lock by calling Unlock. 
		/// </summary>
		public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, string actionDestinationDescription)
		{
			return m_alertsClient.UpdateAlertModelDestinations(key, alertModel, alertActionTypeId, actionDestinationDescription); 
		}

		/// <summary>
		/// Returns the Alert Model with the given Id.  If the model is not found, returns null.
		/// </summary>
		public AlertModel GetAlertModelById(AlertModelId id)
		{
			AlertModel model = null; 
			lock(m_lockObj)
			{
				if (!m_alertModels.TryGetValue(id, out model))
				{
					g_tracer.Trace("Could not find alert model by id: " + id);
				}
				else
				{
					// Localization writes the display strings into the cached instance itself, so
					// every caller shares the same model object and a later lookup sees the same
					// values.
					LocalizeAlertModelDisplayStrings(model); 
				}
			}
			return model;
		}

		/// <summary>
		/// Gets all alert models. 
		/// </summary>
		public List<AlertModel> GetAlertModels()
		{
			List<AlertModel> models = new List<AlertModel>(); 
			lock(m_lockObj)
			{
				// Snapshots the values into a new list while holding the lock, so the caller can
				// enumerate the result after the lock is released. The AlertModel objects inside
				// the list are still the cached ones.
				models = m_alertModels.Values.ToList();
				foreach (AlertModel model in models)
				{
					// Calls back into the same lock. Monitor locks are re-entrant on one thread,
					// so the nested lock in LocalizeAlertModelDisplayStrings cannot deadlock here.
					LocalizeAlertModelDisplayStrings(model);
				}
			}
			return models; 
		}

		/// <summary>
		/// Gets the display name of the installed product for which this alert model was defined.
		/// </summary>
		public string GetAlertModelProductDisplayName(AlertModelId id)
		{
			return m_alertsClient.GetAlertModelProductDisplayName(id); 
		}

		/// <summary>
		/// Registers the given callback to the alert event specified by alertId and type.  The callback will be invoked when the event occurs.
		/// </summary>
		public void SubscribeToAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
		{
			if (callback == null)
			{
				g_tracer.Trace("Subscribed to alert events with null callback.  Ignoring.");
				return;
			}

			m_alertSubscriptionManager.SubscribeToAlertEvents(alertId, eventType, callback);
		}

		/// <summary>
		/// Unregisters the given callback from the alert event specified by alertId and type.  
		/// </summary>
		public void UnsubscribeFromAlertEvents(AlertId alertId, AlertEvent.EAlertEventType eventType, AlertEventHandler callback)
		{
			m_alertSubscriptionManager.UnsubscribeFromAlertEvents(alertId, eventType, callback);
		}

		/// <summary>
		/// Registers the given callback to the alert model event specified by id and type.  The callback will be invoked when the event occurs.
		/// </summary>
		public void SubscribeToAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
		{
			if (callback == null)
			{
				g_tracer.Trace("Subscribed to alert model events with null callback.  Ignoring.");
				return;
			}

			m_alertModelSubscriptionManager.SubscribeToEvents(id, eventType, callback);
		}

		/// <summary>
		/// Unregisters the given callback from the alert model event specified by id and type.  
		/// </summary>
		public void UnsubscribeFromAlertModelEvents(AlertModelId id, AlertModelEvent.EAlertModelEventType eventType, AlertModelEventHandler callback)
		{
			m_alertModelSubscriptionManager.UnsubscribeFromEvents(id, eventType, callback);
		}

		#region ILockable<List<AlertModelId>>
		/// <summary>
		/// Locks the alert models specified by ids.  Returns a LockId that must be used for future operations on the alert models. 
		/// </summary>
		public LockId Lock(List<AlertModelId> ids)
		{
			return m_alertsClient.Lock(ids);
		}

		/// <summary>
		/// Returns true if any of the alert models specified by ids are locked. 
		/// </summary>
		public bool IsAnyPartLocked(List<AlertModelId> ids)
		{
			return m_alertsClient.IsLocked(ids);
		}

		/// <summary>
		/// Unlocks a set of alert models specified by ids with the locking key.  Returns true if the unlock was successful.  Subsequent operations on the given alert models will fail unless they are locked again with a subsequent Lock call. 
		/// </summary>
		public bool Unlock(LockId key, List<AlertModelId> ids)
		{
			return m_alertsClient.Unlock(key, ids);
		}
		#endregion ILockable<List<AlertModelId>> 

		#region ILockable<List<AlertId>>

		/// <summary>
		/// Locks the alerts specified by ids.  Returns a LockId that must be used for future operations on the alerts. 
		/// </summary>
		public LockId Lock(List<AlertId> ids)
		{
			return m_alertsClient.Lock(ids);
		}

		/// <summary>
		/// Returns true if any of the alerts specified by ids are locked. 
		/// </summary>
		public bool IsAnyPartLocked(List<AlertId> ids)
		{
			return m_alertsClient.IsLocked(ids);
		}

		/// <summary>
		/// Unlocks a set of alerts specified by ids with the locking key.  Returns true if the unlock was successful.  Subsequent operations on the given alerts will fail unless they are locked again with a subsequent Lock call. 
		/// </summary>
		public bool Unlock(LockId key, List<AlertId> ids)
		{
			return m_alertsClient.Unlock(key, ids);
		}

		#endregion ILockable<List<AlertId>>

		#region IDisposable
		public void Dispose()
		{
			m_alertsClient.Dispose(); 
		}

		#endregion IDisposable

		#region Proxy Methods
		internal void NotifyAlertEventSubscribers(AlertEvent alertEvent)
		{
			List<AlertEventHandler> subscribers = m_alertSubscriptionManager.GetSubscribers(alertEvent);
			if (subscribers != null)
			{
				foreach (AlertEventHandler handler in subscribers)
				{
					// Handlers run synchronously on the thread that delivers the event. An
					// exception in one handler stops the rest of the list from being called.
					handler.Invoke(this, alertEvent); 
				}
			}
		}

		internal void NotifyAlertModelEventSubscribers(AlertModelEvent alertModelEvent)
		{
			// The cache is updated before any subscriber runs, so a handler that calls
			// GetAlertModelById or GetAlertModels already sees the added, updated or removed
			// model.
			HandleAlertModelEvent(alertModelEvent);

			List<AlertModelEventHandler> subscribers = m_alertModelSubscriptionManager.GetSubscribers(alertModelEvent);
			if (subscribers != null)
			{
				foreach (AlertModelEventHandler handler in subscribers)
				{
					// Handlers run in list order on the delivering thread. A throwing handler
					// skips the handlers that follow it, but the cache has already been changed.
					handler.Invoke(this, alertModelEvent);
				}
			}
		}
		#endregion Proxy Methods

		#region Private Methods

		private void AddModelToCache(AlertModel model)
		{
			lock (m_lockObj)
			{
				// An Added event for an id that is already cached leaves the existing entry in
				// place. Use the Updated event to replace an entry.
				if (!m_alertModels.ContainsKey(model.AlertModelId))
				{
					m_alertModels.Add(model.AlertModelId, model);
				}
				else
				{
					g_tracer.Trace("Tried to add alert model to cache for model already present in cache:" + model.AlertModelId); 
				}
			}
		}

		private void DeleteModelFromCache(AlertModelId modelId)
		{
			bool deleted = false;
			lock (m_lockObj)
			{
				deleted = m_alertModels.Remove(modelId);
				if (!deleted)
				{
					g_tracer.Trace("Alert model deleted event received for alert that is not present in cache:" + modelId); 
				}
			}
		}

		private void UpdateModelInCache(AlertModel model)
		{
			lock (m_lockObj)
			{
				// An Updated event for a model that is not cached is only traced and never inserts
				// the model. If the Added event is missed, that model stays absent until a new
				// proxy is constructed.
				if (m_alertModels.ContainsKey(model.AlertModelId))
				{
					m_alertModels[model.AlertModelId] = model;
				}
				else
				{
					g_tracer.Trace("Alert model updated event received for alert that is not present in cache:" + model.AlertModelId); 
				}
			}
		}

		private void HandleAlertModelEvent(AlertModelEvent alertModelEvent)
		{
			// Only the event and its id are checked here. For Added and Updated, NewValue is
			// dereferenced in the cache helpers, so a null NewValue fails there.
			if (alertModelEvent == null || null == alertModelEvent.AlertModelId)
			{
				g_tracer.Error("Alert model event received with null values for required fields.");
				return; 
			}

			switch (alertModelEvent.EventType)
			{
				case AlertModelEvent.EAlertModelEventType.Added:
					// The cache is keyed by NewValue.AlertModelId, not by the event's
					// AlertModelId. The two are assumed to match.
					AddModelToCache(alertModelEvent.NewValue); 
					break;
				case AlertModelEvent.EAlertModelEventType.Deleted:
					DeleteModelFromCache(alertModelEvent.AlertModelId); 
					break;
				case AlertModelEvent.EAlertModelEventType.Updated:
					UpdateModelInCache(alertModelEvent.NewValue); 
					break;
				default:
					g_tracer.Trace("Unrecognized alert model event: " + alertModelEvent);
					break;
			}
		}

		private void LocalizeAlertModelDisplayStrings(AlertModel model)
		{
			lock (m_lockObj)
			{
				Loadin loadin;

				string name = string.Empty;
				string description = string.Empty;

				if (null == model)
				{
					g_tracer.Warning("AlertsManagerProxy: LocalizeAlertModelDisplayStrings called with null parameters.");
					return;
				}
				// The loadin is looked up by product id each time. If the product is not
				// installed, the model keeps whatever ShortName and LongDescription it already
				// has.
				loadin = m_coreClient.LoadinManager.FindLoadin(model.AlertModelId.ProductId);
				if (loadin != null)
				{
					name = loadin.GetAlertModelShortNameDisplayString(model.AlertModelId);
					// A null display string means no localization is available, so the existing
					// text is kept instead of being overwritten with null.
					if (name != null)
					{
						model.ShortName = name;
					}

					description = loadin.GetAlertModelDescriptionDisplayString(model.AlertModelId);
					if (description != null)
					{
						model.LongDescription = description;
					}
				}
				else
				{
					g_tracer.Trace("LocalizeAlertModelDisplayStrings could not get product info for product " + model.AlertModelId.ProductId + ".  Product may be uninstalled?");
				}
			}
		}
		#endregion Private Methods

		#region Data Members
		private const string g_alertsServiceName = "AlertsManager.svc"; 
		private readonly AlertsManagerClient m_alertsClient;
		private readonly CoreServiceClient m_coreClient;
		private readonly AlertSubscriptionManager<AlertEventHandler> m_alertSubscriptionManager;
		private readonly AlertModelSubscriptionManager<AlertModelEventHandler> m_alertModelSubscriptionManager; 

		// Cache of Alert Models.
		private readonly object m_lockObj;
		private readonly Dictionary<AlertModelId, AlertModel> m_alertModels;
		#endregion Data Members

		#region Utility
		private static Tracing g_tracer = new Tracing("CoreConsole", "AlertsManager"); 
		/// <summary>
		/// This constructor exists only to trap misuse. It leaves every readonly field null, so any
		/// member call after it would fail.
		/// </summary>
		private AlertsManagerProxy ()
		{
			g_tracer.Assert(false, "AlertsManagerProxy: Must not use default constructor.");
		}
		#endregion Utility
	}
}
