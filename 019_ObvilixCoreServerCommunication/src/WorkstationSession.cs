/*
 * Manages one workstation's connection: it reads binding settings from an open endpoint,
 * negotiates a secure session key and runs service calls over short-lived WCF channels. The public
 * channel methods first call ValidateSession, which fetches missing settings and renegotiates when
 * there is no session or it has expired. Each call goes through ForEachAddress, which tries the
 * candidates from GetWorkstationAddresses in order until one succeeds. Each successful use records
 * that address as the best one, so the next attempt tries it first. SecureSettings,
 * UnsecureSettings, SecureSessionId, Key and Info are shared state mutated by these calls, and the
 * workstation's online/offline status in the core store is updated from their outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Core;
using Obvilix.CoreCommon;
using Obvilix.CoreWorkstation;
using Obvilix.CoreWorkstation.Hosting;
using Obvilix.Server.Common;
using Obvilix.Server.SoapComm;

namespace Obvilix.CoreServer.Communication
{
    internal class WorkstationSession : Disposable
    {
        /// <summary>
        /// Static, so one tracer is shared by all sessions.
        /// </summary>
        private static Tracing _Tracer = new Tracing("CoreServer", "Communication");

        private Tracing Tracer
        {
            get { return _Tracer; }
        }

        private ICoreBase Core { get; set; }
        private WorkstationId Workstation { get; set; }
        private ConnectionInfo ConnectionInfo { get; set; }
        /// <summary>
        /// Holds the session key once it has been decrypted with the certificate; GetSymmetricKey
        /// hands it to the secure factory.
        /// </summary>
        private ObvilixSymmetricKey Key { get; set; }
        private SecuritySessionInfo Info { get; set; }
        private WorkstationClientFactory ChannelFactory { get; set; }
        private BestAddressColumnManager AddressColumn { get; set; }

        /// <summary>
        /// Null until NegotiateSession succeeds; it is reset to null when negotiation fails or when
        /// ValidateSession starts renegotiating.
        /// </summary>
        public SecuritySessionId SecureSessionId { get; private set; }
        public CommunicationFactorySettings SecureSettings { get; private set; }
        public CommunicationFactorySettings UnsecureSettings { get; private set; }

        public WorkstationSession(ObvilixCertificate certificate, WorkstationId workstation,
            ConnectionInfo connectionInfo, ICoreBase core)
        {
            Info = new SecuritySessionInfo();
            Workstation = workstation;
            ConnectionInfo = connectionInfo;
            Core = core;
            AddressColumn = new BestAddressColumnManager(core);
            ChannelFactory = new WorkstationClientFactory(certificate, workstation, connectionInfo);
        }

        protected override void ManagedDispose()
        {
            ChannelFactory.Dispose();
            base.ManagedDispose();
        }

        public bool HasAddressChanged(ConnectionInfo info)
        {
            IEnumerable<string> old = FilterIpv6Addresses(ConnectionInfo.IPs.Select(ip => ip.ToString()));
            IEnumerable<string> @new = FilterIpv6Addresses(info.IPs.Select(ip => ip.ToString()));
            bool same = old.Intersect(@new).Count() == @new.Count();
            return !same;
        }

        /// <summary>
        /// Use a client channel configured for secure communications.
        /// </summary>
        public void UseSecureChannel<TService>(Action<CommunicationFactory, string, TService> action)
        {
            try
            {
                // Runs before the factory is built, because the factory needs SecureSettings,
                // which validation may fetch.
                ValidateSession();
            }
            catch (EndpointNotFoundException)
            {
                UpdateWorkstation(Workstation, StatusColumnValues.Offline);
                throw;
            }

            // The factory is given a method rather than the key value itself.
            var factory = new SecureCommunicationFactory(SecureSettings, GetSymmetricKey);
            UseChannel<TService>(factory, (address, channel) => action(factory, address, channel));
        }
        
        /// <summary>
        /// Use a client channel created by the specified factory.
        /// </summary>
        public void UseChannel<TService>(CommunicationFactory factory, Action<string, TService> action)
        {
            try
            {
                ValidateSession();
                // ForEachAddress stops at the first address whose action completes, and that
                // address is passed on to the caller's action.
                ForEachAddress(address => UseChannel<TService>(factory, address, channel => action(address, channel)));
            }
            catch (CommunicationException)
            {
                UpdateWorkstation(Workstation, StatusColumnValues.Offline);
                throw;
            }
            // The online status is written only when the last write is older than the configured
            // timeout, which limits store updates on frequent successful calls.
            TryUpdateWorkstation(Workstation, StatusColumnValues.Online);
        }

        /// <summary>
        /// Negotiate a security session with the workstation.
        /// </summary>
        public void NegotiateSession(string address)
        {
            // A fresh Info expires after the configured default period; ValidateSession later
            // checks it through Info.TimeExpired.
            Info = new SecuritySessionInfo();
            Info.Expiry = DateTime.Now + ServerConfig.Instance.WorkstationCommunication.DefaultSessionExpiry;

            var factory = new NegotiateCommunicationFactory(SecureSettings);

            // Negotiation runs on this one address only; the private overload supplies the
            // fallback across addresses.
            UseChannel<IRouterSecurityContract>(factory, address, router =>
            {
                try
                {
                    SecureSessionId = router.GenerateSessionKey(Info);
                    Key = router.RetrieveSessionKey(SecureSessionId);
                    DecryptKey(Key);
                }
                catch
                {
                    // Clearing both on failure makes ValidateSession treat the session as absent,
                    // so the next call renegotiates.
                    SecureSessionId = null;
                    Key = null;
                    throw;
                }
            });
        }

        private void DecryptKey(ObvilixSymmetricKey key)
        {
            try
            {
                // A CryptographicException is turned into an AgentCommunicationException carrying
                // a CorruptedSymmetricKey result.
                Key.Decrypt(ChannelFactory.Certificate);
            }
            catch (CryptographicException)
            {
                var result = new SecurityCommunicationResult(ESecureCommunicationError.CorruptedSymmetricKey);
                throw new AgentCommunicationException(TaskActionResult.CreateTaskCommunicationResult(result));
            }
        }
        /// <summary>
        /// Negotiate a security session with the workstation.
        /// </summary>
        private void NegotiateSession()
        {
            // Stops after the first address on which negotiation succeeds.
            ForEachAddress(address =>
            {
                Tracer.Trace("In WorkstationSession.NegotiateSession(), WksName: " + ConnectionInfo.WorkstationName + ", WksId: " + Workstation + ", Address: " + address);
                NegotiateSession(address);
            });
        }

        /// <summary>
        /// Setup the communication factories for secure and unsecure communications.
        /// </summary>
        public void RetrieveCommunicationSettings()
        {
            // Uses the open endpoint factory, because the secure binding settings are what this
            // call obtains.
            var factory = new OpenEndpointCommunicationFactory();

            ForEachAddress(address => UseChannel<IWorkstationStatus>(factory, address, channel =>
            {
                try
                {
                    SecureSettings = channel.GetSecureBindingParameters();
                    UnsecureSettings = channel.GetUnsecureBindingParameters();
                    // Missing reader quotas are replaced with new objects, so the settings always
                    // carry quotas once this call succeeds.
                    if (SecureSettings.ReaderQuotas == null)
                    {
                        SecureSettings.ReaderQuotas = new XmlQuotas();
                    }
                    if (UnsecureSettings.ReaderQuotas == null)
                    {
                        UnsecureSettings.ReaderQuotas = new XmlQuotas();
                    }
                }
                catch
                {
                    // Partial settings are discarded before the exception propagates, so
                    // ValidateSession fetches them again on the next call.
                    SecureSettings = null;
                    UnsecureSettings = null;
                    throw;
                }
            }));
        }

        /// <summary>
        /// Connect to the workstation using the specified factory on the specified address.
        /// </summary>
        public void UseChannel<TService>(CommunicationFactory factory, string address, Action<TService> action)
        {
            // A new client is created for every call and closed in the finally block; channels are
            // never reused.
            TService channel = ChannelFactory.CreateClient<TService>(factory, address, ConnectionInfo.WksPortNo);

            try
            {
                Tracer.Trace(string.Format("Connecting to workstation {0} on address {1}:{2}", Workstation, address, ConnectionInfo.WksPortNo));
                
                action(channel);
                
                // The address is recorded as best only after the action completes without
                // throwing.
                AddressColumn.Update(Workstation, address);
            }
            finally
            {
                SafeClose(channel as ICommunicationObject);
            }
        }

        /// <summary>
        /// Make an operation with address fallback support.
        /// We don't want to fail on our first try if it fails, but want to try another same connection.
        /// </summary>
        private void ForEachAddress(Action<string> action)
        {
            // The order is the stored best address, then the name and IPs in the order set by
            // AddressMode, with IPv6 literals and duplicates removed.
            IEnumerable<string> addresses = GetWorkstationAddresses(ConnectionInfo, Workstation);

            foreach (string address in addresses)
            {
                try
                {
                    action(address);
                    return;
                }
                catch (EndpointNotFoundException)
                {
                    Tracer.Trace(string.Format("Handled endpoint not found for workstation {0} on address {1}:{2}", Workstation, address, ConnectionInfo.WksPortNo));
                }
                catch (FaultException fe)
                {
                    if (fe.Code.Name.Contains(@"Header.Obvilix.BadTarget"))
                    {
                        string warning =
                            string.Format(
                                "Caught a fault exception for workstation {0} on address {1}, will try another address",
                                Workstation, address);
                        Tracer.Trace(warning, fe);
                    }
                    else
                    {
                        var message = "Got FaultException in WorkstationSession.ForEachAddress.";
                        Tracer.Trace(message, fe);
                        throw;
                    }
                }
            }

            // Reached when the address list is empty or every address failed with a handled
            // exception.
            throw new EndpointNotFoundException(string.Format("Workstation {0} is not responding to any addresses", Workstation));
        }

        private void SafeClose(ICommunicationObject communicationObject)
        {
            if (communicationObject != null)
            {
                try
                {
                    // Faulted proxies are aborted rather than closed, and a Close that throws is
                    // followed by Abort, so no exception escapes this method.
                    if (communicationObject.State != CommunicationState.Faulted)  //closing a faulted proxy will throw...
                    {
                        communicationObject.Close();
                    }
                    else
                    {
                        communicationObject.Abort();
                    }
                }
                catch (Exception)
                {
                    communicationObject.Abort();
                }
            }
        }

        /// <summary>
        /// Make sure the session hasn't expired. If it has, renegotiate.
        /// </summary>
        private void ValidateSession()
        {
            if (SecureSettings == null || UnsecureSettings == null)
            {
                RetrieveCommunicationSettings();
            }

            if (SecureSessionId == null || Info.TimeExpired)
            {
                SecureSessionId = null;

                // Up to 15 attempts are made 3 s apart, with the sleep falling after attempts 1 to
                // 14. A workstation that keeps failing therefore blocks the caller for about 42 s
                // before the last CommunicationException is rethrown. Exceptions of other types
                // end the loop at once.
                int maxTries = 15;
                int retryDelay = 3000;
                int attempt = 0;

                do
                {
                    try
                    {
                        attempt++;
                        NegotiateSession();
                    }
                    catch (CommunicationException ex)
                    {
                        Tracer.Warning("***### CommunicationException in WorkstationSession.ValidateSession() while NegotiateSession, WksName: " + ConnectionInfo.WorkstationName + ", WksId: " + Workstation +
                                       ", Attempt: " + attempt, ex);
                        if (attempt >= maxTries)
                            throw;

                        System.Threading.Thread.Sleep(retryDelay);
                        continue;
                    }

                    break;
                }
                while (attempt < maxTries);
            }
        }

        public IEnumerable<string> GetWorkstationAddresses(ConnectionInfo connectionInfo, WorkstationId workstation)
        {
            List<string> addressList = new List<string>();

            // A null or empty stored address is skipped.
            string bestAddress = AddressColumn.Get(new List<WorkstationId> { workstation }).FirstOrDefault();

            if (!string.IsNullOrEmpty(bestAddress))
            {
                addressList.Add(bestAddress);
            }

            // When no name is known, a placeholder text takes its place in the list.
            var name = (!string.IsNullOrEmpty(connectionInfo.WorkstationName))
                           ? connectionInfo.WorkstationName
                           : "<no name in connectionInfo>";

            if (ServerConfig.Instance.AddressMode == Obvilix.Common.Services.EAddressMode.PreferHostname)
            {
                addressList.Add(name);
                addressList.AddRange(connectionInfo.IPs.Select(ip => ip.ToString()));
            }
            else
            {
                addressList.AddRange(connectionInfo.IPs.Select(ip => ip.ToString()));
                addressList.Add(name);
            }

            // Distinct keeps the first occurrence, so the best address stays in first place.
            addressList = FilterIpv6Addresses(addressList).Distinct().ToList();

            return addressList;
        }

        private IEnumerable<string> FilterIpv6Addresses(IEnumerable<string> addresses)
        {
            var result = new List<string>();

            foreach (string address in addresses)
            {
                System.Net.IPAddress ip;
                // Only strings that parse as IPv6 literals are dropped; host names and IPv4
                // addresses pass through.
                if (System.Net.IPAddress.TryParse(address, out ip) && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    const string message = "Removing unsupported IPv6 address {0}";
                    Tracer.Trace(string.Format(message, address));
                    continue;
                }

                result.Add(address);
            }

            return result;
        }
        
        private ObvilixSymmetricKey GetSymmetricKey()
        {
            return Key == null
                       ? null
                       : Key;
        }

        private void TryUpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
        {
            StatusItemId id = WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime;

            // DateTime.MinValue is used when no time is stored, so the first successful call
            // always writes the status.
            DateTime lastUpdate = Core.AdvancedWorkstationStatus
                .GetStatus(new List<WorkstationId> {workstation}, new List<StatusItemId> {id})
                .SafeGet(workstation, id, DateTime.MinValue);

            DateTime now = DateTime.Now;
            TimeSpan delta = ServerConfig.Instance.TaskProcessor.UpdateWorkstationOnlineTimeout;

            // Example: with a 5-minute timeout and a last write 3 minutes ago, the update is
            // skipped.
            if (now - lastUpdate > delta)
            {
                UpdateWorkstation(workstation, value);
            }
        }

        private void UpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
        {
            StatusItemId id = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;

            // When no status is stored, the value defaults to Unknown, which suppresses the update.
            StatusColumnValues oldValue = Core.AdvancedWorkstationStatus
                .GetStatus(new List<WorkstationId> { workstation }, new List<StatusItemId> { id })
                .SafeGet(workstation, id, StatusColumnValues.Unknown);
            
            // A workstation whose status is Unknown is never overwritten with online or offline
            // here.
            if (oldValue != StatusColumnValues.Unknown)
            {
                // The current time is written alongside the status, and TryUpdateWorkstation reads
                // it to throttle later updates.
                var status = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Integer, (int)value);
                var updatetime = new StatusItem(WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime, StatusItemType.DateTime, DateTime.Now);
                var workstationStatus = new WorkstationStatus(workstation, new List<StatusItem> { status, updatetime });
                Core.AdvancedWorkstationStatus.Update(new List<WorkstationStatus> { workstationStatus });
            }
        }
    }
}
