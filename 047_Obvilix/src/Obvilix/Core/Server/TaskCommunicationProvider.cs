using System;
using System.Collections.Generic;
using System.ServiceModel;

using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Core.Server.Communication;
using Obvilix.Server.Common;
using Obvilix.CoreServer.Communication;

namespace Obvilix.Core.Server
{
  /// <summary>
  /// Decorates a <see cref="CommunicationProvider"/> to intercept timeouts.  Why?
  /// 
  /// TaskProcessorDataSet.AddTask needs to know if a provided workstation is offline.  Although there is
  /// a provider that indicates offline/online status, we want to bypass this workstation status provider.
  /// 
  /// Unfortunately the only provider in use is in CommAgentFactory_Impl, which doesn't detect offline errors
  /// (see CommAgentFactory_Impl::GetCommunicator).
  /// </summary>
  public class TaskCommunicationProvider : CommunicationProviderDecorator
  {
    ICoreBase Core { get; set; }
    /// <summary>
    /// Evaluated on each access, so a later change to Core.AdvancedWorkstationStatus is picked up.
    /// </summary>
    IAdvancedWorkstationStatusProvider StatusProvider { get { return Core.AdvancedWorkstationStatus; } }

    public TaskCommunicationProvider(ICommunicationProviderState state)
      : this(state, new DefaultCommunicationProvider(state))
    {
    }

    public TaskCommunicationProvider(ICommunicationProviderState state, CommunicationProvider provider)
      : base(provider)
    {
      if (state == null)
        throw new ArgumentNullException("state");

      // state.Core is required because every status read and update goes through it.
      if (state.Core == null)
        throw new ArgumentNullException("core");

      if (provider == null)
        throw new ArgumentNullException("provider");

      Core = state.Core;
    }

    public override CommunicationResult InvokeRemoteAgentMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string methodName, object[] inputParams, out object[] outputParams)
    {
      // Out parameters cannot be captured by a lambda, so the result goes through a local and is
      // copied out afterwards.
      object[] tempOutputParams = null;
      var result = CheckForOfflineWorkstation(targetWorkstation, () =>
      {
        return base.InvokeRemoteAgentMethod(targetWorkstation, cInfo, methodName, inputParams, out tempOutputParams);
      });
      outputParams = tempOutputParams;
      return result;

    }

    public override CommunicationResult InvokeRemoteMethod(WorkstationId targetWorkstation, ConnectionInfo cInfo, string serviceName, string methodName, object[] inputParams, out object[] outputParams)
    {
      object[] tempOutputParams = null;
      var result = CheckForOfflineWorkstation(targetWorkstation, () =>
      {
        return base.InvokeRemoteMethod(targetWorkstation, cInfo, serviceName, methodName, inputParams, out tempOutputParams);
      });
      outputParams = tempOutputParams;
      return result;
    }

    public override CommunicationResult CreateAndExecuteRemoteProcess(WorkstationId targetWorkstation, ConnectionInfo cInfo, string remote_PathAndFileNameOfImage, string commandLineOptions)
    {
      var result = CheckForOfflineWorkstation(targetWorkstation, () =>
      {
        return base.CreateAndExecuteRemoteProcess(targetWorkstation, cInfo, remote_PathAndFileNameOfImage, commandLineOptions);
      });
      return result;
    }

    public override CommunicationResult SendFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fullPathAndFilenameOfFileToPush, bool requireFilenameToMatch, EObvilixDataLocation locCode, out string assignedFullPathToFile)
    {
      string tempAssignedFullPathToFile = null;
      var result = CheckForOfflineWorkstation(targetWorkstation, () =>
      {
        return base.SendFile(targetWorkstation, cInfo, fullPathAndFilenameOfFileToPush, requireFilenameToMatch, locCode, out tempAssignedFullPathToFile);
      });
      assignedFullPathToFile = tempAssignedFullPathToFile;
      return result;
    }

    public override CommunicationResult DeleteSentFile(WorkstationId targetWorkstation, ConnectionInfo cInfo, string fileNameOfFileToDelete)
    {
      var result = CheckForOfflineWorkstation(targetWorkstation, () =>
      {
        return base.DeleteSentFile(targetWorkstation, cInfo, fileNameOfFileToDelete);
      });
      return result;
    }

    /// <summary>
    /// Runs a remote call; success marks the workstation online, subject to a time throttle, and
    /// EndpointNotFoundException marks it offline and is rethrown. Other exceptions pass through
    /// without a status change.
    /// </summary>
    T CheckForOfflineWorkstation<T>(WorkstationId workstation, Func<T> func)
    {
      try
      {
        var result = func();

        // A call that returns a failure result without throwing still counts as online.
        TryUpdateWorkstation(workstation, StatusColumnValues.Online);

        return result;
      }
      catch (EndpointNotFoundException)
      {
        // Offline is written without the time throttle so the change is seen at once.
        UpdateWorkstation(workstation, StatusColumnValues.Offline);

        throw;
      }
    }

    /// <summary>
    /// Writes the status only when the last status change is older than the configured timeout, to
    /// avoid a status write after every successful call.
    /// </summary>
    void TryUpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
    {
      StatusItemId key = WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime;

      // A workstation with no recorded change time defaults to DateTime.MinValue, so the timeout
      // is always exceeded and the update goes through.
      DateTime currentTime = StatusProvider.GetStatus(new List<WorkstationId> { workstation }, new List<StatusItemId> { key }).SafeGet(workstation, key, DateTime.MinValue);

      DateTime now = DateTime.Now;

      TimeSpan timeout = ServerConfig.Instance.TaskProcessor.UpdateWorkstationOnlineTimeout;

      if (now - currentTime > timeout)
      {
        UpdateWorkstation(workstation, value);
      }
    }

    void UpdateWorkstation(WorkstationId workstation, StatusColumnValues value)
    {
      StatusItemId key = WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId;

      StatusColumnValues currentStatus = StatusProvider.GetStatus(new List<WorkstationId> { workstation }, new List<StatusItemId> { key }).SafeGet(workstation, key, StatusColumnValues.Unknown);

      // Workstations whose status is Unknown are never updated here.
      if (currentStatus != StatusColumnValues.Unknown)
      {
        StatusItem onlineOfflineStatusItem = new StatusItem(WorkstationStatusExtensions.StatusItems.onlineOfflineStatusItemId, StatusItemType.Int, (int)value);
        // Records when the online state was last written, along with the new value.
        StatusItem lastKnownUpdate = new StatusItem(WorkstationStatusExtensions.StatusItems.lastOnlineUpdatedTime, StatusItemType.DateTime, DateTime.Now);
        var newStatus = new WorkstationStatus(workstation, new List<StatusItem> { onlineOfflineStatusItem, lastKnownUpdate });

        StatusProvider.Update(new List<WorkstationStatus> { newStatus });
      }
    }
  }
}
