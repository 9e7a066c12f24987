/*
 * Runs a SOAP event-receiving endpoint as a Windows service, choosing at start between a queued
 * handler and a direct-to-datastore handler from app settings. OnStart reads the strategy and
 * builds that strategy's state: either a queue loaded from a file plus a background processor, or
 * a quit event plus a datastore pool sized from configuration. It then wraps the contract in
 * EventReceiverImpl and opens a ServiceHost over a BasicHttpBinding on localhost. The state is
 * kept in m_strategySpecificState so that OnStop can stop processing, save the queue back to the
 * same file, signal the quit event and close the host. The binding, throttle, port and sizes each
 * fall back to hard-coded defaults when their configuration is missing or unreadable.
 */
using System;
using System.Text;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Server.Common;

namespace Obvilix.Console.EventReceiver
{
    public class EventReceiverWcfHost : ServiceBase
    {
        /// <summary>
        /// Parsed from the "MessageHandlerStrategy" app setting with a case-sensitive Enum.Parse,
        /// so a name must be written exactly as "queue" or "direct"; the numeric strings "0" and
        /// "1" select them too.
        /// </summary>
        private enum MessageHandlerStategy
        {
            queue,
            direct
        };

        // default is: unicode (UTF-8)
        private static readonly Encoding m_Default_Binding_TextEncoding =  Encoding.UTF8;
        /// <summary>
        /// The queue is loaded from this file in OnStart and written back to it in OnStop, so
        /// pending messages carry over between service runs.
        /// </summary>
        private static readonly string m_Default_QueueFilePath = ServerConstants.ServerConfigPath + @"EventReceiverQueue.bin";
        /// <summary>
        /// 5*1024*1024 = 5,242,880 bytes. These binding limits apply only when no
        /// "SoapEventReceiverBinding" configuration is found.
        /// </summary>
        private const int m_Default_Binding_MaxBufferSize = 5*1024*1024;
        private const long m_Default_Binding_MaxBufferPoolSize = 5*1024*1024;
        private const long m_Default_Binding_MaxReceivedMessageSize = 5*1024*1024;
        private const int m_Default_Binding_MaxStringContentLength = 5*1024*1024;

        /// <summary>
        /// These throttle values apply only when the service description has no
        /// ServiceThrottlingBehavior; MaxConcurrentInstances = int.MaxValue leaves instances
        /// effectively unlimited.
        /// </summary>
        private const int m_Default_Throttle_MaxConcurrentCalls = 16;
        private const int m_Default_Throttle_MaxConcurrentSessions = 10;
        private const int m_Default_Throttle_MaxConcurrentInstances = int.MaxValue;

        private ServiceHost m_ServiceHost;
        /// <summary>
        /// Holds either a QueueStrategyState or a GenericStrategyState. OnStop tests its runtime
        /// type to choose its shutdown steps, so the two classes must stay distinct.
        /// </summary>
        private object m_strategySpecificState;
        private Tracing m_tracer;
        private System.ComponentModel.IContainer components;

        public EventReceiverWcfHost()
        {
            InitializeComponent();
            CanStop = true;
            AutoLog = true;
            m_ServiceHost = null;
            m_tracer = new Tracing("CoreConsole", "EventReceiverWcfHost");

        }

        /// <summary>
        /// State for the queue strategy: the persisted queue, the processor that consumes it, and
        /// the event OnStop signals to release the contract.
        /// </summary>
        private class QueueStrategyState
        {
            public WorkstationMessageQueue Queue { get; set;}
            public MessageQueueProcessor Processor { get; set; }
            public AutoResetEvent QuitEvent { get; set; }
        }

