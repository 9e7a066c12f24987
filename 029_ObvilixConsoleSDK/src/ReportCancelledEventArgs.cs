using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The user cancelled a report in progress (see ICoreConsole.ReportCancelledSubscribe).
    /// </summary>
    public class ReportCancelledEventArgs : EventArgs
    {
    }
}
