/*
 * Keeps server-side session records in memory, keyed by random Guid handles, along with a separate
 * map from workstation identifiers to those handles. One shared instance holds both dictionaries.
 * One static lock guards every access to the session records, and another guards every access to
 * the workstation map, so the two maps are never updated together. A caller stores a SessionState
 * with SetSessionState and keeps the returned handle, which every other session method requires.
 * The caller can link that handle to a workstation, then use it with SessionStateIsValid and
 * DecrementNumUses. Expiry is tracked per record in a flag that stays set once raised, unless the
 * lifetime is zero.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Common.Server.Security
{
    public class SessionManager
    {

        /// <summary>
        /// Private, so g_instance is the only object ever built, and every caller shares the same
        /// two dictionaries.
        /// </summary>
        private SessionManager()
        {
            m_workstationToSessionHandleDictionary = new Dictionary<Obvilix.Console.Common.WorkstationId,Guid>();
            m_sessionStateDictionary = new System.Collections.Generic.Dictionary<Guid, SessionStateData>();
        }

        public static SessionManager Instance
        {
            get { return g_instance; }
        }

        /// <summary>
        /// An unknown handle is ignored, because Dictionary.Remove just returns false. Workstation
        /// entries that still point at this handle stay in the lookup table.
        /// </summary>
        public void RemoveSessionState(System.Guid handle)
        {
            lock (g_syncSessionState)
            {
                if (System.Guid.Empty == handle)
                {
                    throw new System.ArgumentException("In SessionManager.RemoveSessionState(): handle to remove cannot have a value of zero");
                }

                this.m_sessionStateDictionary.Remove(handle);
            }
        }


        /// <summary>
        /// Returns null for an unknown handle. Otherwise it returns a newly built SessionState, so
        /// assigning fields on the result does not change the stored record.
        /// </summary>
        public SessionState GetSessionState(System.Guid handle)
        {
            lock (g_syncSessionState)
            {
                if (System.Guid.Empty == handle)
                {
                    throw new System.ArgumentException("In SessionManager.GetSessionState(): handle to Get SessionState from cannot have a value of zero");
                }

                SessionStateData ssData;
                bool bFoundIt = this.m_sessionStateDictionary.TryGetValue(handle, out ssData);
                if (!bFoundIt)
                {
                    return null;
                }

                // The key is rebuilt as a new SymmetricKey from the stored key bytes instead of
                // handing out the stored key object.
                SessionState theState = new SessionState();
                theState.VersionNumber = ssData.sessionState.VersionNumber;
                theState.SessionId = ssData.sessionState.SessionId;
                theState.SessionKey = new SymmetricKey(ssData.sessionState.SessionKey.KeyBytes);
                theState.SessionStartTime = ssData.sessionState.SessionStartTime;
                theState.SessionLifeTime = ssData.sessionState.SessionLifeTime;
                theState.RemainingUses = ssData.sessionState.RemainingUses;
                theState.LastCallerTime = ssData.sessionState.LastCallerTime;

                return theState;
            }
        }

        /// <summary>
        /// Each call generates a fresh handle. Storing the same state twice creates two independent
        /// records, and there is no way to replace a record under an existing handle.
        /// </summary>
        public System.Guid SetSessionState(SessionState sessionStateToSetStateFrom)
        {
            lock (g_syncSessionState)
            {
                if ( sessionStateToSetStateFrom == null )
                {
                    throw new System.ArgumentNullException("In SessionManager.SetSessionState(): sessionStateToSetStateFrom cannot be null");
                }

                // Make the handle
                Guid handle = this.GenerateSessionHandle();
                SessionState theState = new SessionState();
                theState.VersionNumber = sessionStateToSetStateFrom.VersionNumber;
                theState.SessionId = sessionStateToSetStateFrom.SessionId;
                theState.SessionKey = new SymmetricKey(sessionStateToSetStateFrom.SessionKey.KeyBytes);
                theState.SessionStartTime = sessionStateToSetStateFrom.SessionStartTime;
                theState.SessionLifeTime = sessionStateToSetStateFrom.SessionLifeTime;
                theState.RemainingUses = sessionStateToSetStateFrom.RemainingUses;
                theState.LastCallerTime = sessionStateToSetStateFrom.LastCallerTime;

                // SessionStateData is a struct, so this value is copied into the dictionary.
                // bTimeExpired starts false so that the first timestamp check computes expiry from
                // the start time and lifetime.
                SessionStateData newData = new SessionStateData();
                newData.bSessionDataIsInitialized = true;
                newData.bTimeExpired = false;
                newData.hHandleOfSession = handle;
                newData.sessionState = theState;

                // Add the new state
                this.m_sessionStateDictionary[handle] = newData;

                return handle;
            } // lock g_syncSessionState
        }

        /// <summary>
        /// A session counts as valid only if its key reports a positive size, its remaining uses
        /// are not zero, and its expiry flag is clear after a fresh time check. The time check can
        /// set that flag as a side effect, so calling this method itself can expire a session.
        /// </summary>
        public bool SessionStateIsValid(System.Guid handle)
        {
            lock (g_syncSessionState)
            {
                if (System.Guid.Empty == handle)
                {
                    throw new System.ArgumentException("In SessionManager.SessionStateIsValid(): handle to check for validity cannot have a value of zero");
                }

                SessionStateData ssData;
                bool bFoundIt = this.m_sessionStateDictionary.TryGetValue(handle, out ssData);
                if (!bFoundIt)
                {
                    return false;
                }

                SessionState state = ssData.sessionState;

                bool bValid = true;
                if (state.SessionKey == null)
                {
                    bValid = false;
                }
                if (state.SessionKey.KeySizeInBytes <= 0)
                {
                    bValid = false;
                }
                // Only exactly zero means used up. A negative count is not treated as exhausted
                // here.
                if (0 == state.RemainingUses)
                {
                    bValid = false;
                }

                // Once the flag is set, the time check is skipped and the session stays invalid.
                if (!ssData.bTimeExpired)
                {
                    // This re-enters g_syncSessionState on the same thread, which C# lock
                    // (Monitor) allows.
                    bool bExpired = TimeStampCallerAndCheckIfTimeExpired(handle);
                    if (bExpired)
                    {
                        bValid = false;
                    }
                }
                else
                {
                    bValid = false;
                }

                return bValid;
            } // lock g_syncSessionState
        }

        /// <summary>
        /// For an unknown handle it logs a warning and returns false, so callers cannot tell "not
        /// found" from "not expired" by the return value alone.
        /// </summary>
        public bool TimeStampCallerAndCheckIfTimeExpired(System.Guid handle)
        {
            lock (g_syncSessionState)
            {
                if (System.Guid.Empty == handle)
                {
                    throw new System.ArgumentException("In SessionManager.TimeStampCallerAndCheckIfTimeExpired(): handle to update timestamp with cannot have a value of zero");
                }

                SessionStateData ssData;
                bool bFoundIt = this.m_sessionStateDictionary.TryGetValue(handle, out ssData);
                if (!bFoundIt)
                {
                    Tracing trace = new Tracing("CoreConsole", "SessionManager");
                    trace.Warning("SessionStateData for Handle '" + handle.ToString() + "' cannot be not found. ");
                    return false;
                }

                SessionState state = ssData.sessionState;

                // Local time is converted to UTC before it is compared with SessionStartTime plus
                // SessionLifeTime.
                DateTime currentTimeUTC = DateTime.Now.ToUniversalTime();

                // Session length is set to Zero, so reset it.
                if (state.SessionLifeTime.Equals(TimeSpan.Zero))
                {
                    ssData.bTimeExpired = false;
                }    // If session lifetime has already expired, don't bother seeing if it has expired.
                else if (!ssData.bTimeExpired)
                {
                    // For example, with a start of 10:00 and a lifetime of 30 minutes, 10:30
                    // exactly is not expired but 10:31 is. After that, the else-if branch is
                    // skipped and the flag stays true.
                    ssData.bTimeExpired = (currentTimeUTC > (state.SessionStartTime + state.SessionLifeTime));
                }

                // Do not resume the timeout - just time out.
                if (ssData.bTimeExpired)
                {
                    // Update time only if it is timedout.
                    state.LastCallerTime = currentTimeUTC;
                }

                // Update our timestamp
                ssData.sessionState = new SessionState(state);
                // ssData is a copy of the struct held in the dictionary, so it must be written
                // back for the bTimeExpired change to persist.
                this.m_sessionStateDictionary[handle] = ssData;

                return ssData.bTimeExpired;
            } // lock g_syncSessionState
        }

        /// <summary>
        /// Unlike the other lookups, an unknown handle here throws InvalidOperationException
        /// instead of returning a default.
        /// </summary>
        public void DecrementNumUses(System.Guid handle)
        {
            lock (g_syncSessionState)
            {
                if (System.Guid.Empty == handle)
                {
                    throw new System.ArgumentException("In SessionManager.DecrementNumUses(): handle to decrement num uses cannot have a value of zero");
                }

                SessionStateData ssData;
                bool bFoundIt = this.m_sessionStateDictionary.TryGetValue(handle, out ssData);
                if (!bFoundIt)
                {
                    throw new System.InvalidOperationException("Cannot find SessionState given the handle. Cannot decrement number of uses for a non-existant SessionStateHandle");
                }

                SessionState updatedState = ssData.sessionState;
                // Counting stops at zero. A count of 1 becomes 0, after which SessionStateIsValid
                // reports false, and a count of 0 or below is left unchanged.
                if (updatedState.RemainingUses > 0)
                {
                    updatedState.RemainingUses -= 1;
                }

                // Set the updated state value.
                ssData.sessionState = updatedState;
                // Set this in the dictionary
                this.m_sessionStateDictionary[handle] = ssData;
            } // lock g_syncSessionState
        }

        /// <summary>
        /// When the workstation has no entry, TryGetValue leaves the default Guid.Empty. The other
        /// methods reject that value, so callers should test for it before using the handle.
        /// </summary>
        public System.Guid HandleLookup(Obvilix.Console.Common.WorkstationId wksId)
        {
            lock (g_syncLookupTable)
            {
                System.Guid handle = System.Guid.Empty;
                if (null == wksId)
                {
                    throw new System.ArgumentNullException("In SessionManager.HandleLookup(): 'wksId' parameter cannot be null");
                }

                this.m_workstationToSessionHandleDictionary.TryGetValue(wksId, out handle);

                return handle;
            } // lock g_syncLookupTable
        }

        /// <summary>
        /// Adds the entry or overwrites an existing one for the same workstation, so each
        /// workstation maps to at most one handle.
        /// </summary>
        public void UpdateInsertHandleLookupEntry(Obvilix.Console.Common.WorkstationId wksId, System.Guid handle)
        {
            lock (g_syncLookupTable)
            {
                if (null == wksId)
                {
                    throw new System.ArgumentNullException("In SessionManager.UpdateInsertHandleLookupEntry(): 'wksId' parameter cannot be null");
                }
                if ( System.Guid.Empty == handle )
                {
                    throw new System.ArgumentException("In SessionManager.UpdateInsertHandleLookupEntry(): 'handle' parameter cannot be zero");
                }
                this.m_workstationToSessionHandleDictionary[wksId] = handle;
            } // lock g_syncLookupTable
        }


        /// <summary>
        /// The new Guid is not checked against existing keys. Uniqueness rests on Guid.NewGuid, and
        /// a clash would overwrite a record through the indexer in SetSessionState.
        /// </summary>
        private System.Guid GenerateSessionHandle()
        {
            lock (CreateSessionHandleSyncObject)
            {
                System.Guid theNewGuid = Guid.NewGuid();
                return theNewGuid;
            }       // lock CreateSessionHandleSyncObject
        }

        /// <summary>
        /// The locks are static while the dictionaries belong to the instance. This works because
        /// only one instance exists.
        /// </summary>
        static private Object CreateSessionHandleSyncObject = new Object();
        static private Object g_syncSessionState = new Object();
        static private Object g_syncLookupTable = new Object();
        private Dictionary<Guid, SessionStateData> m_sessionStateDictionary;
        private Dictionary<Obvilix.Console.Common.WorkstationId, System.Guid> m_workstationToSessionHandleDictionary;
        /// <summary>
        /// Built once during type initialization, before Instance can return it.
        /// </summary>
        private static readonly SessionManager g_instance = new SessionManager();
    } // public class SessionManager
} // namespace Obvilix.Common.Server.Security
