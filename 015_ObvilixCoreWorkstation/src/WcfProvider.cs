/*
 * Implements the IPC provider over WCF for addresses with the "wcf" scheme. Registered services
 * are kept in LocalServices with their ServiceHost. Calls to their addresses run in-process on the
 * instance, while other addresses go through ChannelFactory objects cached in RemoteServices.
 * Registration and removal call OnStart and OnStop on services whose contract extends
 * IServiceControl, and disposal unregisters every local service and closes every cached factory.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;

using Obvilix.CoreWorkstation.Hosting;
using Obvilix.CoreWorkstation.MessageInfo;

#endregion

namespace Obvilix.CoreWorkstation
{
    public class WcfProvider : IPCProvider
    {
        #region Constants

        public static string AddressScheme
        {
            get
            {
                return "wcf";
            }
        }

        #endregion

        #region Constructors and Destructors

        public WcfProvider(CorePlatformFactory factory, WcfServiceConfig configuration)
        {
            Tracer = factory.CreateTracer("WcfIpcProvider");
            // Keyed by IPCServiceContext, so lookups depend on that type's equality; each value is
            // the host created when that service was registered.
            LocalServices = new Dictionary<IPCServiceContext, ServiceHost>();
            // Keyed by the address plus "#" plus the contract's simple type name; see
            // GetServiceProxy.
            RemoteServices = new Dictionary<string, ChannelFactory>();
            WcfFactory = new WcfFactory(configuration);
        }

        #endregion

        #region Properties

        private CoreTracer Tracer { get; set; }

        private Dictionary<IPCServiceContext, ServiceHost> LocalServices { get; set; }

        private Dictionary<string, ChannelFactory> RemoteServices { get; set; }

        private WcfFactory WcfFactory { get; set; }

        #endregion

        #region Public Methods

        public override bool HasMessageInfo
        {
            get
            {
                // True inside a WCF operation or an in-process call, the two cases in which
                // WcfMessageInfo can find a source.
                return OperationContext.Current != null || LocalServiceScope.Current != null;
            }
        }

        public override IPCMessageInfo GetMessageInfo()
        {
            return new WcfMessageInfo();
        }

        public override IPCServiceInfo CreateServiceInfo(object service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }

            return WcfServiceInfo.Create(service, WcfFactory);
        }

        public override bool CanGenerateAddress(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            // The type itself is included when it is an interface, so passing one of the three
            // contracts directly also returns true.
            var types = serviceType.GetInterfaces().ToList();

            if (serviceType.IsInterface)
            {
                types.Add(serviceType);
            }

            foreach (Type t in types)
            {
                if (t.Equals(typeof(IObvilixProduct)) || t.Equals(typeof(IObvilixWorkstationService))
                    || t.Equals(typeof(IServiceControl)))
                {
                    return true;
                }
            }

            return false;
        }

        public override Uri GetAddress(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }

            Uri serviceAddress = WcfServiceInfo.GenerateAddress(serviceType, WcfFactory);

            return serviceAddress;
        }

        public override bool CanUseAddress(Uri address)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            return address.Scheme == AddressScheme;
        }

        public override void Using<TService>(IPCServiceContext context, Uri address, Action<TService> lambda)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            if (lambda == null)
            {
                throw new ArgumentNullException("lambda");
            }

            // A service registered in this provider at the same address is called directly on its
            // instance instead of over WCF.
            IPCServiceContext host = FindService(address);

            if (host == null)
            {
                // Remote path: the proxy comes from a cached channel factory, and SafeUseService
                // closes it after the lambda runs.
                TService service = GetServiceProxy<TService>(address);

                // The scope exposes the proxy's outgoing headers through OperationContext.Current.
                // The header carrying the caller's name and address is then sent with every call
                // the lambda makes on this proxy.
                using (new OperationContextScope((IContextChannel)service))
                {
                    var msgHeader = new IPCMessageHeader(context);

                    OperationContext.Current.OutgoingMessageHeaders.Add(msgHeader);

                    // Makes GetServiceContext return the caller context while the lambda runs.
                    using (new LocalUsingScope(context))
                    {
                        SafeUseService(service, lambda);
                    }
                }
            }
            else
            {
                // Local path: the scope records the registered service as callee together with the
                // caller context, which WcfMessageInfo and GetServiceContext read. The instance is
                // not closed afterwards.
                using (new LocalServiceScope(host, context))
                {
                    var wcfService = (WcfServiceInfo)host.ServiceInfo;

                    // GetInstance makes a new object on each call when the service was registered
                    // as a Type, and otherwise returns the registered object.
                    var instance = (TService)wcfService.GetInstance();

                    lambda(instance);
                }
            }
        }

        public override IPCServiceContext RegisterService(IPCServiceInfo serviceInfo)
        {
            if (serviceInfo == null)
            {
                throw new ArgumentNullException("serviceInfo");
            }

            if (!(serviceInfo is WcfServiceInfo))
            {
                throw new InvalidOperationException("IPCServiceInfo is wrong type, expected WcfServiceInfo, actually got " + serviceInfo.GetType());
            }

            if (serviceInfo.Address.Scheme != AddressScheme)
            {
                string msg = string.Format("Invalid address scheme {0}, expected {1}", serviceInfo.Address.Scheme, AddressScheme);
                throw new InvalidOperationException(msg);
            }

            var service = new IPCServiceContext(serviceInfo);

            // Duplicate registrations are refused; whether two contexts count as the same is
            // decided by IPCServiceContext equality as a dictionary key.
            if (LocalServices.ContainsKey(service))
            {
                string msg = string.Format("A service with the same name ({0}) is already registered", serviceInfo.Name);
                throw new InvalidOperationException(msg);
            }

            // The host is stored before InitializeService runs, so OnStart is called on a service
            // that is already in LocalServices.
            ServiceHost host = WcfFactory.CreateServiceHost((WcfServiceInfo)serviceInfo, service);

            LocalServices[service] = host;

            InitializeService((WcfServiceInfo)serviceInfo);

            return service;
        }

        public override bool UnregisterService(IPCServiceContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (!(context.ServiceInfo is WcfServiceInfo))
            {
                throw new InvalidOperationException("context must be a WCF Service context");
            }

            ServiceHost host;

            if (LocalServices.TryGetValue(context, out host))
            {
                // The host is closed before OnStop is called, and the entry is removed last. An
                // unknown context returns false with no side effects.
                host.SafeClose(Tracer);

                ShutdownService((WcfServiceInfo)context.ServiceInfo);

                LocalServices.Remove(context);

                return true;
            }

            return false;
        }

        #endregion

        #region Methods

        protected override void ManagedDispose()
        {
            // The keys are copied first because UnregisterService removes entries, and a
            // Dictionary cannot be changed while it is being enumerated.
            foreach (IPCServiceContext service in LocalServices.Keys.ToList())
            {
                UnregisterService(service);
            }

            LocalServices.Clear();

            foreach (ChannelFactory client in RemoteServices.Values)
            {
                client.SafeClose(Tracer);
            }

            RemoteServices.Clear();

            base.ManagedDispose();
        }

        private void InitializeService(WcfServiceInfo service)
        {
            // Only services whose contract extends IServiceControl get OnStart; others are
            // registered without it.
            if (service.HasServiceController())
            {
                CorePlatform.Using<IServiceControl>(
                                                    IPCServiceContext.Default, 
                                                    service.Address, 
                                                    (IServiceControl control) =>
                    {
                        control.OnStart();
                    });
            }
        }

        private void ShutdownService(WcfServiceInfo service)
        {
            if (service.HasServiceController())
            {
                CorePlatform.Using<IServiceControl>(
                                                    IPCServiceContext.Default, 
                                                    service.Address, 
                                                    (IServiceControl control) =>
                    {
                        control.OnStop();
                    });
            }
        }

        private IPCServiceContext FindService(Uri address)
        {
            foreach (IPCServiceContext service in LocalServices.Keys)
            {
                // Uri equality is used, so the address must match a registered one as a URI, not
                // merely as the same object.
                if (service.ServiceInfo.Address == address)
                {
                    return service;
                }
            }

            return null;
        }

        private T GetServiceProxy<T>(Uri address)
        {
            string name = typeof(T).Name;

            // For example, contract type IFoo gives a key made of the address text, "#" and
            // "IFoo". The same contract at another address gets its own factory.
            string key = address + "#" + name;

            ChannelFactory<T> factory;

            ChannelFactory o;
            if (RemoteServices.TryGetValue(key, out o))
            {
                factory = (ChannelFactory<T>)o;
            }
            else
            {
                factory = WcfFactory.CreateChannelFactory<T>(address);
                RemoteServices[key] = factory;
            }

            // The factory is reused across calls, but each call gets a new channel, which the
            // caller must close.
            T service = factory.CreateChannel();

            return service;
        }

        private void SafeUseService<T>(T service, Action<T> lambda)
        {
            try
            {
                lambda(service);
            }
            catch (TimeoutException e)
            {
                throw new IPCCommunicationException("Timeout error during IPC", e);
            }
            catch (FaultException<IPCServiceContextRequiredException> f)
            {
                // This catch comes before the CommunicationException one because FaultException
                // derives from CommunicationException and would otherwise be handled as a general
                // communication error.
                throw new IPCServiceContextRequiredException(f.Detail.Message, f);
            }
            catch (CommunicationException e)
            {
                throw new IPCCommunicationException("Communication error during IPC", e);
            }
            finally
            {
                // Runs whether the lambda succeeds or throws, so the channel is always closed, or
                // aborted by SafeClose if it has faulted.
                var comm = (ICommunicationObject)service;
                comm.SafeClose(Tracer);
            }
        }

        #endregion
    }
}