        /// <summary>
        /// State for the direct strategy, which needs only the quit event shared with
        /// EventReceiverDirectToDb.
        /// </summary>
        private class GenericStrategyState
        {
            public AutoResetEvent QuitEvent { get; set; }
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so OnStart returns normally even when the host
        /// was never opened.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            m_tracer.TraceLogInfo("Starting Obvilix Event Receiver",true);
            try
            {
                base.OnStart(args);

                // make sure we restart on Windows 10, prevents a bug where we don't start on Windows 10
                ChangeStartTypeIfWindows10();

                BasicHttpBinding binding = CreateBinding();
                EventReceiver eventReceiver = new EventReceiver();
                IEventReceiverContract eventReceiverContract = null;
                MessageHandlerStategy messageHandlerStrategy = GetMessageHandlerStrategy();
                switch (messageHandlerStrategy)
                {
                    case MessageHandlerStategy.direct:
                    {
                        GenericStrategyState state =
                            new GenericStrategyState {QuitEvent = new AutoResetEvent(false)};
                        m_strategySpecificState = state;
                        // The pool is sized by the "MaxDataStoreAccessors" setting, which
                        // GetMaxDataStoreAccessors keeps at 1 or more.
                        int maxDataStoreAccessors = GetMaxDataStoreAccessors();
                        DataStorePool pool = new DataStorePool(maxDataStoreAccessors);
                        eventReceiverContract = new EventReceiverDirectToDb(state.QuitEvent, pool);
                        break;
                    }
                    // Any enum value other than direct lands here. For example, "5" parses without
                    // error but names no member, so it runs the queue branch.
                    case MessageHandlerStategy.queue:
                    default:
                    {
                        // queueSize is used only when the saved queue cannot be loaded and a
                        // fresh, empty queue is created.
                        int queueSize = GetMessageQueueSize();
                        QueueStrategyState state =
                            new QueueStrategyState { Queue = WorkstationMessageQueue.Load(m_Default_QueueFilePath) };
                        if (state.Queue == null)
                        {
                           m_tracer.Trace("Could not read Event Receiver message queue.  Using empty queue.");
                           state.Queue = new WorkstationMessageQueue(queueSize);
                        }
                        state.Processor = new MessageQueueProcessor(state.Queue);
                        state.QuitEvent = new AutoResetEvent(false);
                        m_strategySpecificState = state;
                        // Processing starts before the endpoint is opened, so messages loaded from
                        // the previous run are handled even if opening the host later fails.
                        state.Processor.StartProcessingMessages();
                        eventReceiverContract = new EventReceiverWebService.EventReceiver(state.Queue, state.QuitEvent);
                        break;
                    }
                }

                EventReceiverImpl implementation = new EventReceiverImpl(eventReceiver, eventReceiverContract);

                // Get the instance's URI.  Depends on port number, so read it from the configuration.
                string eventReceiverUri = GetEventReceiverUri();
                Uri[] baseAddresses = { new Uri(eventReceiverUri) };

                // Passing an existing instance makes WCF serve every call with this one
                // EventReceiverImpl object.
                m_ServiceHost = new ServiceHost(implementation, baseAddresses);
                m_ServiceHost.AddServiceEndpoint(typeof(IEventReceiverContract), binding, eventReceiverUri);

                // Runs after the host exists but before Open, because service behaviors must be in
                // the description before the host opens to take effect.
                AdjustThrottle();

                m_ServiceHost.Open();
            }
            catch (Exception exception)
            {
                m_tracer.Error("Got exception in EventReceiverWcfHost::OnStart().", exception);
            }
        }

        /// <summary>
        /// Shutdown order for the queue strategy: stop the processor, save the queue, then signal
        /// the quit event. The host is closed last, after the strategy has been told to quit.
        /// </summary>
        protected override void OnStop()
        {
            m_tracer.TraceLogInfo("Stopping Obvilix Event Receiver",true);
            try
            {
                if (m_strategySpecificState is  QueueStrategyState)
                {
                    QueueStrategyState state = m_strategySpecificState as QueueStrategyState;
                    state.Processor.StopProcessingMessages();
                    // Saving after StopProcessingMessages means the file holds whatever the
                    // processor left in the queue.
                    WorkstationMessageQueue.Save(state.Queue, m_Default_QueueFilePath);
                    state.QuitEvent.Set();
                }
                else
                {
                    GenericStrategyState state = m_strategySpecificState as GenericStrategyState;
                    state.QuitEvent.Set();
                }
                m_ServiceHost.Close();
            }
            catch (Exception exception)
            {
                m_tracer.Error("Got exception in EventReceiverWcfHost::OnStop().", exception);
            }
        }

