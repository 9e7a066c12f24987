namespace Obvilix.CoreServer.Communication
{
    using System;

    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;
    using Obvilix.Core;
    using Obvilix.Core.Server.Communication;
    using Obvilix.Server.Common;
    using Obvilix.Server.SoapComm;

    /// <summary>
    /// Picks a transport per call from the agent version in the connection info. Agents at or above
    /// the configured minimum go over WCF and all others over SOAP. Channel creation and parameter
    /// parsing do not route.
    /// </summary>
    public class DefaultCommunicationProvider : CommunicationProvider
    {
        private WcfAgentCommunicationProvider WcfProvider { get; set; }
        private SecureSoapCommProvider SoapProvider { get; set; }

        private StatusItemId CoreAgentVersionStatusItem { get; set; }

        /// <summary>
        /// Both transports are built up front, so routing never has to create one in the middle of
        /// a call.
        /// </summary>
        public DefaultCommunicationProvider(ICommunicationProviderState state)
        {
            CoreAgentVersionStatusItem = new StatusItemId(
                ObvilixCoreConstants.CoreLoadinProductId,
                "Version");

            // Both providers get the same state object, so whatever one records in it the other
            // sees.
            SoapProvider = new SecureSoapCommProvider(state);
            WcfProvider = new WcfAgentCommunicationProvider(state);
        }

        /// <summary>
        /// Managed providers are touched only on the explicit dispose path, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                WcfProvider.Dispose();
            }

            base.Dispose(isDisposing);
        }

        public override CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            var provider = GetCommunicationProvider(targetWorkstation, cInfo);

            return provider.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams);
        }

        /// <summary>
        /// This call has no connection info to route on, so output parameters are always parsed by
        /// the SOAP provider.
        /// </summary>
        public override object RetrieveParamValue(object[] outParams, string sParamName)
        {
            return SoapProvider.RetrieveParamValue(outParams, sParamName);
        }

        public override CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            var provider = GetCommunicationProvider(targetWorkstation, cInfo);

            return provider.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out assignedFullPathToFile);
        }

        public override CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete)
        {
            var provider = GetCommunicationProvider(targetWorkstation, cInfo);

            return provider.DeleteSentFile(targetWorkstation, cInfo, fileNameOfFileToDelete);
        }

        public override CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            var provider = GetCommunicationProvider(targetWorkstation, cInfo);

            return provider.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions);
        }

        public override void Initialize()
        {
            SoapProvider.Initialize();
        }

        public override CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            var provider = GetCoreCommunicationProvider(targetWorkstation, cInfo);

            return provider.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out outputParams);
        }

        public override CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            var provider = GetCoreCommunicationProvider(targetWorkstation, cInfo);

            return provider.CreateRemoteProcessAsync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult);
        }

        public override CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            var provider = GetCoreCommunicationProvider(targetWorkstation, cInfo);

            return provider.CreateRemoteProcessAsync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, userName, userPassword, out createProcessResult);
        }

        public override CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            var provider = GetCoreCommunicationProvider(targetWorkstation, cInfo);

            return provider.CreateRemoteProcessSync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult);
        }

        public override CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            var provider = GetCoreCommunicationProvider(targetWorkstation, cInfo);

            return provider.CreateRemoteProcessSync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, userName, userPassword, out createProcessResult);
        }

        /// <summary>
        /// Channels always come from the WCF provider, whatever version the agent reports.
        /// </summary>
        public override IWorkstationChannel CreateChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            var channel = WcfProvider.CreateChannel(workstation, connectionInfo);

            return channel;
        }

        public override IWorkstationChannel CreateUnsecureChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            var channel = WcfProvider.CreateUnsecureChannel(workstation, connectionInfo);

            return channel;
        }

        /// <summary>
        /// This routes the same way as GetCoreCommunicationProvider but returns the interface for
        /// file and process calls. The two must stay in step, or one agent would get mixed
        /// transports.
        /// </summary>
        private INetworkCommunication GetCommunicationProvider(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            if (UseWcfCommunication(connectionInfo))
            {
                return WcfProvider;
            }
            else
            {
                return SoapProvider;
            }
        }

        private ICommunicationProvider GetCoreCommunicationProvider(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            if (UseWcfCommunication(connectionInfo))
            {
                return WcfProvider;
            }
            else
            {
                return SoapProvider;
            }
        }

        /// <summary>
        /// The connection info must not be null, or this throws before any transport is chosen. The
        /// minimum comes from server config on every call and is never cached, so a config change
        /// applies to the next call.
        /// </summary>
        private bool UseWcfCommunication(ConnectionInfo connectionInfo)
        {
            // An agent that reports no version is treated as old and gets SOAP.
            if (connectionInfo.CoreAgentVersion == null)
            {
                return false;
            }

            var version = new VersionNumber(connectionInfo.CoreAgentVersion);
            var minVersionRequired = ServerConfig.Instance.WorkstationCommunication.DotNetAgentVersion;

            // For example, with a minimum of 5.2, an agent at 5.1 goes over SOAP and one at 6.0
            // over WCF.
            bool isOldVersion = VersionNumber.LessThan(version, minVersionRequired, false);

            return !isOldVersion;
        }
    }
}
