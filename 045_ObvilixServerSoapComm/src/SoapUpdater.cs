/*
 * Drives an updater object on a remote workstation over SOAP: it sends a file in three phases
 * (begin, append chunks, finish), runs an msi install, removes files and uninstalls products by
 * name or product code. Every operation builds an array of alternating parameter names and values
 * and passes it through InvokeWMIMethod. InvokeWMIMethod puts the namespace, class name and method
 * name in front and forwards the call to the shared WksSoapHttpClient. Each result is unboxed as
 * an Int32 where zero means success. A nonzero result becomes an exception everywhere except
 * DeleteFile, which reports it as a false return.
 */
using System;

namespace Obvilix.Server.SoapComm 
{
    class SoapUpdater
    {
        /// <summary>
        /// Writes diagnostics for the file transfer, install and uninstall paths under the category
        /// strings given in the constructor.
        /// </summary>
        private Obvilix.Console.Common.Tracing m_tracer = null;
        /// <summary>
        /// Every remote call in this class goes through this client, via InvokeWMIMethod.
        /// </summary>
        private WksSoapHttpClient m_wksSoapHttpClient = null;

        /// <summary>
        /// Public and read on every InvokeWMIMethod call, so changing it redirects all later calls
        /// to another remote class.
        /// </summary>
        public string m_sClassName = "ProductUpdater_2";
		/// <summary>
		/// The doubled backslash is a C# escape, so the value sent is root\Obvilix.
		/// </summary>
		public string m_sNamespace = "root\\Obvilix";
		

        public SoapUpdater(WksSoapHttpClient wksSoapHttpClient)
        {
            m_tracer = new Obvilix.Console.Common.Tracing("CoreConsole", "SoapUpdater");
            m_wksSoapHttpClient = wksSoapHttpClient;
        }

        ~SoapUpdater()
        {
        }

        /// <summary>
        /// Send a file (or the install directory) to one workstation and return its temporary location at the workstation.
        /// </summary>
        public string SendFile(string filePathToSend, bool requireFilenameToMatch)
        {
            // Returns the workstation-side temporary name, which callers can later pass to Install
            // or DeleteFile.
            string remoteTempFile = SendFileInChunks(filePathToSend, requireFilenameToMatch);

            return remoteTempFile;
        }

        /// <summary>
        /// Send a file (or the install directory) to one workstation and return its temporary location at the workstation.
        /// </summary>
        private string SendFileInChunks(string filePathToSend, bool requireFilenameToMatch)
        {
            // BeginSendFile throws rather than return a failure, so nothing is streamed unless the
            // workstation has created the temporary file.
            string remoteTempFile = BeginSendFile(filePathToSend, requireFilenameToMatch);
            if (remoteTempFile != null)
            {
                try
                {
                    using (Obvilix.Console.Common.FileChunker fileChunker = new Obvilix.Console.Common.FileChunker(filePathToSend ))
                    {
                        // If BytesLeftToRead is zero from the start, no chunk is sent, but the
                        // remote file is still begun and finished.
                        while (fileChunker.BytesLeftToRead > 0)
                        {
                            // Read next chunk.
                            //
                            byte [] a_bChunk = fileChunker.GetNextFileChunk();

                            // Convert to Base64.
                            //
                            string strBlobArray = System.Convert.ToBase64String(a_bChunk);

                            // Send next chunk to the workstation.
                            //
                            object[] inParams = new object[] { "createdFileName", remoteTempFile, "blobArrayAsBase64String",
                                strBlobArray};
                            // Chunks are appended in read order to the file named by
                            // remoteTempFile. Base64 is used because every parameter travels as
                            // text in the SOAP call.
                            object oReturn = InvokeWMIMethod("SendFileAppendChunk", inParams);
                            // Unboxing needs a boxed Int32; a null result throws
                            // NullReferenceException and any other type throws
                            // InvalidCastException, and both lead to the cleanup below.
                            Int32 iResult = (Int32)oReturn;
                            if (iResult != 0)
                            {
                                throw new System.Exception("Error in SendFileAppendChunk, hr = " + iResult);
                            }
                        }
                    }
                    // Close the file at the workstation.
                    //
                    EndSendFile(remoteTempFile);
                }
                catch (System.Exception e)
                {
                    // On any error recover by deleting the newly created file at the workstation.
                    //
                    try
                    {
                        // Removes the partly written temporary file so a failed transfer leaves
                        // nothing on the workstation. DeleteFile traces its own failures and
                        // returns false instead of throwing.
                        DeleteFile(remoteTempFile);
                    }
                    catch (System.Exception er2)
                    {
                        m_tracer.Trace(string.Format("Updater.DeleteFile got exception, {0}", er2.Message));
                    }
                    // Rethrows the transfer error, not the cleanup error, so the caller learns why
                    // the send failed.
                    throw e;
                }
            }
            return remoteTempFile;
        }

