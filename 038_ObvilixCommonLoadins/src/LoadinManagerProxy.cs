/*
 * Mirrors a server's loadins into a local cache directory over a WCF client, so the console can
 * load them from there. PrepareLoadins asks the server for installed loadins and their file lists,
 * registers a LoadinInfo for each key file and drops files already cached at the right size. It
 * then adds the work to a LoadinManagerStatus: one unit per loadin plus the byte length of each
 * remaining file. DownloadLoadins streams the remaining files into the cache, reports the bytes
 * and one unit per loadin, and stops early when the status is cancelled. Afterwards CreateLoadins
 * with bPrepareLoadinInfo true reads each record's details from its cached DLL through the
 * overridden PrepareLoadinInfo.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.IO;
using System.Runtime.InteropServices;

namespace Obvilix.Common.Loadins
{
    public class LoadinManagerProxy : LoadinManagerBase
    {
        protected LoadinManagerProxy (ICoreConsole coreConsole) : base (coreConsole)
        {
        }

        /// <summary>
        /// Returns, for each non-core loadin, the files that still need downloading. Loadins whose
        /// file list could not be fetched are left out.
        /// </summary>
        protected Dictionary<Obvilix.Common.Services.LoadinDescription, List<Obvilix.Common.Services.LoadinFileInfo>> PrepareLoadins (WcfClient<Obvilix.Common.Services.ILoadinManagerContract> client, LoadinManagerStatus status)
        {
            Dictionary<Obvilix.Common.Services.LoadinDescription, List<Obvilix.Common.Services.LoadinFileInfo>> loadinInfo = new Dictionary<Obvilix.Common.Services.LoadinDescription, List<LoadinFileInfo>> ();
            client.RemoteCall (delegate(ILoadinManagerContract service) {
                // Starts with only the locally generated core record. Non-core records are added
                // by ValidateLoadinCache as key files are found.
                this.LoadinInfo.Clear ();
                this.LoadinInfo.Add (LoadinInfoManager.GenerateCoreLoadinInfo ());

                List<Obvilix.Common.Services.LoadinDescription> loadins = service.GetInstalledLoadins ();
                // A null list ends the remote call with only the core record registered and an
                // empty dictionary returned.
                if (loadins == null) {
                    Tracer.Error ("Unable to retrieve loadin information from server");
                    return;
                }

                foreach (Obvilix.Common.Services.LoadinDescription loadin in loadins) {
                    if (status.Cancelled) {
                        break;
                    }
                    // The core loadin is never downloaded, because its record comes from
                    // GenerateCoreLoadinInfo.
                    if (!loadin.IsCoreLoadin) {
                        // This one unit per loadin is matched by CompleteWork(1) in
                        // DownloadLoadins.
                        status.AddWork (1);
                        // Always requests the English file set.
                        List<Obvilix.Common.Services.LoadinFileInfo> files = service.GetLoadinFiles (loadin, "en");
                        if (files == null) {
                            Tracer.Error (string.Format ("Unable to retrieve files for loadin {0}", loadin.DisplayName));
                            continue;
                        }
                        // Must run before the byte counts are added, because it removes
                        // already-cached files from files. For example, files of 100 and 200 bytes
                        // with the 100-byte file cached add 1 + 200 to TotalWork.
                        ValidateLoadinCache (loadin, files, status);
                        loadinInfo [loadin] = files;
                        foreach (Obvilix.Common.Services.LoadinFileInfo file in files) {
                            status.AddWork (file.Length);
                        }
                    }
                }
            }).Execute ();

            return loadinInfo;
        }

        /// <summary>
        /// Once the status is cancelled, the break skips the remaining files of each loadin, but
        /// the outer loop still visits every loadin and completes its unit. Any exception, such as
        /// a failed remote call or a non-lock IOException, stops all remaining downloads and is
        /// only logged.
        /// </summary>
        protected void DownloadLoadins (Dictionary<Obvilix.Common.Services.LoadinDescription, List<Obvilix.Common.Services.LoadinFileInfo>> loadinInfo, WcfClient<Obvilix.Common.Services.ILoadinManagerContract> client, LoadinManagerStatus status)
        {
            try {
                foreach (KeyValuePair<Obvilix.Common.Services.LoadinDescription, List<Obvilix.Common.Services.LoadinFileInfo>> pair in loadinInfo) {
                    foreach (Obvilix.Common.Services.LoadinFileInfo file in pair.Value) {
                        if (status.Cancelled) {
                            break;
                        }
                        Obvilix.Common.Services.LoadinDescription  loadin = pair.Key;
                        string format = ConsoleResourceMgr.GetString ("tag_loadinManager_downloading");
                        // The resource format receives the display name, major version and minor
                        // version as arguments 0 to 2.
                        status.Message = string.Format (format, loadin.DisplayName, loadin.Version.Major, loadin.Version.Minor);
                        DownloadFile (client, file, status);
                    }

                    status.CompleteWork (1);
                }
            } catch (Exception ex) {
                Tracer.Error ("Stopped downloading loadin files due to error", ex);
            }
        }

        protected LoadinInfo GenerateCoreLoadinInfo ()
        {
            return LoadinInfoManager.GenerateCoreLoadinInfo ();
        }

        protected string GetLoadinDLLPath (LoadinInfo info)
        {
            return info.LoadinDllPath;
        }

        protected void UpdateLoadinDLLPath (LoadinInfo info, string filePath)
        {
            // Points the record at the cached copy, so CreateLoadins loads the loadin from the
            // cache.
            info.LoadinDllPath = filePath;
        }

        /// <summary>
        /// Unlike the base version, this keeps the LoadinInfo list built by PrepareLoadins and
        /// fills each record from its DLL.
        /// </summary>
        protected override void PrepareLoadinInfo ()
        {
            foreach (LoadinInfo loadin in this.LoadinInfo) {
                loadin.ExtractLoadinInfoFromDll ();
            }
        }

        /// <summary>
        /// Cache folder name: the display name without spaces, a dash, then the version's string
        /// form. For example, "My Tool" with a version string of 1.2 gives "MyTool-1.2".
        /// </summary>
        string GetFileSystemProductName (Obvilix.Common.Services.LoadinDescription loadin)
        {
            return loadin.DisplayName.Replace (" ", "")+ "-" + loadin.Version;
        }

        string GetLocalFilePath (Obvilix.Common.Services.LoadinFileInfo file)
        {
            string family = GetFileSystemProductName (file.Loadin);
            // Joined by plain concatenation with no separator inserted, so the separators have to
            // come from the cache directory constant and from file.FullName.
            return ConsoleConstants.LoadinCacheDirectory + family + file.FullName;
        }

        /// <summary>
        /// For each file, this makes sure its folder exists, registers a LoadinInfo pointing at the
        /// cached path if it is a key file, and removes it from loadinFiles if a cached copy of the
        /// same byte length exists. Only the length is compared, not content or timestamps.
        /// </summary>
        void ValidateLoadinCache (Obvilix.Common.Services.LoadinDescription loadin, List<Obvilix.Common.Services.LoadinFileInfo> loadinFiles, LoadinManagerStatus status)
        {
            List<Obvilix.Common.Services.LoadinFileInfo> existingFiles = new List<Obvilix.Common.Services.LoadinFileInfo> ();
            foreach (Obvilix.Common.Services.LoadinFileInfo loadinFile in loadinFiles) {
                string filePath = GetLocalFilePath (loadinFile);
                string dirPath = System.IO.Path.GetDirectoryName (filePath);

                // On cancel, the remaining files are neither checked nor registered, and they stay
                // in loadinFiles.
                if (status.Cancelled) {
                    break;
                }

                if (!System.IO.Directory.Exists (dirPath)) {
                    System.IO.Directory.CreateDirectory (dirPath);
                }

                // Key files are registered whether they are cached or not, so every key file
                // produces a LoadinInfo even when no download is needed.
                if (loadinFile.IsKeyFile) {
                    LoadinInfo info = new LoadinInfo (loadinFile.Loadin);
                    UpdateLoadinDLLPath (info, filePath);
                    this.LoadinInfo.Add (info);
                }

                if (System.IO.File.Exists (filePath)) {
                    Tracer.Trace ("Already have file: " + loadinFile.FullName);

                    System.IO.FileInfo file = new System.IO.FileInfo (filePath);
                    if (file.Length != loadinFile.Length) {
                        Tracer.Trace (loadinFile.FullName + ": size changed (existing file:" + file.Length + ", server file:" +  loadinFile.Length + ").");
                    } else {
                        existingFiles.Add (loadinFile);
                    }
                }
            }
            foreach (Obvilix.Common.Services.LoadinFileInfo existingFile in existingFiles) {
                loadinFiles.Remove (existingFile);
            }
        }

        /// <summary>
        /// Streams one file in 64 KiB chunks, overwriting any existing copy, and counts each
        /// chunk's bytes as completed work. A cancel mid-file leaves a partial file whose length
        /// normally won't match, so the next ValidateLoadinCache keeps it in the download list.
        /// </summary>
        void DownloadFile (WcfClient<Obvilix.Common.Services.ILoadinManagerContract> client, Obvilix.Common.Services.LoadinFileInfo file, LoadinManagerStatus status)
        {
            string filePath = GetLocalFilePath (file);

            try {
                const int bufferSize = 65536;
                byte[] buffer = new byte[bufferSize];

                Tracer.Trace (string.Format ("Saving file: {0} for {1} ({2} bytes)", file.FullName, file.Loadin.DisplayName, file.Length));
                using (var writeStream = new System.IO.FileStream (filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write)) {

                    // Errors other than IOException leave this method and end the loops in
                    // DownloadLoadins.
                    IRemoteCall<System.IO.Stream> call = client.RemoteCall ((lm) => lm.DownloadLoadinFile (file)).Throws<System.Exception> ();
                    using (var remoteStream = call.Execute ()) {
                        int bytesRead = remoteStream.Read (buffer, 0, bufferSize);
                        // Cancellation is checked between chunks, so the chunk read just before a
                        // cancel is neither written nor counted.
                        while (bytesRead > 0 && !status.Cancelled) {
                            status.CompleteWork (bytesRead);
                            writeStream.Write (buffer, 0, bytesRead);
                            bytesRead = remoteStream.Read (buffer, 0, bufferSize);
                        }
                    }
                }

                if (status.Cancelled) {
                    Tracer.Trace (string.Format ("Cancelled download while saving file: {0} for {1}", file.FullName, file.Loadin.DisplayName));
                } else {
                    // Timestamps are copied from the server's values only after a complete
                    // download.
                    System.IO.FileInfo info = new System.IO.FileInfo (filePath);
                    info.LastAccessTime = file.LastAccessed;
                    info.CreationTime = file.CreationTime;
                    info.LastWriteTime = file.LastWriteTime;
                    Tracer.Trace (string.Format ("Done saving file: {0} for {1}", file.FullName, file.Loadin.DisplayName));
                }

            } catch (IOException ioException) {
                // If we can't write the file _because_ it's locked, then it probably already exists.
                // If the file exists or another process has it open with conflicting rights: 32 (ERROR_SHARING_VIOLATION)
                // If another process has exclusive access to the file: 33 (ERROR_LOCK_VIOLATION) 
                if (IsFileLocked (ioException))
                    return;

                throw;
            }
        }

        static bool IsFileLocked (IOException exception)
        {
            // For I/O errors the HRESULT carries the Win32 code in its low 16 bits. For example,
            // 0x80070020 masked with 0xffff gives 0x20, which is 32.
            int errorCode = Marshal.GetHRForException (exception) & 0xffff;
            return errorCode == 32 || errorCode == 33;
        }
    }
}