        /// <summary>
        /// A major version of 10 or higher (for example 10.0.19045 gives Major = 10) sets the
        /// service's DelayedAutostart registry value to 1. Any failure, including a missing key, is
        /// only traced and startup continues.
        /// </summary>
        private void ChangeStartTypeIfWindows10()
        {
            try
            {
                Version osVersion = Environment.OSVersion.Version;
                m_tracer.Trace("In OnAfterInstall osVersion: " + osVersion);
                bool isWindows10 = osVersion.Major >= 10;
                if (isWindows10)
                {
                    // set delayed start (delayed auto)
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + ServiceName, true))
                    {
                        // If OpenSubKey finds no key it yields null, and this call then throws
                        // into the catch below.
                        key.SetValue("DelayedAutostart", 1, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("Could not set delayed start for event receiver service. Error: " + ex.Message);
            }
        }

        private string GetEventReceiverUri()
        {
            string uri = string.Empty;
            try
            {
                // Get Soap Event Receiver Port from App Config.
                uri = string.Format("http://localhost:{0}/ObvilixService/EventReceiver", ServerConfig.Instance.SoapComm.EventReceiverPort);
            }
            catch (Exception exception)
            {
                m_tracer.Warning(string.Format("Unable to read configuration file, using default port: {0} (Exception message: {1}", ServerConstants.DefaultEventReceiverSvcPort, exception.Message));
                uri = string.Format("http://localhost:{0}/ObvilixService/EventReceiver", ServerConstants.DefaultEventReceiverSvcPort);
            }
            return uri;
        }

        /// <summary>
        /// Fallback binding that applies the 5 MB limits and UTF-8 text encoding defined above.
        /// </summary>
        private BasicHttpBinding CreateBindingWithDefaultConfiguration()
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxBufferSize = m_Default_Binding_MaxBufferSize;
            binding.MaxBufferPoolSize = m_Default_Binding_MaxBufferPoolSize;
            binding.MaxReceivedMessageSize = m_Default_Binding_MaxReceivedMessageSize;
            binding.ReaderQuotas.MaxStringContentLength = m_Default_Binding_MaxStringContentLength;
            binding.TextEncoding = m_Default_Binding_TextEncoding;
            return binding;
        }

        /// <summary>
        /// Only KeyNotFoundException, raised when the named binding is absent, leads to the
        /// defaults. Any other exception from reading the binding goes up to OnStart's handler. The
        /// chosen limits are traced either way.
        /// </summary>
        private BasicHttpBinding CreateBinding()
        {
            BasicHttpBinding binding = null;
            try
            {
                binding = new BasicHttpBinding("SoapEventReceiverBinding");
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                m_tracer.Warning("Obvilix Event Receiver binding was not configured.  Using default values.");
                binding = CreateBindingWithDefaultConfiguration();
            }

            m_tracer.Trace(string.Format("binding using MaxBufferSize: {0}", binding.MaxBufferSize.ToString()));
            m_tracer.Trace(string.Format("binding using MaxBufferPoolSize: {0}", binding.MaxBufferPoolSize.ToString()));
            m_tracer.Trace(string.Format("binding using MaxReceivedMessageSize: {0}", binding.MaxReceivedMessageSize.ToString()));
            m_tracer.Trace(string.Format("binding using ReaderQuotas.MaxStringContentLength: {0}", binding.ReaderQuotas.MaxStringContentLength.ToString()));
            m_tracer.Trace(string.Format("binding using TextEncoding: {0}", binding.TextEncoding.ToString()));
            return binding;
        }

