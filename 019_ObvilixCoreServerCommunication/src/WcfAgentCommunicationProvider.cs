/*
 * Lets the server work with workstation agents over WCF: it invokes WMI or ProductUpdater methods,
 * pushes files in HTTP chunks, deletes them, and launches remote processes. Each remote operation
 * starts with CreateChannel, which takes the cached WorkstationSession for that workstation from a
 * lock-guarded dictionary, rebuilding it when the address changes, and wraps it in a channel whose
 * Using callbacks make the service calls. Sessions are built with a certificate that is created
 * lazily from provider state once a default certificate is configured. A subscription drops that
 * certificate and disposes every session when the configured thumbprint or name changes. Method
 * parameters travel as flat name, type and value triplet arrays both ways, and disposing releases
 * all sessions and the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Obvilix.Server.Common;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreWorkstation;
using Obvilix.Core;

using System.ServiceModel;
using System.Threading;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace Obvilix.CoreServer.Communication
{
    public class WcfAgentCommunicationProvider : Disposable, INetworkCommunication, ICommunicationProvider, ICommunicationChannelProvider
    {
        /// <summary>
        /// Backing field for Certificate. It stays null until TryInitializeCertificate fills it,
        /// and OnCertificateChanged sets it back to null so the next access rebuilds it.
        /// </summary>
        private Obvilix.CoreWorkstation.ObvilixCertificate m_Certificate;
        /// <summary>
        /// HRESULT-style success code that every WcfAgentCommunicationResult built in this class
        /// starts from.
        /// </summary>
        private const int HRSuccess = 0;
        private const string ReturnValueString = "ReturnValue"; 

        private Tracing Tracer { get; set; }
        /// <summary>
        /// Read lazily, so sessions created before a default certificate is configured get whatever
        /// m_Certificate holds at that moment, which may be null.
        /// </summary>
        private ObvilixCertificate Certificate
        {
            get
            {
                TryInitializeCertificate();
                return m_Certificate;
            }
        }
        /// <summary>
        /// The lock target is the Sessions dictionary instance itself. It is assigned once in the
        /// constructor, so every lock in GetWorkstationSession and ClearSessions uses the same
        /// monitor.
        /// </summary>
        private object SyncObject { get { return Sessions; } }
        private Dictionary<WorkstationId, WorkstationSession> Sessions { get; set; }
        /// <summary>
        /// Keys are "&lt;workstation&gt;:&lt;filepath&gt;" strings, built the same way by MapFile
        /// and RetrieveFile.
        /// </summary>
        private Dictionary<string, FileId> FileMap { get; set; }

        private ICommunicationProviderState State { get; set; }

        /// <summary>
        /// The state object supplies both the Core reference passed to each new session and the
        /// certificate source used by TryInitializeCertificate.
        /// </summary>
        public WcfAgentCommunicationProvider(ICommunicationProviderState state)
        {
            this.Tracer = new Tracing("CoreServer", "Communication");
            this.Sessions = new Dictionary<WorkstationId, WorkstationSession>();
            this.FileMap = new Dictionary<string, FileId>();
            this.State = state;

            // Lets OnCertificateChanged discard sessions bound to an outdated certificate. The
            // matching Unsubscribe is in ManagedDispose.
            ServerConfig.Subscribe(EWatchableServerProperties.DefaultCertificate, OnCertificateChanged);
        }

        protected override void ManagedDispose()
        {
            // Sessions are disposed under the lock before the config subscription is removed, so
            // the handler can still run while sessions are being cleared.
            ClearSessions();

            ServerConfig.Unsubscribe(EWatchableServerProperties.DefaultCertificate, OnCertificateChanged);
            base.ManagedDispose();
        }

        /// <summary>
        /// Routes a call either to the ProductUpdater redirector or to the generic WMI bridge,
        /// based on the service name. Both paths expect inputParams as name/type/value triplets and
        /// fill outputParams in the same layout.
        /// </summary>
        public CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            Tracer.Trace(string.Format("Invoking \\\\{0}\\{1}.{2}", targetWorkstation, serviceName, methodName));
            CommunicationResult result;

            // Only serviceName is trimmed, and both sides are lowercased, so "
            // ROOT\obvilix|productupdater_2| " also matches. For this name GetServiceName yields
            // "ProductUpdater_2".
            if (serviceName.Trim().ToLower().Equals("root\\Obvilix|ProductUpdater_2|".ToLower()))
            {
                string productUpdaterSpecificServiceName = GetServiceName(serviceName);
                result = HandleProductUpdaterInvocation(targetWorkstation, cInfo, productUpdaterSpecificServiceName,
                                                                                  methodName, inputParams, out outputParams);
            }
            else
            {
                // A name such as "root\cimv2:Win32_Process" splits into namespace "root\cimv2" and
                // class "Win32_Process". A name with neither '|' nor ':' is passed whole as both.
                string wmiNamespaceName = GetNamespaceName(serviceName);
                string wmiClassName = GetServiceName(serviceName);
                result = HandleWmiInvocation(targetWorkstation, cInfo, wmiNamespaceName,
                                                                       wmiClassName, methodName, inputParams, out outputParams);
            }

            return result;

        }

        /// <summary>
        /// Always throws. Callers read output values straight from the flat triplet array that
        /// InvokeRemoteMethod returns.
        /// </summary>
        public object RetrieveParamValue(object[] outParams, string sParamName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs SendFileInternal up to three times. A successful result ends the loop early. An
        /// exception is only traced until the third attempt, where it is rethrown. If all three
        /// attempts return a failed result without throwing, the last failed result is returned.
        /// </summary>
        public CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool unused, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            assignedFullPathToFile = string.Empty;
            int maxAttempts = 3;
            int attempt = 0;
            CommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);

            for (attempt = 0; attempt < maxAttempts; attempt++)
            {
                try
                {
                    Tracer.Trace("Before SendFileInternal(). Attempt: " + attempt);
                    result = new WcfAgentCommunicationResult(HRSuccess);
                    // The success result set on the line before is overwritten here. It only
                    // matters if SendFileInternal throws, in which case the loop either retries or
                    // rethrows.
                    result = SendFileInternal(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, unused, locCode, out assignedFullPathToFile);
                    if (result.Succeeded)
                        break;
                }
                catch (Exception ex)
                {
                    Tracer.Trace("Got exception in SendFileInternal().", ex);
                    if (attempt == maxAttempts -1)
                        throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads a file in three phases. BeginFileUpload over WCF returns a server-side upload
        /// path. The file bytes are then POSTed in chunks over plain HTTP to that path on the same
        /// address. Finally, EndFileUpload in the finally block returns the workstation's final
        /// file path. An empty final path, or any exception other than the two rethrown types,
        /// yields CannotCreateDestinationFile.
        /// </summary>
        private CommunicationResult SendFileInternal(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool unused, EObvilixDataLocation locCode, out string assignedFullPathToFile)
        {
            string localFullPathToFileToBeRead = string.Empty;
            string uploadedFilePath = null;
            FileInfo fileInfo = new FileInfo(fullPathAndFilenameOfFileToPush);

            Tracer.Trace(string.Format("Sending file {0} to workstation {1}", fullPathAndFilenameOfFileToPush, targetWorkstation));
            assignedFullPathToFile = "";
            string filename = Path.GetFileName(fullPathAndFilenameOfFileToPush);
            string checksum = "";
            IWorkstationChannel chan = null;
            CommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            try
            {
                chan = this.CreateChannel(targetWorkstation, cInfo);
                Tracer.Trace("Created communication channel successfully...");
                // CreateChannel always builds a SecureWorkstationChannel, so this cast yields a
                // channel that exposes UsingWithAddress.
                SecureWorkstationChannel secureChan = chan as SecureWorkstationChannel;

                string lastSuccessfulCallUsedThisIp = "";
                // UsingWithAddress reports which workstation address served the call. The HTTP
                // upload below targets that same address, so the chunks reach the agent that
                // opened the upload.
                secureChan.UsingWithAddress<IFileTransferService>((fileTransferService, address) =>
                {
                    Tracer.Trace("Before BeginFileUpload...");
                    uploadedFilePath = fileTransferService.BeginFileUpload(filename);
                    lastSuccessfulCallUsedThisIp = address;
                });

                string uploadingUrl = string.Format("http://{0}:{1}/{2}", lastSuccessfulCallUsedThisIp, cInfo.WksPortNo, uploadedFilePath);
                Tracer.Trace("Going to send file in chunks to: " + uploadingUrl);

                using (FileChunker chunker = new FileChunker(fullPathAndFilenameOfFileToPush))
                {
                    int specifiedChunkSize = ServerConfig.Instance.WorkstationCommunication.FileChunkSize;
                    // A configured chunk size of 0 means "not set", and the chunker keeps its own
                    // default size.
                    if (specifiedChunkSize != 0)
                    {
                        chunker.ChunkSizeBytes = specifiedChunkSize;
                    }

                    using (WebClient webClient = new WebClient())
                    {
                        byte[] fileChunk = null;
                        int fileChunkNumber = 1;
                        // Loops until the chunker returns an empty array, which marks end of file.
                        // fileChunkNumber starts at 1 and counts sent chunks, so a file sent in 3
                        // chunks ends with a final chunk number of 4.
                        do
                        {
                            Tracer.Trace("Going to send chunk " + fileChunkNumber);
                            fileChunk = chunker.GetNextFileChunk();
                            if (fileChunk.Length != 0)
                            {                                
                                UploadDataWithAttempts(uploadingUrl, webClient, fileChunk);
                                fileChunkNumber++;
                            }
                        }
                        while (fileChunk.Length != 0);

                        Tracer.Trace("Done with sending file in chunks. Final chunk number is: " + fileChunkNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Trace(string.Format("Handled exception {0} while sending file: \"{1}\"", ex.GetType(), ex.Message), ex);
                // Unreachable-workstation errors are rethrown so SendFile's retry loop, and
                // callers above it, can retry. The finally block still runs EndFileUpload before
                // the exception leaves.
                if (ex is EndpointNotFoundException)
                {
                    Tracer.Trace("Rethrowing EndpointNotFoundException. Workstation is not reachable re-throw exception let ActionProcessor to re-try it.");
                    throw;
                }
                if (ex is WebException)
                {
                    Tracer.Trace("Rethrowing WebException. Workstation is not reachable re-throw exception let ActionProcessor to re-try it.");
                    throw;
                }
                // Any other failure is turned into a result rather than an exception, so SendFile
                // returns it after at most three tries.
                result = new HttpAgentCommunicationResult((int)EHttpCommunicationError.CannotCreateDestinationFile);
            }
            finally
            {
                // EndFileUpload runs even after a failed upload, so the agent can finish or drop
                // the pending upload. Its own try/catch only traces errors and never replaces the
                // result. This includes the case where chan was never created because
                // CreateChannel threw.
                try
                {
                    string remoteFilepath = null;
                    chan.Using<IFileTransferService>(fileTransferService =>
                    {
                        // Passes the local checksum variable, which this method leaves as an empty
                        // string.
                        remoteFilepath = fileTransferService.EndFileUpload(uploadedFilePath, checksum);
                    });
                    assignedFullPathToFile = remoteFilepath;
                    // The agent signals a failed completion with an empty path. That is turned
                    // into a failed result while assignedFullPathToFile is still set to it.
                    if (remoteFilepath == string.Empty)
                    {
                        Tracer.Trace("CoreAgent returned empty string from EndFileUpload()");
                        result = new HttpAgentCommunicationResult((int)EHttpCommunicationError.CannotCreateDestinationFile);
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Trace("Exception from 'finally' block: " + ex.Message);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Posts one chunk, retrying on WebException after a configured delay. bSoftFailed is
        /// computed before nAttempt is incremented, so with MaxFileUploadAttempts = 3, failures at
        /// nAttempt 0, 1 and 2 sleep and retry, and the fourth failure, at nAttempt 3, is rethrown.
        /// That makes maxAttempts + 1 tries in total. Other exception types are not caught and end
        /// the loop at once.
        /// </summary>
        private void UploadDataWithAttempts(string url, WebClient client, byte[] chunk)
        {
            bool bSoftFailed = true;
            int  nAttempt = 0;
            int  maxAttempts = ServerConfig.Instance.SoapComm.MaxFileUploadAttempts;
            int  interAttemptDelayMS = ServerConfig.Instance.SoapComm.DelayBetweenFileUploadAttemptsMS;

            do
            {
                try
                {
                    // The header is added on every pass, before each upload attempt through the
                    // shared WebClient.
                    client.Headers.Add("Content-Type", "application/octet-stream");
                    client.UploadData(url, chunk);
                    bSoftFailed = false;
                }
                catch (WebException ex)
                {
                    bSoftFailed = !(nAttempt == maxAttempts);
                    nAttempt++;

                    Tracer.Trace("Got exception in UploadDataWithAttempts attempt: " + nAttempt, ex);

                    if (bSoftFailed)
                    {
                        Thread.Sleep(interAttemptDelayMS);
                    }
                    else throw;
                }
            } while (bSoftFailed);
        }


        /// <summary>
        /// Hashes the whole file with SHA-1. BitConverter gives uppercase hex pairs separated by
        /// dashes, and removing the dashes leaves a 40-character string.
        /// </summary>
        private static string fileChecksumSHA1(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                SHA1Managed sha = new SHA1Managed();
                byte[] checksum = sha.ComputeHash(stream);
                return BitConverter.ToString(checksum).Replace("-", String.Empty);
            } 
        }

        /// <summary>
        /// Asks the agent to delete a previously sent file. Every exception raised inside the
        /// service callback is traced and swallowed, so the result is always success. Exceptions
        /// from creating the channel or opening the callback are not caught here.
        /// </summary>
        public CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string filepathToDelete)
        {
            string filenameOnly = string.Empty;
            IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);
            chan.Using<IFileTransferService>(fileTransferService =>
            {
                try
                {
                    char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
                    // Example: "C:\Temp\abc\setup.msi" splits into ["C:", "Temp", "abc",
                    // "setup.msi"], so the parent folder name passed to DeleteFile is "abc". A
                    // path with fewer than two segments makes no remote call at all.
                    string[] split = filepathToDelete.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    if (split.Length >= 2)
                    {
                        string parentFolderName = split[split.Length-2];
                        fileTransferService.DeleteFile(parentFolderName, filepathToDelete);
                    }
                }
                catch (FaultException<IOException> e)
                {
                    Tracer.Trace("Handled IOException while deleting file, not returning any failure result to client: " + e.Detail.Message);
                }
                catch (FaultException<UnauthorizedAccessException> e)
                {
                    Tracer.Trace("Handled UnauthorizedAccessException while deleting file, not returning any failure result to client: " + e.Detail.Message);
                }
                catch (Exception e)
                {
                    Tracer.Trace("Handled exception while deleting file, not returning any failure result to client: " + e.Message);
                }
            });

            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }

        /// <summary>
        /// Starts a process with the credentials from cInfo, then registers an async token built
        /// from the image path with the channel's Watch. The returned result is always success,
        /// whatever the launch outcome.
        /// </summary>
        public CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            string outFilename = string.Empty;
            
            Tracer.Trace(string.Format("Executing file {0} on workstation {1}", remote_PathAndFileNameOfImage, targetWorkstation));
            AsyncToken commToken = AsyncToken.Create("executeFile:" + remote_PathAndFileNameOfImage);

            IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);
            chan.Using<IProcessLauncherService>(processLauncher =>
            {
                // The FileMap lookup runs first and its return value is ignored. A missing key
                // makes the dictionary indexer throw KeyNotFoundException, so the launch call is
                // never reached.
                RetrieveFile(targetWorkstation, remote_PathAndFileNameOfImage);
                processLauncher.CreateProcessAsync(cInfo.Username, cInfo.Password, remote_PathAndFileNameOfImage, commandLineOptions);
            });
            chan.Watch(commToken);

            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }

        /// <summary>
        /// Same launch as above but using CreateProcessSync. No file lookup and no Watch
        /// registration are done, and the process result code is discarded.
        /// </summary>
        public CommunicationResult CreateAndExecuteRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
        {
            string outFilename = string.Empty;

            Tracer.Trace(string.Format("Executing file {0} on workstation {1}", remote_PathAndFileNameOfImage, targetWorkstation));

            IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);
            chan.Using<IProcessLauncherService>(processLauncher =>
            {
                processLauncher.CreateProcessSync(cInfo.Username, cInfo.Password, remote_PathAndFileNameOfImage, commandLineOptions);
            });

            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Each of the four overloads forwards to CreateRemoteProcess. They differ only in
        /// waitForProcessToEnd and in whether explicit credentials are validated and passed.
        /// </summary>
        public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, false, out createProcessResult, false);
        }

        public CommunicationResult CreateRemoteProcessAsync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, false, out createProcessResult, true, userName, userPassword);
        }

        public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, true, out createProcessResult, false);
        }

        public CommunicationResult CreateRemoteProcessSync(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, string userName, string userPassword, out int createProcessResult)
        {
            return CreateRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions, true, out createProcessResult, true, userName, userPassword);
        }

        /// <summary>
        /// Validates arguments, then runs CreateProcessSync or CreateProcessAsync through the
        /// channel. The launcher's return code goes to createProcessResult, while the returned
        /// CommunicationResult is always success. createProcessResult stays -1 if the callback
        /// never assigns it.
        /// </summary>
        public CommunicationResult CreateRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions, bool waitForProcessToEnd, out int createProcessResult, bool bValidateCredentials, string userName = "", string userPassword = "")
        {
            if (remote_PathAndFileNameOfImage == null)
            {
                throw new ArgumentNullException("'remote_PathAndFileNameOfImage' parameter cannot be null");
            }
            if (remote_PathAndFileNameOfImage.Trim().Equals(String.Empty) == true)
            {
                throw new ArgumentException("'remote_PathAndFileNameOfImage' parameter cannot be empty");
            }
            // A null command line is normalised to empty so the launcher always receives a string.
            if (commandLineOptions == null)
            {
                commandLineOptions = string.Empty;
            }

            // Only the overloads with explicit credentials set bValidateCredentials. Otherwise
            // userName and userPassword keep their "" defaults and are passed on unchecked.
            if (bValidateCredentials == true)
            {
                if (userName == null)
                {
                    throw new ArgumentNullException("'userName' parameter cannot be null");
                }
                // Whitespace-only user names are rejected as well, after Trim.
                if (string.IsNullOrEmpty(userName.Trim()) == true)
                {
                    throw new ArgumentNullException("'userName' parameter cannot be empty");
                }
                if (userPassword == null)
                {
                    userPassword = string.Empty;
                }
            }

            string outFilename = string.Empty;

            Tracer.Trace(string.Format("In CreateRemoteProcess(): Executing file {0} on workstation {1}", remote_PathAndFileNameOfImage, targetWorkstation));

            IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);


            int tempCreateProcResult = -1;
            if (waitForProcessToEnd == true)
            {
                chan.Using<IProcessLauncherService>(processLauncher =>
                {
                    tempCreateProcResult = processLauncher.CreateProcessSync(userName, userPassword, remote_PathAndFileNameOfImage, commandLineOptions);
                });
            }
            else
            {
                chan.Using<IProcessLauncherService>(processLauncher =>
                {
                    tempCreateProcResult = processLauncher.CreateProcessAsync(userName, userPassword, remote_PathAndFileNameOfImage, commandLineOptions);
                });
            }

            createProcessResult = tempCreateProcResult;

            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }



        /// <summary>
        /// Supports only "AgentMethod_EnableAdmin". It expects exactly two triplets: ("enable",
        /// "boolean", bool) and ("adminDuration", "int", int). Any other shape throws
        /// ArgumentException.
        /// </summary>
        [Obsolete]
        public CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
        {
            Tracer.Trace(String.Format("InvokeRemoteAgentMethod {0}: {1}", targetWorkstation, methodName));
            if ("AgentMethod_EnableAdmin".Equals(methodName) == false)
            {
                throw new ArgumentException("Invalid method name");
            }
            if ((inputParams.Length != 6) ||
                ("enable".Equals(inputParams[0]) == false) ||
                ("boolean".Equals(inputParams[1]) == false) ||
                (inputParams[2] is bool == false) ||
                ("adminDuration".Equals(inputParams[3]) == false) ||
                ("int".Equals(inputParams[4]) == false) ||
                (inputParams[5] is int == false))
            {
                throw new ArgumentException("Invalid input params");
            }

            bool enabled = false;
            // When enable is false, no remote call is made and the output reports false. Admin
            // mode is never switched off through this method.
            if ((bool)inputParams[2])
            {
                IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);
                chan.Using<ICoreConfigurationService>(router =>
                {
                    bool enable = true;
                    // The duration round-trips through TimeSpan unchanged for whole seconds. For
                    // example, 300 becomes 300.0 TotalSeconds and is cast back to 300.
                    TimeSpan tsDuration = TimeSpan.FromSeconds((int)inputParams[5]);
                    router.SetAdminMode(enable, (int)tsDuration.TotalSeconds);
                    enabled = true;
                });
            }

            // The output follows the same triplet layout: name, type label and value.
            outputParams = new object[] { "ReturnVal_EnableSucceeded", "boolean", enabled };
            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }

        /// <summary>
        /// Secure and unsecure channels share the same cached session per workstation. Only the
        /// wrapper type differs.
        /// </summary>
        public IWorkstationChannel CreateChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            WorkstationSession session = GetWorkstationSession(workstation, connectionInfo);
            SecureWorkstationChannel channel = new SecureWorkstationChannel(session);
            return channel;
        }

        public IWorkstationChannel CreateUnsecureChannel(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            WorkstationSession session = GetWorkstationSession(workstation, connectionInfo);
            UnsecureWorkstationChannel channel = new UnsecureWorkstationChannel(session);
            return channel;
        }


        private string[] GetInputParameters(object[] input)
        {
            if (input == null)
            {
                return null;
            }

            return input.Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Turns a flat triplet array into WmiParams, keeping the name and value of each triplet.
        /// For example, ["Name", "string", "abc", "Count", "int", 5] becomes two params, Name =
        /// "abc" and Count = 5. A null input yields null, and a length that is not a multiple of 3
        /// throws.
        /// </summary>
        private WmiParam[] GetInputParametersAsWmiParams(object[] input)
        {
            if (input == null)
            {
                return null;
            }

            
            int totalParamsSize = input.Length;
            if ( (totalParamsSize % 3) != 0)
            {
                throw new ArgumentException("Expected 'input' array to have a size that is a multiple of 3");
            }

            List<WmiParam> wmiParams = new List<WmiParam>(totalParamsSize);
            for(int loop=0; loop < totalParamsSize; loop += 3)
            {
                WmiParam wmiParam = new WmiParam();
                wmiParam.ParamName = input[loop].ToString();
                // The type entry (loop+1) is not needed when sending; the receiving side evaluates the actual type
                wmiParam.ParamValue = input[(loop+2)];
                wmiParams.Add(wmiParam);
            }
            
            return wmiParams.ToArray();
        }

        private void MapFile(WorkstationId workstation, string filepath, FileId fileId)
        {
            // Same key format as RetrieveFile. A later MapFile for the same workstation and path
            // overwrites the earlier FileId.
            string key = workstation.ToString() + ":" + filepath;
            FileMap[key] = fileId;
        }

        private FileId RetrieveFile(WorkstationId workstation, string filepath)
        {
            string key = workstation.ToString() + ":" + filepath;
            // The indexer throws KeyNotFoundException when no mapping exists for this workstation
            // and path.
            return FileMap[key];
        }

        /// <summary>
        /// Returns the cached session for a workstation or creates one. If the connection info now
        /// points to a different address, the old session is disposed and replaced. Writing back
        /// under the lock keeps the dictionary holding exactly the session handed out.
        /// </summary>
        private WorkstationSession GetWorkstationSession(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            lock (SyncObject)
            {
                WorkstationSession session;
                if (Sessions.TryGetValue(workstation, out session) == false)
                    session = CreateSession(workstation, connectionInfo);

                if (session.HasAddressChanged(connectionInfo))
                {
                    session.Dispose();
                    session = CreateSession(workstation, connectionInfo);
                }

                Sessions[workstation] = session;
                return session;
            }
        }
        private WorkstationSession CreateSession(WorkstationId workstation, ConnectionInfo connectionInfo)
        {
            // Reading Certificate here may trigger lazy certificate creation. If no default
            // certificate is configured, the session is built with a null certificate.
            WorkstationSession session = new WorkstationSession(Certificate, workstation, connectionInfo, State.Core);

            return session;
        }

        /// <summary>
        /// The '|' separator is checked before ':'. Everything after the first separator is kept,
        /// with separators trimmed from both ends. For example, "root\Obvilix|ProductUpdater_2|"
        /// gives "ProductUpdater_2".
        /// </summary>
        private string GetServiceName(string fullname)
        {
            if (fullname.Contains("|"))
            {
                int index = fullname.IndexOf("|");
                string serviceName = fullname.Substring(index);
                serviceName = serviceName.Trim(new char[] { '|' });
                return serviceName;
            }
            else if (fullname.Contains(":"))
            {
                int index = fullname.IndexOf(":");
                string serviceName = fullname.Substring(index);
                serviceName = serviceName.Trim(new char[] { ':' });
                return serviceName;
            }
            else
            {
                return fullname;
            }
        }

        /// <summary>
        /// Returns the text before the first '|' or, if none, before the first ':'. For example,
        /// "root\Obvilix|ProductUpdater_2|" gives "root\Obvilix". A name without separators is
        /// returned whole.
        /// </summary>
        private string GetNamespaceName(string fullname)
        {
            if (fullname.Contains("|"))
            {
                int index = fullname.IndexOf("|");
                string name = fullname.Substring(0, index);
                return name;
            }
            else if (fullname.Contains(":"))
            {
                int index = fullname.IndexOf(":");
                string name = fullname.Substring(0, index);
                return name;
            }
            else
            {
                return fullname;
            }
        }

        private void TryInitializeCertificate()
        {
            // Builds the certificate only once per cycle. It is rebuilt after OnCertificateChanged
            // resets the field, and only while the config reports a configured default
            // certificate.
            if (m_Certificate == null && ServerConfig.Instance.DefaultCertificate.Configured)
            {
                m_Certificate = new ObvilixCertificate(State.Certificate);
            }
        }

        /// <summary>
        /// Disposes every cached session under the lock and empties the cache, so the next
        /// CreateChannel builds fresh sessions.
        /// </summary>
        private void ClearSessions()
        {
            lock (SyncObject)
            {
                foreach (WorkstationSession session in Sessions.Values)
                {
                    session.Dispose();
                }
                Sessions.Clear();
            }
        }

        /// <summary>
        /// Runs when the DefaultCertificate setting changes. If no certificate has been created
        /// yet, nothing needs to happen because the next access reads the new setting.
        /// </summary>
        private void OnCertificateChanged(object sender, PropertyChangedEventArgs args)
        {
            if (m_Certificate != null)
            {
                System.Security.Cryptography.X509Certificates.X509Certificate2 cert = m_Certificate.Certificate;

                CertificateConfig conf = ServerConfig.Instance.DefaultCertificate;
                // A change in either the thumbprint or the simple subject name counts as a
                // different certificate. All sessions are then dropped so none keeps using the old
                // one, and the field is cleared so the next access rebuilds it.
                if (cert.Thumbprint != conf.CertificateThumbprint || cert.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false) != conf.CertificateName)
                {
                    ClearSessions();
                    m_Certificate = null;
                }
            }
        }


        /// <summary>
        /// Calls the agent's WMI bridge and converts its output back into triplets. The triplets
        /// are built in the callback because GetInputParametersAsWmiParams may throw there, for a
        /// bad input length, before any remote call.
        /// </summary>
        private CommunicationResult HandleWmiInvocation(WorkstationId targetWorkstation, ConnectionInfo cInfo, string wmiNamespaceName, string wmiClassName, string methodName, object[] inputParams, out object[] outputParams)
        {
            WmiMethodInvokeResult wmiResult = null;

            IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);
            chan.Using<IWmiBridgeService>(router =>
            {
                WmiParam[] wmiInputParams = GetInputParametersAsWmiParams(inputParams);
                wmiResult = router.InvokeWMIMethod(wmiNamespaceName, wmiClassName, methodName, wmiInputParams);
            });

            // A negative HResult is treated as failure and raised as a
            // ConsoleCommunicationException that carries the code. Zero and positive values fall
            // through to success.
            if (wmiResult.HResult < 0)
            {
                string strErr = string.Format("WMI Method Invocation failed for WMI method {0}:{1}.{2} ", wmiNamespaceName, wmiClassName, methodName);
                throw new ConsoleCommunicationException(strErr, wmiResult.HResult);
            }

            // Output is flattened into the same name/type/value triplet layout as the input. The
            // type is the runtime type name of each value, or System.Object for a null value.
            outputParams = new object[wmiResult.outParams.Length * 3];

            int index = 0;
            foreach (WmiParam param  in wmiResult.outParams)
            {
                outputParams[index++] = param.ParamName;
                outputParams[index++] = (param.ParamValue == null) ? typeof(object).ToString() : param.ParamValue.GetType().ToString();
                outputParams[index++] = param.ParamValue;
            }

            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }

        #region Class for providing indexing support of an array of params using a paramLookupTable dictionary (allowing for a parameter name to access method) - using a this[name_string] type of thing
        /// <summary>
        /// Gives name-based access to a flat triplet array. Names and types must be strings, values
        /// may be anything. A repeated name makes Dictionary.Add throw ArgumentException while the
        /// table is built.
        /// </summary>
        private class AgentParameterAccessor
        {
            private Dictionary<string, ParamTriplet> paramLookupTable;

            public AgentParameterAccessor(object[] inputParamTriplets)
            {
                // Validation throws on a bad shape instead of relying on its bool result, so the
                // table is only built from a checked array.
                ValidateInputParams(inputParamTriplets);
                this.paramLookupTable = CreateDictionaryOfParams(inputParamTriplets);
            }

            public object GetParamValue(string paramName)
            {
                // A missing name throws KeyNotFoundException. HandleProductUpdaterInvocation
                // relies on this to treat some parameters as optional.
                ParamTriplet paramTriplet = paramLookupTable[paramName];
                return paramTriplet.paramValue;
            }

            private bool ValidateInputParams(object[] inputParamTriplets) 
            {
                bool isValid = false;

                // Example: an array of 7 elements fails here, while 6 elements are read as two
                // parameters.
                if ((inputParamTriplets.Length % 3) != 0)
                {
                    throw new ArgumentOutOfRangeException("Unexpected input parameter size; Should be multiples of 3(each parameter is a string triplet of paramName, paramType, and param value)");
                }
                int numParams = inputParamTriplets.Length / 3;
                for (int loop = 0; loop < numParams; loop++)
                {
                    string paramName = inputParamTriplets[(loop * 3)] as String;
                    string paramType = inputParamTriplets[(loop * 3) + 1] as String;

                    if (paramName == null)
                    {
                        throw new ArgumentException("Input parameter #" + loop + "parameter name is an unexpected type, should be a string type");
                    }
                    if (paramType == null)
                    {
                        throw new ArgumentException("Input parameter #" + loop + "parameter type is an unexpected type, should be a string type");
                    }
                }

                isValid = true;
                return isValid;
            }

            private Dictionary<string, ParamTriplet> CreateDictionaryOfParams(object[] inputParamTriplets)
            {
                Dictionary<string, ParamTriplet> paramLookupTable = new Dictionary<string,ParamTriplet>();

                int numParams = inputParamTriplets.Length / 3;
                for (int loop = 0; loop < numParams; loop++)
                {
                    string paramName = inputParamTriplets[(loop * 3)] as String;
                    string paramType = inputParamTriplets[(loop * 3) + 1] as String;
                    object paramValue = inputParamTriplets[(loop * 3) + 2];

                    paramLookupTable.Add(paramName, new ParamTriplet(paramName, paramType, paramValue));
                }

                return paramLookupTable;
            }

            private class ParamTriplet
            {
                public ParamTriplet(string paramName, string paramType, object paramValue)
                {
                    this.paramName = paramName;
                    this.paramType = paramType;
                    this.paramValue = paramValue;
                }

                public string paramName { get; set; }
                public string paramType { get; set; }
                public object paramValue { get; set; }
            }
        }
        #endregion

        /// <summary>
        /// Maps ProductUpdater method names onto agent services in two passes. The first switch
        /// makes the remote call and stores its int result. The second switch packs that result
        /// into a single output triplet and decides success. A failed result is raised as
        /// ConsoleCommunicationException rather than returned.
        /// </summary>
        private CommunicationResult HandleProductUpdaterInvocation(WorkstationId targetWorkstation, ConnectionInfo cInfo, string specificServiceName, string methodName, object[] inputParams, out object[] outputParams)
        {
            // The triplets are validated and indexed before any channel use, so malformed input
            // throws without contacting the workstation.
            AgentParameterAccessor agentParams = new AgentParameterAccessor(inputParams);
            int returnValue = 0;


            IWorkstationChannel chan = this.CreateChannel(targetWorkstation, cInfo);
            // Matching is case-insensitive after trimming, so "createProcess" and " CREATEPROCESS
            // " take the same branch.
            switch (methodName.Trim().ToUpperInvariant()) 
            {
                case "CREATEPROCESS":
                    chan.Using<IProcessLauncherService>(router =>
                    {
                        string commandLineOptions;
                        try
                        {
                            commandLineOptions = agentParams.GetParamValue("processCommandLineOptions").ToString();
                        }
                        catch (KeyNotFoundException)
                        {
                            // This parameter is optional
                            commandLineOptions = "";
                        }
                        string processFilenameAndPath = agentParams.GetParamValue("processFilenameAndPath").ToString();

                        // This path always launches with empty user name and password, unlike
                        // CreateAndExecuteRemoteProcess, which passes the cInfo credentials.
                        returnValue = router.CreateProcessAsync("", "", processFilenameAndPath, commandLineOptions);
                    });
                    break;
                case "INSTALL":
                    chan.Using<IProductInstallationService>(router =>
                    {
                        string msiFilenameAndPath = agentParams.GetParamValue("msiFilenameAndPath").ToString();
                        if (msiFilenameAndPath.Trim().Equals(String.Empty))
                        {
                            throw new ArgumentException("'msiFilenameAndPath' input parameter cannot be empty");
                        }
                        string commandLineOptions = "";
                        try
                        {
                            commandLineOptions = agentParams.GetParamValue("commandLineOptions").ToString();
                        }
                        catch (KeyNotFoundException)
                        {
                            // Leave commandlineOptions to empty string; this parameter is optional
                        }

                        returnValue = router.InstallSync(msiFilenameAndPath, commandLineOptions);
                    });
                    break;
                case "INSTALLASYNC":
                    // Same checks as INSTALL, but calls InstallAsync, so the return code comes
                    // from starting the install rather than from its completion.
                    chan.Using<IProductInstallationService>(router =>
                    {
                        string msiFilenameAndPath = agentParams.GetParamValue("msiFilenameAndPath").ToString();
                        if (msiFilenameAndPath.Trim().Equals(String.Empty))
                        {
                            throw new ArgumentException("'msiFilenameAndPath' input parameter cannot be empty");
                        }
                        string commandLineOptions = "";
                        try
                        {
                            commandLineOptions = agentParams.GetParamValue("commandLineOptions").ToString();
                        }
                        catch (KeyNotFoundException)
                        {
                            // Leave commandlineOptions to empty string; this parameter is optional
                        }

                        returnValue = router.InstallAsync(msiFilenameAndPath, commandLineOptions);
                    });
                    break;
                case "UNINSTALLBYNAME":
                    chan.Using<IProductInstallationService>(router =>
                    {
                        string msiProductName = agentParams.GetParamValue("msiProductName").ToString();
                        if (msiProductName.Trim().Equals(String.Empty))
                        {
                            throw new ArgumentException("'msiProductName' input parameter cannot be empty");
                        }

                        returnValue = router.UninstallByNameSync(msiProductName);
                    });
                    break;
                case "UNINSTALLPRODUCTCODE":
                    chan.Using<IProductInstallationService>(router =>
                    {
                        string msiProductCode = agentParams.GetParamValue("msiProductCode").ToString();

                        if (msiProductCode.Trim().Equals(String.Empty))
                        {
                            throw new ArgumentException("'msiProductCode' input parameter cannot be empty");
                        }
                        // Only the length and the opening brace are checked. For example,
                        // "{12345678-1234-1234-1234-123456789012}" is 38 characters long and
                        // passes, and so does any other 38-character string that starts with '{'.
                        if ((msiProductCode.Length != 38) || (msiProductCode[0] != '{'))
                        {
                            throw new ArgumentException("'msiProductCode' input parameter is not a GUID of the form '{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}'");
                        }

                        string commandLineOptions = "";

                        returnValue = router.UninstallSync(msiProductCode, commandLineOptions);
                    });
                    break;
                case "UNINSTALLAGENT":
                case "REMOVEFILE":
                case "SENDFILE":
                case "SENDFILEAPPENDCHUNK":
                case "SENDFILEBEGIN":
                case "SENDFILEFINISH":
                // The listed names share the default branch. Each throws NotImplementedException
                // before any remote call is made.
                default:
                    throw new NotImplementedException(methodName + " is not supported in this ProductUpdater redirector. ");
            }


            bool bMethodSucceededInNetworkExecution;
            switch (methodName.Trim().ToUpperInvariant())
            {
                case "CREATEPROCESS":
                    outputParams = new object[3];
                    outputParams[0] = "createProcessResult";
                    outputParams[1] = typeof(int).ToString();
                    outputParams[2] = returnValue;
                    // For CREATEPROCESS, only a return value of 0 counts as success.
                    bMethodSucceededInNetworkExecution = (returnValue == 0);
                    break;
                case "INSTALL":
                case "INSTALLASYNC":
                case "UNINSTALLBYNAME":
                case "UNINSTALLPRODUCTCODE":
                    // All of these methods return the same out param 
                    outputParams = new object[3];
                    outputParams[0] = "msiResult";
                    outputParams[1] = typeof(int).ToString();
                    outputParams[2] = returnValue;
                    // The MSI methods count as succeeded unless the agent returns one of these two
                    // specific codes, so any other value, including non-zero ones, is passed back
                    // as the msiResult output.
                    bMethodSucceededInNetworkExecution = ((returnValue != -7400330) && (returnValue != -7400110));
                    break;
                case "UNINSTALLAGENT":
                case "REMOVEFILE":
                case "SENDFILE":
                case "SENDFILEAPPENDCHUNK":
                case "SENDFILEBEGIN":
                case "SENDFILEFINISH":
                default:
                    // No out params supposed for unsupported methods
                    outputParams = null;
                    bMethodSucceededInNetworkExecution = false;
                    string strErr = string.Format("ProductUpdater WMI method redirection invocation ({0}.{1}) internal error: attempted to return output params for unsupported method .", specificServiceName, methodName);
                    throw new ConsoleCommunicationException(strErr);
            }

            // The output triplet is already set when this throws, but the exception means callers
            // only see it through the message text, which includes the returned value.
            if (bMethodSucceededInNetworkExecution == false)
            { 
                string strErr = string.Format("ProductUpdater WMI method redirection invocation ({0}.{1}) internal error: method call attempt returned internal error of {2}", specificServiceName, methodName, returnValue);
                throw new ConsoleCommunicationException(strErr);
            }

            WcfAgentCommunicationResult result = new WcfAgentCommunicationResult(HRSuccess);
            return result;
        }
    }
}
