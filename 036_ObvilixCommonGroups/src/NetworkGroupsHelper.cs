/*
 * Turns a non-GUID group id that names a Network Neighbourhood or LDAP discovery group into a
 * Group whose filter lists the workstations currently found in that group. FindNetworkGroup checks
 * the id prefix and walks the discovered network domains, or the LDAP connection roots and their
 * subtrees. It builds "Network/..." or "LDAP/..." path names and compares each to the requested
 * id. For a match, PopulateList gets or creates a data-store workstation id for each member, and
 * those ids go into a single DiscoveredWorkstationsClause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.Common;
using Obvilix.Server.DiscoveryGroupsManager;

namespace Obvilix.Common.Groups
{
    public class NetworkGroupsHelper
    {
        GroupManagerFactoryBase Factory { get; set; }

        DataStoreAccessHelper DataStore { get; set; }
        
        /// <summary>
        /// The factory builds the filter, rule and group; the data store helper is handed to
        /// WksManagement when workstation ids are resolved.
        /// </summary>
        internal NetworkGroupsHelper(GroupManagerFactoryBase factory, DataStoreAccessHelper dataStore)
        {
            Factory = factory;
            DataStore = dataStore;
        }
        
        /// <summary>
        /// Returns true and sets item only when a matching discovered group is found; in every
        /// other case item stays null.
        /// </summary>
        public bool FindNetworkGroup(GroupId group, out Group item)
        {
            item = null;
            if (!IsNetworkDiscoveryGroup(group))
            {
                return false;
            }
            
            // Inside a WCF operation no discovery is attempted at all, so the lookup reports not
            // found.
            if (System.ServiceModel.OperationContext.Current != null)
            {
                return false;
            }
            
            var found = false;
            var workstations = new List<WorkstationId>();
            
            var name = string.Empty;
            
            // The "Network" and "LDAP" prefixes cannot both match one name, so at most one of the
            // two branches below runs.
            if (IsNetNeighbourhoodGroup(group))
            {
                // The converted id is also the id given to the created group further down.
                group = TryConvertOldGroupId(group);
                
                var netManager = new NetNeighbourhoodManager();
                var root = netManager.GetRootNetResource();
                var result = netManager.DiscoverChildren(ref root);
                
                foreach (NetNeighbourhoodGroupData data in result.Groups)
                {
                    name = "Network/" + NetNeighbourhoodGroupData.RemoveLeadingBackslashes(data.DisplayName);
                    // Only direct children of the network root are compared, so a deeper network
                    // path never matches here.
                    var groupId = new GroupId(name, false);
                    if (groupId.Equals(group))
                    {
                        PopulateList(workstations, netManager, data);
                        found = true;
                        break;
                    }
                }
            }
            if (IsLdapGroup(group))
            {
                var ldapManager = new LdapGroupsServer();
                ldapManager.LoadLdapGroups();
                
                // Each connection root is compared first as "LDAP/<node name>", then its subtree
                // is searched depth-first.
                foreach (var root in ldapManager.GetConnectionRoots())
                {
                    var rootData = ldapManager.GetGroupData(root);
                    name = "LDAP/" + rootData.Connection.GetNodeName();
                    var groupId = new GroupId(name, false);
                    if (groupId.Equals(group))
                    {
                        PopulateList(workstations, ldapManager, rootData);
                        found = true;
                        break;
                    }
                    // FindLdapGroup overwrites name; on success it holds the matched path, which
                    // becomes the group's display name, and on failure the next root resets it.
                    found = FindLdapGroup(ldapManager, group, name, rootData, workstations, out name);
                    if (found)
                    {
                        break;
                    }
                }
            }
            // A matched group with no discovered members still yields a group, with an empty
            // clause.
            if (found)
            {
                var filter = Factory.CreateFilter();
                var rule = Factory.CreateRule();
                var clause = new DiscoveredWorkstationsClause();
                foreach (var workstation in workstations)
                {
                    clause.Workstations.Add(workstation);
                }
                rule.Add(clause);
                filter.AddRule(rule);
                var tempItem = Factory.CreateGroup(group, null, name, filter);
                item = new Group(tempItem);
            }
            return found; 
        }
        
        /// <summary>
        /// Rewrites a three-segment id to its last segment under "Network", e.g. "Network/a/b"
        /// becomes "Network/b"; ids with any other segment count are returned unchanged.
        /// </summary>
        GroupId TryConvertOldGroupId(GroupId group)
        {
            var result = group;
            var id = group.ToString();
            var split = id.Split('/');
            if (split.Length == 3)
            {
                result = new GroupId("Network/" + split[2], false);
            }
            return result;
        }

        /// <summary>
        /// GUID ids never count as discovery groups. Otherwise the prefix test ignores case under
        /// the current culture, so "ldap/Corp" qualifies.
        /// </summary>
        internal static bool IsNetworkDiscoveryGroup(GroupId group)
        {
            if (group.isGuid)
            {
                return false;
            }
            
            return IsLdapGroup(group) || IsNetNeighbourhoodGroup(group);
        }
        
        static bool IsLdapGroup(GroupId group)
        {
            var name = group.ToString();
            return name.StartsWith("LDAP", StringComparison.CurrentCultureIgnoreCase);
        }
        
        static bool IsNetNeighbourhoodGroup(GroupId group)
        {
            var name = group.ToString();
            return name.StartsWith("Network", StringComparison.CurrentCultureIgnoreCase);
        }
        
        /// <summary>
        /// Depth-first search below ldapData, fetching children synchronously through the Begin/End
        /// pair. On success groupName holds the matched path. Otherwise it holds the last path
        /// tried, or is empty when there were no children.
        /// </summary>
        bool FindLdapGroup(LdapGroupsServer ldapManager,
                                   GroupId                 group,
                                   string                  parent,
                                   LdapGroupData           ldapData,
                                   List<WorkstationId>     workstations,
                                   out string              groupName)
        {
            var found = false;
            groupName = string.Empty;
            
            var asyncResult = ldapManager.BeginGetChildren(ldapData, null, null);
            var groups = ldapManager.EndGetChildren(asyncResult);
        
            foreach (LdapGroupData data in groups)
            {
                groupName = parent + "/" + data.DisplayName;
                var groupId = new GroupId(groupName, false);

                if (groupId.Equals(group))
                {
                    PopulateList(workstations, ldapManager, data);
                    found = true;
                    break;
                }
                
                // groupName is passed as the new parent, so paths grow one level per call, e.g.
                // "LDAP/node/OU/Sub".
                found = FindLdapGroup(ldapManager, group, groupName, data, workstations, out groupName);
                if (found)
                {
                    break;
                }
            }
            
            return found;
        }
        
        /// <summary>
        /// Re-discovers the children of the matched network resource and appends a workstation id
        /// for each to the caller's list, creating a record when none exists.
        /// </summary>
        void PopulateList(List<WorkstationId> workstations, NetNeighbourhoodManager netManager, NetNeighbourhoodGroupData netGroup)
        {
            // Repeats the WCF-context guard, so the list is left untouched inside an operation.
            if (System.ServiceModel.OperationContext.Current == null)
            {
                var mgr = new Obvilix.Console.DataStore.WksManagement(ServerConfig.Instance.ServerId, DataStore);
                var netResource = netGroup.NetResource;
                var groupData = netManager.DiscoverChildren(ref netResource);
                var wksList = groupData.GetDiscoveredWorkstations();
                foreach (var workstation in wksList)
                {
                    var workstationId = mgr.GetOrCreateWorkstationId(workstation);
                    workstations.Add(workstationId);
                }
            }
        }
        
        /// <summary>
        /// Reads the LDAP group's contents synchronously and appends a workstation id for each
        /// entry, creating records as needed.
        /// </summary>
        void PopulateList(List<WorkstationId> workstations, LdapGroupsServer ldapManager, LdapGroupData groupData)
        {
            if (System.ServiceModel.OperationContext.Current == null)
            {
                var mgr = new Obvilix.Console.DataStore.WksManagement(ServerConfig.Instance.ServerId, DataStore);
                var asyncResult = ldapManager.BeginGetContents(groupData, null, null);
                var wksList = ldapManager.EndGetContents(asyncResult);
                
                // Each entry is paired with its connection's LDAP domain; the projection is
                // evaluated lazily by the loop below.
                var discoveredWorkstations = 
                    wksList.Select(w => new DiscoveredWorkstation(w.m_sName, groupData.Connection.m_sLdapDomain, w.m_sNetworkAddress));
                
                foreach (var workstation in discoveredWorkstations)
                {
                    var workstationId = mgr.GetOrCreateWorkstationId(workstation);
                    workstations.Add(workstationId);
                }
            }
        }
    }
}
