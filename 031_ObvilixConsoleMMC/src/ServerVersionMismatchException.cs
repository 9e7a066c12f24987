using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC {
  /// <summary>
  /// This exception is thrown when the version number of the server does not match that of the client.  
  /// </summary>
	public class ServerVersionMismatchException : Exception {
    /// <summary>
    /// Gets the version number of the remote server.
    /// </summary>
    /// <value>The version number of the remote server.</value>
		public VersionNumber ServerVersion{get; private set;}
    /// <summary>
    /// Gets the version number of the local client.
    /// </summary>
    /// <value>The version number of the local client.</value>
		public VersionNumber ClientVersion{get; private set;}

    /// <summary>
    /// Initializes a new instance of the <see cref="ServerVersionMismatchException"/> class.
    /// </summary>
    /// <param name="server">The version number of the remote server.</param>
    /// <param name="client">The version number of the local client.</param>
    public ServerVersionMismatchException (VersionNumber server, VersionNumber client) {
			ServerVersion = server;
			ClientVersion = client;
		}

    /// <summary>
    /// Gets a message that describes the current exception.
    /// </summary>
    /// <returns>The error message that explains the reason for the exception.</returns>
		public override string Message {
			get {
				// A newer server means the console is out of date; otherwise, including equal
				// versions, the server is reported as the older one. The two resources take their
				// arguments in opposite order.
				if (ServerVersion > ClientVersion) {
					return string.Format (ConsoleResourceMgr.GetString ("tag_csc_VersionMismatch_OldConsole"), ServerVersion, ClientVersion);
				}
				return string.Format (ConsoleResourceMgr.GetString ("tag_csc_VersionMismatch_OldServer"), ClientVersion, ServerVersion);
			}
		}

	}
}
