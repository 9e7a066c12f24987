/*
 * Sends WMI and agent method calls, file transfers and remote process launches to workstations
 * over SOAP, and can encrypt each call with a session key negotiated per workstation. Most remote
 * work runs through ConnectToWorkstation, which builds a list of candidate addresses, opens a
 * client for each address in turn, runs a callback on it and records the address that worked.
 * Encrypted calls look up a session handle in the shared SessionManager and negotiate a new one
 * when none exists. On a decryption error or SOAP fault they negotiate a fresh session and retry
 * once through InvokeAgainRemoteMethod. Parameters travel as flat arrays of name, type and value
 * triplets; callers build these arrays and read results back with RetrieveParamValue. A file send
 * calls SendFileBegin to get a remote path, appends chunks with up to three attempts each, and
 * removes the remote file if it fails.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Obvilix.Core;
using Obvilix.Console.Common;
using Obvilix.Console.Engines;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Common.Security.Types;
using Obvilix.Common.Server.Security;
using Obvilix.Common.Services;

namespace Obvilix.Server.SoapComm
{
	/// <summary>
	/// Session keys live in the static SessionManager.Instance, so every instance of this provider
	/// shares them. The per-workstation lock map and the last-used-address column belong to each
	/// instance.
	/// </summary>
	public class SecureSoapCommProvider : INetworkCommunication, ICommunicationProvider
	{
		private const bool ALWAYS_NEGOTIATE_SESSION_FOR_EACH_METHOD_INVOKE = false;
        /// <summary>
        /// Supplies Core to the address column manager and Certificate to the decoding of session
        /// key responses.
        /// </summary>
        private ICommunicationProviderState State { get; set; }

		/// <summary>
		/// The constructor reads state.Core at once, so a null state throws here rather than on
		/// first use.
		/// </summary>
		public SecureSoapCommProvider(ICommunicationProviderState state)
		{
			State = state;
            AddressColumn = new Obvilix.Console.MMC.BestAddressColumnManager(state.Core);

			// Holds one lock object per workstation and serializes encrypted WMI calls to that
			// workstation. Entries are added on first use and never removed.
			m_SynchronizationMap = new Dictionary<WorkstationId, object>();
		}

		/// <summary>
		/// Lambdas cannot assign out parameters, so the result and outputs are captured in locals.
		/// If ConnectToWorkstation runs the callback on several addresses, the values from the last
		/// run are returned.
		/// </summary>
		public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo,
									string serviceName, string methodName, object[] inputParams, out object[] outputParams)
		{
			CommunicationResult returnResult = null;
			object[] output = null;

            ConnectToWorkstation(targetWorkstation, cInfo, (wksSoapHttpClient) =>
            {
				returnResult = InvokeRemoteMethod_UsingSpecificSoapClient(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out output);
            });

			outputParams = output;
			return returnResult;
		}

		/// <summary>
		/// Walks outParams three elements at a time as name, type and value, and returns the first
		/// value whose name matches. For example, with {"path","string","x","count","int","5"} and
		/// "count", the match is at index 3 and Convert.ToInt32("5") gives 5. outParams must not be
		/// null. An array of length 7 checks indexes 0 and 3 only, because the loop stops when i+2
		/// would pass the end.
		/// </summary>
		public object RetrieveParamValue(object[] outParams, string sParamName)
		{
			for (int i = 0; (i + 2) < outParams.Length; i += 3)
			{
				if (sParamName == (string)outParams[i])
				{
					string outputParamType = (string)outParams[i + 1];

					// Each type is accepted either as a short lowercase name or as the framework's
					// full name, such as "System.String" from typeof(string).ToString().
					if (("string" == outputParamType) || (typeof(string).ToString() == outputParamType))
					{
						return (string)outParams[i + 2];
					}
					else if (("int" == outputParamType) || (typeof(System.Int32).ToString() == outputParamType))
					{
						return System.Convert.ToInt32(outParams[i + 2]);
					}
					else if (("boolean" == outputParamType) || (typeof(System.Boolean).ToString() == outputParamType))
					{
						return System.Convert.ToBoolean(outParams[i + 2]);
					}
					else if (("double" == outputParamType) || (typeof(System.Double).ToString() == outputParamType))
					{
						return System.Convert.ToDouble(outParams[i + 2]);
					}
					else if (("float" == outputParamType) || (typeof(System.Single).ToString() == outputParamType))
					{
						return System.Convert.ToSingle(outParams[i + 2]);
					}
					else if ("base64binary" == outputParamType)
					{
						return System.Convert.FromBase64String((string)outParams[i + 2]);
					}
				}
			}
			// Null is returned when no triplet has the name, or when the named triplet has a type
			// not listed above. Callers that unbox the result with an (int) cast will throw in
			// that case.
			return null;
		}

		/// <summary>
		/// Builds the transfer parameters, runs the chunked send, and maps the one exception type
		/// the chunked send throws to a FileTransferCommunicationResult. assignedFileName is the
		/// remote path from SendFileBegin, or empty on failure.
		/// </summary>
		public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, 
			string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFileName)
		{
			assignedFileName = String.Empty;
			
			// defaulting to true for data and file transfer security
			VersionNumber tempVersionNumber = new VersionNumber("3.32.0.0");
			bool encryptDataSetting = true;

			VersionNumber currentVersionNumber = cInfo.CoreAgentVersion == null ? new VersionNumber(0, 0, 0, 0, 0) : new VersionNumber(cInfo.CoreAgentVersion);
			if (currentVersionNumber == tempVersionNumber || currentVersionNumber > tempVersionNumber)
			{
				encryptDataSetting = Obvilix.Server.Common.ServerConfig.Instance.SoapComm.FileTransferEncryption; 
			}

			FileTransferParams fileTransferParams = new FileTransferParams(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush);
			fileTransferParams.DataLocation = locCode;
			fileTransferParams.RequireFilenameToMatch = requireFilenameToMatch;
			fileTransferParams.EncryptData = encryptDataSetting;

			try
			{
				assignedFileName = SendFileInChunks(fileTransferParams);
			}
			catch (SendFileOverSOAPCommunicationException sendFileEx)
			{
				// The exact runtime type of the carried result picks the error, so a subclass of
				// either type falls through to Error_Send. SoapCommunicationResult comes from
				// chunk failures. FileTransferCommunicationResult comes from SendFileBegin
				// failures. Exceptions of other types are not caught and reach the caller.
				if (sendFileEx.CommunicationResult.GetType() == typeof(SoapCommunicationResult))
				{
					return new FileTransferCommunicationResult(EFileTransferCommunicationError.CommunicationChannelError);
				}
				else if (sendFileEx.CommunicationResult.GetType() == typeof(FileTransferCommunicationResult))
				{
					return new FileTransferCommunicationResult(EFileTransferCommunicationError.CannotCreateDestinationFile);
				}
				else
				{
					return new FileTransferCommunicationResult(EFileTransferCommunicationError.Error_Send);
				}
			}

			return new FileTransferCommunicationResult(EFileTransferCommunicationError.None);
		}
		
		/// <summary>
		/// Any exception is logged and reported as Error_Delete. DeleteFile already logs and
		/// swallows errors from the remote call itself, so in practice this catch sees mainly
		/// failures in building the parameters.
		/// </summary>
		public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete)
		{ 
			try
			{
				FileTransferParams fileTransferParams = new FileTransferParams(targetWorkstation, cInfo, fileNameOfFileToDelete);
				DeleteFile(fileTransferParams);
			}
			catch (Exception ex)
			{
                m_tracer.Error("An exception occurred in SecureSoapCommProvider.DeleteSentFile(). ", ex);
				return new FileTransferCommunicationResult(EFileTransferCommunicationError.Error_Delete);
			}

			return new FileTransferCommunicationResult(EFileTransferCommunicationError.None);
		}

		/// <summary>
		/// Runs a process through the WMI "CreateProcess" method. CreateRemoteProcess instead uses
		/// the agent method "CreateAndExecuteRemoteProcess", which takes different parameter names.
		/// </summary>
		public CommunicationResult CreateAndExecuteRemoteProcess (
			WorkstationId targetWorkstation,
			ConnectionInfo cInfo,
			string remote_PathAndFileNameOfImage, 
			string commandLineOptions		)
		{
			CommunicationResult commRes = CreateAndExecuteRemoteProcess_Helper(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions);
			return commRes;
		}

		public void Initialize()
		{
		}

		public CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
		{
			CommunicationResult returnResult = null;
			object[] output = null;

            ConnectToWorkstation(targetWorkstation, cInfo, (wksSoapHttpClient) =>
            {
                returnResult = InvokeRemoteAgentMethod_Helper(wksSoapHttpClient, targetWorkstation, cInfo, methodName, inputParams, out output, true);

                if (returnResult == null)
                {
                    returnResult = new SoapCommunicationResult(ESoapCommunicationError.InvokedMethodFailed);
                }
            });

			outputParams = output;
			return returnResult;
		}

		/// <summary>
		/// Uses a client the caller already holds, so it connects nowhere itself. A FaultException
		/// is logged and rethrown unchanged.
		/// </summary>
		public CommunicationResult UnencryptedFileTransfer(WksSoapHttpClient wksSoapHttpClient, string fileTransferCommand, object[] inputParams, out object[] outputParams)
		{
			try
			{
				List<object> argsList = new List<object>();
				argsList.Add(fileTransferCommand);
				argsList.AddRange(inputParams);
				// Insert runs after the Add calls, so the array becomes {prefix ending in
				// FileTransfer, fileTransferCommand, inputParams...}. The remote side therefore
				// sees the command as the first argument after the method path.
				argsList.Insert(0, "internal\\Obvilix|ObvilixEwi_Internal|FileTransfer");

				string resultString = null;
				object[] arguments = argsList.ToArray();
				
				outputParams = wksSoapHttpClient.WksExecUnencryptedMethod("FileTransfer", arguments, ref resultString);
			}
			catch (System.ServiceModel.FaultException)
			{
				m_tracer.Trace("In SecureSoapCommProvider.UnencryptedFileTransfer(): Error executing Unencrypted File Transfer command. ");
				throw;
			}

			// A null output is treated as a broken reply and thrown. An empty array is reported as
			// a command error result instead.
			if (outputParams == null)
			{
				m_tracer.Error("In SecureCommProvider.UnencryptedFileTransfer(): Returned WksExecUnencryptedMethod result is null");
				throw new InvalidOperationException("Invalid WksExecUnencryptedMethod Result returned");
			}
			if (outputParams.Length == 0) 
			{ 
				return new SoapCommunicationResult(ESoapCommunicationError.UnencryptedFileTransferCommandError);
			}
			else
			{ 
				return new SoapCommunicationResult(ESoapCommunicationError.None);
			}
		}

		/// <summary>
		/// These overloads pass bValidateCredentials false with empty credentials. The agent call
		/// still carries userName and userPassword triplets, holding empty strings.
		/// </summary>
		public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
		{
			return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult, false, "", "");
		}

		public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
		{
			return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, out createProcessResult, true, userName, userPassword);
		}

		/// <summary>
		/// Only asynchronous creation is offered; both synchronous overloads always throw.
		/// </summary>
		public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
		{
			throw new NotImplementedException("CreateRemoteProcessSync is not supported in the SecureSoapCommProvider");
		}

		public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
		{
			throw new NotImplementedException("CreateRemoteProcessSync is not supported in the SecureSoapCommProvider");
		}

		/// <summary>
		/// Validates the arguments, sends them as triplets to the agent method
		/// "CreateAndExecuteRemoteProcess", and returns the remote "createProcessResult" through
		/// the out parameter. A whitespace-only path is rejected, and null command-line options
		/// become empty.
		/// </summary>
		public CommunicationResult CreateRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult, bool bValidateCredentials, string userName = "", string userPassword = "")
		{
			// Validate the arguments
			if (remote_PathAndFileNameOfImage == null)
			{
				throw new ArgumentNullException("'remote_PathAndFileNameOfImage' parameter cannot be null");
			}
			else if (remote_PathAndFileNameOfImage.Trim().Equals(String.Empty))
			{
				throw new ArgumentException("'remote_PathAndFileNameOfImage' parameter cannot be empty");
			}

			if (commandLineOptions == null)
			{
				commandLineOptions = String.Empty;
			}

			// Credentials are checked only when requested. A blank or whitespace userName throws,
			// while a null password becomes an empty string.
			if (bValidateCredentials)
			{
				if (userName == null)
					throw new ArgumentNullException("'userName' parameter cannot be null");
				else if (String.IsNullOrEmpty(userName.Trim()))
					throw new System.ArgumentNullException("'userName' parameter cannot be empty");

				if (userPassword == null) { userPassword = String.Empty; }
			}

			object[] args = new object[] { "filePath", "string", remote_PathAndFileNameOfImage,
											"commandLineOptions", "string", commandLineOptions,
											"userName", "string", userName,
											"userPassword", "string", userPassword};

			object[] outParams;

			CommunicationResult result = InvokeRemoteAgentMethod(targetWorkstation, cInfo, "CreateAndExecuteRemoteProcess",
							args, out outParams);

			// A failed result becomes a COMException that carries the result code as its HRESULT,
			// so callers get an exception, not a failed result.
			if (result.Failed)
			{					
				throw new System.Runtime.InteropServices.COMException
					(String.Format("{0} returned failure HRESULT.", "CreateAndExecuteRemoteProcess"), result.ResultCode);
			}
			
			createProcessResult = -1; 
			// The unboxing cast throws if the agent did not return "createProcessResult" as an
			// int, because RetrieveParamValue then gives null.
			createProcessResult = (int) RetrieveParamValue(outParams, "createProcessResult");

			return result;
		}

        /// <summary>
        /// Orders candidate addresses for a workstation. The address that last worked comes first.
        /// The workstation name and the known IPs follow, in an order set by the configured address
        /// mode. IPv6 literals are then dropped, and so are repeats.
        /// </summary>
        private IEnumerable<string> GetWorkstationAddresses(WorkstationId target, ConnectionInfo cInfo)
		{
            var result = new List<string>();

			// Step 1) Get the last address used to communicate 
            string lastAddress = AddressColumn.Get(new List<WorkstationId>()
            {
                target
            }).FirstOrDefault();

            if (!String.IsNullOrEmpty(lastAddress))
            {
                result.Add(lastAddress);
            }

            // With no name in the ConnectionInfo, this placeholder text is still added as a
            // candidate. It then stays in the list that is tried.
            string name = String.IsNullOrEmpty(cInfo.WorkstationName) ? "<no name in connectionInfo>" : cInfo.WorkstationName;

            // In local AD address mode the name is tried before the IPs; otherwise the IPs come
            // first.
            if (Obvilix.Server.Common.ServerConfig.Instance.AddressMode == EAddressMode.eLocalADAddress)
            {
                result.Add(name);
                result.AddRange(cInfo.IPs.Select(ip => ip.ToString()));
            }
            else
            {
                result.AddRange(cInfo.IPs.Select(ip => ip.ToString()));
                result.Add(name);
            }

            // Distinct keeps the first occurrence of each address. The last-used address therefore
            // keeps first place even when it reappears among the IPs or as the name.
            result = FilterIpv6Addresses(result).Distinct().ToList();

			return result;
		}

        /// <summary>
        /// Finds one address for agents that do not check the SOAP target header. Agents older than
        /// 3.3 get the IP that answers pings best. Newer agents are probed in two passes, and
        /// EndpointNotFoundException is thrown when no address qualifies.
        /// </summary>
        private string GetWorkstationAddress(WorkstationId workstationId, ConnectionInfo cInfo)
		{
            string validAddress = null;
            var possibleAdresses = GetWorkstationAddresses(workstationId, cInfo).ToList();
            var emptyVersion = new VersionNumber(0, 0, 0, 0, 0);
            var version = cInfo.CoreAgentVersion == null ? emptyVersion : new VersionNumber(cInfo.CoreAgentVersion);

            // For example, 2.9 and 3.2 take the ping path, while 3.3 and 4.0 take the probing
            // path. A missing version counts as 0.0 and also pings.
            if (version.Major < 3 || (version.Major == 3 && version.Minor < 3))
            {
                string message = String.Format("Workstation {0} is discovered or has version less than 3.3, using the old address discovery method", workstationId);
                m_tracer.Trace(message);
                validAddress = GetBestIpAddress(possibleAdresses);
            }
            else
            {
                // The loop runs over a copy because failed addresses are removed from
                // possibleAdresses during it. The copy keeps the enumeration valid.
                foreach (var possibleAddress in new List<string>(possibleAdresses))
                {
                    try
                    {
                        // Pauses before each probe by the configured slow-agent wait.
                        Thread.Sleep(Obvilix.Server.Common.ServerConfig.Instance.SoapComm.SlowAgentWaitTime);
                        var targetFromAgent = GetRemoteWorkstationId(workstationId, possibleAddress, cInfo);
                        // The first pass accepts an address only if the workstation there reports
                        // the expected id. An address that answers with another id, or that has no
                        // endpoint, is dropped from the second pass.
                        if (targetFromAgent == workstationId)
                        {
                            m_tracer.Trace(String.Format("Found valid address {0} for workstation {1}", possibleAddress, workstationId));
                            validAddress = possibleAddress;
                            break;
                        }
                        else
                        {
                            m_tracer.Trace(String.Format("Connected to workstation {0} on address {1} but connected to the wrong workstation", workstationId, possibleAddress));
                            possibleAdresses.Remove(possibleAddress);
                        }
                    }
                    catch (EndpointNotFoundException) // WCF exception
                    {
                        // This catch must stay above the CommunicationException one, because
                        // EndpointNotFoundException derives from it.
                        string message = String.Format("EndpointNotFound for workstation {0} on {1}, will ignore this address", workstationId, possibleAddress);
                        m_tracer.Trace(message);
                        possibleAdresses.Remove(possibleAddress);
                    }
                    catch (CommunicationException ce) // WCF exception
                    {
                        // Other communication failures keep the address, so the second pass tries
                        // it again.
                        string message = String.Format("Communication with workstation {0} failed on {1}.  Will try other addresses.", workstationId, possibleAddress);
                        m_tracer.Trace(message, ce);
                    }
                }

                // The second pass takes the first remaining address where a session key
                // negotiation succeeds, without checking the workstation id.
                if (validAddress == null)
                {
                    foreach (var possibleAddress in new List<string>(possibleAdresses))
                    {
                        try
                        {
                            Thread.Sleep(Obvilix.Server.Common.ServerConfig.Instance.SoapComm.SlowAgentWaitTime);
                            TestNegotiateSession(workstationId, possibleAddress, cInfo);
                            validAddress = possibleAddress;
                            break;
                        }
                        catch (CommunicationException ce) // WCF CommunicationException
                        {
                            string message = String.Format("Communication with workstation {0} failed on {1}.  Will try other addresses.", workstationId, possibleAddress);
                            m_tracer.Trace(message, ce);
                            possibleAdresses.Remove(possibleAddress);
                        }
                    }
                }
            }

            if (validAddress == null)
            {
                throw new EndpointNotFoundException();
            }

			return validAddress;
		}

        /// <summary>
        /// Opens a throwaway client and negotiates a session key only to prove the address works.
        /// The key is not stored.
        /// </summary>
        private void TestNegotiateSession(WorkstationId workstation, string address, ConnectionInfo cInfo)
 		{
 			using (var client = new WksSoapHttpClient(workstation, address, cInfo, "SoapMethodHandler"))
 			{
 				// The timestamp is whole seconds since 1970-01-01 UTC, the same value
 				// NegotiateAndSetSessionKey sends.
 				DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0);
 				TimeSpan utcTime = (DateTime.Now.ToUniversalTime()) - Jan1st1970;
 				Int64 seconds = Convert.ToInt64(utcTime.TotalSeconds);
 
 				var sessionResult = client.NegotiateSessionKey(seconds);
                if (sessionResult == null)
                    throw new InvalidOperationException("Failed to negotiate session");
			}
		}

        /// <summary>
        /// Asks the agent for its status with an unencrypted call, so no session key is needed. The
        /// workstation id from that status identifies which machine answered.
        /// </summary>
        private WorkstationId GetRemoteWorkstationId(WorkstationId workstation, string address, ConnectionInfo cInfo)
        {
            object[] result;
            string hr = string.Empty;
            object[] args = new object[3];
            args[0] = "wmiClass";
            args[1] = "string";
            args[2] = "ObvilixEwi";                   
            

            using (var client = new WksSoapHttpClient(workstation, address, cInfo, "SoapMethodHandler"))
            {
                result = client.WksExecUnencryptedMethod("GetStatus", args, ref hr);
            }

            // The agent returns its status code as decimal text in hr.
            int code = int.Parse(hr); 

            if (code == 0) // S_OK
            {
                // result[2] is the value slot of the first output triplet, which holds the status
                // XML.
                WorkstationStatus remoteStatus = WorkstationStatusGenerator.CreateFromXml((string)result[2]);

                return remoteStatus.WorkstationId;
            }
            else
            {
                m_tracer.Trace(String.Format("Unencrypted GetStatus failed on address {0} with error: {1}", address, code));
                throw new CommunicationException("Error retrieving unsecure status");
            }   	
        }

        /// <summary>
        /// Returns the first address in ping order, or null when none is returned.
        /// GetWorkstationAddress turns a null into EndpointNotFoundException.
        /// </summary>
        private  string GetBestIpAddress(IEnumerable<string> ipAddresses)
        {
            var pinger = new Obvilix.Console.SDK.Ping();
            var closestAddresses = pinger.GetOrderedAddressesByPinging(ipAddresses.ToList());

            if (closestAddresses.Count > 0)
            {
                return closestAddresses[0];
            }

            return null;
        }

		/// <summary>
		/// Calls the agent method "InvokeAgentMethod" on an already connected client. Encryption
		/// applies only when the caller asks for it and SoapComm.SoapEncryption is on. On a
		/// SecureCommException or FaultException it negotiates a new session and retries once with
		/// isRemoteAgentMethod true.
		/// </summary>
		private CommunicationResult InvokeRemoteAgentMethod_Helper(WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo,
									string methodName, object[] inputParams, out object[] outputParams, bool useEncryption)
		{
			outputParams = null;

			bool globalEncryptionState = Obvilix.Server.Common.ServerConfig.Instance.SoapComm.SoapEncryption;
			// Does the caller want encryption, and is the global state enabled?
			// If not, we will not use encryption
			bool agentEncryptionState = (useEncryption && globalEncryptionState);

			Guid sessionStateHandle;

			// Does the caller want encryption?
			// If so, negotiate session key
			if (agentEncryptionState)
			{
				// Need to negotiate a new session key if existing key is expired or invalid.

				// Check if we have a session key negotiated with the specified target workstation

				sessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);

				// Guid.Empty is taken to mean no session exists for this workstation. A
				// negotiation failure is mapped to a SecurityCommunicationResult, not thrown.
				if (Guid.Empty == sessionStateHandle)
				{
					try { sessionStateHandle = NegotiateAndSetSessionKey(wksSoapHttpClient); }
					catch (SecureCommException se)
					{
						m_tracer.Trace("In SecureSoapCommProvider.InvokeRemoteAgentMethod_Helper(): Initial case: There was a problem negotiating the session key. ");

						return HandleSecureCommException(se);
					}
				}

				// The workstation-to-handle entry is written on every encrypted call, whether the
				// handle was looked up or newly negotiated.
				SessionManager.Instance.UpdateInsertHandleLookupEntry(targetWorkstation, sessionStateHandle);

				// An expired timestamp only logs a warning; the call still goes ahead with this
				// session.
				if (SessionManager.Instance.TimeStampCallerAndCheckIfTimeExpired(sessionStateHandle))
				{
					m_tracer.Warning("In SecureSoapCommProvider.InvokeRemoteAgentMethod(2): Newly negotiated session key already expired. Invoking remote agent method may succeed if the agent time is different than the console. ");
				}
			}

			try
			{
				string result = "";

				// The method name is prefixed with the agent's internal service path to form the
				// first argument.
				object[] input = GenerateInputParams("internal\\Obvilix|ObvilixEwi_Internal|", methodName, inputParams);

				// Decrement number of uses before invoking the remote WMI method, 
				// as the agent will also decrement max uses before processing the MAX USES count.
				if (agentEncryptionState)
				{
					Guid _sessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
					SessionManager.Instance.DecrementNumUses(_sessionStateHandle);
				}
				// The handle is read again after any negotiation, so the session state passed to
				// WksExecFunction is the one just stored.
				Guid handle = SessionManager.Instance.HandleLookup(targetWorkstation);
				outputParams = wksSoapHttpClient.WksExecFunction(
					"InvokeAgentMethod",
					input,
					ref result,
					agentEncryptionState ? SessionManager.Instance.GetSessionState(handle) : null,
					agentEncryptionState
					);
				// outputParams are not inspected on this path, so a successful call always reports
				// None.
				return new SoapCommunicationResult(ESoapCommunicationError.None);
			}
			catch (SecureCommException)
			{
				// Most SecureComm Exceptions are handled in the WksExecFunction and handled here.  This is added as a failsafe.

				CommunicationResult comr = InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, "internal\\Obvilix|ObvilixEwi_Internal|", methodName, inputParams, out outputParams, agentEncryptionState, true);
				return comr;
			}

			catch (FaultException)
			{
				// Most likely we have an invalid session key somehow.  Usually this will send back
				// a FaultException with the message 'internal error'
				m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteAgentMethod(2): Invalid session caught (Session expired?) Creating new session. ");

				CommunicationResult cr = InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, "internal\\Obvilix|ObvilixEwi_Internal|", methodName, inputParams, out outputParams, agentEncryptionState, true);
				return cr;
			}
		}

		#region helper methods
		/// <summary>
		/// Decodes the base64 reply, reads the bytes as a UTF-16 string, and passes that string to
		/// SecureCommCS with the provider certificate to rebuild the session state. A
		/// SecureCommException is rethrown unchanged.
		/// </summary>
		private SessionState GetSessionStateFromNegotiateKeyResponse(string NegotiateSKResult)
		{
			// Decode NegotiateSKResult
			byte[] sessionKeyBytes = Convert.FromBase64String(NegotiateSKResult);

			string encryptedString_base64 = System.Text.Encoding.Unicode.GetString(sessionKeyBytes);

            SessionState result = null;
			// Decrypt the NegotiateSKResult msg
			try { result = SecureCommCS.DecodeNegotiateKeyResponse(encryptedString_base64, State.Certificate, true); }
			catch (SecureCommException)
			{
				throw;
			}

			return result;
		}

		/// <summary>
		/// Sends the current UTC epoch seconds, decodes the reply into session state, and stores it
		/// in SessionManager. The handle is returned, but no workstation mapping is made here.
		/// Callers must pass the handle to UpdateInsertHandleLookupEntry or
		/// UpdateSessionStateLookupTables before HandleLookup can find it.
		/// </summary>
		private Guid NegotiateAndSetSessionKey (WksSoapHttpClient wksSoapHttpClient)
		{
			Guid sessionStateHandle = Guid.Empty;
			
			DateTime Jan1st1970 = new DateTime (1970, 1, 1, 0, 0, 0);
			TimeSpan utcTime = (DateTime.Now.ToUniversalTime ()) - Jan1st1970;
			Int64 seconds = Convert.ToInt64(utcTime.TotalSeconds);

			string negotiateKeyResult;
			
			try
			{
				negotiateKeyResult = wksSoapHttpClient.NegotiateSessionKey(seconds);
			}
			catch (FaultException)
			{
				m_tracer.Trace("In SecureSoapCommProvider.NegotiateAndSetSessionkey(): Error negotiating session key. ");
				throw;
			}

			// A null reply throws InvalidOperationException, which none of the callers in this
			// class catch.
			if (negotiateKeyResult != null)
			{
				SessionState sessionState = null; // (the session state on server)

				// Use the retrieved workstations certificate to encrypt the message to send (the key response message)
				try
				{
					sessionState = GetSessionStateFromNegotiateKeyResponse(negotiateKeyResult);
				}
				catch (FaultException)
				{
					m_tracer.Trace("In SecureSoapCommProvider.NegotiateAndSetSessionkey(): Error retrieving session state from negotiate key response. Session state may be invalid, or security properties are not valid.");
					throw;
				}
				catch (SecureCommException)
				{
					m_tracer.Trace("In SecureSoapCommProvider.NegotiateAndSetSessionKey(): Could not decrypt the NegotiateKeyResponse. ");
					throw;
				}

				if (sessionState != null)
				{
					// If decoding yields null state, nothing is stored and Guid.Empty is returned.
					sessionStateHandle = SessionManager.Instance.SetSessionState(sessionState);
				}

			}
			else
			{
				m_tracer.Error("In SecureCommProvider.NegotiateAndSetSessionKey(): Returned session key result is null");
				throw new InvalidOperationException("Invalid Session Key Result returned");
			}
			return sessionStateHandle;
		}

		/// <summary>
		/// Prepends serviceName+methodName to a copy of the triplets and converts byte[] values to
		/// base64. For example, {"data","base64binary",new byte[]{1,2,3}} becomes
		/// {service+method,"data","base64binary","AQID"}. A null input gives a one-element array.
		/// </summary>
		private object[] GenerateInputParams(string serviceName, string methodName, object[] input)
		{
			int length = (input == null ? 0 : input.Length);
			object[] finput = new object[length + 1];
			finput[0] = serviceName + methodName;
			if (input != null)
				Array.Copy(input, 0, finput, 1, length);

			for (int i = 1; i < finput.Length; i++)
			{
				if (finput[i] is byte[])
				{
					// A byte[] value must be preceded by the type "base64binary"; any other type
					// throws ArgumentException before anything is sent.
					if ("base64binary" == (string)finput[i - 1])
					{
						finput[i] = Convert.ToBase64String((byte[])finput[i]);
					}
					else
					{
						string errMsg = string.Format("Input parameter is actually of type byte[] but parameter type is specified as {0}.  " + "Please set the parameter type (the array element preceeding the byte[]) to {1}", finput[i - 1], "base64binary");

						throw new ArgumentException(errMsg);
					}
				}
			}
			return finput;
		}

		/// <summary>
		/// Serializes encrypted WMI calls per workstation, so session negotiation and use-count
		/// changes for one target do not interleave. Calls to different workstations run in
		/// parallel.
		/// </summary>
		private CommunicationResult InvokeRemoteMethod_UsingSpecificSoapClient(WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
		{
			// first we need the sync object.
			object so;

			// The map lock is held only to fetch or create the per-workstation object. The remote
			// call then runs under that object's lock, so calls to other workstations are not
			// blocked.
			lock (m_SynchronizationMap)
			{
				if (!m_SynchronizationMap.TryGetValue(targetWorkstation, out so))
				{
					so = new object();
					m_SynchronizationMap[targetWorkstation] = so;
				}
			}

			CommunicationResult commRes = null;
			// now we are ready to invoke the method under synchronization
			lock (so)
			{
				commRes = InvokeRemoteMethod_Helper(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams, true);
			}

			// A null result from the helper is reported as InvokeMethodError.
			if (commRes == null)
				commRes = new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError);

			return commRes;
		}

		/// <summary>
		/// Calls "InvokeWMIMethod" on an already connected client. When no session exists for the
		/// target, one is negotiated and registered first. A SecureCommException or FaultException
		/// during the call triggers one retry with a fresh session.
		/// </summary>
		private CommunicationResult InvokeRemoteMethod_Helper(WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo,
									string serviceName, string methodName, object[] inputParams, out object[] outputParams, bool useEncryption)
		{
			if (wksSoapHttpClient == null)
			{
				throw new ArgumentNullException("'WksSoapHttpClient' argument in InvokeRemoteMethod_Helper cannot be null");
			}

			outputParams = null;

			// With the global state fixed at true, encryption here depends only on useEncryption.
			// Every caller in this class passes true.
			bool globalEncryptionState = true;
			// Does the caller want encryption, and is the global state enabled?
			// If not, we will not use encryption
			bool agentEncryptionState = (useEncryption && globalEncryptionState);

			if (agentEncryptionState)
			{
				bool firstTime = false;

				Guid currentSessionStateHandle = Guid.Empty;
				Guid newSessionStateHandle = Guid.Empty;

				currentSessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);

				if (currentSessionStateHandle == Guid.Empty)
				{
					string macAddress = string.Empty;
					// The MAC address is read only for the trace line and comes from the first
					// adapter, if any.
					if ((cInfo.IpAdapters != null) && (cInfo.IpAdapters.Count > 0))
					{
						macAddress = cInfo.IpAdapters[0].MACAddress.ToString();
					}
					m_tracer.Trace("SessionStateHandle Lookup for Workstation '" + cInfo.WorkstationName + "', MAC address = '" + macAddress + "' , GUID = '" + targetWorkstation.guid + "'. " + "HANDLE = '" + currentSessionStateHandle + "' ");

					try { newSessionStateHandle = NegotiateAndSetSessionKey(wksSoapHttpClient); }
					catch (SecureCommException se)
					{
						m_tracer.Trace("In SecureSoapCommProvider.InvokeRemoteMethod_Helper(): Initial case: There was a problem negotiating the session key. ");

						return HandleSecureCommException(se);
					}

					firstTime = true;

					m_tracer.Trace("New session negotiated. The currentSessionStateHandle is " + currentSessionStateHandle + "; New sessionStateHandle is "
						+ newSessionStateHandle + " for thread containing sessionStateHandle object " + newSessionStateHandle.GetHashCode());
				}

				// currentSessionStateHandle is still Guid.Empty on this path, so the update only
				// inserts the new mapping and removes nothing.
				if (firstTime)
				{
					UpdateSessionStateLookupTables(targetWorkstation, currentSessionStateHandle, newSessionStateHandle);
				}
			}

			// GenerateInputParams runs outside the try, so a bad byte[] type is thrown to the
			// caller and does not trigger a retry.
			object[] input = GenerateInputParams(serviceName, methodName, inputParams);

			try
			{
				string result = "";

				Guid handle = SessionManager.Instance.HandleLookup(targetWorkstation);

				outputParams = wksSoapHttpClient.WksExecFunction(
					"InvokeWMIMethod",
					input,
					ref result,
					(agentEncryptionState) ? SessionManager.Instance.GetSessionState(handle) : null,
					agentEncryptionState
					);

				// Decrement number of uses after command has been sent
				if (agentEncryptionState)
				{
					// On this WMI path the use count drops after the send, while the agent path
					// drops it before the send.
					SessionManager.Instance.DecrementNumUses(handle);
				}
				m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteMethod(1): WMI method invoke completed successfully.");

				// A null output from WksExecFunction is reported as InvokeMethodError, not as
				// success.
				if (outputParams != null)
				{
					return new SoapCommunicationResult(ESoapCommunicationError.None);
				}
				else
				{
					return new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError);
				}
			}
			catch (SecureCommException)
			{
				// The retry negotiates a new session and replaces the current one before sending
				// again.
				m_tracer.Warning("In SecureSoapCommProvider.InvokeRemoteMethod_Helper(): Cannot decrypt the message; session key and/or encrypted data may not be compatable. ");

				CommunicationResult comr = InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams, agentEncryptionState, false);
				return comr;
			}

			catch (FaultException ex)
			{

				string errorString = "In SecureSoapCommProvider.InvokeRemoteMethod(): SOAP fault exception caught while executing InvokeWMIMethod. ";

				if (ex.Message != null && ex.Message != string.Empty)
				{
					errorString += " Exception: " + ex.Message;

					if (ex.InnerException != null && ex.InnerException.Message != null && ex.InnerException.Message != string.Empty)
					{
						errorString += " Inner exception: " + ex.InnerException.Message;
					}
				}

				// The message and code checks below only choose what to log. Every FaultException
				// leads to the same single retry.
				if (errorString.ToLowerInvariant().Contains("cannot understand communication"))
				{
					m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteMethod(1): ERROR: SOAP message (invokeRemoteMethod request) cannot be understood by the agent. Possible causes include agent not being able to decrypt the message using its session key, or the agent does not support encryption. ", ex);
				}
				if (ex.Code.Name.ToLowerInvariant().EndsWith("securecomm.invalidsession"))
				{
					// Most likely we have an invalid session key somehow.  Usually this will send back
					// a FaultException with the message 'internal error'
					m_tracer.Trace("SecureSoapCommProvider.InvokeRemoteMethod(1): Invalid session caught (Session expired?) Creating new session. ");
				}

				CommunicationResult result = InvokeAgainRemoteMethod(wksSoapHttpClient, targetWorkstation, cInfo, serviceName, methodName, inputParams, out outputParams, agentEncryptionState, false);
				
				return result;
			}
		}

		/// <summary>
		/// Gets a remote file path from BeginSendFile, then appends the local file's chunks to it
		/// through one connection. Any failure removes the remote file and rethrows. The remote
		/// path is returned on success.
		/// </summary>
		private string SendFileInChunks(FileTransferParams fileTransferParams )
		{
			string remoteFileFullPath = null;
			try
			{
				remoteFileFullPath = BeginSendFile(fileTransferParams);
			}
			catch (SendFileOverSOAPCommunicationException)
			{
				throw;
			}
			
			if (remoteFileFullPath != null)
			{
				// Declared outside the callback so progress survives when ConnectToWorkstation
				// reruns the callback on another address. Only the chunks not yet appended are
				// sent again.
				int chunksAppended = 0;
				try
				{
                    ConnectToWorkstation(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, (wksSoapHttpClient) =>
					    {
						    // Each callback run opens a new chunker from the start of the file.
						    // Chunks already appended are read and skipped. For example, with
						    // chunks 1 to 3 sent and an endpoint failure on chunk 4, the next
						    // address skips 1 to 3 and resumes at 4.
						    using (var fileChunker = m_FileCache.GetFileChunker(fileTransferParams.FilePath))
						    {
							    int chunkNumber = 0;
							    while (!fileChunker.Finished)
							    {
                                    string blob = fileChunker.NextChunk();
                                    chunkNumber++;
                                    if (chunkNumber <= chunksAppended)
                                        continue;

								    // Each chunk gets up to three attempts when the result reports
								    // failure. An exception thrown during an attempt leaves the
								    // loop at once, without retrying.
								    for (int tries = 3, i = 1; i <= tries; i++)
								    {
									    object[] methodArgs1 = new object[6];
									    methodArgs1[0] = "createdFileFullPath";
									    methodArgs1[1] = "string";
									    methodArgs1[2] = remoteFileFullPath;
									    methodArgs1[3] = "blobArrayAsBase64String";
									    methodArgs1[4] = "string";
									    methodArgs1[5] = blob;

									    // Must send SendFileAppendChunk encrypted for security
									    System.Threading.Thread.Sleep(Obvilix.Server.Common.ServerConfig.Instance.SoapComm.SlowAgentWaitTime);
									    object[] outParams;
									    CommunicationResult result;
									    if (fileTransferParams.EncryptData)
									    {
										    // The callback's own client is reused here instead of
										    // InvokeRemoteMethod, which would open a second
										    // connection inside this one.
										    result = InvokeRemoteMethod_UsingSpecificSoapClient(wksSoapHttpClient, fileTransferParams.TargetWks, fileTransferParams.ConnInfo, 
											    "root\\Obvilix|ProductUpdater_2|", "SendFileAppendChunk", methodArgs1, out outParams);
									    }
									    else
									    {
										    result = UnencryptedFileTransfer(wksSoapHttpClient, "SendFileAppendChunk", methodArgs1, out outParams);
									    }

									    if (result.Failed)
									    {
										    if (i == tries)
										    {
											    m_tracer.Trace("SecureSoapCommProvider.SendFileInChunks(): The max attempts to send per chunk ("
												    + tries + ") for chunk #" + chunkNumber + "has been reached, the chunk could not be appended. Bailing out and deleting the remote file. ");

											    // The copy keeps the target and encryption settings
											    // but points FilePath at the remote file, so
											    // DeleteFile removes the partial upload, not the
											    // local source.
											    FileTransferParams ftp = new FileTransferParams(fileTransferParams);
											    ftp.FilePath = remoteFileFullPath;
											    DeleteFile(ftp);
											    // A failed result of another type is reported as a
											    // SoapCommunicationResult. That type is what
											    // SendFile maps to CommunicationChannelError.
											    throw new SendFileOverSOAPCommunicationException("Error in SendFileAppendChunk, hr = " + result.ResultCode, (result as SoapCommunicationResult) ?? new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError));
										    }
										    else
										    {
											    m_tracer.Trace("SecureSoapCommProvider.SendFileInChunks(): Failed to append chunk #" + chunkNumber + ". Retrying. This was attempt #" + i + " of " + tries + ".");
										    }
									    }
									    else
									    {
										    m_tracer.Trace("SecureSoapCommProvider.SendFileInChunks(): Chunk #" + chunkNumber + "appended successfully. ");
										    // Recording the chunk number here is what lets a rerun
										    // of the callback skip this chunk.
										    chunksAppended = chunkNumber;
										    break;
									    }
								    }
							    }
						    }
					    });
				}
				catch (Exception ex)
				{
					// This catch also sees the exception thrown after three failed attempts, so
					// the remote file is deleted twice on that path. DeleteFile logs and swallows
					// its own errors, so the original exception is the one rethrown.
					m_tracer.Trace("Exception caught in SecureSoapCommProvider.SendFileInChunks(). ", ex);
					FileTransferParams ftp = new FileTransferParams(fileTransferParams);
					ftp.FilePath = remoteFileFullPath;
					DeleteFile(ftp);
					throw;
				}
			}
			else
			{
				// BeginSendFile returns a non-null path or throws, so this branch is reached only
				// if that contract changes.
				throw new InvalidOperationException("Code should not reach here. RemoteFilePath is null but should not be");
			}

			return remoteFileFullPath;
		}

		/// <summary>
		/// Removes a remote file through "RemoveFile", encrypted or not according to EncryptData.
		/// The result is ignored and every exception is only traced, so callers cannot tell whether
		/// the delete worked.
		/// </summary>
		private void DeleteFile(FileTransferParams fileTransferParams)
		{
			// Delete file
			try
			{
				object[] removeFileParams = new object[]
					{
						"fileFullPath", "string", fileTransferParams.FilePath
					};

				object[] outParams;

				if (fileTransferParams.EncryptData)
				{
					InvokeRemoteMethod(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, "root\\Obvilix|ProductUpdater_2|", "RemoveFile",
						removeFileParams, out outParams);
				}
				else
				{
                    ConnectToWorkstation(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, (soapClient) =>
					{
						UnencryptedFileTransfer(soapClient, "RemoveFile", removeFileParams, out outParams);
					});
				}
			}
			catch (Exception ex)
			{
				m_tracer.Trace(string.Format("Updater.DeleteFile got exception, {0}", ex.Message));
			}
		}

		/// <summary>
		/// Asks the workstation to create a destination file for the given data location and
		/// returns the created path from the "createdFileFullPath" output. Every failure, apart
		/// from rethrown header faults and the missing-path case, is thrown as
		/// SendFileOverSOAPCommunicationException carrying CannotCreateDestinationFile.
		/// </summary>
		private string BeginSendFile(FileTransferParams fileTransferParams)
		{
			string remoteFileFullPath = null;

			string requestedFilename = null;
			if (fileTransferParams.RequireFilenameToMatch)
			{
				// Only the file name is sent, without the local directory. Without
				// RequireFilenameToMatch a null name is sent and the remote side picks the name.
				requestedFilename = Path.GetFileName(fileTransferParams.FilePath);
			}

			object[] methodArgs = new object[6];
			methodArgs[0] = "enumObvilixDataLocationCode";
			methodArgs[1] = "int";
			methodArgs[2] = (int)fileTransferParams.DataLocation;
			methodArgs[3] = "optRequestedFilename";
			methodArgs[4] = "string";
			methodArgs[5] = requestedFilename;

			object[] outParams = null;
			// res starts as a failure, so any path that does not assign it fails the Succeeded
			// check below.
			CommunicationResult res = new SoapCommunicationResult(ESoapCommunicationError.InvokeMethodError);

			if (fileTransferParams.EncryptData)
			{
				try
				{
					res = InvokeRemoteMethod(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, "root\\Obvilix|ProductUpdater_2|", "SendFileBegin", methodArgs, out outParams);
				}
				catch (FaultException faultEx)
				{
					//Client should not swallow FaultException for UnAuthorized message because this results in an indefinite loop
					if (faultEx.Code.Name.Contains("Header."))
						throw;

					// Any other FaultException is reported as a destination-file error. SendFile
					// maps that to CannotCreateDestinationFile.
					throw new SendFileOverSOAPCommunicationException("Error occurred while invoking SendFileBegin.", new FileTransferCommunicationResult(EFileTransferCommunicationError.CannotCreateDestinationFile));
				}
			}
			else
			{
                ConnectToWorkstation(fileTransferParams.TargetWks, fileTransferParams.ConnInfo, (soapClient) =>
				{
					res = UnencryptedFileTransfer(soapClient, "SendFileBegin", methodArgs, out outParams);
				});
			}
			

			if (res.Succeeded)
			{
				// A success without the output path throws a plain Exception. SendFile does not
				// catch that, so it reaches SendFile's caller.
				remoteFileFullPath = (string) RetrieveParamValue(outParams, "createdFileFullPath");
				if (remoteFileFullPath == null)
					throw new Exception("Call to workstation 'SendFileBegin' method claimed it succeeded but it did not return expected temp file name.");

				m_tracer.Trace(string.Format("Updater successfully called {0} on the workstations, got filename {1}", "SendFileBegin", remoteFileFullPath));
			}
			else
			{
				throw new SendFileOverSOAPCommunicationException("Error occurred while invoking SendFileBegin.", new FileTransferCommunicationResult(EFileTransferCommunicationError.CannotCreateDestinationFile));
			}
			return remoteFileFullPath;
		}

		/// <summary>
		/// Removes the old session state when a handle is given, then maps the workstation to the
		/// new handle. The mapping is written even when the new handle is Guid.Empty.
		/// </summary>
		private void UpdateSessionStateLookupTables(WorkstationId targetWorkstation, Guid currentSessionStateHandle, Guid newSessionStateHandle)
		{
			// Delete current session state key because it has expired (It can also be that it is invalid, because the remote agent has changed IP address).

			if (currentSessionStateHandle != Guid.Empty)
			{
				m_tracer.Trace("Old handle found with handle = " + currentSessionStateHandle + ". Removing Handle. ");
				SessionManager.Instance.RemoveSessionState(currentSessionStateHandle);
			}

			// Whether we are replacing an old handle, or have never had a handle, we insert it now.
			SessionManager.Instance.UpdateInsertHandleLookupEntry(targetWorkstation, newSessionStateHandle);
			m_tracer.Trace("Updated HandleLookup table with new handle = " + newSessionStateHandle + ". " + "for target Workstation = " + targetWorkstation);
		}

		/// <summary>
		/// Validates the arguments the same way CreateRemoteProcess does, then calls the WMI
		/// "CreateProcess" method. A failed result becomes a COMException with the result code as
		/// its HRESULT.
		/// </summary>
		private  CommunicationResult CreateAndExecuteRemoteProcess_Helper (
			WorkstationId	targetWks,
			ConnectionInfo	cInfo,
			string	remote_PathAndFileNameOfImage, 
			string commandLineOptions)
		{
			if (remote_PathAndFileNameOfImage == null)
			{
				throw new ArgumentNullException("'remote_PathAndFileNameOfImage' parameter cannot be null");
			}
			else if (remote_PathAndFileNameOfImage.Trim().Equals(String.Empty))
			{
				throw new ArgumentException("'remote_PathAndFileNameOfImage' parameter cannot be empty");
			}

			if (commandLineOptions == null)
			{
				commandLineOptions = String.Empty;
			}

			object[] args;

			args = new object[] {"processFilenameAndPath", "string", remote_PathAndFileNameOfImage, 
						"processCommandLineOptions", "string", commandLineOptions};

			object[] outParams;
			
			CommunicationResult result = InvokeRemoteMethod(targetWks, cInfo, "root\\Obvilix|ProductUpdater_2|", "CreateProcess", args,
						out outParams);

			if ( result.Failed )
			{					
				throw new System.Runtime.InteropServices.COMException
					(String.Format("{0} returned failure HRESULT.", "CreateProcess"), result.ResultCode);
			}

			// The value is discarded. The unboxing cast still throws when "createProcessResult" is
			// missing or not an int.
			_ = (int) RetrieveParamValue(outParams, "createProcessResult");

			return result;
		}

		/// <summary>
		/// Negotiates a new session key, swaps it in for the workstation, and resends the call
		/// once. isRemoteAgentMethod picks between "InvokeAgentMethod" and "InvokeWMIMethod". A
		/// second invalid-session fault becomes an InvalidSession result, and any other fault is
		/// rethrown.
		/// </summary>
		private CommunicationResult InvokeAgainRemoteMethod (WksSoapHttpClient wksSoapHttpClient, WorkstationId targetWorkstation, ConnectionInfo cInfo,
									string serviceName, string methodName, object[] inputParams, out object[] outputParams, bool useEncryption, bool isRemoteAgentMethod)
		{
			outputParams = null;

			object[] input = null;
			// serviceName+methodName becomes the first argument, as in GenerateInputParams. The
			// inputParams are copied unchanged after it.
			string invokationMethod = (isRemoteAgentMethod) ? "InvokeAgentMethod" : "InvokeWMIMethod";
			int length = (inputParams == null ? 0 : inputParams.Length);
			input = new object[length + 1];
			input[0] = serviceName + methodName;

			if (inputParams != null)
				Array.Copy(inputParams, 0, input, 1, length);

			/// Try resending the WMI command once.
			/// Negotiate a new session

			Guid currentSessionStateHandle = SessionManager.Instance.HandleLookup(targetWorkstation);
			Guid newSessionStateHandle = Guid.Empty;

			// The new session is negotiated whatever useEncryption says. A SecureCommException
			// here is mapped to a result, not thrown.
			try { newSessionStateHandle = NegotiateAndSetSessionKey(wksSoapHttpClient); }
			catch (SecureCommException se)
			{
				m_tracer.Trace("In SecureSoapCommProvider.InvokeAgainRemoteMethod(): A SecureCommException has been caught when trying to retry invoking the remote method while negotiating a new session key");

				return HandleSecureCommException(se);
			}

			// The old handle's state is removed before the resend, so the resend uses only the new
			// session.
			UpdateSessionStateLookupTables(targetWorkstation, currentSessionStateHandle, newSessionStateHandle);
			m_tracer.Trace("SecureSoapCommProvider.InvokeAgainRemoteMethod(): New Session created. Re-executing WMI method Invoke.");

			try
			{
				string result = "";
				outputParams = wksSoapHttpClient.WksExecFunction(invokationMethod,
					input,
					ref result,
					(useEncryption) ? SessionManager.Instance.GetSessionState(newSessionStateHandle) : null,
					useEncryption
					);

				return new SoapCommunicationResult(ESoapCommunicationError.None);
			}
			catch (FaultException faultEx)
			{
				// Only an invalid-session fault code is turned into a result; there is no third
				// attempt.
				if (faultEx.Code.Name.ToLowerInvariant().EndsWith("securecomm.invalidsession"))
				{
					// Failed again!  This time we cannot re-establish connection.
					m_tracer.Error("Error executing InvokeAgainRemoteMethod(1): Invalid session encountered twice in a row. Check that the agent and server date/time and security encryption settings are the same. ", faultEx);
					return new SecurityCommunicationResult(ESecureCommunicationError.InvalidSession);
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Takes a SecureCommException and handles the exception.
		/// </summary>
		private  CommunicationResult HandleSecureCommException (SecureCommException ex)
		{
			// PrivatePublicKeyMismatch and ErrorRetrievingPublicKey map to their own
			// SecurityCommunicationResult codes. Every other reason maps to the generic Error.
			switch (ex.Reason)
			{
				case SecureCommException.ESecureCommReason.PrivatePublicKeyMismatch:
					m_tracer.Trace("In HandleSecureCommException(): There was a problem decrypting the SessionKeyResponse data from the workstation. ");

					// If there's a problem signing data with the private key, there was an issue with negotiating the session key.
					return new SecurityCommunicationResult(ESecureCommunicationError.PrivatePublicKeyMismatch);

				case SecureCommException.ESecureCommReason.ErrorRetrievingPublicKey:
					m_tracer.Trace("In HandleSecureCommException(): There was a problem retrieving the public key on the workstation. ");

					// If there was a problem loading or retrieving the public key
					return new SecurityCommunicationResult(ESecureCommunicationError.UnknownPublicKey);

				default: // unkown exception!!!
					m_tracer.Trace("In HandleSecureCommException(): An unknown SecureCommException is being handled.", ex);

					return new SecurityCommunicationResult(ESecureCommunicationError.Error);
			}
		}

		#endregion


        /// <summary>
        /// Picks the candidate addresses, opens a client on each in turn, and runs the callback
        /// until one run completes. The callback may run more than once, once per address that
        /// fails with a missing endpoint or a BadTarget fault, so it must tolerate being repeated.
        /// The working address is saved, and EndpointNotFoundException is thrown when no address
        /// works.
        /// </summary>
        private void ConnectToWorkstation(WorkstationId targetWorkstation, ConnectionInfo connectionInfo, Action<WksSoapHttpClient> callback)
		{
			// First thing we have to do is to determine how many addresses we want to try

            var agentInfoVersion = connectionInfo.CoreAgentVersion == null ? new VersionNumber(0, 0, 0, 0, 0) : new VersionNumber(connectionInfo.CoreAgentVersion);

            IEnumerable<string> addressesToTry;
            // Agents from 3.4.1 check the target in the SOAP header and reject a wrong one, so
            // every candidate can be tried directly. Older agents need GetWorkstationAddress to
            // verify or choose one address in advance.
            if (AgentChecksSoapHeader(agentInfoVersion))
            {
                addressesToTry = GetWorkstationAddresses(targetWorkstation, connectionInfo);
            }
            else
            {
                string address = GetWorkstationAddress(targetWorkstation, connectionInfo);
                addressesToTry = new List<string>() { address };
            }

            bool executed = false;
                    
            foreach (var address in addressesToTry)
            {
                // Each client is disposed when its attempt ends, so the callback must not keep a
                // reference to it.
                using (var client = new WksSoapHttpClient(targetWorkstation, address, connectionInfo, "SoapMethodHandler"))
                {
                    try
                    {
                        callback(client);
                        executed = true;
                        // Saving the address makes it first on the list that
                        // GetWorkstationAddresses builds next time for this workstation.
                        AddressColumn.Update(targetWorkstation, address);
                        break;
                    }
                    catch (EndpointNotFoundException)
                    {
                        // A missing endpoint moves on to the next address.
                        string message = String.Format("Handled endpoint not found for workstation {0} on address {1}", targetWorkstation, address);
                        m_tracer.Trace(message);
                    }
                    catch (FaultException fe)
                    {
                        // Workstation has indicated that it is the incorrect target, try another one. 
                        if (fe.Code.Name.Contains("Header.Obvilix.BadTarget"))
                        {
                            // Only a BadTarget fault moves on to the next address. Other faults,
                            // and any other exception type, end the whole attempt.
                            string message = String.Format("Caught a fault exception for workstation {0} on address {1}, will try another address", targetWorkstation, address);
                            m_tracer.Trace(message, fe);
                        }
                        else
                        {
                            throw; // MUST rethrow, it is important that we preserve the callstack
                        }
                    }
                }
            }

            // An empty address list also ends here, because executed stays false.
            if (!executed)
            {
                string message = String.Format("Could not find address for workstation {0}", targetWorkstation);
                m_tracer.Trace(message);
                throw new EndpointNotFoundException();
            }
		}

        private IEnumerable<string> FilterIpv6Addresses(IEnumerable<string> addresses)
        {
            var result = new List<string>();

            foreach (var address in addresses)
            {
                System.Net.IPAddress ip;
                var parsed = System.Net.IPAddress.TryParse(address, out ip);

                if (parsed && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    m_tracer.Trace(string.Format("Removing unsupported IPv6 address {0}", address));
                }
                else
                {
                    result.Add(address);
                }
            }

            return result;
        }

        /// <summary>
        /// True when the agent version is 3.4.1.0.0 or later. A missing version counts as 0.0.0.0.0
        /// and returns false.
        /// </summary>
        private bool AgentChecksSoapHeader(VersionNumber agentVersion)
        {
            var result = !VersionNumber.LessThan(agentVersion, m_AgentChecksHeaderVersion, false); 
            return result;
        }

        /// <summary>
        /// Stores and returns the last address that worked for each workstation;
        /// ConnectToWorkstation writes it and GetWorkstationAddresses reads it.
        /// </summary>
        private BestAddressColumnManager AddressColumn { get; set; }

        private Dictionary<WorkstationId, object> m_SynchronizationMap;

        private Tracing m_tracer = new Tracing("CoreServer", "SecureSoapCommProvider");

        /// <summary>
        /// Supplies the chunkers that SendFileInChunks reads local files through.
        /// </summary>
        private FileCache m_FileCache = new FileCache();

        /// <summary>
        /// The lowest agent version that enforces the SOAP target header, used by
        /// AgentChecksSoapHeader.
        /// </summary>
        private VersionNumber m_AgentChecksHeaderVersion = new VersionNumber(3, 4, 1, 0, 0);
    }
}
