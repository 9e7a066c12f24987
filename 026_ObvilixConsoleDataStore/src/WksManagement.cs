using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Core;
using Obvilix.Server.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// For all discoveered workstations, we create a mapping back to a managed one, whether or not
    /// the managed one actually exists in the database.  This is by design so that if the managed
    /// workstation is added, we can immediately get the match, and apply status or do a drag drop
    /// to the group.
    /// </summary>
    public class WksManagement
    {
        public WksManagement(ServerId serverId, DataStoreAccessHelper dsa)
        {
            // The id is kept as a string for GenerateId and for the discovered-id map.
            // GetQueryForMatching reads the server id from ServerConfig instead.
            ServerId = serverId.ToString();
            DataStoreAccess = dsa;
        }

        #region Public methods

        /// <summary>
        /// Get the list of all managed workstations from the db.
        /// </summary>
        public List<WorkstationId> GetAllManagedWorkstations()
        {
            return GetWorkstationsByFilter(AgentState.Installed);
        }

        /// <summary>
        /// Gets the list of all currently Unmanaged workstations.  Those are workstations which
        /// have the distributed agent installed but which we're not managing yet.
        /// </summary>
        public List<WorkstationId> GetAllUnmanagedWorkstations()
        {
            // The combined flags must equal one of the combinations GetWorkstationsByFilter
            // recognises, or no filter is built.
            return GetWorkstationsByFilter(AgentState.Uninstalled | AgentState.DistributedAgent | AgentState.NewLDAP);
        }

        /// <summary>
        /// Get the list of all discovered workstations, agent or not.
        /// </summary>
        public List<WorkstationId> GetAllDiscoveredWorkstations()
        {
            return GetWorkstationsByFilter(AgentState.DistributedAgent);
        }

        /// <summary>
        /// Gets the list of discovered workstations when passing in different
        /// managed ids.  This is used mostly for performance reasons.
        /// </summary>
        public List<WorkstationId> GetDiscoveredWokstations(List<WorkstationId> listToPickFrom)
        {
            // This flag selects rows whose IsDiscovered value is 'true'.
            const AgentState requestedWksState = AgentState.DistributedAgent;

            return FilterFromExistingList(listToPickFrom, requestedWksState);
        }

        /// <summary>
        /// Gets all workstations that have have the core agent installed.
        /// </summary>
        public List<WorkstationId> GetAllReportedWorkstations()
        {
            return GetWorkstationsByFilter(AgentState.Installed | AgentState.Uninstalled | AgentState.NewLDAP);
        }

        /// <summary>
        /// Gets the list of reported workstations when passing in different
        /// managed ids.  This is used mostly for performance reasons.
        /// </summary>
        public List<WorkstationId> GetReportedWokstations(List<WorkstationId> listToPickFrom)
        {
            // This must match the reported combination recognised by GetWorkstationsByFilter.
            const AgentState requestedWksState = AgentState.Installed | AgentState.Uninstalled | AgentState.NewLDAP;

            return FilterFromExistingList(listToPickFrom, requestedWksState);
        }

        /// <summary>
        /// Get a managed id from the DB which is associated to the discovered workstation
        /// which has the passed in discovredId, or create a new one in the db and return
        /// the corresponding one.
        /// </summary>
        public WorkstationId GetOrCreateWorkstationId(DiscoveredWorkstation discWks)
        {
            // A null return from GetWorkstationId means no usable id was found, so a new
            // discovered record is written.
            WorkstationId bestMatch = GetWorkstationId(discWks);
            if (bestMatch == null)
            {
                try
                {
                    //  create new discovered entry
                    bestMatch = CreateNewDiscoveredEntry(discWks);
                }
                catch (Exception e)
                {
                    // Failures are logged and swallowed, so the caller receives null.
                    m_tracer.Error("Got exception in GetOrCreateWorkstationId()", e);
                }
            }
            return bestMatch;
        }

        /// <summary>
        /// Generate a WorkstationId for the given discovered workstation.  To allow clients
        /// to confirm the workstation Id for this discovered wks, we check with the DB
        /// to see if it already exists.  We have 3 possible scenarios when querying the DB
        /// with the generated workstationId
        ///     1) A managed workstation exists with no collision.  In which case, we return the id
        ///     2) A discovered workstation exists with a collision, in which case we return the requested id
        ///     3) A managed workstation exists with a collision.  In which case we have to pick a new id.
        /// </summary>
        public WorkstationId GetWorkstationId(DiscoveredWorkstation discWks)
        {
            WorkstationId id = discWks.GenerateId(ServerId);
            // Novell LDAP workstations skip the map and the id-collision check and always go to
            // the name and network-address lookup below.
            if (!discWks.IsNovellLdapWorkstation)
            {
                // A generated id that is already mapped to a managed workstation resolves to that
                // managed id, before the database is consulted.
                WorkstationId managedWksMapping = FindManagedMatch(id);
                if (managedWksMapping != null)
                {
                    m_tracer.Trace(string.Format("Found managed id {0} for discovered workstation {1}", managedWksMapping, id));
                    return managedWksMapping;
                }

                StatusDataResult wksDataResult = DataStoreAccess.GetStatusData(new List<WorkstationId> { id });
                // With no status stored under the generated id, null is returned, and
                // GetOrCreateWorkstationId then creates an entry.
                if (wksDataResult.Data.Count == 0)
                {
                    return null; // workstation not found
                }

                // This assumes the returned data is keyed by the requested id.
                WorkstationStatus wksStatus = wksDataResult.Data[id];
                string wksName = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.Name);
                string wksNetBiosName = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.NetBiosName);
                string wksDomain = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.DomainDns);
                string wksWorkgroupNetBios = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.WorkgroupNetBios);

                //  we might be reporting the same WKS, check that first.
                bool bNameMatches = discWks.Name.Equals(wksName, StringComparison.CurrentCultureIgnoreCase) || discWks.Name.Equals(wksNetBiosName, StringComparison.CurrentCultureIgnoreCase);
                bool bWorkgroupMatches = discWks.DomainOrWorkgroup.Equals(wksDomain, StringComparison.CurrentCultureIgnoreCase) || discWks.DomainOrWorkgroup.Equals(wksWorkgroupNetBios, StringComparison.CurrentCultureIgnoreCase);

                // Name and group must both match before the stored record is treated as this same
                // workstation. A name match alone counts as a collision.
                if (bNameMatches && bWorkgroupMatches)
                {
                    //  this is the same managed workstation, return the computed id.
                    m_tracer.Trace(string.Format("Found existing discovered workstation with no collision {0}", id));
                    return id;
                }

                string message = string.Format(
                        "WorkstationId {0} ({1},{2}) collided with an existing workstation ({3},{4}).  Generating a random id",
                        id,
                        discWks.Name,
                        discWks.DomainOrWorkgroup,
                        wksName,
                        wksDomain);
                m_tracer.Trace(message);

            } // non novell LDAP workstations...
            // The flag is set on the caller's object before the name-based lookup below, so it
            // stays set on that object even when no match is found. GetOrCreateWorkstationId then
            // passes the same object to CreateNewDiscoveredEntry. Novell LDAP workstations always
            // reach this point, because they skip the map and database checks above.
            discWks.RandomizeWorkstationId = true;
            //  1) No Collision or 2) discovered collision: keep the given id
            //  3) A managed workstation exists with the given id: compute another one until we find an available one.
            string name = discWks.Name;
            if (!discWks.IsNovellLdapWorkstation)
            {
                //  standard workstation/discovery algorithm, use name & domain or workgroup
                string domain = discWks.DomainOrWorkgroup;
                // This returns the first row matching name and domain or workgroup, whether
                // managed or discovered, or null when no row matches.
                id = GetManagedDiscoveredMatch(name, name, domain, domain, DiscoveredState.Both);
            }
            else
            {
                //  very simple algorithm for Novell LDAP discovery, match name and network address only
                string networkId = discWks.NetworkAddress;
                // The network address may hold several comma-separated addresses. Any one of them
                // matching is enough.
                id = GetManagedDiscoveredMatch(name, name, networkId, DiscoveredState.Both);
            }

            return id;
        }        
        
        /// <summary>
        /// Gets list of discovered workstations that match a managed ws.
        /// </summary>
        public List<WorkstationId> GetMatchingDiscoveredWkss(WorkstationId managedWksId)
        {
            List<WorkstationId> result = new List<WorkstationId>();

            List<WorkstationId> wksList = new List<WorkstationId>();
            wksList.Add(managedWksId);
            StatusDataResult wksDataResult = DataStoreAccess.GetStatusData(ObvilixCoreConstants.CoreLoadinProductId, wksList);
            bool bFound = wksDataResult.Data.ContainsKey(managedWksId);
            if (bFound)
            {
                // The assertion only traces. The check below still skips discovered ids in release
                // builds.
                m_tracer.Assert(IsDiscoveredStatus(wksDataResult.Data[managedWksId]) == false, "GetMatchingDiscoveredWkss");
                if (!IsDiscoveredStatus((wksDataResult.Data[managedWksId])))
                {
                    //  only with wks to get the name & domain 
                    WorkstationStatus wksStatus = wksDataResult.Data[managedWksId];
                    string wksName = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.Name);
                    string wksNetBiosName = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.NetBiosName);
                    string wksDomain = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.DomainDns);
                    string wksWorkgroupNetBios = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.WorkgroupNetBios);

                    List<WorkstationId> matches = GetManagedDiscoveredMatchList(wksName, wksNetBiosName, wksDomain, wksWorkgroupNetBios, DiscoveredState.Discovered);
                    result.AddRange(matches);

                    string wksip = (string)wksStatus.GetStatusItemValue(StatusItemIdConstants.Ips);
                    // The IP search needs the name, NetBIOS name and IP values. Its results are
                    // appended after the name matches, so an id found both ways appears twice.
                    if (wksName != null && wksNetBiosName != null && wksip != null)
                    {
                        List<WorkstationId> ipmatches = GetManagedDiscoveredMatchList(wksName, wksNetBiosName, wksip, DiscoveredState.Discovered);
                        result.AddRange(ipmatches);
                    }
                }
            }
            return result;
        }      

        public bool IsReportedWks(WorkstationId wksId)
        {
            List<WorkstationId> mgtIds = new List<WorkstationId>();
            mgtIds.Add(wksId);
            StatusDataResult wksDataResult = DataStoreAccess.GetStatusData(ObvilixCoreConstants.CoreLoadinProductId, mgtIds);
            bool bFound = wksDataResult.Data.ContainsKey(wksId);
            bool bInstalled = false;
            if (bFound)
            {
                bInstalled = IsCoreVersionSet(wksDataResult.Data[wksId]);
            }
            // This is equivalent to bInstalled, which is only set when the id was found.
            bool bIsReported = (!bFound ? false : bInstalled);
            return bIsReported;
        }

        public bool IsDiscoveredWks(WorkstationId wksId)
        {
            List<WorkstationId> ids = new List<WorkstationId>();
            ids.Add(wksId);
            Dictionary<WorkstationId, bool> discoveredMap = IsDiscoveredWks(ids);
            bool isDiscovered = false;
            if (discoveredMap.ContainsKey(wksId))
            {
                isDiscovered = discoveredMap[wksId];
            }
            return isDiscovered;
        }

        public Dictionary<WorkstationId, bool> IsDiscoveredWks(List<WorkstationId> wksIdList)
        {
            StatusDataResult wksDataResult = DataStoreAccess.GetStatusData(wksIdList);
            Dictionary<WorkstationId, bool> result = new Dictionary<WorkstationId, bool>();
            bool discovered;
            foreach (WorkstationId id in wksIdList)
            {
                discovered = false;
                if (wksDataResult.Data.ContainsKey(id))
                {
                    discovered = IsDiscoveredStatus(wksDataResult.Data[id]);
                }
                // Every requested id gets an entry, and ids without status map to false. A
                // duplicate id in the list makes Add throw.
                result.Add(id, discovered);
            }
            return result;
        }

        public Dictionary<WorkstationId, AgentState> GetAgentState(List<WorkstationId> wksIdList)
        {
            StatusDataResult wksDataResult = DataStoreAccess.GetStatusData(wksIdList);
            Dictionary<WorkstationId, WorkstationStatus> statusData = wksDataResult.Data;
            Dictionary<WorkstationId, AgentState> statesMap = new Dictionary<WorkstationId, AgentState>();

            foreach (WorkstationId id in wksIdList)
            {
                AgentState state = AgentState.Unknown;
                if (statusData.ContainsKey(id))
                {
                    WorkstationStatus status = statusData[id];
                    if (IsDiscoveredStatus(status))
                    {
                        state = AgentState.DistributedAgent;
                    }
                    else if (IsUninstalledStatus(status))
                    {
                        state = AgentState.Uninstalled;
                    }
                    else
                    {
                        state = AgentState.Installed;
                    }
                    // Ids without status are left out of the result. Unknown is never stored, and
                    // NewLDAP is never produced.
                    statesMap.Add(id, state);
                }
            }

            return statesMap;
        }

        public Dictionary<WorkstationId, AgentState> GetAgentState(Dictionary<WorkstationId, WorkstationStatus> statusData)
        {
            Dictionary<WorkstationId, AgentState> statesMap = new Dictionary<WorkstationId, AgentState>();

            foreach (KeyValuePair<WorkstationId, WorkstationStatus> kvp in statusData)
            {
                WorkstationStatus status = kvp.Value;
                if (IsDiscoveredStatus(status))
                {
                    // The indexer is used rather than Add, so a repeated key is overwritten
                    // instead of throwing.
                    statesMap[kvp.Key] = AgentState.DistributedAgent;
                }
                else if (IsUninstalledStatus(status))
                {
                    statesMap[kvp.Key] = AgentState.Uninstalled;
                }
                else
                {
                    statesMap[kvp.Key] = AgentState.Installed;
                }
            }

            return statesMap;
        }

        public Dictionary<WorkstationId, ManagementState> GetManagementState(List<WorkstationId> wksIdList)
        {
            //  get agent state from workstations
            Dictionary<WorkstationId, AgentState> agentStateMap = GetAgentState(wksIdList);

            //  build management state from agent state
            Dictionary<WorkstationId, ManagementState> map = new Dictionary<WorkstationId, ManagementState>();

            foreach (KeyValuePair<WorkstationId, AgentState> kvp in agentStateMap)
            {
                ManagementState state = ManagementState.Unknown;
                AgentState agentState = kvp.Value;

                // Any other agent state leaves the entry as ManagementState.Unknown.
                switch (agentState)
                {
                    case AgentState.Installed:
                        state = ManagementState.Installed;
                        break;

                    case AgentState.Uninstalled:
                    case AgentState.DistributedAgent:
                        state = ManagementState.NotInstalled;
                        break;
                }

                WorkstationId id = kvp.Key;
                map.Add(id, state);
            }

            return map;
        }

        /// <summary>
        /// Get the ManagementState (i.e. status) for the selected wksids.
        /// </summary>
        public ManagementState GetSelectionManagementStatus(List<WorkstationId> selectedWksIds)
        {
            ManagementState selectionState = ManagementState.Unknown;

            // An empty selection returns Unknown without querying.
            if (selectedWksIds.Count > 0)
            {
                Dictionary<WorkstationId, AgentState> agentStateMap = GetAgentState(selectedWksIds);

                foreach (AgentState state in agentStateMap.Values)
                {
                    switch (state)
                    {
                        case AgentState.Installed:
                            selectionState |= ManagementState.Installed;
                            break;

                        case AgentState.Uninstalled:
                        case AgentState.DistributedAgent:
                            selectionState |= ManagementState.NotInstalled;
                            break;

                        case AgentState.NewLDAP:
                            break;
                    }
                    // The loop stops early once the accumulated flags equal Both, because no
                    // further state can change the result.
                    if (selectionState == ManagementState.Both)
                    {
                        break;
                    }
                }
            }

            return selectionState;
        }

        public static bool IsDiscoveredStatus(WorkstationStatus wksStatus)
        {
            // A null value counts as not discovered.
            bool isDiscovered = (bool?)wksStatus[StatusItemIdConstants.IsDiscovered].Value ?? false;
            return isDiscovered;
        }

        /// <summary>
        /// This function builds a list of all the discovered workstations in in the datastore which are no
        /// longer in the console's discovered list and removes them.
        /// </summary>
        public void CullUnusedDiscoveredWks(List<WorkstationId> allConsoleDiscoveredWks)
        {
            //  - Get all discovered workstations from self
            List<WorkstationId> discoveredWksIdsInDb = GetAllDiscoveredWorkstations();
            m_tracer.Trace(string.Format("CullUnusedDiscoveredWks: # Discovered workstations in DB: {0}", discoveredWksIdsInDb.Count));

            // scankey(discoveredId) = false
            Dictionary<WorkstationId, bool> scanSetDB = new Dictionary<WorkstationId, bool>();
            foreach (WorkstationId id in discoveredWksIdsInDb)
            {
                // Every discovered id in the database starts as unseen. Ids the console no longer
                // lists are removed below.
                scanSetDB.Add(id, false);
            }

            m_tracer.Trace(string.Format("CullUnusedDiscoveredWks: # Discovered workstations in conosle: {0} (note: that value can incluce double entries)", allConsoleDiscoveredWks.Count));

            foreach (WorkstationId id in allConsoleDiscoveredWks)
            {
                // Console ids absent from the database are ignored, and duplicates in the console
                // list just set the flag again.
                if (scanSetDB.ContainsKey(id))
                {
                    scanSetDB[id] = true;
                }
                // otherwise, just ignore.  It means we have a collision
            }


            //  create a list of all the discovered workstations which
            //  still need to be removed and then remove them...
            List<WorkstationId> idsToRemove = new List<WorkstationId>();
            foreach (KeyValuePair<WorkstationId, bool> kvp in scanSetDB)
            {
                bool found = kvp.Value;
                if (!found)
                {
                    //  this WorkstationId was not found in any of the list
                    WorkstationId id = kvp.Key;
                    idsToRemove.Add(id);
                }
            }

            m_tracer.Trace(string.Format("CullUnusedDiscoveredWks: # DB Discovered workstations that need to be removed: {0}", idsToRemove.Count));

            // The removal call is skipped when nothing is stale.
            if (idsToRemove.Count > 0)
            {
                DataStoreAccess.RemoveWorkstation(idsToRemove);
            }
        }

        /// <summary>
        /// This method is used to determine whether a discovered workstation which we are
        /// about to insert should be added to a managed or discovered slot.
        /// </summary>
        /// <param name="name"> Workstation name of newly discovered wks (to be added) </param>
        /// <param name="groupName"> Domain or workgroup of newly discovered wks</param>
        /// <param name="ipAddress"> IP address (single only) of newly discovered wks</param>
        /// <param name="matchingWksId"> id of the matching workstation, null if none</param>
        /// <returns> Returns whether the match is a managed or a discovered workstation</returns>
        public DiscoveredState MatchReportedAndDiscovered(string name, string groupName, string ipAddress, out WorkstationId matchingWksId)
        {
            // The lookup order is managed by name, then discovered by name, then managed by IP,
            // then discovered by IP. The first hit decides matchingWksId and the returned state.
            DiscoveredState resultState = DiscoveredState.None;
            //-- check names vs managed workstations ----------------
            matchingWksId = GetManagedDiscoveredMatch(name, name, groupName, groupName, DiscoveredState.Reported);
            if (matchingWksId != null)
            {
                // MWG, update vs this one.
                resultState = DiscoveredState.Reported;
            }
            else
            {
                //-- no MWG or empty, check name vs discovered workstations ----
                matchingWksId = GetManagedDiscoveredMatch(name, name, groupName, groupName, DiscoveredState.Discovered);
                if (matchingWksId == null)
                {
                    // WM, so add new one...
                    resultState = DiscoveredState.None;
                }
                else
                {
                    // DWG we can update this one...
                    resultState = DiscoveredState.Discovered;
                }
            }

            //-- if state == NoManaged, check vs managed ip ------------------
            if (resultState == DiscoveredState.None)
            {
                // IP matching runs only when no name match was found. ipAddress must be non-null
                // because it is split on commas.
                matchingWksId = GetManagedDiscoveredMatch(name, name, ipAddress, DiscoveredState.Reported);
                if (matchingWksId != null)
                {
                    resultState = DiscoveredState.Reported;
                }
                else
                {
                    matchingWksId = GetManagedDiscoveredMatch(name, name, ipAddress, DiscoveredState.Discovered);
                    if (matchingWksId == null)
                    {
                        resultState = DiscoveredState.None;
                    }
                    else
                    {
                        resultState = DiscoveredState.Discovered;
                    }
                }
            }


            return resultState;
        }

        #endregion Public methods

        #region Internal methods

        internal bool StatusIsForManagedWorkstation(List<StatusItem> newItemStatusList)
        {
            bool isDiscovered = false;
            StatusItem discoveredItem = newItemStatusList.Find(StatusIsDiscovered);
            if (discoveredItem != null)
            {
                // The value must be a boolean, or the cast throws. A status list without an
                // IsDiscovered item counts as managed.
                isDiscovered = (bool)discoveredItem.Value;
            }
            bool isManaged = !isDiscovered;
            return isManaged;
        }

        #endregion

        #region Protected methods
        
        protected void UpdateDiscoveredIds(IEnumerable<WorkstationId> workstations)
        {
            // The lock is taken on the map object through the property. On first use that call
            // builds the map, and the Monitor lock is re-entrant on the same thread, so the nested
            // lock on the same object does not block.
            lock (DiscoveredWorkstationMap)
            {
                //  get the netbios name for all valid workstations...
                List<StatusItemId> statusItemIdList = new List<StatusItemId>();
                statusItemIdList.Add(StatusItemIdConstants.NetBiosName);
                statusItemIdList.Add(StatusItemIdConstants.WorkgroupNetBios);
                statusItemIdList.Add(StatusItemIdConstants.DomainDns);

                // Status for the three columns is fetched once for all workstations, and then
                // looked up per id in the loop.
                StatusDataResult wksResult = DataStoreAccess.GetStatusData(statusItemIdList);

                foreach (WorkstationId id in workstations)
                {
                    string wksName = string.Empty;
                    string workgroup = string.Empty;
                    string domain = string.Empty;

                    // Ids with no status keep empty strings, and they still get a workgroup-based
                    // entry below.
                    if (true == wksResult.Data.ContainsKey(id))
                    {
                        wksName = (string)wksResult.Data[id].GetStatusItemValue(StatusItemIdConstants.NetBiosName);
                        workgroup = (string)wksResult.Data[id].GetStatusItemValue(StatusItemIdConstants.WorkgroupNetBios);
                        domain = (string)wksResult.Data[id].GetStatusItemValue(StatusItemIdConstants.DomainDns);
                    }

                    // The domain-based key is only added when a domain is known. The
                    // workgroup-based key is always added, even when the workgroup is empty or
                    // null.
                    if(string.IsNullOrEmpty(domain) == false)
                    {
                        DiscoveredWorkstation wks = new DiscoveredWorkstation(wksName, domain, null);
                        WorkstationId newNameWksId = wks.GenerateId(ServerId);
                        m_tracer.Trace(string.Format("Generated discovered workstation id {0} for managed workstation ({1}, {2}, {3})", newNameWksId, id, wks.Name, wks.DomainOrWorkgroup));
                        // Each managed workstation gets up to two discovered keys, one for the
                        // domain and one for the workgroup, and both point to the same managed id.
                        // The indexer overwrites earlier mappings, so the last writer for a key
                        // wins.
                        m_DiscoveredWorkstationMap[newNameWksId] = id;
                    }

                    DiscoveredWorkstation wksWG = new DiscoveredWorkstation(wksName, workgroup, null);
                    WorkstationId newNameWksId_WG = wksWG.GenerateId(ServerId);
                    m_tracer.Trace(string.Format("Generated discovered workstation id {0} for managed workstation ({1}, {2}, {3})", newNameWksId_WG, id, wksWG.Name, wksWG.DomainOrWorkgroup));
                    m_DiscoveredWorkstationMap[newNameWksId_WG] = id;
                }
            }
        }

        /// <summary>
        /// Update the discovered id map with the given managed to discovered workstation mappings.
        /// </summary>
        protected void UpdateDiscoveredIds(Dictionary<WorkstationId, List<WorkstationId>> switches)
        {
            lock (DiscoveredWorkstationMap)
            {
                //  Update the discovered -> managed with the new mappings...
                foreach (KeyValuePair<WorkstationId, List<WorkstationId>> kvp in switches)
                {
                    foreach (WorkstationId id in kvp.Value)
                    {
                        m_tracer.Trace(string.Format("Mapping discovered id {0} to managed id {1}", id, kvp.Key));
                        // Each discovered id in the list is pointed at the dictionary key, its
                        // managed id, and any existing mapping for that discovered id is replaced.
                        m_DiscoveredWorkstationMap[id] = kvp.Key;
                    }
                }
            }
        }

        protected void RemoveDiscoveredIds(IEnumerable<WorkstationId> workstations)
        {
            lock (DiscoveredWorkstationMap)
            {
                //  close the internal discovered list
                foreach (WorkstationId wksId in workstations)
                {
                    // Remove ignores ids that are not in the map.
                    m_DiscoveredWorkstationMap.Remove(wksId);
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Clients can add workstations through the console directly, so the console itself
        /// must also check if the recently created workstation has a previously mapped discovery
        /// id so that we can apply previous discovory information (i.e. on drag'n drop)
        /// </summary>
        private WorkstationId FindManagedMatch(WorkstationId id)
        {
            lock (DiscoveredWorkstationMap)
            {
                WorkstationId managedId;
                // The first access through DiscoveredWorkstationMap builds the map from all
                // reported workstations.
                if (DiscoveredWorkstationMap.TryGetValue(id, out managedId))
                {
                    return managedId;
                }
                //else, nothing was found
                return null;
            }
        }

        private WorkstationId CreateNewDiscoveredEntry(DiscoveredWorkstation newDiscWks)
        {
            // The id is generated again from the same object, so any flag set on it earlier by
            // GetWorkstationId is in effect here.
            WorkstationId wksId = newDiscWks.GenerateId(ServerId);

            List<StatusItem> statusItemList = new List<StatusItem>();

            StatusItem machineNameNewStatusItem = new StatusItem(ObvilixCoreConstants.CoreLoadinProductId, "MachineName", StatusItemType._String, newDiscWks.Name);
            statusItemList.Add(machineNameNewStatusItem);

            StatusItem machineNetBiosNameNewStatusItem = new StatusItem(ObvilixCoreConstants.CoreLoadinProductId, "MachineNetBiosName", StatusItemType._String, newDiscWks.Name);
            statusItemList.Add(machineNetBiosNameNewStatusItem);

            StatusItem worgroupNewStatusItem = new StatusItem(ObvilixCoreConstants.CoreLoadinProductId, "WorkgroupNetBios", StatusItemType._String, newDiscWks.DomainOrWorkgroup);
            statusItemList.Add(worgroupNewStatusItem);

            StatusItem domainNewStatusItem = new StatusItem(ObvilixCoreConstants.CoreLoadinProductId, "DomainDns", StatusItemType._String, newDiscWks.DomainOrWorkgroup);
            statusItemList.Add(domainNewStatusItem);

            // "true" is stored as text so that the string comparisons against 'true' in the select
            // filters match it.
            StatusItem isDiscoveredItemNew = new StatusItem(ObvilixCoreConstants.CoreLoadinProductId, "IsDiscovered", StatusItemType._Bool, "true");
            statusItemList.Add(isDiscoveredItemNew);

            // Only Novell LDAP entries store an address, which is the field they are later matched
            // on.
            if (newDiscWks.IsNovellLdapWorkstation)
            {
                StatusItem newAddressStatusItem = new StatusItem(ObvilixCoreConstants.CoreLoadinProductId, "IpAddresses", StatusItemType._String, newDiscWks.NetworkAddress);
                statusItemList.Add(newAddressStatusItem);
            }

            WorkstationStatus wksStatus = new WorkstationStatus(wksId, statusItemList);

            // Update status in database
            DataStoreAccess.UpdateStatus(wksStatus);

            // A discovered entry has no managed counterpart, so its own id is returned as its
            // mapping.
            return wksId; // maps to self since not managed...
        }

        private bool StatusIsDiscovered(StatusItem statusItem)
        {
            bool isDiscovered = StatusItemIdConstants.IsDiscovered.Equals(statusItem.StatusItemId);
            return isDiscovered;
        }

        private bool StatusItemIsNote(StatusItem item)
        {
            bool isNote = StatusItemIdConstants.Note.Equals(item.StatusItemId);
            return isNote;
        }

        /// <summary>
        /// Return the first workstation matching the given name and domain / workgroup.
        ///  return null if not match.
        /// </summary>
        private WorkstationId GetManagedDiscoveredMatch(string name, string netBiosName, string domainDns, string workgroupNetBios, DiscoveredState matchType)
        {
            List<WorkstationId> matchList = GetManagedDiscoveredMatchList(name, netBiosName, domainDns, workgroupNetBios, matchType);

            //  return result.
            WorkstationId result = null;
            // With several matches, the first row in DataTable.Select order is returned and the
            // count is traced.
            if (matchList.Count >= 1)
            {
                result = matchList[0];
                if (matchList.Count > 1)
                {
                    m_tracer.Trace("In GetManagedDiscoveredMatch(), " + matchList.Count + " managed workstation matched (should be 1 or 0)");
                }
            }

            return result;
        }

        private WorkstationId GetManagedDiscoveredMatch(string name, string netBiosName, string networkAddresses, DiscoveredState matchType)
        {
            List<WorkstationId> matchList = GetManagedDiscoveredMatchList(name, netBiosName, networkAddresses, matchType);

            //  return result.
            WorkstationId result = null;
            // With several matches, the first is returned without tracing the count.
            if (matchList.Count >= 1)
            {
                result = matchList[0];
            }

            return result;
        }

        private string SafeEscapeQuotes(string data)
        {
            if (data == null)
            {
                // Null passes through unchanged, and string.Format then renders it as empty, so a
                // null name is compared against ''.
                return data;
            }
            return data.Replace("'", "''");
        }

        /// <summary>
        /// Query the workstations matching the given name and domain / workgroup.
        /// If there is no match, an empty list is returned.
        /// </summary>
        private List<WorkstationId> GetManagedDiscoveredMatchList(string name, string netBiosName, string domainDns, string workgroupNetBios, DiscoveredState matchType)
        {
            // Generating & Querying IDs.
            string discoveryWhereClauseStrategy = string.Format("({0} = '{1}' OR {2} = '{3}')",
                SafeEscapeQuotes(StatusColumnName.WorkgroupNetBios),
                SafeEscapeQuotes(workgroupNetBios),
                SafeEscapeQuotes(StatusColumnName.DomainDns),
                SafeEscapeQuotes(domainDns));

            // Name values are escaped here, so GetQueryForMatching inserts them as given.
            string query = GetQueryForMatching(SafeEscapeQuotes(name), SafeEscapeQuotes(netBiosName), matchType, discoveryWhereClauseStrategy);

            DataTable matchesTable = ExecuteSelectQuery(query);

            List<WorkstationId> matchList = BuildWksIdListFromResult(matchesTable);

            return matchList;
        }

        private List<WorkstationId> GetManagedDiscoveredMatchList(string name, string netBiosName, string networkAddresses, DiscoveredState matchType)
        {
            string discoveryWhereClauseStrategy = "(";
            List<string> splitIpAddresses = new List<string>(networkAddresses.Split(','));

            m_tracer.Assert(splitIpAddresses.Count > 0, "GetManagedDiscoveredMatchList(): ipAddresses.Count > 0");

            // Build an IP comparison clause for each ip address...
            int count = 0;
            foreach (string ip in splitIpAddresses)
            {
                //  hack. since we may have pre-pended /re= to the ip's from dsa/discovery, it
                //  will cause the match to fail, so just match look for any LIKE.
                string singleIpClause = string.Format(" ({0} LIKE '%{1}%') ", StatusColumnName.IpAddresses, SafeEscapeQuotes(ip));

                discoveryWhereClauseStrategy += singleIpClause;
                count++;

                // " OR " is added between clauses only, never after the last one, so the closing
                // parenthesis follows a complete expression.
                if (count < splitIpAddresses.Count)
                {
                    discoveryWhereClauseStrategy += " OR ";
                }
            }
            discoveryWhereClauseStrategy += ")";

            string query = GetQueryForMatching(SafeEscapeQuotes(name), SafeEscapeQuotes(netBiosName), matchType, discoveryWhereClauseStrategy);

            DataTable matchesTable = ExecuteSelectQuery(query);

            List<WorkstationId> matchList = BuildWksIdListFromResult(matchesTable);

            return matchList;
        }

        private List<WorkstationId> BuildWksIdListFromResult(DataTable matchesTable)
        {
            List<WorkstationId> matchList = new List<WorkstationId>();
            foreach (DataRow dr in matchesTable.Rows)
            {
                try
                {
                    string id = (string)dr["MachineId"];
                    matchList.Add(new WorkstationId(id));
                }
                catch (KeyNotFoundException)
                {
                    m_tracer.Trace("Row has no machine id column.");
                }
            }
            return matchList;
        }

        private List<WorkstationId> FilterFromExistingList(List<WorkstationId> listToPickFrom, AgentState requestedWksState)
        {
            List<WorkstationId> wksList;
            // An empty list would produce an empty IN clause, which adds no restriction and would
            // return every workstation in the state. Returning an empty list keeps "nothing to
            // pick from" meaning "nothing found".
            if (listToPickFrom.Count > 0)
            {
                string filterExpression = BuildInClause(listToPickFrom);
                wksList = GetWorkstationsByFilter(requestedWksState, filterExpression);
            }
            else
            {  // no worksation to pick from, short circuiting before sending bad query...
                wksList = new List<WorkstationId>();
            }
            return wksList;
        }

        private List<WorkstationId> GetWorkstationsByFilter(AgentState wksRequestFilter)
        {
            // An empty IN clause leaves the state filter unrestricted by id.
            return GetWorkstationsByFilter(wksRequestFilter, "");
        }

        private List<WorkstationId> GetWorkstationsByFilter(AgentState wksRequestFilter, string inClause)
        {
            string isDiscoveredOkExpression = string.Format("({0} = 'true')", StatusColumnName.IsDiscovered);
            string notDiscoveredExpression = string.Format("(({0} is null) OR ({0} <> 'true'))", StatusColumnName.IsDiscovered);

            // The last-event column is compared with the enum's integer value written as a string.
            // For example, an event value of 3 becomes "= '3'".
            string uninstalledExpression = string.Format("({0} = '{1}')", StatusColumnName.WksAgentLastEvent, ((int)ECoreAgentEvent.EwiEvent_Uninstall));
            string ldapActivatedExpression = string.Format("({0} = '{1}')", StatusColumnName.WksAgentLastEvent, ((int)ECoreAgentEvent.EVENT_LDAP_WACTIVATE));
            string notUninstalledExpression = "(NOT " + uninstalledExpression + ")";

            string whereExpression = null;
            AgentState filter = wksRequestFilter;
            // Only the exact flag combinations below are recognised. Callers such as
            // GetAllUnmanagedWorkstations and GetAllReportedWorkstations pass these same
            // combinations.
            if (filter == AgentState.Unknown)
            {
                throw new ArgumentException("Unknown not valid filter for retrieving workstations.", "wksRequestFilter");
            }
            else if (filter == AgentState.Installed)
            {
                whereExpression = " " + notDiscoveredExpression + " AND " + notUninstalledExpression;
            }
            else if (filter == AgentState.Uninstalled)
            {
                whereExpression = " " + uninstalledExpression;
            }
            else if (filter == AgentState.DistributedAgent)
            {
                whereExpression = " " + isDiscoveredOkExpression;
            }
            else if (filter == (AgentState.Uninstalled | AgentState.DistributedAgent | AgentState.NewLDAP))
            {
                whereExpression = " " + uninstalledExpression + " OR " + isDiscoveredOkExpression;
            }
            else if (filter == (AgentState.Installed | AgentState.Uninstalled | AgentState.NewLDAP))
            {

                whereExpression = " " + notDiscoveredExpression + " OR " + uninstalledExpression + " OR " + ldapActivatedExpression;
            }
            else if (filter == (AgentState.Installed | AgentState.Uninstalled | AgentState.DistributedAgent | AgentState.NewLDAP))
            {
                // An empty expression selects every row, and an IN clause then replaces it rather
                // than being ANDed to it.
                whereExpression = "";
            }

            //  Add an and statement, if we have an in clause...
            if ((inClause != null) && (inClause.Length > 0))
            {
                // Without an expression the IN clause stands alone, because a leading " AND "
                // would not parse.
                if (whereExpression.Length == 0)
                {
                    whereExpression = inClause;
                }
                else
                {
                    whereExpression = "(" + whereExpression + ") AND " + inClause;
                }
            }

            //  call generic query exec
            DataTable dt = ExecuteSelectQuery(whereExpression);

            List<WorkstationId> wksIdList = new List<WorkstationId>();
            foreach (DataRow dr in dt.Rows)
            {
                // Every row is expected to carry a MachineId string.
                WorkstationId wksId = new WorkstationId((string)dr["MachineId"]);
                wksIdList.Add(wksId);
            }
            return wksIdList;
        }

        private DataTable ExecuteSelectQuery(string query)
        {
            DataTable dt = new DataTable("WorkstationsThatMatch");
            // MachineId is the DataBase's primary key. AKA ClientID and workstation id
            dt.Columns.Add("MachineId");

            // Faster to download multiple at one time then one at a time for each user...
            StatusDataResult wksDataResult = DataStoreAccess.GetStatusData(CoreStatusItems);

            // Only continue to subtable if Query is fine...
            if (wksDataResult.DataTable != null)
            {
                // Get SubTable of Datatable.
                DataRow[] rows = wksDataResult.DataTable.Select(query);

                // Import subtable...
                foreach (DataRow row in rows)
                {
                    dt.ImportRow(row);
                }
            }
            return dt;
        }

        private static bool IsUninstalledStatus(WorkstationStatus wksStatus)
        {
            // A null last event reads as EwiEvent_Unknown, which does not count as uninstalled.
            ECoreAgentEvent lastEvent = (ECoreAgentEvent?)wksStatus[StatusItemIdConstants.WksAgentLastEvent].Value ?? ECoreAgentEvent.EwiEvent_Unknown;
            bool uninstalled = (lastEvent == ECoreAgentEvent.EwiEvent_Uninstall);
            return uninstalled;
        }

        //  find of core version is set
        private static bool IsCoreVersionSet(WorkstationStatus wksStatus)
        {
            string coreVersion = wksStatus[StatusItemIdConstants.CoreVersion].Value as string;
            // An empty version string counts as not set.
            bool bIsCoreVersionSet = ((coreVersion != null) && (coreVersion.Length > 0));
            return bIsCoreVersionSet;
        }

        private static string GetQueryForMatching(string name, string netBiosName, DiscoveredState matchType, string discoveryWhereClauseStrategy)
        {
            // Search by name. _netBios field must == netbios name passed in.
            // Search for Exact Matches
            string exactMatchStrategy = string.Format("({0} = '{1}' OR {2} = '{3}')",
                StatusColumnName.Name,
                name,
                StatusColumnName.NetBiosName,
                netBiosName);

            // find machines we should overwrite.
            string matchTypeWhereExpression = null;

            // IsDiscovered is stored as the string 'true' (see CreateNewDiscoveredEntry), so a row
            // counts as managed when the value is anything else or missing.
            if (matchType == DiscoveredState.Reported)
            {
                matchTypeWhereExpression = string.Format(" AND ({0} <> 'true' OR {0} is null)",
                    StatusColumnName.IsDiscovered);
            }
            else if (matchType == DiscoveredState.Discovered)
            {
                matchTypeWhereExpression = string.Format(" AND ({0} = 'true')",
                    StatusColumnName.IsDiscovered);
            }

            // This filters on ServerConfig.Instance.ServerId, not on the ServerId passed to the
            // constructor.
            string whereServerExpression = string.Format("({0} = '{1}')",
                StatusColumnName.ServerId,
                ServerConfig.Instance.ServerId);

            // With DiscoveredState.Both, matchTypeWhereExpression stays null and string.Format
            // renders it as empty, so both managed and discovered rows can match. The result looks
            // like "(name OR netbios) AND (group or ip clause)  AND (server)".
            string query = string.Format("{0} AND {1} {2} AND {3}",
                exactMatchStrategy,
                discoveryWhereClauseStrategy,
                matchTypeWhereExpression,
                whereServerExpression);
            return query;
        }

        private static string BuildInClause(List<WorkstationId> listToPickFrom)
        {
            StringBuilder sb = new StringBuilder();

            if (listToPickFrom.Count > 0)
            {
                sb.AppendFormat("{0} IN (", StatusColumnName.MachineId);
                for (int i = 0; i < listToPickFrom.Count; i++)
                {
                    if (i == 0)
                    {
                        // Ids are written through their ToString and single-quoted. With ids a and
                        // b the clause reads "MachineId IN ('a', 'b')".
                        sb.AppendFormat("'{0}'", listToPickFrom[i]);
                    }
                    else
                    {
                        sb.AppendFormat(", '{0}'", listToPickFrom[i]);
                    }
                }
                sb.Append(")");
            }

            string filterClause = sb.ToString();

            return filterClause;
        }

        private Dictionary<WorkstationId, WorkstationId> DiscoveredWorkstationMap
        {
            get
            {
                // The new map is assigned to the field before UpdateDiscoveredIds runs. That
                // method locks on this property, so the re-entrant getter sees a non-null field
                // and returns it instead of building the map again. Moving the assignment after
                // the call would recurse without end.
                lock (m_DiscoveredWorkstationMapLock)
                {
                    if (m_DiscoveredWorkstationMap == null)
                    {
                        m_DiscoveredWorkstationMap = new Dictionary<WorkstationId, WorkstationId>();
                        List<WorkstationId> list = GetAllReportedWorkstations();
                        UpdateDiscoveredIds(list);
                    }
                    return m_DiscoveredWorkstationMap;
                }
            }
        }
        #endregion

        #region Private fields

        private static Tracing m_tracer = new Tracing("CoreConsole", "DataStoreAccess");
        private Dictionary<WorkstationId, WorkstationId> m_DiscoveredWorkstationMap;
        private readonly object m_DiscoveredWorkstationMapLock = new object();
        private List<StatusItemId> m_CoreStatusItems;

        // Note: this variable is only used for managed / discovered workstation operations DO NOT USE FOR AGENT ID
        private string ServerId { get; set; }

        // saving this dsa optimized the wksMgt process
        private DataStoreAccessHelper DataStoreAccess { get; set; }

        /// <summary>
        /// This is the only column set that ExecuteSelectQuery fetches. Every column named in a
        /// filter built by this class must be in this list, or DataTable.Select cannot resolve it.
        /// </summary>
        private List<StatusItemId> CoreStatusItems
        {
            get
            {
                if (m_CoreStatusItems == null)
                {
                    List<StatusItemId> retval = new List<StatusItemId>();
                    // Core statusitems for discovery / management operations
                    retval.Add(StatusItemIdConstants.CoreVersion);
                    retval.Add(StatusItemIdConstants.DomainDns);
                    retval.Add(StatusItemIdConstants.IpAdapters);
                    retval.Add(StatusItemIdConstants.Ips);
                    retval.Add(StatusItemIdConstants.IsDiscovered);
                    retval.Add(StatusItemIdConstants.Macs);
                    retval.Add(StatusItemIdConstants.Name);
                    retval.Add(StatusItemIdConstants.NetBiosName);
                    retval.Add(StatusItemIdConstants.StatusFlags);
                    retval.Add(StatusItemIdConstants.WksAgentLastEvent);
                    retval.Add(StatusItemIdConstants.WksPortNo);
                    retval.Add(StatusItemIdConstants.WorkgroupNetBios);
                    retval.Add(StatusItemIdConstants.ServerId);
                    m_CoreStatusItems = retval;
                }
                return m_CoreStatusItems;
            }
        }

        #endregion
    }
}
