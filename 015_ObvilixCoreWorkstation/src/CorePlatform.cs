/*
 * Holds one process-wide set of IPC providers, built by a CorePlatformFactory in Initialize and
 * disposed in Shutdown, and sends every service operation to the first provider, in list order,
 * that accepts the type or address. Clients call Using to run a lambda against a service. Hosts
 * call CreateServiceInfo and RegisterService, and later pass the returned context to
 * UnregisterService. Apart from GetMessageInfo and Shutdown, the static members read Instance
 * without checking it, so Initialize must run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Obvilix.CoreWorkstation
{
    public class CorePlatform
    {
        private static CorePlatform m_Instance;

        internal static CorePlatform Instance
        {
            get { return m_Instance; }
        }

        private CorePlatformFactory m_Platform;

        /// <summary>
        /// Copies the providers into its own list so that a lazily built sequence from the factory
        /// is enumerated only once.
        /// </summary>
        private CorePlatform(CorePlatformFactory platform, IEnumerable<IPCProvider> managers)
        {
            m_Platform = platform;
            Managers = new List<IPCProvider>();
            foreach (var manager in managers)
                Managers.Add(manager);
        }

        private List<IPCProvider> Managers { get; set; }

        public static void Initialize(CorePlatformFactory factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");

            // Providers of any earlier instance are disposed before new ones are created, so if
            // CreateProviders throws, the platform is left with no instance rather than the old
            // providers.
            Shutdown();
            var managers = factory.CreateProviders();
            m_Instance = new CorePlatform(factory, managers);
        }

        public static void Shutdown()
        {
            if (m_Instance != null)
            {
                foreach (var manager in Instance.Managers)
                    manager.Dispose();

                m_Instance = null;
            }
        }

        public static CorePlatformFactory Factory
        {
            // Before Initialize or after Shutdown, Instance is null and reading this property
            // throws NullReferenceException.
            get { return Instance.m_Platform; }
        }

        public static IPCMessageInfo GetMessageInfo()
        {
            if (Instance != null)
            {
                foreach (var manager in Instance.Managers)
                {
                    if (manager.HasMessageInfo)
                        return manager.GetMessageInfo();
                }
            }

            // With no instance, or when no provider reports message info, callers get a default
            // info whose source is Anonymous and which is neither local nor from the core server.
            return new IPCMessageInfo();
        }
        
        public static void Using<T>(Action<T> lambda)
        {
            Using<T>(IPCServiceContext.Default, lambda);
        }

        public static void Using<T>(IPCServiceContext serviceContext, Action<T> lambda)
        {
            // The address comes from the first provider that can generate one for T, and
            // UseService then picks the first provider that can use that address, which need not
            // be the same provider.
            var address = GetAddress<T>();
            Instance.UseService<T>(serviceContext, address, lambda);
        }

        public static void Using<T>(IPCServiceContext serviceContext, Uri address, Action<T> lambda)
        {
            Instance.UseService<T>(serviceContext, address, lambda);
        }

        public static IPCServiceInfo CreateServiceInfo(object service)
        {
            var serviceType = service.GetType();
            // Accepts either an instance or a Type; a Type argument is matched as itself, not as
            // its runtime type object.
            if (service is Type)
                serviceType = (Type)service;

            foreach (var manager in Instance.Managers)
            {
                if (manager.CanGenerateAddress(serviceType))
                    return manager.CreateServiceInfo(service);
            }

            throw new InvalidOperationException("No address found for type: " + service.GetType());
        }

        public static IPCServiceContext RegisterService(object service)
        {
            var info = CreateServiceInfo(service);
            return RegisterService(info);
        }

        public static IPCServiceContext RegisterService(IPCServiceInfo serviceInfo)
        {
            foreach (var manager in Instance.Managers)
            {
                if (manager.CanUseAddress(serviceInfo.Address))
                {
                    var serviceCtx = manager.RegisterService(serviceInfo);
                    return serviceCtx;
                }
            }

            throw new InvalidOperationException("Invalid service information: " + serviceInfo);
        }

        public static void UnregisterService(IPCServiceContext service)
        {
            foreach (var manager in Instance.Managers)
            {
                // The provider is found with the same CanUseAddress test that RegisterService
                // applied, so with an unchanged provider list the provider that registered the
                // service also removes it.
                if (manager.CanUseAddress(service.ServiceInfo.Address))
                {
                    manager.UnregisterService(service);
                    return;
                }
            }

            string message = string.Format("Attempt to unregister service {0} that is not registered", service.ServiceInfo.Name);
            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method only take effect in builds
        /// that define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private static void EnsureInitialized()
        {
            if (m_Instance == null)
                throw new InvalidOperationException("You must call CorePlatform.Initialize() first");
        }

        private static Uri GetAddress<T>()
        {
            var type = typeof(T);
            foreach (var manager in Instance.Managers)
            {
                if (manager.CanGenerateAddress(type))
                    return manager.GetAddress(type);
            }

            throw new InvalidOperationException("No address found for type: " + type);
        }

        private void UseService<T>(IPCServiceContext context, Uri address, Action<T> lambda)
        {
            foreach (var manager in Managers)
            {
                if (manager.CanUseAddress(address))
                {
                    manager.Using<T>(context, address, lambda);
                    return;
                }
            }

            throw new InvalidOperationException("No provider can use address: " + address);
        }
    }
}
