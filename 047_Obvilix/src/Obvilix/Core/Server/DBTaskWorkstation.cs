/*
 * Pairs a workstation's information with its task status, so both travel together as one object.
 */
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.ClientManagement;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK.ServerManagement;
using Obvilix.CoreServer.CommonTypes.Communication;
using Obvilix.CoreServer.OpCodes;
using Obvilix.Core.WorkstationCommunication;
using Obvilix.CoreServer.Reports.Database;
using Obvilix.CoreServer.Services;
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using Obvilix.CoreServer.Remediation;
using Obvilix.Core.WorkstationCommunication.DatastructConvert;
using Obvilix.CoreServer.CommunicationProvider;
using IAgentUpdater = Obvilix.Console.SDK.ServerManagement.IAgentUpdater;
using Obvilix.CoreServer.OpCodes.TaskInformation;
namespace Obvilix.Core.Server
{
    /// <summary>
    /// Holds a workstation together with its task status.
    /// </summary>
    public class DBTaskWorkstation
    {
        /// <summary>
        /// Auto-property with no checks on set; holds whatever the caller assigns.
        /// </summary>
        public WorkstationInfo WorkstationInfo { get; set; }
        /// <summary>
        /// Also set freely, independent of `WorkstationInfo`; nothing keeps the two in step.
        /// </summary>
        public WorkstationTaskStatus WorkstationTaskStatus { get; set; }
    }
}
