/*
 * Keeps the alert model definitions held in an operational store and a reporting store in step
 * with the models that installed loadins declare, and serves reads and locked edits of those
 * models. Initialize must run first: it reconciles both stores with the loadin models and moves
 * the manager to Ready. Until then every public method returns a neutral value without touching
 * the stores. Every public method serializes on one monitor. Edits require a LockId from Lock that
 * covers the model's id, then write to the operational store, notify subscribers through the
 * AlertsManager, and mirror the change into the reporting store.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.Services;
using Obvilix.Common.Loadins;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Core.Common.Alerts;
using System.Linq;

namespace Obvilix.Core.Server.Alerts
{
    /// <summary>
    /// Implements ILockable over lists of model ids, so callers lock a set of models, edit them
    /// with the returned key, and then unlock with the same key and ids.
    /// </summary>
    internal class AlertModelManager : ILockable<List<AlertModelId>>
    {
        /// <summary>
        /// One tracer is shared by all instances for assertions, warnings and trace output.
        /// </summary>
        private static Tracing g_tracer = new Tracing("CoreServer", "AlertsManager");

        /// <summary>
        /// Guards m_state and serializes all store access and notifications. Private helpers lock
        /// it again while their caller already holds it, which is allowed because a monitor can be
        /// re-entered by the thread that owns it.
        /// </summary>
        private object m_lockObj;
        private LoadinManagerServer m_loadinManager;
        /// <summary>
        /// This is the operational store. Subscriber notifications depend only on the results from
        /// this store.
        /// </summary>
        private AlertsDataStoreAccess m_alertDataStoreAccess;
        /// <summary>
        /// This is the reporting store. It is written after the operational store, and its return
        /// values are not checked.
        /// </summary>
        private AlertsReportingDataStoreaAccess m_alertDataStoreAccessForRDB;
        private AlertsManager m_alertsManager;
        private LockManager<List<AlertModelId>> m_lockManager;
        /// <summary>
        /// Gives direct access to the lock manager without taking m_lockObj or checking the state.
        /// </summary>
        internal LockManager<List<AlertModelId>> ModelLockManager { get { return m_lockManager; } }

        private enum EState
        {
            NotReady,
            Ready
        };
        /// <summary>
        /// It starts as NotReady, and only Initialize moves it to Ready. No code path sets it back,
        /// so a manager that is Ready stays Ready.
        /// </summary>
        private EState m_state;

        /// <summary>
        /// Leaves every collaborator null and the state at its default of NotReady, the first enum
        /// member, so every public method returns early after a warning.
        /// </summary>
        public AlertModelManager()
        {
            g_tracer.Assert(false, "AlertModelManager: Must not use default constructor.");
        }

        /// <remarks>
        /// This constructor does not throw exceptions.
        /// </remarks>
        public AlertModelManager(LoadinManagerServer loadinManager, AlertsManager alertsManager, AlertsDataStoreAccess alertDataStoreAccess, AlertsReportingDataStoreaAccess alertDataStoreAccessForRDB)
        {
            // These are assertions only. Execution continues even when an argument is null. The
            // reporting store argument is not asserted.
            g_tracer.Assert(null != loadinManager, "Must not construct AlertModelManager with null LoadinManagerServer.");
            g_tracer.Assert(null != alertsManager, "Must not construct AlertModelManager with null AlertsManager.");
            g_tracer.Assert(null != alertDataStoreAccess, "Must not construct AlertModelManager with null AlertsDataStoreAccess.");
            m_lockObj = new object();
            m_loadinManager = loadinManager;
            m_alertDataStoreAccess = alertDataStoreAccess;
            m_alertDataStoreAccessForRDB = alertDataStoreAccessForRDB;
            m_alertsManager = alertsManager;
            // The lock manager is given the two list strategies from its own type, which it uses
            // to compare the id lists held under each key.
            m_lockManager = new LockManager<List<AlertModelId>>(LockManager<List<AlertModelId>>.ListCollisionDetectorStrategy<AlertModelId>, LockManager<List<AlertModelId>>.ListSubsetDetectorStrategy<AlertModelId>);
            m_state = EState.NotReady;
        }

        /// <summary>
        /// This method must be called before other methods.
        /// </summary>
        /// <exception cref="InitializationFailedException">
        /// Thrown when an unexpected condition causes the initialization to fail.the mode can not be loaded.
        /// </exception>
        /// <exception cref="DataStoreException">
        /// Thrown if a DataStore specific error occurrs.
        /// </exception>
        /// <remarks>
        /// This method should be fast.
        /// </remarks>
        public void Initialize()
        {
            lock (m_lockObj)
            {
                // A second call is logged and ignored, so repeated initialization does not run the
                // reconciliation twice.
                if (EState.Ready == m_state)
                {
                    g_tracer.Trace("AlertModelManager: Initialize called in wrong state.");
                    return;
                }

                // Exceptions from the reconciliation propagate before the state changes. The
                // manager therefore stays NotReady and Initialize can be called again.
                UpdateAndPruneModels();
                m_state = EState.Ready;
            }
        }

        /// <summary>
        /// Changes the given model in place, replacing its short name and description with the
        /// strings supplied by the owning loadin. Callers get back the same object they passed in.
        /// </summary>
        private void LocalizeAlertModelDisplayStrings(AlertModel model)
        {
            string str;

            lock (m_lockObj)
            {
                str = string.Empty;
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: LocalizeAlertModelDisplayStrings called in wrong state.");
                    return;
                }
                if (null == model)
                {
                    g_tracer.Warning("AlertModelManager: LocalizeAlertModelDisplayStrings called with null parameters.");
                    return;
                }

                // If no loadin is found for the product id, the strings read from the store are
                // left unchanged.
                Loadin loadin = m_loadinManager.FindLoadin(model.AlertModelId.ProductId);
                if (null != loadin)
                {
                    //otherwise use what was read from the datastore.
                    str = loadin.GetAlertModelShortNameDisplayString(model.AlertModelId);
                    // Each string is replaced only when the loadin returns a non-null value. A
                    // loadin can therefore override the name and leave the description as stored.
                    if (null != str)
                        model.ShortName = str;
                    str = loadin.GetAlertModelDescriptionDisplayString(model.AlertModelId);
                    if (null != str)
                        model.LongDescription = str;
                }
                else
                {
                    g_tracer.Trace("LocalizeAlertModelDisplayStrings could not get product info for product " + model.AlertModelId.ProductId + ".  Product may be uninstalled?");
                }
            }
        }

        public void AddAlertModel(AlertModel alertModel)
        {
            g_tracer.Trace("AddAlertModel entered.");

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: AddAlertModel called in wrong state.");
                    return;
                }
                if (null == alertModel || null == alertModel.AlertModelId)
                {
                    g_tracer.Warning("AlertModelManager: AddAlertModel called with null parameters.");
                    return;
                }

                // Subscribers receive a Create event, with no old model, only when the operational
                // store reports the add succeeded.
                if (m_alertDataStoreAccess.AddAlertModel(alertModel) == true)
                {
                    AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.Create, alertModel.AlertModelId, null, alertModel);
                    m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
                }

                // The reporting store add runs whatever the operational result was, so a model can
                // be added there even if the operational add returned false.
                m_alertDataStoreAccessForRDB.AddAlertModel(alertModel);
            }
        }

        public bool DeleteAlertModel(LockId key, AlertModelId id)
        {
            g_tracer.Trace("DeleteAlertModel entered.");

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: DeleteAlertModel called in wrong state.");
                    return false;
                }

                if (null == key ||
                    null == id)
                {
                    g_tracer.Warning("AlertModelManager: DeleteAlertModel called with null parameters.");
                    return false;
                }
                // The key must already hold a lock on this id; a lock on any other set is refused.
                // Because the state was checked above under the same monitor, the NotReady branch
                // of IsEveryPartLocked is never reached from here.
                if (!IsEveryPartLocked(key, new List<AlertModelId> { id }))
                {
                    g_tracer.Error(String.Format("Cannot remove alert model {0} because the key {1} is invalid.", id, key));
                    return false;
                }

                AlertModel alertModelToDelete = null;
                AlertModel alertModelToDeleteFromRDB = null;
                // Both reads share one try block. If the operational read throws, both models stay
                // null. If only the reporting read throws, the operational model is set and the
                // reporting model stays null, so the reporting delete below is skipped.
                try
                {
                    alertModelToDelete = m_alertDataStoreAccess.GetAlertModelById(id);
                    alertModelToDeleteFromRDB = m_alertDataStoreAccessForRDB.GetAlertModelById(id);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alert model by id: " + id.ToString(true) + ".", e);
                }
                // A lookup failure is treated the same as a missing model, and the method returns
                // false.
                if (null != alertModelToDelete)
                {
                    // The Delete event carries the old model and a null new model. It is raised
                    // only on operational success, and the method returns false if that
                    // delete reports failure.
                    if (m_alertDataStoreAccess.DeleteAlertModel(id) == true)
                    {
                        AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.Delete, id, alertModelToDelete, null);
                        m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
                    }
                    else
                    {
                        g_tracer.Trace("AlertModelManager: DeleteAlertModel could not delete the model from the data store.");
                        return false;
                    }
                }
                else
                {
                    g_tracer.Trace("AlertModelManager: DeleteAlertModel called for model that does not exist.");
                    return false;
                }

                // The model is deleted from the reporting store only if it was found there. This
                // result does not affect the return value, which is true once the operational
                // delete has succeeded.
                if (null != alertModelToDeleteFromRDB)
                {
                    m_alertDataStoreAccessForRDB.DeleteAlertModel(id);
                }
            }
            return true;
        }

        public bool UpdateAlertModel(LockId key, AlertModel alertModel)
        {
            g_tracer.Trace("UpdateAlertModel entered.");

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: UpdateAlertModel called in wrong state.");
                    return false;
                }

                if (null == key ||
                    null == alertModel ||
                    null == alertModel.AlertModelId)
                {
                    g_tracer.Warning("AlertModelManager: UpdateAlertModel called with null parameters.");
                    return false;
                }

                // This uses the same lock-key rule as DeleteAlertModel: the key must cover the id
                // of the incoming model.
                if (!IsEveryPartLocked(key, new List<AlertModelId> { alertModel.AlertModelId }))
                {
                    g_tracer.Error(String.Format("Cannot remove alert model {0} because the key {1} is invalid.", alertModel.AlertModelId, key));
                    return false;
                }

                AlertModel alertModelToUpdate = null;
                AlertModel alertModelToUpdateFromRDB = null;
                // A DataStoreException leaves the lookups null. If the operational copy is
                // missing, the method returns false. If only the reporting copy is missing, the
                // reporting update is skipped.
                try
                {
                    alertModelToUpdate = m_alertDataStoreAccess.GetAlertModelById(alertModel.AlertModelId);
                    alertModelToUpdateFromRDB = m_alertDataStoreAccessForRDB.GetAlertModelById(alertModel.AlertModelId);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alert model by id: " + alertModel.AlertModelId.ToString(true) + ".", e);
                }
                if (null != alertModelToUpdate)
                {
                    // If this returns false, no events are sent. The method still goes on to the
                    // reporting update and returns true.
                    if (m_alertDataStoreAccess.UpdateAlertModel(alertModel) == true)
                    {
                        List<Alert> alertsRelatedToModel = null;
                        try
                        {
                            // If reading the related alerts fails, the ModelChanged alert event is
                            // skipped, but the model Update event below is still sent.
                            alertsRelatedToModel = m_alertDataStoreAccess.GetAlertsByModel(alertModel.AlertModelId);
                        }
                        catch (DataStoreException e)
                        {
                            g_tracer.Error("DataStoreException while getting alerts by model: " + alertModel.AlertModelId.ToString(true) + ".", e);
                        }

                        if (null != alertsRelatedToModel)
                        {
                            // Every alert that references the model is listed in one ModelChanged
                            // event carrying the stored model as old and the caller's model as
                            // new. For example, alerts 4 and 9 under the model give a single event
                            // with ids 4 and 9.
                            List<AlertId> alertsForModelThatAreAffected = alertsRelatedToModel.Select(alert => alert.Id).ToList();
                            // The alert subscribers are notified before the model subscribers.
                            var e = new AlertEvent(AlertEvent.EAlertEventType.ModelChanged, alertsForModelThatAreAffected, alertModelToUpdate, alertModel);
                            m_alertsManager.NotifyAlertSubscribers(e);
                        }
                        // The old model is the copy read from the store before the update, not
                        // localized. The new model is the object the caller passed in.
                        AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.Update, alertModel.AlertModelId, alertModelToUpdate, alertModel);
                        m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
                    }
                }
                else
                {
                    g_tracer.Trace("AlertModelManager: UpdateAlertModel called for model that does not exist.");
                    return false;
                }

                if (null != alertModelToUpdateFromRDB)
                {
                    m_alertDataStoreAccessForRDB.UpdateAlertModel(alertModel);
                }
            }
            return true;
        }

        /// <summary>
        /// Works like UpdateAlertModel, but passes the action type and destination description
        /// through to both stores and sends only a model Update event. No alert event is sent.
        /// </summary>
        public bool UpdateAlertModelDestinations(LockId key, AlertModel alertModel, AlertBehaviour.EActionType alertActionTypeId, String actionDestinationDescription)
        {
            g_tracer.Trace("UpdateAlertModelDestinations entered.");

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: UpdateAlertModelDestinations called in wrong state.");
                    return false;
                }

                if (null == key ||
                    null == alertModel ||
                    null == alertModel.AlertModelId)
                {
                    g_tracer.Warning("AlertModelManager: UpdateAlertModelDestinations called with null parameters.");
                    return false;
                }
                if (!IsEveryPartLocked(key, new List<AlertModelId> { alertModel.AlertModelId }))
                {
                    g_tracer.Error(String.Format("Cannot update alert model {0} because the key {1} is invalid.", alertModel.AlertModelId, key));
                    return false;
                }

                AlertModel alertModelToUpdate = null;
                AlertModel alertModelToUpdateFromRDB = null;
                try
                {
                    alertModelToUpdate = m_alertDataStoreAccess.GetAlertModelById(alertModel.AlertModelId);
                    alertModelToUpdateFromRDB = m_alertDataStoreAccessForRDB.GetAlertModelById(alertModel.AlertModelId);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alert model by id: " + alertModel.AlertModelId.ToString(true) + ".", e);
                }
                if (null != alertModelToUpdate)
                {
                    // A false result here sends no event. The reporting update below still runs
                    // and the method still returns true.
                    if (m_alertDataStoreAccess.UpdateAlertModelDestinations(alertModel, alertActionTypeId, actionDestinationDescription) == true)
                    {
                        AlertModelEvent alertModelEvent = new AlertModelEvent(AlertModelEvent.EAlertModelEventType.Update, alertModel.AlertModelId, alertModelToUpdate, alertModel);
                        m_alertsManager.NotifyAlertModelSubscribers(alertModelEvent);
                    }
                }
                else
                {
                    g_tracer.Trace("AlertModelManager: UpdateAlertModelDestinations called for model that does not exist.");
                    return false;
                }

                if (null != alertModelToUpdateFromRDB)
                {
                    m_alertDataStoreAccessForRDB.UpdateAlertModelDestinations(alertModel, alertActionTypeId, actionDestinationDescription);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the operational store's model with loadin display strings applied. It returns
        /// null when not Ready, when id is null, when the model is absent, or when the read throws
        /// DataStoreException.
        /// </summary>
        public AlertModel GetAlertModelById(AlertModelId id)
        {
            g_tracer.Trace("GetAlertModelById entered.");

            AlertModel model = null;

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: GetAlertModelById called in wrong state.");
                    return model;
                }
                if (null == id)
                {
                    g_tracer.Warning("AlertModelManager: GetAlertModelById called with null parameters.");
                    return model;
                }

                try
                {
                    model = m_alertDataStoreAccess.GetAlertModelById(id);
                    // A null model from the store is passed in here.
                    // LocalizeAlertModelDisplayStrings logs a warning and returns, so the
                    // not-found trace below still runs.
                    LocalizeAlertModelDisplayStrings(model);
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alert model: by id " + id.ToString(true) + ".", e);
                }

                if (null == model)
                {
                    g_tracer.Trace("AlertsModelManager: GetAlertModelById called for a model that cannot be found: " + id.ToString(true));
                }

                return model;
            }
        }

        /// <summary>
        /// Returns an empty list when not Ready, and also when the store read throws
        /// DataStoreException, because the initial empty list is never replaced in that case.
        /// </summary>
        public List<AlertModel> GetAlertModels()
        {
            g_tracer.Trace("GetAlertModels entered.");

            List<AlertModel> models = new List<AlertModel>();

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Trace("AlertModelManager: GetAlertModels called in wrong state.");
                    return models;
                }

                try
                {
                    models = m_alertDataStoreAccess.GetAlertModels();
                    // Each model is localized in place before the list is returned.
                    foreach (AlertModel model in models)
                    {
                        LocalizeAlertModelDisplayStrings(model);
                    }
                }
                catch (DataStoreException e)
                {
                    g_tracer.Error("DataStoreException while getting alert models.", e);
                }

                return models;
            }
        }

        /// <summary>
        /// Returns the display name of the loadin that owns the model's product. It returns an
        /// empty string when not Ready, when id is null, or when no loadin info is found for that
        /// product.
        /// </summary>
        public String GetAlertModelProductDisplayName(AlertModelId id)
        {
            String returnString = String.Empty;

            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: GetAlertModelProductDisplayName called in wrong state.");
                    return returnString;
                }
                if (null == id)
                {
                    g_tracer.Warning("AlertModelManager: GetAlertModelProductDisplayName called with null parameters.");
                    return returnString;
                }

                var loadinInfo = m_loadinManager.FindLoadinInfo(id.ProductId);
                if (null != loadinInfo)
                {
                    returnString = loadinInfo.DisplayName;
                }
                else
                {
                    g_tracer.Trace("GetAlertModelProductDisplayName could not get product info for product " + id.ProductId + ".  Product may be uninstalled?");
                }
                return returnString;
            }
        }

        /// <summary>
        /// Method to Lock an AlertModel.
        /// To prevent deadlocks, all AlertModels given must all be able to be locked.
        /// </summary>
        /// <param name="ids">List of AlertModel Ids to be locked</param>
        /// <exception cref="System.ArgumentNullException">id parameter is null</exception>
        /// <exception cref="CannotLockAnyPartException">Thrown when at least one member of ids is currently locked</exception>
        /// <exception cref="LockManagerFullException">
        /// Thrown if the operation fails because the Lock Manager is full.
        /// </exception>
        public LockId Lock(List<AlertModelId> ids)
        {
            g_tracer.Trace("AlertModelManager.Lock entered.");
            lock (m_lockObj)
            {
                // Returns null instead of a key when not Ready. Callers cannot tell this apart
                // from a failure by anything other than checking for null.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: Lock called in wrong state.");
                    return null;
                }

                // Exceptions from the lock manager, such as a collision with an existing lock or a
                // full manager, propagate to the caller with m_lockObj released.
                return ModelLockManager.Lock(ids);
            } // Exit the lock.
        }

        /// <summary>
        /// Method that will check if any of these models are currently locked.
        /// It differs from Lock in that it will not attempt to Lock the given list.
        /// </summary>
        /// <param name="ids">List of AlertModel IDs to be checked for lockage.</param>
        /// <exception cref="System.ArgumentNullException">Must not pass in a null list of ids.</exception>
        public bool IsAnyPartLocked(List<AlertModelId> ids)
        {
            g_tracer.Trace("AlertModelManager.IsAnyPartLocked entered.");
            lock (m_lockObj)
            {
                // Reports the models as locked when not Ready, so a caller that checks before
                // editing will hold back.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: IsAnyPartLocked called in wrong state.");
                    return true;
                }

                return ModelLockManager.IsAnyPartLocked(ids);
            } // Exit the lock.
        }

        /// <summary>
        /// Method to Unlock an AlertModel.
        /// </summary>
        /// <param name="key">A lock key</param>
        /// <exception cref="System.ArgumentNullException">Key parameter is null</exception>
        /// <exception cref="InvalidLockKeyException">Key is null or does not correspond to a current lock.</exception>
        public bool Unlock(LockId key, List<AlertModelId> ids)
        {
            g_tracer.Trace("AlertModelManager.Unlock entered.");
            lock (m_lockObj)
            {
                // Reports success when not Ready, although nothing was unlocked.
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: Unlock called in wrong state.");
                    return true;
                }

                return ModelLockManager.Unlock(key, ids);
            } // Exit the lock.
        }

        /// <remarks>
        /// Removes AlertModels from the database that no longer have Loadins defining them.
        /// It is assumed that all Loadins have already been initialized.
        /// </remarks>
        private void UpdateAndPruneAlertModels(List<AlertModel> i_loadinModels, List<AlertModel> alertModels, bool isODB)
        {
            // The loadin list is copied because matches are removed as they are found. This leaves
            // the shared list intact for the second store's pass.
            List<AlertModel> unaddedLoadinModels = new List<AlertModel>();
            unaddedLoadinModels.AddRange(i_loadinModels);

            foreach (AlertModel td in alertModels)
            {
                // Matching relies on AlertModel equality as List.Remove applies it, and removes
                // only the first equal entry. For example, loadin models A, B and stored models A,
                // C: A is kept, C is judged below, and B is left over and added.
                if (unaddedLoadinModels.Remove(td))
                {
                    g_tracer.Trace("Keeping model found in both loadins and db: " + td);
                    continue;
                }
                else
                {
                    List<Alert> alertsRelatedToModel = null;
                    if (isODB)
                    {
                        alertsRelatedToModel = m_alertDataStoreAccess.GetAlertsByModel(td.AlertModelId);
                    }
                    else
                    {
                        alertsRelatedToModel = m_alertDataStoreAccessForRDB.GetAlertsByModel(td.AlertModelId);
                    }

                    // A model is deleted only when the alert query returns an empty list. A null
                    // result counts as "referenced", and the model is kept.
                    if (null != alertsRelatedToModel && 0 == alertsRelatedToModel.Count)
                    {
                        if (isODB)
                        {
                            if (m_alertDataStoreAccess.DeleteAlertModel(td.AlertModelId) == true)
                            {
                                g_tracer.Trace("Deleting model found in db but not in loadins and not referenced by any alerts: " + td);
                            }
                        }
                        else
                        {
                            if (m_alertDataStoreAccessForRDB.DeleteAlertModel(td.AlertModelId) == true)
                            {
                                g_tracer.Trace("Deleting model found in db but not in loadins and not referenced by any alerts: " + td);
                            }
                        }
                    }
                    else
                    {
                        g_tracer.Trace("Keeping model found in db but not in loadins and currently referenced by existing alerts: " + td);
                    }
                }
            }

            // Whatever stays unmatched is added. If a loadin model appears twice in the loadin
            // list and once in the store, the second copy is added again here.
            foreach (AlertModel loadinAlertModel in unaddedLoadinModels)
            {
                g_tracer.Trace("Keeping model found in loadins but not in db: " + loadinAlertModel);

                if (isODB)
                {
                    m_alertDataStoreAccess.AddAlertModel(loadinAlertModel);
                }
                else
                {
                    m_alertDataStoreAccessForRDB.AddAlertModel(loadinAlertModel);
                }
            }
        }

        private void UpdateAndPruneModels()
        {
            // All loadins' models are collected once and used for both stores. Loadins that return
            // a null model list are skipped.
            List<AlertModel> loadinAlertModels = new List<AlertModel>();

            //get all models in loadins and store them in loadinModels list.
            foreach (Loadin loadin in m_loadinManager.Loadins)
            {
                IList<AlertModel> loadinModels = loadin.AlertModels;
                if (null != loadinModels)
                {
                    loadinAlertModels.AddRange(loadinModels);
                }
            }
            {
                List<AlertModel> alertModels = m_alertDataStoreAccess.GetAlertModels();
                {
                    // Both stores are read before either is pruned. No exception is caught here,
                    // so any failure aborts Initialize.
                    List<AlertModel> reportingAlertModels = m_alertDataStoreAccessForRDB.GetAlertModels();
                    UpdateAndPruneAlertModels(loadinAlertModels, alertModels, /*isODB*/ true);
                    UpdateAndPruneAlertModels(loadinAlertModels, reportingAlertModels, /*isODB*/ false);
                }
            }
        }

        /// <summary>
        /// Checks whether the key holds a lock on every id given. It returns true when not Ready,
        /// although the public callers check the state first under the same monitor.
        /// </summary>
        private bool IsEveryPartLocked(LockId key, List<AlertModelId> ids)
        {
            g_tracer.Trace("AlertModelManager.IsEveryPartLocked entered.");
            lock (m_lockObj)
            {
                if (EState.NotReady == m_state)
                {
                    g_tracer.Warning("AlertModelManager: IsEveryPartLocked called in wrong state.");
                    return true;
                }

                return ModelLockManager.IsEveryPartLocked(key, ids);
            } // Exit the lock.
        }
    }
}
