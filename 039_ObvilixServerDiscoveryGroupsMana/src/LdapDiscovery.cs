/*
 * Browses an LDAP directory as a tree of group-like entries and lists the computers inside one
 * such entry. Each public call opens its own bound connection through InitializeConnection and
 * drains a lazy iterator (RetrieveSubGroups or RetrieveWorkstations) before disposing the
 * connection. Every search goes through PerformSearch, which pages results for Windows connections
 * and sends a single request otherwise. Subgroup listing recurses on the same connection to set
 * HasChildren and, when the connection settings ask for groups with computers only, also probes
 * each group for workstations. HandleExceptions turns a caught exception into an
 * LdapConnectionResult carrying a failure code for the group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.Protocols;
using System.Net;
using Obvilix.Console.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class LdapDiscovery
    {
        #region LDAP Attribute Definitions

        /// <summary>
        /// Created once in the constructor and used by every method of the instance for trace,
        /// warning and error output.
        /// </summary>
        protected Tracing m_tracer;

        /// <summary>
        /// Entries requested per page on Windows connections; a larger result set arrives as
        /// several round trips, chained by the cookie the server returns.
        /// </summary>
        private readonly Int32 m_directoryPageSize = 500;

        /// <summary>
        /// Entries matching any of these four object classes are treated as browsable groups; the
        /// same filter selects the group entry itself in the Base search that reads its member
        /// list.
        /// </summary>
        private readonly String FilterSubtree = "(|(objectClass=Organization)(objectClass=organizationalUnit)(objectClass=group)(objectClass=container))";
        /// <summary>
        /// Selects computer entries, minus those matched by the negated userAccountControl clause;
        /// it is used both for the one-level listing under a group and for the Base lookup of each
        /// member DN.
        /// </summary>
        private readonly String FilterComputer = "(&(objectClass=computer)(!(userAccountControl:1.2.840.113556.1.4.803:=2)))";
        /// <summary>
        /// Multi-valued attribute whose values are read as the distinguished names of a group's
        /// explicit members.
        /// </summary>
        private readonly String MemberAttribute = "member";
        #endregion

        /*================================================================*/

        public LdapDiscovery()
        {
            m_tracer = new Tracing("CoreConsole", "LDAP Discovery");
        }

        /// <summary>
        /// Returns the computers placed directly under the group's path, followed by the computers
        /// named in the group's member attribute.
        /// </summary>
        public IEnumerable<Obvilix.Console.Common.SerializedWorkstationData> GetGroupContents(Obvilix.Common.Services.LdapGroupData group)
        {
            using (var connection = InitializeConnection(group))
            {
                var workstations = RetrieveWorkstations(group, connection);
                // ToList runs the lazy iterator to the end inside the using block; returning the
                // iterator itself would run its searches only after the connection had been
                // disposed.
                return workstations.ToList();
            }
        }

        /// <summary>
        /// Returns the visible group-like entries one level below parent.Path, each with
        /// HasChildren already set and, when m_bOnlyGroupsWithComputers is set, only those that
        /// hold computers somewhere beneath.
        /// </summary>
        public IEnumerable<Obvilix.Common.Services.LdapGroupData> GetGroupChildren(Obvilix.Common.Services.LdapGroupData parent)
        {
            using (var connection = InitializeConnection(parent))
            {
                var children = RetrieveSubGroups(parent, connection);
                // Materialized before disposal for the same reason as in GetGroupContents; all the
                // recursive HasChildren and workstation searches run here, on this connection.
                return children.ToList();
            }
        }

        #region Helpers

        /// <summary>
        /// Builds and binds a connection from node.Connection and hands ownership to the caller,
        /// who must dispose it; a failed bind surfaces as an exception from Bind.
        /// </summary>
        private LdapConnection InitializeConnection(Obvilix.Common.Services.LdapGroupData node)
        {
            var connectInfo = node.Connection;
            var connection = new LdapConnection(connectInfo.m_sServerName);

            // Non-Windows directories use Basic authentication; Windows connections keep the
            // library's default authentication type.
            if (!connectInfo.m_bWindows)
            {
                connection.AuthType = AuthType.Basic;
            }

            switch (connectInfo.m_userAuthentication)
            {
                case LdapConnectionInfo.AuthenticationMode.Anonymous:
                    // The anonymous case binds here and then marks the connection Anonymous, so
                    // the check after the switch does not bind a second time.
                    connection.Bind(null);
                    connection.AuthType = AuthType.Anonymous;
                    break;
                case LdapConnectionInfo.AuthenticationMode.UserAuthentication:
                    string username = connectInfo.m_sUsername;
                    string password = connectInfo.m_sPassword;
                    // Non-Windows logins need a DN-style name: user admin with LDAP domain corp
                    // becomes cn=admin,o=corp, and with an empty LDAP domain it becomes just
                    // cn=admin.
                    if (!connectInfo.m_bWindows)
                    {
                        // in the case of Novell, the "cn" preceeds and e.g. "o=domain" or any other value follows
                        username = "cn=" + username;
                        if (connectInfo.m_sLdapDomain.Length > 0)
                        {
                            username = username + ",o=" + connectInfo.m_sLdapDomain;
                        }
                    }
                    // A non-empty m_sDomain is passed as the credential's domain; otherwise the
                    // credential carries only the name and password.
                    if (connectInfo.m_sDomain.Length > 0)
                    {
                        connection.Credential = new NetworkCredential(username, password, connectInfo.m_sDomain);
                    }
                    else
                    {
                        connection.Credential = new NetworkCredential(username, password);
                    }
                    break;
            }

            // Every mode other than Anonymous binds here, including any mode the switch does not
            // handle, which binds without a credential being set by this method.
            if (connection.AuthType != AuthType.Anonymous)
            {
                connection.Bind();
            }

            return connection;
        }

        /// <summary>
        /// Lazy iterator: no search runs until enumeration starts, and each yielded group can cost
        /// several further searches, so the connection must stay open until enumeration ends.
        /// </summary>
        private IEnumerable<Obvilix.Common.Services.LdapGroupData> RetrieveSubGroups(Obvilix.Common.Services.LdapGroupData parent, LdapConnection connection)
        {
            // instead of root, we should use the parent distinguished name
            m_tracer.Trace("RetrieveSubGroups: Searching with root " + parent.Path);            
            // OneLevel scope returns only the direct children of parent.Path that match
            // FilterSubtree; deeper levels come from the recursive call below.
            var search = new SearchRequest(parent.Path, FilterSubtree, System.DirectoryServices.Protocols.SearchScope.OneLevel);
            var results = PerformSearch(parent, search, connection);
            foreach (SearchResultEntry entry in results)
            {
                var distinguishedName = entry.DistinguishedName;
                // Entries flagged showInAdvancedViewOnly are skipped before any further search is
                // spent on them.
                if (!ShouldHideGroup(entry))
                {
                    // Each backslash-space pair in the name becomes a plain space, so Lab\ A is
                    // shown as Lab A.
                    var name = GetADNodeName(entry).Replace(@"\ "," ");
                    // The child shares the parent's connection settings, gets a new LdapGroupId
                    // and records parent.Id as its parent.
                    var data = new Obvilix.Common.Services.LdapGroupData(parent.Connection, new Obvilix.Console.Common.LdapGroupId(), name, distinguishedName, parent.Id);
                    // Any() stops at the first child that is yielded, but yielding that child
                    // first computes its own HasChildren, so the check walks down one branch to
                    // its deepest level, with at least one search per level.
                    data.HasChildren = RetrieveSubGroups(data, connection).Any();
                    // With the filter on, a group is kept if HasChildren is true or it directly
                    // holds a computer; because HasChildren counts only children that passed the
                    // same filter, a group whose subgroups are all empty of computers is dropped
                    // too.
                    if ((parent.Connection.m_bOnlyGroupsWithComputers == false) || HasWorkstations(data, connection))
                    {
                        yield return data;
                    }
                    
                }
            }
            m_tracer.Trace("RetrieveSubGroups: Finished root " + parent.Path);

        }

        /// <summary>
        /// Yields in two phases on one connection: first the computer entries directly below
        /// group.Path, then the computer entries named in the group's member attribute.
        /// </summary>
        private IEnumerable<Obvilix.Console.Common.SerializedWorkstationData> RetrieveWorkstations(Obvilix.Common.Services.LdapGroupData group, LdapConnection connection)
        {
            m_tracer.Trace("RetrieveWorkstations: Searching with root " + group.Path);
            var search = new SearchRequest(group.Path, FilterComputer, System.DirectoryServices.Protocols.SearchScope.OneLevel);
            var results = PerformSearch(group, search, connection);
            foreach (SearchResultEntry entry in results)
            {
                var workstation = MakeWorkstation(group, entry);
                yield return workstation;
            }

            //Searching for member attributes pointing to objects explictly, 
            //instead using the special member attribute feild with a filter that means does the root have this objectclass type as its attribute.
            search = new SearchRequest(group.Path, FilterSubtree, System.DirectoryServices.Protocols.SearchScope.Base);
            // The Base search returns the group entry itself, and only if it matches
            // FilterSubtree; a new request is built because PerformSearch adds a paging control to
            // the request it is given.
            results = PerformMemberSearch(group, search, connection);
            foreach (SearchResultEntry entry in results)
            {
                var workstation = MakeWorkstation(group, entry);
                yield return workstation;
            }

            m_tracer.Trace("RetrieveWorkstations: Finished root " + group.Path);
        }

        /// <summary>
        /// HasChildren short-circuits, so the workstation searches run only for groups without
        /// visible children, and Any() stops after the first computer found.
        /// </summary>
        private Boolean HasWorkstations(Obvilix.Common.Services.LdapGroupData parent, LdapConnection connection)
        {
            return (parent.HasChildren || RetrieveWorkstations(parent, connection).Any());
        }

        /// <summary>
        /// Name comes from the entry's name attribute or, failing that, from its DN; the network
        /// address is filled in only for non-Windows connections.
        /// </summary>
        private Obvilix.Console.Common.SerializedWorkstationData MakeWorkstation(Obvilix.Common.Services.LdapGroupData group, SearchResultEntry entry)
        {
            var distinguishedName = entry.DistinguishedName;
            var name = GetADNodeName(entry);
            m_tracer.Trace(String.Format("Adding workstation {0}, {1}", name, distinguishedName));
            var networkAddress = this.GetNovellComputerNetworkAddress(entry, group.Connection);
            var workstation = new Obvilix.Console.Common.SerializedWorkstationData(name, distinguishedName, networkAddress);
            return workstation;
        }

        /// <summary>
        /// Expands the member attribute of each entry that the group search returns into the
        /// computer entries it points to.
        /// </summary>
        private IEnumerable<SearchResultEntry> PerformMemberSearch(Obvilix.Common.Services.LdapGroupData group, SearchRequest search, LdapConnection connection)
        {
            var results = PerformSearch(group, search, connection);
            foreach (SearchResultEntry entry in results)
            {
                if (entry.Attributes.Contains(MemberAttribute))
                {
                    var memberEntry = entry.Attributes[MemberAttribute];
                    for (var i = 0; i < memberEntry.Count; i++)
                    {
                        // Each member value is treated as a DN and read at Base scope with
                        // FilterComputer, so a member that is not a computer, or that the filter
                        // excludes, yields no entry.
                        string workstationLookup = (string)memberEntry[i];
                        var workstationSearch = new SearchRequest(workstationLookup, FilterComputer, System.DirectoryServices.Protocols.SearchScope.Base);
                        var workstations = PerformSearch(group, workstationSearch, connection);
                        foreach (SearchResultEntry workstation in workstations)
                        {
                            yield return workstation;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Windows connections are paged through PageResultRequestControl; any other connection
        /// gets one request and whatever entries that single response holds.
        /// </summary>
        private IEnumerable<SearchResultEntry> PerformSearch(Obvilix.Common.Services.LdapGroupData group, SearchRequest search, LdapConnection connection)
        {
            if (group.Connection.m_bWindows)
            {
                // The control is added to the caller's request, so a SearchRequest object must not
                // be passed here twice.
                search.Controls.Add(new PageResultRequestControl(m_directoryPageSize));
                SearchResponse searchResponse = null;
                PageResultResponseControl pager = null;
                var enumeratePageCounter = 0;

                // refer to http://msdn.microsoft.com/en-us/library/aa366137(VS.85).aspx for this code
                while (true)
                {
                    // Counter used only in the per-page trace message.
                    enumeratePageCounter++;
                    
                    searchResponse = (SearchResponse)connection.SendRequest(search);

                    // Exactly one response control, the page control, is required; anything else
                    // is treated as a server without paging support and ends the search with an
                    // LdapException.
                    if (searchResponse.Controls.Length != 1 || !(searchResponse.Controls[0] is PageResultResponseControl))
                    {
                        m_tracer.Error("The LDAP server does not support paging the result set");
                        throw new LdapException(100);
                    }

                    if (searchResponse.ResultCode != ResultCode.Success)
                    {
                        m_tracer.Warning("LDAP Request for distinguished name \"" + search.DistinguishedName + "\" failed with result code \"" + searchResponse.ResultCode + "\" and error message \"" + searchResponse.ErrorMessage + "\".");
                        // Both failure paths throw LdapException(100), which HandleExceptions
                        // reports as InternalError with ErrorCode 100.
                        throw new LdapException(100);
                    }
                    
                    pager = (PageResultResponseControl)searchResponse.Controls[0];
                    m_tracer.Trace("Page: " + enumeratePageCounter + " contains " + searchResponse.Entries.Count + " response entries");
                    // A page's entries are yielded before the next page is requested, so a
                    // consumer that stops early, such as Any(), never fetches later pages.
                    foreach (SearchResultEntry sre in searchResponse.Entries)
                    {
                        yield return sre;
                    }

                    // An empty cookie marks the last page; otherwise the cookie is copied onto the
                    // request's last control, which is the page control added above, and the same
                    // request is sent again.
                    if (pager.Cookie.Length == 0)
                    {
                        break;
                    }
                    else
                    {
                        ((PageResultRequestControl)search.Controls[search.Controls.Count - 1]).Cookie = pager.Cookie;
                    }
                }
            }
            else
            {
                // No paging control is sent here, so any limit on how many entries come back is
                // left to the server.
                SearchResponse searchResponse = (SearchResponse)connection.SendRequest(search);

                foreach (SearchResultEntry sre in searchResponse.Entries)
                {
                    yield return sre;
                }
            }
        }


        /// <summary>
        /// Extracts the value of the first RDN: for CN=PC01,OU=Labs, the '=' index 2 plus one gives
        /// 3 and the comma sits at 7, so the result is Substring(3, 4) = PC01.
        /// </summary>
        private String ParseCNString(String sCNString)
        {
            var stringValue = "";

            var iCommaIndex = sCNString.IndexOf(',');
            var iEqualIndex = sCNString.IndexOf('=') + 1;

            // A string with no '=' returns an empty string.
            if (iEqualIndex > 0)
            {
                // A comma before the first '=' matches neither branch and also returns an empty
                // string; a string with no comma returns everything after the '='.
                if (iCommaIndex > iEqualIndex)
                {
                    stringValue = sCNString.Substring(iEqualIndex, iCommaIndex - iEqualIndex);
                }
                else if (iCommaIndex < 0)
                {
                    stringValue = sCNString.Substring(iEqualIndex);
                }
            }
            return stringValue;
        }

        /// <summary>
        /// Prefers the first value of the name attribute and falls back to parsing the DN when the
        /// attribute is absent.
        /// </summary>
        private String GetADNodeName(System.DirectoryServices.Protocols.SearchResultEntry sre)
        {
            if (sre.Attributes.Contains("name"))
            {
                // The constructor arguments mean no byte-order mark and an exception on invalid
                // bytes, so a malformed name throws instead of being replaced.
                var utf8EncodingWithoutException = new System.Text.UTF8Encoding(false, true);

                foreach (byte[] decodedValue in sre.Attributes["name"])
                {
                    return utf8EncodingWithoutException.GetString(decodedValue);
                }
            }

            return ParseCNString(sre.DistinguishedName);
        }

        /// <summary>
        /// Returns true when any value of showInAdvancedViewOnly decodes to exactly TRUE; a missing
        /// attribute or any other value returns false.
        /// </summary>
        private bool ShouldHideGroup(System.DirectoryServices.Protocols.SearchResultEntry sre)
        {
            var ret = false;

            if (sre.Attributes.Contains("showInAdvancedViewOnly"))
            {
                var utf8EncodingWithoutException = new System.Text.UTF8Encoding(false, true);

                foreach (byte[] decodedValue in sre.Attributes["showInAdvancedViewOnly"])
                {
                    var val = utf8EncodingWithoutException.GetString(decodedValue);
                    if (val == "TRUE")
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Assuming the exception is the result of attempting to establish an LDAP
        /// connection, determine a status code that can be sent to the caller -- some
        /// GUI-based utility -- so that the user can see there was an issue performing LDAP
        /// discovery.
        /// </summary>
        /// <param name="group"></param>
        /// <param name="ex"></param>
        /// <returns>
        /// A result holding the status code indicating the type of problem establishing an LDAP connection.
        /// </returns>
        public Obvilix.Common.Services.LdapConnectionResult HandleExceptions(Obvilix.Common.Services.LdapGroupData group, Exception ex)
        {
            // The result is keyed by group.Id, and the code starts as OtherError so that unmatched
            // cases keep it.
            var result = new Obvilix.Common.Services.LdapConnectionResult(group.Id);
            var sc = Obvilix.Common.Services.ELdapFailureCode.OtherError;
            if (ex is LdapException)
            {
                var lde = (LdapException)ex;
                m_tracer.Trace("Caught LdapException with error code " + lde.ErrorCode, lde);
                if (string.IsNullOrEmpty(lde.ServerErrorMessage) == false)
                {
                    m_tracer.Trace("Server error message for LdapException was \"" + lde.ServerErrorMessage + "\"", lde);
                }
                // Only the default branch copies the numeric error code into the result; codes 49
                // and 81 are reported through the failure code alone.
                switch (lde.ErrorCode)
                {
                    case 49:
                        sc = Obvilix.Common.Services.ELdapFailureCode.AuthenticationFailed;
                        break;
                    case 81:
                        sc = Obvilix.Common.Services.ELdapFailureCode.TimedOut;
                        break;
                    default:
                        result.ErrorCode = lde.ErrorCode;
                        sc = Obvilix.Common.Services.ELdapFailureCode.InternalError;
                        break;
                }
            }
            else if (ex is DirectoryOperationException)
            {
                var doe = (DirectoryOperationException)ex;

                if (doe.Response == null)
                {
                    m_tracer.Trace("Caught DirectoryOperationException with null response", doe);
                }
                else
                {
                    m_tracer.Trace("Caught DirectoryOperationException with result code " + doe.Response.ResultCode, doe);
                }

                // A missing response gives NoResponse; otherwise the response's result code picks
                // InvalidDistinguishedName, NoAccess or OtherError.
                if (doe.Response == null)
                {
                    sc = Obvilix.Common.Services.ELdapFailureCode.NoResponse;
                }
                else if (doe.Response.ResultCode == ResultCode.InvalidDNSyntax)
                {
                    sc = Obvilix.Common.Services.ELdapFailureCode.InvalidDistinguishedName;
                }
                else if (doe.Response.ResultCode == ResultCode.OperationsError)
                {
                    sc = Obvilix.Common.Services.ELdapFailureCode.NoAccess;
                }
                else
                {
                    sc = Obvilix.Common.Services.ELdapFailureCode.OtherError;
                }
            }
            else
            {
                // Any exception that is neither an LdapException nor a DirectoryOperationException
                // is reported as OtherError.
                m_tracer.Trace("Caught Exception", ex);
                sc = Obvilix.Common.Services.ELdapFailureCode.OtherError;
            }
            m_tracer.Trace("returning sc: " + sc.ToString());
            result.Result = sc;
            return result;
        }


        /// <summary>
        /// Returns null for Windows connections and for entries without wMNetworkAddress.
        /// </summary>
        private string GetNovellComputerNetworkAddress(System.DirectoryServices.Protocols.SearchResultEntry sre, LdapConnectionInfo ldapConnectionInfo)
        {
            string networkAddress = null;
            if (ldapConnectionInfo.m_bWindows == false && sre.Attributes.Contains("wMNetworkAddress"))
            {
                var NADirectoryAttribute = sre.Attributes["wMNetworkAddress"];
                // Only the first value is used, even when the attribute has several.
                networkAddress = (string)NADirectoryAttribute[0];
            }

            return networkAddress;
        }

        #endregion
    } // end public class
} // end namespace
