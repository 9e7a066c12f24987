/*
 * Wraps a not-initialized server in an exception whose message names the host and describes the
 * server's current task.
 */
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC {

  public class ServerNotInitializedException : System.Exception {
    #region construction


    public ServerNotInitializedException (string remoteHost, CoreStatus coreStatus) {

      // coreStatus is read here, so a null status throws while the exception is being built.
      m_message = GetCurrentTaskStatusDisplayString (remoteHost, coreStatus.CurrentTaskStatus);
    }
    #endregion construction 

    #region properties 

    public override string Message {
      get {
        return m_message;
      }
    }
    #endregion

    private string GetCurrentTaskStatusDisplayString (string remoteHost, ECurrentTaskStatus currentTaskStatus) {
     
        string taskStatus = currentTaskStatus.GetDescription (string.Empty);
        // The resource string takes the host as {0} and the task description as {1}.
        string message = string.Format (ConsoleResourceMgr.GetString ("tag_sniex_ServerNotInitialized"), remoteHost, taskStatus);
      return message;
    }

    
    #region fields
    private string m_message;
    #endregion fields
    
  }
}
