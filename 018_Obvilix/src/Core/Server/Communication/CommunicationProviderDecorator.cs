namespace Obvilix.Core.Server.Communication
{
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK;

    /// <summary>
    /// Forwards every operation unchanged to the wrapped provider. Subclasses override only the
    /// members whose behaviour they change. The constructor is protected, so only a subclass can
    /// create one.
    /// </summary>
    public class CommunicationProviderDecorator : CommunicationProvider
    {
        /// <summary>
        /// This property has no access modifier, so it is private. Subclasses reach the wrapped
        /// provider only through base calls.
        /// </summary>
        CommunicationProvider Provider { get; set; }

        /// <summary>
        /// The provider is not checked for null. A null provider makes every later call and Dispose
        /// throw.
        /// </summary>
        protected CommunicationProviderDecorator(CommunicationProvider provider)
        {
            Provider = provider;
        }

        /// <summary>
        /// The decorator owns the wrapped provider and disposes it along with itself. The same
        /// instance must not be disposed again elsewhere or shared with another owner.
        /// </summary>
        protected override void Dispose(bool isDisposing)
        {
            Provider.Dispose();

            base.Dispose(isDisposing);
        }

        public override CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            return Provider.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams);
        }

        /// <summary>
        /// Parsing is forwarded so it matches the format of the wrapped provider's own results.
        /// </summary>
        public override object RetrieveParamValue(object[] outParams, string sParamName)
        {
            return Provider.RetrieveParamValue(outParams, sParamName);
        }

        public override CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            return Provider.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out assignedFullPathToFile);
        }

        public override CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete)
        {
            return Provider.DeleteSentFile(targetWorkstation, cInfo, fileNameOfFileToDelete);
        }

        public override CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            return Provider.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions);
        }

        public override void Initialize()
        {
            Provider.Initialize();
        }

        public override CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            return Provider.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out outputParams);
        }

        public override CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            return Provider.CreateRemoteProcessAsync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult);
        }

        public override CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            return Provider.CreateRemoteProcessAsync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, userName, userPassword, out createProcessResult);
        }

        public override CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            return Provider.CreateRemoteProcessSync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult);
        }

        public override CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            return Provider.CreateRemoteProcessSync(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, userName, userPassword, out createProcessResult);
        }

        public override IWorkstationChannel CreateChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            return Provider.CreateChannel(workstation, connectionInfo);
        }

        public override IWorkstationChannel CreateUnsecureChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            return Provider.CreateUnsecureChannel(workstation, connectionInfo);
        }
    }
}
