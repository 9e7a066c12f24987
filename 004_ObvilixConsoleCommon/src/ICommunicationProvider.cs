/*
 * Declares the calls a console makes to a target workstation: invoking a named method on a remote
 * agent, or starting a process there either synchronously or asynchronously. Every call takes the
 * target and its connection details, returns a CommunicationResult for the exchange itself, and
 * hands back the remote outcome through an out parameter.
 */
using System;

using Obvilix.Console.SDK;

namespace Obvilix.Console.Common
{
    public interface ICommunicationProvider
	{
        void Initialize();
        CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams);
        CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult);
        /// <summary>
        /// Same as the overload above, but also passes a user name and password for the process it
        /// starts.
        /// </summary>
        CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult);
        CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult);
        CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult);
    }
}
