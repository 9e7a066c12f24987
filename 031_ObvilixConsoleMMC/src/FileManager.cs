using System.Collections.Generic;
using System.IO;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC {

  /// <summary>
  /// This class is a wrapper for IFileManagerContract as defined in the core object model. See <see cref="Obvilix.Common.Services.IFileManagerContract"/>
  /// </summary>
  public class FileManager:IFileManager {

    #region construction
    internal FileManager (WcfClient<IFileManagerContract> client) {
      
      Tracer = new Tracing ("CoreClient", "FileManager");
      Client = client;
            
    }
#endregion

    #region properties 

    private Tracing Tracer { get; set; }

    private WcfClient<IFileManagerContract> Client { get; set; }

    #endregion
    #region methods

    /// <summary>
    /// Downloads the file and returns the file contents as a stream.
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> of the file to be downloaded.</param>
    /// <returns>File contents as a stream.</returns>
    public Stream DownloadFile (FileId file) {
      // No OnError fallback is set here, unlike most other members, so a failed download surfaces
      // as whatever the client's Execute does on error.
      return Client.RemoteCall(channel => channel.DownloadFile (file)).Execute();
    }

    /// <summary>
    /// Uploads the specified file to core file manager.
    /// </summary>
    /// <param name="remoteName">Name of the file to be created.</param>
    /// <param name="location">The <see cref="Obvilix.Console.SDK.EFileManagerLocation"/> where file is to be uploaded.</param>
    /// <param name="fileContents">A stream containing file contents.</param>
    /// <returns>The FileId of the uploaded file.</returns>
    public FileId UploadFile (string remoteName, EFileManagerLocation location, Stream fileContents) {
      // Upload, rename and move all run inside one remote call. Once the upload succeeds the
      // stored file is not removed if a later step fails; the id simply is not returned.
      return Client.RemoteCall(channel => {
                                          Tracer.Trace (string.Format ("Uploading file to {0} ({1})", remoteName, location));
                     var result = channel.UploadFile (fileContents);
                     if (result != null) {

                       var renamed = channel.Rename (result, remoteName);
                       Tracer.Trace ("Renaming file to: " + remoteName + " succeed: " + renamed);
                       if (renamed) {
                         // The move is attempted only after a successful rename. From here on,
                         // renamed holds whether both steps succeeded.
                         renamed = channel.Move (result, location);
                         Tracer.Trace ("Moving file to " + location + " succeed: " + renamed);
                       }
                       if (!renamed) {
                       	// Null means the upload, rename or move failed, so callers must check the
                       	// result.
                       	result = null;
                       }
                     }

                     return result;
                   }).Execute();
    }

    /// <summary>
    /// Gets the name of the uploaded/downloaded/local/remote file.
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> representing the filename.</param>
    /// <returns>Name of the file.</returns>
    /// <remarks>
    /// Use this method on <see cref="FileId"/>'s obtained from <see cref="GetFiles"/>
    /// </remarks>
    public string GetFileName (FileId file) {
      // An empty string here can mean a failed call as well as an empty name.
      return Client.RemoteCall(channel => channel.GetFileName (file)).OnError(() => string.Empty).Execute();
    }

    /// <summary>
    /// Gets the path of a file.
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> representing the file.</param>
    /// <returns>Path of the file.</returns>
    /// <remarks>
    /// Use this method on <see cref="FileId"/>'s obtained from <see cref="GetFiles"/>
    /// </remarks>
    public string GetFilePath (FileId file) {
      return Client.RemoteCall(channel => channel.GetFilePath (file)).OnError(() => string.Empty).Execute();
    }

    /// <summary>
    /// Gets the size of an uploaded/downloaded/local/remote file.
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> representing the file.</param>
    /// <returns>Size of the file.</returns>
    /// <remarks>
    /// Use this method on <see cref="FileId"/>'s obtained from <see cref="GetFiles"/>
    /// </remarks>
    public long GetFileSize (FileId file) {
      // Failures return 0, which cannot be told apart from an empty file.
      return Client.RemoteCall(channel => channel.GetFileSize (file)).OnError(() => 0).Execute();
    }

    /// <summary>
    /// Checks for the existance of a file in the cores file manager.
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> representing the file.</param>
    /// <returns>true if the file exists; false otherwise</returns>
    /// <remarks>
    /// Use this method on <see cref="FileId"/>'s obtained from <see cref="GetFiles"/>
    /// </remarks>
    public bool FileExists (FileId file) {
      // False is also returned when the call itself fails.
      return Client.RemoteCall(channel => channel.FileExists (file)).OnError(() => false).Execute();
    }

    /// <summary>
    /// Removes the specified file from the core
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> representing the file.</param>
    /// <param name="actuallyDeleteFile">Set to true to remove file; false to simply remove the <see cref="FileId"/> entry from datastore.</param>
    /// <returns>false if set to actually remove a non-existant file; true otherwise.</returns>
    /// <remarks>
    /// Use this method on <see cref="FileId"/>'s obtained from <see cref="GetFiles"/>
    /// </remarks>
    public bool RemoveFile (FileId file, bool actuallyDeleteFile) {
      // Failures report false, the same result as removing a missing file.
      return Client.RemoteCall(channel => channel.RemoveFile (file, actuallyDeleteFile)).OnError(() => false).Execute();
    }

    /// <summary>
    /// Removes the file.
    /// </summary>
    /// <param name="file">The <see cref="Obvilix.Console.SDK.FileId"/> representing the file.</param>
    /// <returns>false if set to actually remove a non-existant file; true otherwise.</returns>
    public bool RemoveFile (FileId file) {
      // Defaults to deleting the file itself, not just its datastore entry.
      return RemoveFile (file, true);
    }

    /// <summary>
    /// Gets the list of files present in the core's files datastore.
    /// </summary>
    /// <returns>List of files present in the core's files datastore.</returns>
    public List<FileId> GetFiles () {
      // Returns an empty list on failure, never null.
      return Client.RemoteCall (channel => channel.GetFiles ()).OnError(() => new List<FileId> ()).Execute();
    }

    #endregion methods
  }
}
