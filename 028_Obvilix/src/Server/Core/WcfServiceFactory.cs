/*
 * Keeps the inherited WCF factory limits in step with the server's service configuration. The
 * constructor first copies the current values, then subscribes to ServiceConfig change
 * notifications, so each later change re-copies the whole set. Shutdown removes that subscription.
 * OnServiceConfigChanged ignores its arguments and re-reads everything from ServerConfig.Instance.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.ServiceInfrastructure.Security;
using Obvilix.Console.ActiveDirectoryApi;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Server.Core
{
    public class WcfServiceFactory : WcfNamedPipeObjectFactory
    {
        public WcfServiceFactory()
        {
            // Called directly with null arguments so the properties hold the configured values
            // before any change notification arrives.
            OnServiceConfigChanged(null, null);
            ServerConfig.Subscribe(EWatchableServerProperties.ServiceConfig, OnServiceConfigChanged);
        }

        public virtual void Shutdown()
        {
            // Without this, the static ServerConfig subscription keeps calling
            // OnServiceConfigChanged on this factory after shutdown.
            ServerConfig.Unsubscribe(EWatchableServerProperties.ServiceConfig, OnServiceConfigChanged);
        }

        private void OnServiceConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            IncludeExceptionDetailsInFaults = ServerConfig.Instance.ServiceConfig.IncludeExceptionDetailsInFaults;
            MaxConcurrentCalls = ServerConfig.Instance.ServiceConfig.MaxConcurrentCalls;
            MaxConcurrentInstances = ServerConfig.Instance.ServiceConfig.MaxConcurrentInstances;
            MaxConcurrentSessions = ServerConfig.Instance.ServiceConfig.MaxConcurrentSessions;
            MaxBufferSize = ServerConfig.Instance.ServiceConfig.MaxBufferSize;
            MaxBufferPoolSize = ServerConfig.Instance.ServiceConfig.MaxBufferPoolSize;
            MaxReceivedMessageSize = ServerConfig.Instance.ServiceConfig.MaxReceivedMessageSize;
            SendTimeout = ServerConfig.Instance.ServiceConfig.SendTimeout;
            ReceiveTimeout = ServerConfig.Instance.ServiceConfig.ReceiveTimeout;
            MaxItemsInObjectGraph = ServerConfig.Instance.ServiceConfig.MaxItemsInObjectGraph;
            // Only the listed reader quota fields are copied onto the existing ReaderQuotas
            // object; other quota fields keep their current values.
            ReaderQuotas.MaxArrayLength = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxArrayLength;
            ReaderQuotas.MaxBytesPerRead = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxBytesPerRead;
            ReaderQuotas.MaxDepth = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxDepth;
            ReaderQuotas.MaxNameTableCharCount = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxNameTableCharCount;
            ReaderQuotas.MaxStringContentLength = ServerConfig.Instance.ServiceConfig.ReaderQuotas.MaxStringContentLength;
        }
    }
}
