using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreCommon;
using Obvilix.Server.Common;


namespace Obvilix.Server.Core {
    /// <summary>
    /// One instance serves every client and calls may run concurrently.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     UseSynchronizationContext = false)]
    class FileManagerServer : FileManager, IFileManagerContract {

        Tracing Tracer { get; set; }

        public FileManagerServer()
            : base(ServerConstants.FileManagerPersistentStore, ServerConstants.ProductDataPath) {
            Tracer = new Tracing("CoreServer", "FileManager");
        }

        #region Implementation

        /// <summary>
        /// Uploads a file to the FileManager
        /// </summary>
        /// <param name="fileContents">Stream containing file data</param>
        /// <returns>The Id with which the FileManager will refer to this file</returns>
        public FileId UploadFile(Stream fileContents) {
            // Every upload is stored as "tempFile" in the temp folder, so callers must keep the
            // returned FileId to refer to it.
            var ret = UploadFile("tempFile", EFileManagerLocation.TempFolder, fileContents);
            Tracer.Trace("File uploaded: " + ret);
            return ret;
        }

        /// <summary>
        /// Removes a file from the FileManager
        /// </summary>
        /// <param name="file">FileId corresponding to the file to be removed</param>
        /// <returns>Status of deletion</returns>
        public bool RemoveFile(FileId file, bool actuallyDeleteFile) {
            Tracer.Trace("Removing file: " + file);
            var ret = base.RemoveFile(file, actuallyDeleteFile);
            return ret;
        }
        #endregion
        #region Deprecated Methods
        /// <summary>
        /// These explicit implementations are reachable only through the contract interface and
        /// just forward to the base members.
        /// </summary>
        bool IFileManagerContract.Rename(FileId id, string newName) {
            return Rename(id, newName);
        }

        bool IFileManagerContract.Move(FileId id, EFileManagerLocation newLocation) {
            return Move(id, newLocation);
        }
        #endregion
        /// <summary>
        /// Returns a list of files that were uploaded. 
        /// </summary>
        List<FileId> IFileManagerContract.GetFiles() {
            return GetFiles();
        }
    }
}
