/*
 * An abstract base for talking to remote workstations that declares method invocation, file push
 * and delete, remote process launch and channel creation, and leaves every transport detail to
 * subclasses. Each operation takes a WorkstationId plus ConnectionInfo and reports a
 * CommunicationResult, with extra outputs through out parameters. The only logic here is the
 * dispose pattern, which routes both explicit disposal and finalization into one overridable
 * Dispose(bool).
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Server.Communication
{
	public abstract class CommunicationProvider : INetworkCommunication, ICommunicationProvider, ICommunicationChannelProvider, IDisposable
	{
		/// <summary>
		/// Runs only if Dispose was never called, passing false so overrides skip managed objects
		/// that may already be finalized.
		/// </summary>
		~CommunicationProvider()
		{
			Dispose(false);
		}

		public abstract CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams);

		public void Dispose()
		{
			Dispose(true);
			// Once Dispose(true) has run, this stops the finalizer from cleaning up a second time
			// with false.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty here, so subclasses that override it add all cleanup themselves.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
		}

		public abstract object RetrieveParamValue(object[] outParams, string sParamName);

		public abstract CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile);

		public abstract CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete);

		public abstract CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions);

		public abstract void Initialize();

		public abstract CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams);

		public abstract CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult);

		/// <summary>
		/// These overloads take a userName and userPassword, which the other
		/// CreateRemoteProcessSync and CreateRemoteProcessAsync overloads lack.
		/// </summary>
		public abstract CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult);

		public abstract CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult);

		public abstract CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult);

		public abstract IWorkstationChannel CreateChannel(WorkstationId workstation, ConnectionInfo connectionInfo);

		public abstract IWorkstationChannel CreateUnsecureChannel(WorkstationId workstation, ConnectionInfo connectionInfo);
	}
}
