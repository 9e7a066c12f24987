/*
 * Runs a group of WCF ServiceHosts, either over TCP at a given remote address with named pipe
 * binding turned off, or over named pipes. StartServices asks the caller-supplied populator for
 * the hosts, starts the event provider, begins opening every host, and blocks until all opens
 * report completion. If any BeginOpen throws, it stops everything. StopServices clears the event
 * provider, begins closing each host, aborts any host whose close cannot begin, waits, and empties
 * the list so the next start builds fresh hosts. Shutdown stops the services before dropping the
 * config subscription. Service events go to OnServiceEvent subscribers before the base handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.ServiceInfrastructure.Security;
using Obvilix.Console.ActiveDirectoryApi;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;
using Obvilix.Server.Common.DataStoreAccess;

namespace Obvilix.Server.Core
{
    partial class WcfServiceHost : WcfServiceFactory
    {
        /// <summary>
        /// Selects which constructor path set up the host; its name becomes Name, which is used
        /// only in trace text.
        /// </summary>
        private enum WcfHostType { NetNamedPipe, Tcp }

        private DatabaseEventService m_EventProvider;
        /// <summary>
        /// Raised from HandleServiceEvent before the base class handles the event.
        /// </summary>
        public event Action<object, PublishedEventArgs> OnServiceEvent;

        public bool Started
        {
            get; private set;
        }

        private ICoreServer CoreServer
        {
            get;
            set;
        }

        private Tracing Tracer
        {
            get;
            set;
        }

        private WcfHostType HostType
        {
            get; 
            set;
        }

        private List<ServiceHost> Services
        {
            get;
            set;
        }

        /// <summary>
        /// Receives this host as the factory and is called again on every StartServices.
        /// </summary>
        private Func<WcfObjectFactory, IEnumerable<ServiceHost>> PopulateServices
        {
            get;
            set;
        }

        private string Name
        {
            get;
            set;
        }
        
        private WcfServiceHost(WcfHostType type, ICoreServer coreServer, Tracing tracer, Func<WcfObjectFactory, IEnumerable<ServiceHost>> populator)
        {
            Tracer = tracer;
            CoreServer = coreServer;
            PopulateServices = populator;
            Services = new List<ServiceHost>();
            HostType = type;
            Name = HostType.ToString();
            Started = false;
        }

        /// <summary>
        /// The TCP path turns off the named pipe binding and points RemoteHost at hostingAddress.
        /// </summary>
        public WcfServiceHost(string hostingAddress, ICoreServer coreServer, Tracing tracer, Func<WcfObjectFactory, IEnumerable<ServiceHost>> populator) : this(WcfHostType.Tcp, coreServer, tracer, populator)
        {
            EnableNamedPipeBinding = false;
            RemoteHost = hostingAddress;
        }

        public WcfServiceHost(ICoreServer coreServer, Tracing tracer, Func<WcfObjectFactory, IEnumerable<ServiceHost>> populator) : this(WcfHostType.NetNamedPipe, coreServer, tracer, populator)
        {

        }

        public void StartServices()
        {
            // When the services are already started, StartServices does nothing.
            if (!Started)
            {
                // Set before opening so that a failure in the loop can reset it, which triggers
                // the cleanup below.
                Started = true;
                PopulateServiceSet();

                StartEventProvider();

                // The one-second close timeout is applied to each host and governs the later
                // BeginClose in StopServices.
                var timeout = new TimeSpan(0, 0, 1);
                var toStart = new List<IAsyncResult>();

                foreach (var service in Services)
                {
                    try
                    {
                        Tracer.Trace(string.Format("Starting {0} Service: {1} with close timeout {2}", Name, service.Description.Name, timeout));
                        service.CloseTimeout = timeout;
                        var res = service.BeginOpen(OnServiceOpened, service);
                        toStart.Add(res);
                    }
                    catch (Exception ex)
                    {
                        Tracer.Error("Error starting service", ex);
                        Started = false;
                        // Stops opening the remaining hosts; opens that have already begun are
                        // still waited on before cleanup.
                        break;
                    }
                }

                WaitForFinish(toStart);
            }

            // Reached with Started false only after a failed start, so StopServices tears down
            // whatever was opened.
            if (!Started)
            {
                StopServices();
            }
        }

        public void StopServices()
        {
            // The event provider is cleared before any host begins closing.
            ClearEventProvider();
            Started = false;
            var toStop = new List<IAsyncResult>();
            IAsyncResult res;
            foreach (var service in Services)
            {
                Tracer.Trace(string.Format("Closing {0} service: {1}", Name, service.Description.Name));
                try
                {
                    res = service.BeginClose(OnServiceClosed, service);
                    toStop.Add(res);
                }
                catch (Exception ex)
                {
                    Tracer.Error(string.Format("Error shutting down {0} service {1}", Name, service.Description.Name), ex);
                    // Abort tears the host down without a graceful close when BeginClose itself
                    // throws.
                    service.Abort();
                }
            }

            WaitForFinish(toStop);
            // Emptying the list lets a later StartServices rebuild the hosts through the
            // populator.
            Services.Clear();
        }

        public override void Shutdown()
        {
            // Order matters: services stop first, then the base class unsubscribes from the
            // config.
            StopServices();
            base.Shutdown();
        }

        /// <summary>
        /// Hides the base member and forwards to AddNetNamedPipeBinding.
        /// </summary>
        public new void AddNamedPipeBinding<T> (ServiceHost host, string objectName)
        {
            base.AddNetNamedPipeBinding<T>(host, objectName);
        }
        
        protected internal override void HandleServiceEvent(object sender, PublishedEventArgs args)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var serviceEventHandler = OnServiceEvent;
            if (serviceEventHandler != null)
            {
                serviceEventHandler(sender, args);
            }
            
            base.HandleServiceEvent(sender, args);
        }

        /// <summary>
        /// This callback and OnServiceClosed only trace the host name carried in AsyncState.
        /// </summary>
        private void OnServiceOpened(IAsyncResult ar)
        {
            var host = (ServiceHost)ar.AsyncState;
            Tracer.Trace("Started: " + host.Description.Name);
        }

        private void OnServiceClosed(IAsyncResult ar)
        {
            var host = (ServiceHost)ar.AsyncState;
            Tracer.Trace("Closed: " + host.Description.Name);
        }

        private void PopulateServiceSet()
        {
            Services = PopulateServices(this).ToList();
        }

        /// <summary>
        /// Spins without sleeping, rescanning every result until all report IsCompleted, and blocks
        /// the calling thread meanwhile. An empty list returns at once.
        /// </summary>
        private void WaitForFinish(IEnumerable<IAsyncResult> asyncResults)
        {
            bool completed = false;

            while (!completed)
            {
                completed = true;
                foreach (var item in asyncResults)
                {
                    // Any incomplete item marks the pass incomplete, which forces another scan.
                    completed = item.IsCompleted ? completed : false;
                }
            }
        }
    }
}
