/*
 * Builds a localized message that says why a server cannot be used yet. The status checks run in a
 * fixed order, and the first one that fails chooses the message. If no status is given, or every
 * check passes, the message from the caller's tag is used.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC {

  public class ServerNotConfiguredException : Exception {

    public ServerNotConfiguredException (string remoteHost, CoreStatus coreStatus, string defaultMessageTag) {
        m_message = CreateMessage (remoteHost, coreStatus, defaultMessageTag);
    }

    #region properties 

    /// <summary>
    /// Returns the text fixed in the constructor instead of the base exception message.
    /// </summary>
    public override string Message {
      get {
        return m_message;
      }
    }
    #endregion

    private string CreateMessage (string remoteHost, CoreStatus coreStatus, string defaultMessageTag) {
      // The default message takes remoteHost as its only format argument.
      var message = string.Format (ConsoleResourceMgr.GetString (defaultMessageTag), remoteHost);
      var status = coreStatus as CoreStatus;
      // A null status keeps the default message.
      if (status != null) {
        if (!status.IsCertificateInitialized) {
          // For example, a status whose certificate is initialized but whose database connection
          // is not configured gets the connection message; no later check is reached.
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerCertificateNotConfigured"), remoteHost);
        } else if (!status.IsDatabaseConnectionConfigured) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerDatabaseConnectionNotConfigured"), remoteHost);
        } else if (status.SqlServerStatus == ESqlServerStatus.NotChecked) {
          // This message has no host placeholder, so it is used without formatting.
          message = ConsoleResourceMgr.GetString ("tag_sncex_SqlServerNotCheckedYet");
        } else if (status.SqlServerStatus == ESqlServerStatus.NotRunning) {
          // Uses the host name reported in the status, not remoteHost.
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_SqlServerNotRunning"), status.HostName);
        } else if (status.EnterpriceDatabaseStatus != EDatabaseStatus.Configured) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerEnterpriseDBNotConfigured"), remoteHost);
        } else if (status.MembershipDatabaseStatus != EDatabaseStatus.Configured) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerMembershipDBNotConfigured"), remoteHost);
        } else if (status.ReportingDatabaseStatus != EDatabaseStatus.Configured) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerReportingDBNotConfigured"), remoteHost);
        } else if (status.CoreDatabaseVersion == EDatabaseVersion.Older) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerDatabaseVersionOlderThanServer"), remoteHost);
        } else if (status.CoreDatabaseVersion == EDatabaseVersion.Newer) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerDatabaseVersionNewerThanServer"), remoteHost);
        } else if (status.CoreDatabaseVersion != EDatabaseVersion.UpToDate) {
          // Catches any version value other than Older, Newer and UpToDate.
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_ServerDatabaseVersionMismatch"), remoteHost);
        } else if (status.ServerId.Equals (Guid.Empty)) {
          message = string.Format (ConsoleResourceMgr.GetString ("tag_sncex_InvalidServerId"), remoteHost);
        }
      } 
      return message;
    }

    #region fields
    private string m_message;
    #endregion fields
  }
}
