using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Obvilix.Common.Services;
using Obvilix.Server.WebConsole;
using Obvilix.WakeupApiManager;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The web console's set-up rules (037, 052, 054): what the IIS installer reports when the
    /// package manager is missing, and the ports the site managers count as taken.
    /// </summary>
    public class WakeupSiteTests
    {
        [Fact]
        public void IisConfigurationReportsAMissingPackageManager()
        {
            // A Windows folder that holds no PkgMgr.exe.
            string windows = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string saved = Environment.GetEnvironmentVariable("systemroot");
            Environment.SetEnvironmentVariable("systemroot", windows);
            try
            {
                MgrResultCodes result = new IISManager().ConfigureIIS();

                Assert.Equal(EPackageManagerErrorCodes.ExeNotFound, result.MgrErrCode);
                Assert.Equal(-1, result.ExeErrCode);
            }
            finally
            {
                Environment.SetEnvironmentVariable("systemroot", saved);
            }
        }

        [Fact]
        public void APortAListenerHoldsIsNotAvailable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;

                Assert.False(WolSiteManager.IsPortAvailable(port));
                Assert.False(WakeupApiServiceManager.IsPortAvailable(port));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
