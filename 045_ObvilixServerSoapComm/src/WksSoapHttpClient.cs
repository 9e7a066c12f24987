using System;
using System.Text;
using Obvilix.Console.Common;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;
using System.IO;
using Obvilix.Server.Common;
using Obvilix.Common.Server.Security;
using Obvilix.Core;

namespace Obvilix.Server.SoapComm
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class WksSoapHttpClient : SoapHttpClient<ISoapMethods>
    {
        // New constructor, required for the SoapHttpClient
        public WksSoapHttpClient(WorkstationId workstation, String address, ConnectionInfo connectionInfo, String soapObject) : base(address, connectionInfo.WksPortNo, soapObject, m_tracer)
        {
            // CreateChannelFactory puts Id and ConnectionDetails into the message header, so both
            // must be set before a factory is built. The base call reads connectionInfo.WksPortNo,
            // so a null connectionInfo throws before this body runs.
            Id = workstation;
            ConnectionDetails = connectionInfo;
        }

        // Override the SoapHttpClient base CreateChannelFactory method to prevent OutOfMemory errors
        protected override ChannelFactory<ISoapMethods> CreateChannelFactory()
        {
            #region Modifying Binding values

            // DO NOT set MaxConnections in this method, otherwise the client channel factory will create
            // a new "listener" for EACH channel it creates. This effectively reduces the number of workstations
            // the console can interact with. Because each new client channel will spawn a new HTTP listener,
            // and that will pile up leading to more cpu/memory usage and slower response time for each subsequent
            // soap request.

            // Set the binding settings to those present in the configuration file
            Binding.ReaderQuotas.MaxStringContentLength = ServerConfig.Instance.SoapComm.MaxStringContentLength;
            // The oversize checks and error texts further down read MaxReceivedMessageSize from
            // the same configuration, so the limit they report is the one set here.
            Binding.MaxReceivedMessageSize = ServerConfig.Instance.SoapComm.MaxReceivedMessageSize;
            Binding.MaxBufferSize = ServerConfig.Instance.SoapComm.MaxBufferSize;

            // set appropriate values for connection management and surviving revert to station changes
            Binding.SendTimeout = ServerConfig.Instance.SoapComm.SendTimeout;
            // A timeout on this binding raises TimeoutException, which every call path below sends
            // through HandleTimeoutException.
            Binding.ReceiveTimeout = ServerConfig.Instance.SoapComm.ReceiveTimeout;

            #endregion

            // The binding is configured above, before the factory is created from it.
            ChannelFactory<ISoapMethods> factory = new ChannelFactory<ISoapMethods>(Binding, UriSoapServiceReceiver);
            ObvilixMessageHeader header = new ObvilixMessageHeader(this.Id, this.ConnectionDetails);
            ConstantsHeaderInspectorBehaviour legacyHeader = new ConstantsHeaderInspectorBehaviour(header);

            // Endpoint behaviours take effect when the factory opens, so the header behaviour is
            // added here, before the factory is returned.
            factory.Endpoint.Behaviors.Add(legacyHeader);

            return factory;
        }

        /// <summary>
        /// Attempt to execute an 'unencrypted' periodic background task (for example: get SoapTransactionLog, retrieve TempDir, etc) on remote agent.
        /// </summary>
        /// <param name="sFctName">Generic Function's name to run.</param>
        /// <param name="objInParams">Input parameters to send along with the request; this method doesn't accept any output parameters.</param>
        /// <returns>Will return the output parameter list of the function invoked, or null if no output parameters are returned.</returns>
        public Object[] WksExecUnencryptedMethod(String sFctName, Object[] objInParams, ref String sReturnValue)
        {
            // Reset first, so the caller's variable is null whenever no return value comes back,
            // even when an exception escapes.
            sReturnValue = null;

            UnencryptedSoapMethod msg = new UnencryptedSoapMethod();
            msg.FunctionName = sFctName;
            msg.Parameters = objInParams;

            UnencryptedSoapMethodResponse returnMethodResp = null;

            // execute the remote function and get response
            returnMethodResp = ExecuteUnencryptedSoapFunction(msg);

            // check whether we got a valid response
            if (returnMethodResp != null)
            {
                // ReturnValue must be a string here, or the cast throws InvalidCastException. A
                // null response returns null and leaves sReturnValue null.
                if (returnMethodResp.ReturnValue != null)
                    sReturnValue = (String)returnMethodResp.ReturnValue;
                return (Object[])returnMethodResp.OutParams;
            }

            return null;
        }

        /// <summary>
        /// Fault code names for classifying remote faults. Within this class only the
        /// SecureComm.FailRetrievePublicKey value is matched.
        /// </summary>
        protected static String g_FaultClientPrefix = "Client";
        protected static String g_FaultServerPrefix = "Server";
        protected static String g_Fault_mustUnderstand = "mustUnderstand";
        protected static String g_Fault_EmbeddedSoapMethod = "EmbeddedSoapMethod";
        protected static String g_Fault_NoBody = "NoBody";
        protected static String g_Fault_NoMethod = "NoMethod";
        protected static String g_Fault_MethodName = "MethodName";
        protected static String g_Fault_InvalidArgumentCount = "InvalidArgumentCount";
        protected static String g_Fault_MustUnderstandError = "MustUnderstandError";
        protected static String g_Fault_ClientError = "Client";
        protected static String g_Fault_ServerError = "Server";
        protected static String g_Fault_VersionMismatch = "VersionMismatch";
        protected static String g_Fault_SecureComm_InvalidSession = "SecureComm.InvalidSession";
        protected static String g_Fault_SecureComm_Error = "SecureComm.Error";
        protected static String g_Fault_SecureComm_FailRetrievePublicKey = "SecureComm.FailRetrievePublicKey";

        /// <summary>
        /// Static, so all instances share one serializer, which is built on first use.
        /// </summary>
        protected static SoapSerializer m_SoapRequestSerializer = null;
        protected SoapSerializer SoapRequestSerializer
        {
            get
            {
                if (m_SoapRequestSerializer == null)
                {
                    m_SoapRequestSerializer = new SoapSerializer(typeof(EmbeddedSoapMethod));
                }
                return m_SoapRequestSerializer;
            }
        }

        /// <summary>
        /// Static like the request serializer: one instance shared by all clients, built on first
        /// use.
        /// </summary>
        protected static SoapSerializer m_SoapResponseSerializer = null;
        protected SoapSerializer SoapResponseSerializer
        {
            get
            {
                if (m_SoapResponseSerializer == null)
                {
                    m_SoapResponseSerializer = new SoapSerializer(typeof(EmbeddedSoapMethodResponse));
                }
                return m_SoapResponseSerializer;
            }
        }

        /// <summary>
        /// Static because the base constructor call can pass only static members.
        /// </summary>
        private static Tracing m_tracer = new Tracing("CoreConsole", "SoapClient");


        private WorkstationId Id { get; set; }
        private ConnectionInfo ConnectionDetails { get; set; }

        /// <summary>
        /// Asks the agent for a session key, sending the current time as seconds since the Unix
        /// epoch. It returns only on success, because HandleTimeoutException never returns
        /// normally.
        /// </summary>
        public String NegotiateSessionKey(Int64 numSecsSinceUNIXEpoch)
        {
            String sessionKey = null;

            // Server (to Windows) Unencrypted Generic Service Worker Methods
            try
            {
                // FaultException derives from CommunicationException, so its catch must come first
                // to be reached.
                sessionKey = SoapMethods.NegotiateSessionKey(numSecsSinceUNIXEpoch);
            }
            catch (FaultException fex)
            {
                // Compares the end of the fault code name without regard to case, so a code such
                // as "Server.SecureComm.FailRetrievePublicKey" maps to ErrorRetrievingPublicKey.
                // Every other fault is rethrown unchanged.
                if (fex.Code.Name.ToLowerInvariant().EndsWith(g_Fault_SecureComm_FailRetrievePublicKey.ToLowerInvariant()))
                {
                    String errorMessage = String.Format("In WksSoapHttpClient.NegotiateSessionKey(): exception ServiceModel.FaultException caught while executing NegotiateSessionKey. ");
                    m_tracer.Error(errorMessage, fex);

                    throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorRetrievingPublicKey, errorMessage);
                }
                else
                {
                    throw;
                }
            }
            catch (TimeoutException te)
            {
                // TimeoutException is not subclassed from CommunicationException, so catch it here
                // (https://msdn.microsoft.com/library/system.servicemodel.timeoutexception(v=vs.100).aspx)
                HandleTimeoutException("WksSoapHttpClient.NegotiateSessionKey()", te);
            }
            catch (CommunicationException ce)
            {
                // If communication was aborted or faulted, move on
                // The remote machine may be offline, or at least not running the agent listener
                String errorMessage;

                if (ce.Message != null && !ce.Message.Trim().Equals(String.Empty))
                {
                    // An oversize reply is recognised only by this text. Any other non-empty
                    // message skips this block and reaches the plain rethrow after it.
                    if (ce.Message.Contains("The maximum message size quota for incoming messages"))
                    {
                        // Note: this can throw a FaultException. Since it's handled at this level, an OutOfMemoryException for the while receiving the data on client CANNOT (but may on server).
                        errorMessage = String.Format("In WksSoapHttpClient.NegotiateSessionKey(): response for NegotiateSessionKey request exceeds maximum buffer size of {0} bytes. ", ServerConfig.Instance.SoapComm.MaxReceivedMessageSize.ToString());

                        m_tracer.Trace(errorMessage, ce);
                        throw new ConsoleCommunicationException(errorMessage);
                    }
                }
                else
                {
                    errorMessage = "In WksSoapHttpClient.NegotiateSessionKey(): A communication exception was caught while executing NegotiateSessionKey. Re-throwing exception. ";
                    m_tracer.Trace(errorMessage, ce);
                    throw;
                }

                throw;
            }

            return sessionKey;
        }

        /// <summary>
        /// Attempt to execute a remote function on the Windows workstation.
        /// </summary>
        /// <param name="sFctName">Function's name to run.</param>
        /// <param name="objInParams">Input parameters to send along with the request; this method doesn't accept any output parameters.</param>
        /// <returns>Will return the output parameter list of the function invoked, or null if no output parameters are returned.</returns>
        public Object[] WksExecFunction(String sFctName, Object[] objInParams, ref String sReturnValue, SessionState sessionState, bool useEncryption)
        {
            // useEncryption selects the encrypted path, which requires a sessionState with a key.
            // The plain path uses sessionState only to decode the reply and accepts null.
            sReturnValue = null;

            EmbeddedSoapMethod msg = new EmbeddedSoapMethod();
            msg.FunctionName = sFctName;
            msg.Parameters = objInParams;

            EmbeddedSoapMethodResponse returnMethodResp;

            // execute the remote function and get response
            if (useEncryption)
            {
                returnMethodResp = ExecuteEncryptedSoapFunction(msg, sessionState);
            }
            else
            {
                returnMethodResp = ExecuteSoapFunction(msg);
            }

            // check whether we got a valid response
            if (returnMethodResp != null)
            {
                // Version 100 sessions return UTF-16 byte arrays; for example, bytes 0x48 0x00
                // 0x69 0x00 decode to "Hi". Any other version, or a null sessionState, takes the
                // value as a string.
                if (returnMethodResp.ReturnValue != null)
                {
                    // for v1 will be byte[] in UTF16; v3 will be string, encrypted and base64 encoded
                    if (sessionState != null && sessionState.VersionNumber == 100)
                    {
                        sReturnValue = Encoding.Unicode.GetString((Byte[])returnMethodResp.ReturnValue);
                    }
                    else
                    {
                        sReturnValue = (String)returnMethodResp.ReturnValue;
                    }
                }

                // OutParams must not be null once a response arrives. The values go into a new
                // array so that version 100 elements can be replaced by decoded strings, and each
                // of those must be a byte array or the cast throws.
                Object[] returnArray = new Object[returnMethodResp.OutParams.Length];

                for (int paramNumberIndex = 0; paramNumberIndex < returnArray.Length; paramNumberIndex++)
                {
                    // for v1 will be byte[] in UTF16; v3 will be string, encrypted and base64 encoded
                    if (sessionState != null && sessionState.VersionNumber == 100)
                    {
                        returnArray[paramNumberIndex] = Encoding.Unicode.GetString((Byte[])returnMethodResp.OutParams[paramNumberIndex]);
                    }
                    else
                    {
                        returnArray[paramNumberIndex] = returnMethodResp.OutParams[paramNumberIndex];
                    }
                }

                return returnArray;
            }

            return null; // return null because we didn't get a valid response
        }

        #region ExecuteEncryptedSoapFunction - base 64 URL-safe encode/decode
        /// <summary>
        /// Execute a Soap Function via an encrypted, base 64 URL-safe encoded method invocation.
        /// </summary>
        /// <param name="embeddedSoapMethodFunctionDescription">The method you wish to invoke (note: this gets serialized and encrypted and sent as a string).</param>
        /// <returns>Returns a decrypted EmbeddedSoapMethodResponse.</returns>
        /// <exception cref="ArgumentException">Throws ArgumentNullException, ArgumentExceptions if non-conforming requests are sent.
        /// </exception>
        protected override EmbeddedSoapMethodResponse ExecuteEncryptedSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription, SessionState sessionState)
        {
            // Steps run in this order: validate, serialize, encrypt, base64-encode for version
            // 100, check size, send, check for a plain fault reply, decrypt, deserialize, check
            // HResult.
            EmbeddedSoapMethodResponse wksMethodResp = null;
            EmbeddedSoapMethod msg = embeddedSoapMethodFunctionDescription;

            String functionName = String.Empty;
            String encryptedText = String.Empty;

            // Basic parameter validation
            if (msg == null)
            {
                throw new ArgumentNullException("The 'EmbeddedSoapMethod' parameter cannot be null.");
            }

            if (msg.FunctionName == null)
            {
                throw new ArgumentException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be null.");
            }

            if (string.Empty.Equals(msg.FunctionName.Trim()))
            {
                throw new ArgumentException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be empty.");
            }

            // A null parameter list is replaced on the caller's own message object, so it is
            // serialized as an empty array.
            if (msg.Parameters == null)
            {
                msg.Parameters = new Object[0];
            }


            if (sessionState == null)
            {
                throw new ArgumentNullException("The 'sessionState' cannot be null.");
            }

            if (sessionState.SessionKey == null)
            {
                throw new ArgumentException("The 'sessionKey' property in the 'sessionState' cannot be null.");
            }

            // A key of zero size is rejected here, before any encryption is attempted.
            if (sessionState.SessionKey.KeySizeInBytes == 0)
            {
                throw new ArgumentException("The 'sessionKey' property in the 'sessionState' cannot be empty.");
            }

            // encrypt it. Bust it open and handle any faults that may have occurred.
            // get the XML for this request
            String xml = this.GenerateXml(embeddedSoapMethodFunctionDescription);

            String encryptedRequest;
            bool requestEncrypted = true;
            // If encryption throws InvalidOperationException, nothing is sent and the exception
            // reaches the caller, so a request never goes out unencrypted on this path.
            try
            {
                encryptedRequest = SecureCommCS.EncryptMessage(xml, sessionState.SessionKey);
            }
            catch (InvalidOperationException)
            {
                m_tracer.Trace("WksSoapHttpClient.ExecuteEncryptedSoapFunction: The request could not be encrypted and will not be sent.");
                throw;
            }

            String base64UrlSafeEncrypteredRequest = String.Empty;
            // Only version 100 sessions add the URL-safe base64 layer over the encrypted text.
            // Other versions send the EncryptMessage output as it is.
            if (sessionState.VersionNumber == 100)
            {
                base64UrlSafeEncrypteredRequest = Base64Codec.EncodeString(encryptedRequest);
            }
            else
            {
                base64UrlSafeEncrypteredRequest = encryptedRequest;
            }

            // Get the actual max receive size from the configuration, so we don't send a message that the remote computer cannot handle.
            int maxRequestLength = ServerConfig.Instance.SoapComm.MaxReceivedMessageSize - 1000;

            // Check to see if the headers and stuff will exceed the allowed size
            if (base64UrlSafeEncrypteredRequest.Length >= maxRequestLength)
            {
                // The limit keeps 1000 below the configured maximum and compares string length.
                // With MaxReceivedMessageSize 65536 the limit is 64536, so a request of 64536
                // characters or more is refused before anything is sent.
                string errMsg = String.Format("WksSoapHttpClient.ExecuteEncryptedSoapFunction: Request message will exceed maximum raw size of {0} bytes.", maxRequestLength);

                m_tracer.Trace(errMsg);
                throw new ConsoleCommunicationException(errMsg);
            }


            String encryptedResponse = null;

            // Remote faults are CommunicationExceptions, so they land in the first catch and are
            // rethrown unchanged unless the message names the size quota. The last catch only logs
            // and rethrows.
            try
            {
                encryptedResponse = this.SoapMethods.Base64EncodedInvoke(base64UrlSafeEncrypteredRequest);
            }
            catch (CommunicationException communicationEx)
            {
                if (communicationEx.Message != null && !communicationEx.Message.Trim().Equals(String.Empty))
                {
                    if (communicationEx.Message.Contains("The maximum message size quota for incoming messages"))
                    {
                        // Note: this can throw a FaultException. Since it's handled at this level, an OutOfMemoryException for the while receiving the data on client CANNOT (but may on server).
                        string errMsg = String.Format("WksSoapHttpClient.ExecuteEncryptedSoapFunction: Response message exceeded maximum raw size of {0} bytes.", ServerConfig.Instance.SoapComm.MaxReceivedMessageSize.ToString());

                        m_tracer.Trace(errMsg);
                        throw new ConsoleCommunicationException(errMsg);
                    }
                    else
                    {
                        // "pass-through" the CommunicationException
                        throw;
                    }
                }
                else
                {
                    // "pass-through" the CommunicationException; not clear where this would happen, but this if-else-block is here to denote this fact
                    String genericErrorMsg = "WksSoapHttpClient.ExecuteEncryptedSoapFunction(): A communication exception has been caught and will be rethrown, as nothing can be done at this level.";

                    m_tracer.Trace(genericErrorMsg, communicationEx);
                    throw;
                }
            }
            catch (TimeoutException te)
            {
                // HandleTimeoutException always throws, so a timeout never reaches the response
                // handling below.
                HandleTimeoutException("WksSoapHttpClient.ExecuteEncryptedSoapFunction()", te);
            }
            catch (Exception ex)
            {
                String errMsg = "WksSoapHttpClient.ExecuteEncryptedSoapFunction: Exception caught when executing Base64EncodedInvoke.";
                m_tracer.Trace(errMsg, ex);
                throw;
            }

            if (encryptedResponse != null)
            {
                String responseXml = null;

                //     check if response that would decrypt as "Server.FaultXXX"
                //          Handle accordingly
                FaultException<ExceptionDetail> ex;
                // The fault check runs on the raw reply, before any decryption, and only text
                // beginning with "<?xml" is examined.
                bool hasFaultMsg = CheckIfEmbeddedSOAPMessageIsAFaultMessage(encryptedResponse, out ex);
                if (hasFaultMsg)
                {
                    throw ex;
                }

                // Decrypt it
                if (!requestEncrypted)
                {
                    // A request sent in the clear has its reply read as plain XML.
                    responseXml = encryptedResponse;
                    m_tracer.Warning("The Session Key is null or is empty; data returned to be decrypted is assumed to be not encrypted.");
                }
                else
                {
                    // Both decryption failures become ErrorDecryptingData, so callers see one reason
                    // whatever SecureCommCS threw.
                    try
                    {
                        string decryptedResponse = SecureCommCS.DecryptMessage(encryptedResponse, sessionState.SessionKey);
                        responseXml = decryptedResponse;
                    }
                    catch (InvalidOperationException)
                    {
                        String errMsg = "Cannot decrypt the message. The request was sent encrypted, so the response must be encrypted as well.";
                        m_tracer.Trace(errMsg);
                        throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorDecryptingData, errMsg);
                    }
                    catch (SecureCommException)
                    {
                        // handle errors
                        String errMsg = "Cannot decrypt the message. Session key and/or encrypted text may not be compatible.";
                        m_tracer.Trace(errMsg);
                        throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorDecryptingData, errMsg);
                    }
                }


                // deserialize the response data
                StringReader s = new StringReader(responseXml);
                XmlReader reader = XmlReader.Create(s);
                EmbeddedSoapMethodResponse deserializedResponse = SoapResponseSerializer.DeserializeEmbeddedSoapMethodResponse(reader);


                // A nonzero HResult turns a reply that decoded correctly into a
                // ConsoleCommunicationException that carries the code.
                CheckMethodResponseHResult(deserializedResponse);

                wksMethodResp = deserializedResponse;
            }
            else
            {
                // A null reply is only logged, and WksExecFunction then returns null to its
                // caller.
                m_tracer.Warning("In WksSoapHttpClient.ExecuteEncryptedSoapMethod() [" + msg.FunctionName + "]: Returned result for \"Base64EncodedInvoke\" is null");
            }

            return wksMethodResp;
        }
        #endregion ExecuteEncryptedSoapFunction - base 64 URL-safe encode/decode

        #region ExecuteUnencryptedSoapFunction
        /// <summary>
        /// This method accepts any serializable method and deserializes it on the remote agent.
        /// 
        /// Use it for unencrypted calls. This is how periodic background tasks are called, (Note: console-side Transaction Log uses ExecuteFunction()).
        /// </summary>
        /// <param name="unencryptedSoapMethodFunctionDescription"></param>
        /// <returns></returns>
        protected override UnencryptedSoapMethodResponse ExecuteUnencryptedSoapFunction(UnencryptedSoapMethod unencryptedSoapMethodFunctionDescription)
        {
            // Same checks as the encrypted path, except that a null or blank function name throws
            // ArgumentNullException here.
            UnencryptedSoapMethodResponse wksMethodResp = null;
            UnencryptedSoapMethod msg = unencryptedSoapMethodFunctionDescription;
            String functionName = String.Empty;

            // Basic parameter validation
            if (msg == null)
            {
                throw new ArgumentNullException("The 'UnencryptedSoapMethod' parameter cannot be null.");
            }

            if (msg.FunctionName == null)
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'UnencryptedSoapMethod' cannot be null.");
            }

            if (string.Empty.Equals(msg.FunctionName.Trim()))
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'UnencryptedSoapMethod' cannot be empty.");
            }

            if (msg.Parameters == null)
            {
                msg.Parameters = new Object[0];
            }

            // get the XML for this request
            String xml = GenerateXml(unencryptedSoapMethodFunctionDescription);

            String responseXml = null;

            try
            {
                m_tracer.Trace("Executing UnencryptedMethodInvoke for the function: " + msg.FunctionName);
                responseXml = this.SoapMethods.UnencryptedMethodInvoke(xml);
            }
            catch (FaultException)
            {
                // Watch for FaultExceptions to trickle up -- will suppress them if we wrap them in other exception handling blocks below.
                throw;
            }
            catch (TimeoutException te)
            {
                // TimeoutException is not subclassed from CommunicationException, so catch it here
                // (https://msdn.microsoft.com/library/system.servicemodel.timeoutexception(v=vs.100).aspx)
                HandleTimeoutException("WksSoapHttpClient.ExecuteUnencryptedSoapFunction()", te);
            }
            catch (CommunicationException ce)
            {
                // The remote machine/console may be offline, or at least not running the agent listener
                String errorMessage;

                if (ce.Message != null && !ce.Message.Trim().Equals(String.Empty))
                {
                    if (ce.Message.Contains("The maximum message size quota for incoming messages"))
                    {
                        // Note: this can throw a FaultException. Since it's handled at this level, an OutOfMemoryException for the while receiving the data on client CANNOT (but may on server).
                        errorMessage = String.Format("In WksSoapHttpClient.WksExecUnencryptedMethod(): response for UnencryptedMethodInvoke request exceeds maximum buffer size of {0} bytes. ", ServerConfig.Instance.SoapComm.MaxReceivedMessageSize.ToString());

                        m_tracer.Trace(errorMessage, ce);
                        throw new ConsoleCommunicationException(errorMessage);
                    }
                }
                else
                {
                    errorMessage = "In WksSoapHttpClient.WksExecUnencryptedMethod(): A communication exception was caught while executing UnencryptedMethodInvoke. Re-throwing exception. ";
                    m_tracer.Trace(errorMessage, ce);
                    throw;
                }

                // Reached for a non-empty message that is not the size quota. The exception is
                // rethrown unchanged.
                throw;
            }

            // The reply is plain XML and is deserialized directly, with no decryption step.
            if (responseXml != null)
            {
                StringReader s = new StringReader(responseXml);
                XmlReader reader = XmlReader.Create(s);
                UnencryptedSoapMethodResponse deserializedResponse = SoapResponseSerializer.DeserializeUnencryptedSoapMethodResponse(reader);

                wksMethodResp = deserializedResponse;
            }
            else
            {
                m_tracer.Warning("In WksSoapHttpClient.ExecuteUnencryptedSoapFunction() [" + msg.FunctionName + "]: Returned result for \"UnencryptedMethodInvoke\" is null");
            }

            return wksMethodResp;
        }
        #endregion ExecuteUnencryptedSoapFunction

        #region ExecuteSoapFunction (deprecated)
        /// <summary>
        /// This method will be deprecated soon as of version 4.0; all requests will go through ExecuteEncryptedSoapFunction.
        /// </summary>
        /// <param name="embeddedSoapMethodFunctionDescription"></param>
        /// <returns></returns>
        protected override EmbeddedSoapMethodResponse ExecuteSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription)
        {
            // Sends the serialized XML through Base64EncodedInvoke with no encryption or encoding.
            // Only TimeoutException is handled, so faults and communication errors reach the
            // caller unchanged.
            EmbeddedSoapMethodResponse wksMethodResp = null;
            EmbeddedSoapMethod msg = embeddedSoapMethodFunctionDescription;

            String functionName = String.Empty;
            String encodedStr = String.Empty;

            // Basic parameter validation
            if (msg == null)
            {
                throw new ArgumentNullException("The 'EmbeddedSoapMethod' parameter cannot be null.");
            }

            if (msg.FunctionName == null)
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be null.");
            }

            if (string.Empty.Equals(msg.FunctionName.Trim()))
            {
                throw new ArgumentNullException("The 'FunctionName' property in the 'EmbeddedSoapMethod' cannot be empty.");
            }

            if (msg.Parameters == null)
            {
                msg.Parameters = new Object[0];
            }

            // get the XML for this request
            String xml = this.GenerateXml(embeddedSoapMethodFunctionDescription);

            encodedStr = xml;

            String encodedEmbeddedSoapMethodResp = null;

            try
            {
                m_tracer.Trace("Executing Base64EncodedInvoke for the function: " + msg.FunctionName);
                encodedEmbeddedSoapMethodResp = this.SoapMethods.Base64EncodedInvoke(encodedStr);
            }
            catch (TimeoutException te)
            {
                // TimeoutException is not subclassed from CommunicationException, so catch it here
                // (https://msdn.microsoft.com/library/system.servicemodel.timeoutexception(v=vs.100).aspx)
                HandleTimeoutException("WksSoapHttpClient.ExecuteSoapFunction()", te);
            }

            if (encodedEmbeddedSoapMethodResp != null)
            {
                String soapResponse = encodedEmbeddedSoapMethodResp;

                // deserialize the response data
                StringReader s = new StringReader(soapResponse);
                XmlReader reader = XmlReader.Create(s);
                EmbeddedSoapMethodResponse deserializedResponse = SoapResponseSerializer.DeserializeEmbeddedSoapMethodResponse(reader);

                wksMethodResp = deserializedResponse;
            }
            else
            {
                m_tracer.Warning("In WksSoapHttpClient.ExecuteSoapFunction() [" + msg.FunctionName + "]: Returned result for \"Base64EncodedInvoke\" is null");
            }

            return wksMethodResp;
        }
        #endregion ExecuteSoapFunction

        #region CheckIfEmbeddedSOAPMessageIsAFaultMessage
        /// <summary>
        /// Deserializes a possible embedded response to know if it generated (on the remote end) a server fault / client fault.
        /// </summary>
        /// <param name="messageToCheck">The message to be checked, possibly the return value of an EncryptedMethodInvoke method.</param>
        /// <param name="faultException">Returns the faultException deserialized from the xml.</param>
        /// <returns></returns>
        private bool CheckIfEmbeddedSOAPMessageIsAFaultMessage(string messageToCheck, out FaultException<ExceptionDetail> faultException)
        {
            // messageToCheck must not be null. Text that does not start with "<?xml" (any case,
            // after trimming) returns false without parsing.
            faultException = null;

            // Verify that returned response starts with "<?xml"
            if (messageToCheck.Trim().ToLowerInvariant().StartsWith("<?xml"))
            {
                // deserialize the response data
                StringReader s = new StringReader(messageToCheck);
                XmlReader reader = XmlReader.Create(s);

                // The deserializer reports a fault reply by throwing
                // FaultException<ExceptionDetail>. Any other exception from parsing escapes to the
                // caller.
                SoapSerializer faultSerializer = new SoapSerializer(typeof(EmbeddedSoapMethodResponse));

                // Deserializing a Fault message will throw an exception; catch them here
                // It may not actually be a fault message/exception, but at least it appears to start with "<?xml", so try to deserialize anyways
                try
                {
                    // A successful result is discarded, and the caller parses the reply again.
                    EmbeddedSoapMethodResponse result = faultSerializer.DeserializeEmbeddedSoapMethodResponse(reader);
                }
                catch (FaultException<ExceptionDetail> fe)
                {
                    // Yes, it's a fault message
                    faultException = fe;
                    return true;
                }

                // It could still have started with "<?xml" .. so there's no FaultException. Just assume it's not a fault message and move on ..
                return false;
            }

            return false;
        }
        #endregion

        #region GenerateXml - helper method to serialize a "method" into XML.
        /// <summary>
        /// Serializes an EmbeddedSoapMethod into XML document presented as a System.String.
        /// </summary>
        /// <param name="method">The EmbeddedSoapMethod method instance to be serialized.</param>
        /// <returns>The XML document instance of the EmbeddedSoapMethod, presented as a String.</returns>
        private string GenerateXml(EmbeddedSoapMethod method)
        {
            // StringWriter reports UTF-16 by default, and XmlWriter writes the writer's encoding
            // into the declaration. A UTF-8 writer therefore makes the declaration say UTF-8,
            // since settings.Encoding is not used with a TextWriter.
            using (StringWriter writer = new StringWriterWithEncoding(Encoding.UTF8))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = "   ";

                using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                {
                    SoapRequestSerializer.SerializeEmbeddedSoapMethod(xmlWriter, method);
                    // XmlWriter buffers its output, so it is flushed before the writer's text is
                    // read.
                    xmlWriter.Flush();
                    return writer.ToString();
                }
            }
        }


        /// <summary>
        /// Serializes an UnencryptedSoapMethod into XML document presented as a System.String.
        /// </summary>
        /// <param name="method">The UnencryptedSoapMethod method instance to be serialized.</param>
        /// <returns>The XML document instance of the UnencryptedSoapMethod, presented as a String.</returns>
        private string GenerateXml(UnencryptedSoapMethod method)
        {
            using (StringWriter writer = new StringWriterWithEncoding(Encoding.UTF8))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                // Written without indentation, unlike the embedded form, so the unencrypted
                // request carries no layout whitespace.
                settings.Indent = false;

                using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
                {
                    SoapRequestSerializer.SerializeUnencryptedSoapMethod(xmlWriter, method);
                    xmlWriter.Flush();
                    return writer.ToString();
                }
            }
        }
        #endregion

        #region CheckMethodResponseHResult
        /// <summary>
        /// Check the HRESULT in the method response for failures in the agent WMI Calls.
        /// </summary>
        /// <param name="methodResponse">The method response to parse the HRESULT from.</param>
        private void CheckMethodResponseHResult(EmbeddedSoapMethodResponse methodResponse)
        {
            // Zero means success. Any other value throws and carries the HResult as the failure
            // code.
            if (methodResponse.HResult == 0)
            {
                // Success!  No need to do anything else.
                return;
            }

            // Apparently it's a fail.
            throw new ConsoleCommunicationException("Wbem exception handled on the workstation, check the FailureCode for more information. HResult = " + methodResponse.HResult, methodResponse.HResult);
        }
        #endregion


        /// <summary>
        /// Handle Client.TimeoutException?
        /// </summary>
        /// <param name="classandMethodName">The classname and method name calling this e.g., "WksSoapHttpClient.ExecuteEncryptedSoapFunction()".</param>
        /// <param name="ex">The TimeoutException that was caught.</param>
        private void HandleTimeoutException(String classandMethodName, TimeoutException ex)
        {
            // This never returns normally. Every path throws, and callers rely on that to skip
            // their response handling.
            m_tracer.Trace(classandMethodName + ": TimeoutException caught while executing remote call.");

            // Only rethrow the exception if the channel is CLOSED (i.e., should NEVER enter this if-block)
            if (ChannelOpened == false)
            {
                m_tracer.Trace(classandMethodName + ": Channel is closed, but timeoutException occurred. " +
                               "Should not be in this state, since the connection is closed. However, we'll rethrow the TimeoutException anyways.");
                throw ex;
            }

            // Since the channel is open, rethrow the exception ONLY if configured in Server.config.
            // This is to avoid the large number of TimeoutExceptions seen by the console,
            // and presumably due to busy agent threads timing out.
            // (may be caused by long-running methods on the agent, such as Output capture/input block that do Sleep/Delay operations)

            m_tracer.Trace(classandMethodName + ": Channel is opened, but timeoutException occurred. " +
                           "This might be because the agent is not responding to the request within the timeout (SendTimeout) period, " +
                           "or the Endpoint is likely not found but the system didn't throw EndpointNotFoundException for some reason (potentially due to a bad network configuration state). ");

            // With this setting on, every timeout on an open channel surfaces as
            // EndpointNotFoundException, so callers treat a busy agent the same as an offline one.
            if (ServerConfig.Instance.SoapComm.TreatTimeoutAsEndpointNotFound == true)
            {
                m_tracer.Trace(classandMethodName + ": ServerConfig: TreatTimeoutExceptionAsEndpointNotFoundException is true. ");
                m_tracer.Trace(classandMethodName + ": Manually throwing EndPointNotFoundException to give the benefit of a doubt that the workstation is offline (instead of a busy or hung agent)");
                throw new EndpointNotFoundException("Channel is open but timed out while executing method. " +
                                                    "Possible reasons include target agent is still busy or hung, or target machine is offline" +
                                                    "but system didn't throw the expected EndPointNotFoundTimeoutException.");
            }
            else
            {
                m_tracer.Trace(classandMethodName + ": ServerConfig: TreatTimeoutExceptionAsEndpointNotFoundException is false. ");
                // Rethrow the original exception if channel is opened.
                throw ex;
            }
        }

    }
}