		private string BeginSendFile( string filePathToSend, bool requireFilenameToMatch )
		{
            // Stays null until a successful SendFileBegin supplies the created name.
            string remoteTempFilename = null;

            //  The file must have the identical filename
            // in order to be accepted.  Saves workstation from processing invalid
            // files or executing arbitrary programs right after the install is complete.
            string requiredFilename = null;
            if ( requireFilenameToMatch )
            {
                // Keeps only the name part, so "C:\pkg\setup.msi" is sent as "setup.msi". With the
                // flag false, a null value is sent and the workstation receives no required name.
                requiredFilename = System.IO.Path.GetFileName(filePathToSend);
            }

            // The last pair names the created file and starts out null.
            object[] inParams = new object[] { "optRequestedFilename", requiredFilename, "createdFileName", remoteTempFilename};
            object oReturn = InvokeWMIMethod("SendFileBegin", inParams);

            Int32 iResult = (Int32) oReturn;

            if (iResult == 0)
            {
                // the last parameter is an out parameter:
                remoteTempFilename = (string) inParams[inParams.Length-1];

                // A zero result without a name in the last slot is still treated as failure,
                // because every later chunk and finish call needs that name.
                if (remoteTempFilename == null)
                {
                    Exception e = new System.Exception("Call to workstation 'SendFileBegin' method claimed it succeeded but it did not return expected temp file name.");
                    throw e;

                }

                m_tracer.Trace(string.Format("Updater successfully called {0} on the workstations, got filename {1}",
                    "SendFileBegin", remoteTempFilename));
            }
            else
            {
                // The nonzero result is carried as the exception's ErrorCode, so callers can
                // inspect the HRESULT.
                throw new System.Runtime.InteropServices.COMException(
                    string.Format("{0} returned failure HRESULT.", "SendFileBegin"), iResult);
            }

            return remoteTempFilename;
		}


        /// <summary>
        /// Must run after the last chunk has been appended. A nonzero result is raised, and
        /// SendFileInChunks then deletes the temporary file.
        /// </summary>
        private void EndSendFile( string remoteTempFilename )
        {
            object[] inParams = new object[] { "createdFileName", remoteTempFilename};
            object oReturn = InvokeWMIMethod("SendFileFinish", inParams);
            Int32 iResult = (Int32)oReturn;
            if (iResult != 0)
            {
                throw new System.Runtime.InteropServices.COMException(
                    string.Format("{0} returned failure HRESULT.", "SendFileFinish"), iResult);
            }
        }

        /// <summary>
        /// Execute an msi installation at one end point which must have been previously sent a file here.
        /// </summary>
        public int Install( string msiFilenameOnRemoteMachine, string commandLineOptions )
        {
            // The msi name should be a temporary name returned by SendFile, because Install runs a
            // file already on the workstation.
            object[] inParams = new object[] { "msiFilename", msiFilenameOnRemoteMachine, 
                                                "commandLineOptions", commandLineOptions};

            object oReturn = InvokeWMIMethod("Install", inParams);

            Int32 iResult = (Int32) oReturn;
            int iReturnCodeForMsiResult = 0;

            if (iResult == 0)
            {
                iReturnCodeForMsiResult = (Int32) (inParams[2] ?? (object)-1);
                m_tracer.Trace(string.Format("Updater successfully called 'Install' on the workstations, got msi result = {0}", iReturnCodeForMsiResult));
            }
            else
            {
                // A transport-level failure is raised as an exception. Only a zero HRESULT leads
                // to an msi result being returned.
                throw new System.Runtime.InteropServices.COMException("'Install' on the workstation returned failure HRESULT.", iResult);
            }
            return iReturnCodeForMsiResult;
        }

