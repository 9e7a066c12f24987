using Microsoft.ManagementConsole;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The snap-in MMC loads for the console ("Obvilix Core Console.msc"): it starts the console
    /// host, whose scope tree it shows, and stops it as MMC closes.
    /// </summary>
    [SnapInSettings(ConsoleConstants.mmcSnapinGuidForConsole, DisplayName = "Obvilix Core Console")]
    public class CoreConsoleSnapIn : SnapIn
    {
        public CoreConsoleHost Host { get; private set; }

        protected override void OnInitialize()
        {
            Host = new CoreConsoleHost(this);
            RootNode = Host.Start();
        }

        protected override void OnShutdown(AsyncStatus status)
        {
            Host.Shutdown();
        }
    }
}