        /// <summary>
        /// Find returns null when no throttle behavior is configured. In that case a default one is
        /// built and added, and the values in effect are then traced.
        /// </summary>
        private void AdjustThrottle()
        {
            ServiceThrottlingBehavior throttle = m_ServiceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
            if (null == throttle)
            {
                m_tracer.Trace("Obvilix Event Receiver throttling was not configured.  Using default values.");
                throttle = new ServiceThrottlingBehavior();
                throttle.MaxConcurrentCalls = m_Default_Throttle_MaxConcurrentCalls;
                throttle.MaxConcurrentInstances = m_Default_Throttle_MaxConcurrentInstances;
                throttle.MaxConcurrentSessions = m_Default_Throttle_MaxConcurrentSessions;
                m_ServiceHost.Description.Behaviors.Add(throttle);
            }

            m_tracer.Trace(string.Format("throttle using MaxConcurrentCalls: {0}", throttle.MaxConcurrentCalls.ToString()));
            m_tracer.Trace(string.Format("throttle using MaxConcurrentInstances: {0}", throttle.MaxConcurrentInstances.ToString()));
            m_tracer.Trace(string.Format("throttle using MaxConcurrentSessions: {0}", throttle.MaxConcurrentSessions.ToString()));
        }

        /// <summary>
        /// Defaults to queue. A null value or an unknown name makes Enum.Parse throw, the catch
        /// keeps the default, and the bare catch swallows every exception type.
        /// </summary>
        private MessageHandlerStategy GetMessageHandlerStrategy()
        {
            MessageHandlerStategy strategy = MessageHandlerStategy.queue;
            string value = ConfigurationManager.AppSettings.Get("MessageHandlerStrategy");
            try
            {
                strategy = (MessageHandlerStategy)(Enum.Parse(typeof(MessageHandlerStategy), value));
            }
            catch
            {
                m_tracer.Trace("Message handling strategy not defined.  Using default: " + strategy.ToString());
            }
            return strategy;
        }

        /// <summary>
        /// Returns the setting only when it is a positive integer. For example, "4" gives 4, "0" or
        /// "-2" gives 1, and a missing or non-numeric value throws inside int.Parse and gives 1.
        /// </summary>
        private int GetMaxDataStoreAccessors()
        {
            int maxDataStoreAccessors = 1;
            string value = ConfigurationManager.AppSettings.Get("MaxDataStoreAccessors");
            try
            {
                int accessorValue = int.Parse(value);
                if (accessorValue > 0)
                {
                    maxDataStoreAccessors = accessorValue;
                }
                else
                {
                    m_tracer.Trace("Number of datastore accessors out of bounds.  Using default: " + maxDataStoreAccessors.ToString());
                }
            }
            catch
            {
                m_tracer.Trace("Number of datastore accessors not defined.  Using default: " + maxDataStoreAccessors.ToString());
            }
            return maxDataStoreAccessors;
        }

        /// <summary>
        /// TryParse stores 0 when it fails, so a missing or non-numeric setting takes the
        /// out-of-bounds branch and keeps 1000. For example, "500" gives 500 and "abc" gives 1000.
        /// </summary>
        private int GetMessageQueueSize()
        {
            int queueSize = 1000;
            string value = ConfigurationManager.AppSettings.Get("MessageQueueSize");
            try
            {
                int messageQueueSize = 1000;
                int.TryParse(value, out messageQueueSize);
                if (messageQueueSize > 0)
                {
                    queueSize = messageQueueSize;
                }
                else
                {
                    m_tracer.Trace("In EventReceiverWcfHost::GetMessageQueueSize. Number of message queue size is out of bounds. Using default: " + queueSize);
                }
            }
            catch (Exception ex)
            {
                m_tracer.Trace("Got exception in EventReceiverWcfHost::GetMessageQueueSize." +
                    "Number of message queue size not defined. Using default: " + queueSize, ex);
            }
            return queueSize;
        }

        /// <summary>
        /// Disposes the designer container, if one was created, before the base ServiceBase
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This name must match the ServiceName in ProjectInstaller. ChangeStartTypeIfWindows10
        /// also uses it to locate the service's registry key.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "Obvilix Core 3 Event Receiver";
        }
    }
}
