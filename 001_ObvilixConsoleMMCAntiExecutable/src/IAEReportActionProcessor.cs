using System;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC.AntiExecutable.Reports;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Builds action processors for reports against one console or several servers, or for an
    /// action on a server, and supplies the task-action parameters.
    /// </summary>
    interface IAEReportActionProcessor
    {
        ActionProcessor CreateReport(ICoreConsole console, ActionId action);
        ActionProcessor CreateReport(ICoreConsoleMultiServer multiClient, ActionId action);
        ActionProcessor Create(ICoreServer console, ActionId action, INetworkCommunication netComm, ProductInfo pi);
        TaskActionParams GetActionParams();
    }
}