        /// <summary>
        /// Try to delete a file through the workstation.
        /// It is okay if it has already been deleted, no error is propagated in that case.
        /// </summary>
        public bool DeleteFile(string remoteTempFileName)
        {
            // Starts true and is cleared on a nonzero result or on any exception, so a false
            // return covers both remote refusal and call failure.
            bool bSucceeded = true;
            try 
            {
                object[] inParams = new object[] { "fileName", remoteTempFileName};
                object oReturn = InvokeWMIMethod("RemoveFile", inParams);
                Int32 iResult = (Int32)oReturn;
                bSucceeded = (iResult == 0);
                if (!bSucceeded)
                {
                    m_tracer.Trace(string.Format("Error trying to RemoveFile({0}) during upgrade action. HRESULT = {1}",
                        remoteTempFileName, iResult.ToString()));
                }
            }
            catch(System.Exception e)
            {
               // Logs the message and stack trace and then swallows the exception, because this
               // method also runs in the error path of SendFileInChunks and must not hide the
               // original error.
               m_tracer.Trace(string.Format("Exception during RemoveFile({0}).\r\n{1}\r\n{2}",
                    remoteTempFileName, e.Message, e.StackTrace));
               bSucceeded = false;
            }
            return bSucceeded;
        }

        /// <summary>
        /// Uninstall a product at the workstation.
        /// </summary>
        public int UninstallByName(string productName)
        {
            // The product is named by text, not by its code. UninstallByProductCode covers the
            // Guid case.
            object[] inParams = new object[] { "msiProductName", productName };
            object oReturn = InvokeWMIMethod("UninstallByName", inParams);

            Int32 iResult = (Int32) oReturn;
            int iReturnCodeForMsiResult = 0;

            if (iResult == 0)
            {
                iReturnCodeForMsiResult = (Int32) (inParams[1] ?? (object)-1);
                m_tracer.Trace(string.Format("Updater successfully called UninstallByName on the workstations, got msi result = {0}", iReturnCodeForMsiResult));
            }
            else
            {
                throw new System.Runtime.InteropServices.COMException("UninstallByName on the workstation returned failure HRESULT.", iResult);
            }
            return iReturnCodeForMsiResult;
        }

        /// <summary>
        /// Uninstall a product at the workstation by specifying its product code (a  Guid).
        /// </summary>
        public int UninstallByProductCode(Guid productCode)
        {
            // The "B" format writes the Guid as 32 hex digits in hyphenated groups inside braces,
            // such as {00000000-0000-0000-0000-000000000000}.
            object[] inParams = new object[] { "msiProductCode", productCode.ToString("B") };
            object oReturn = InvokeWMIMethod("UninstallProductCode", inParams);

            Int32 iResult = (Int32)oReturn;
            int iReturnCodeForMsiResult = 0;

            if (iResult == 0)
            {
                iReturnCodeForMsiResult = (Int32)(inParams[1] ?? (object)-1);
                m_tracer.Trace(string.Format("Updater successfully called UninstallProductCode on the workstations, got msi result = {0}", iReturnCodeForMsiResult));
            }
            else
            {
                // The same HRESULT contract as the other calls: a nonzero result never comes back
                // as a return value.
                throw new System.Runtime.InteropServices.COMException("UninstallProductCode returned failure HRESULT.", iResult);
            }
            return iReturnCodeForMsiResult;
        }

        private object InvokeWMIMethod(string sMethodName, object[] inParams)
        {
            // The first three slots select the namespace, the class and the remote method. For
            // RemoveFile with two caller values, the final array is namespace, class,
            // "RemoveFile", "fileName", path, which makes five elements.
            object[] allInParams = new object[] { m_sNamespace, m_sClassName, sMethodName};
            int iSizeOfFirstPart = allInParams.Length;
            // Resize allocates a new array of 3 plus the caller's length and keeps the first three
            // slots, so the caller's values are appended after them without reordering.
            System.Array.Resize(ref allInParams, iSizeOfFirstPart + inParams.Length);
            System.Array.Copy(inParams, 0, allInParams, iSizeOfFirstPart, inParams.Length);

            string sSoapResult = "";
            // The raw SOAP text is written into sSoapResult but not used, and only the returned
            // object goes back to the callers.
            object oResult = m_wksSoapHttpClient.WksExecFunction("InvokeWMIMethod", allInParams, ref sSoapResult, null, false);
            return oResult;
        }      
    }
}
