using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Server.Core;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The console's start: its client's connect path against a Core Server's status service
    /// started here, and the rules LoadinManager keeps for the loadins it has cached.
    /// </summary>
    [Collection("ServerConfig")]
    public class ConsoleHostTests
    {
        /// <summary>
        /// The server's own service factory, hosting on this test's port.
        /// </summary>
        private class TestServices : WcfServiceFactory
        {
            public TestServices(int port)
            {
                RemoteHost = "localhost:" + port;
                EnableNamedPipeBinding = false;
            }
        }

        /// <summary>
        /// The console's client, opening its channels within five seconds.
        /// </summary>
        private class QuickOpenClient : ConsoleServiceClient
        {
            public QuickOpenClient(string remoteHost) : base(null, remoteHost)
            {
            }

            protected override NetTcpBinding GetNonSecureBinding()
            {
                NetTcpBinding binding = base.GetNonSecureBinding();
                binding.OpenTimeout = TimeSpan.FromSeconds(5);
                return binding;
            }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static void InitializeConsole()
        {
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            ConsoleConfig.Initialize();
        }

        [Fact]
        public void ConsoleReportsAnOfflineServerAndTheLoadinsItsStatusNames()
        {
            InitializeConsole();
            var loadins = new LoadinManagerServer((ICoreServer)new UncalledServer().GetTransparentProxy());
            loadins.CreateLoadins(ConsoleResourceMgr.CurrCulture, new VersionNumber(ConsoleConstants.AssemblyVersion), false, true);
            var statusServer = new CoreStatusServer(() => loadins.LoadinInfo);
            int port = FreePort();
            ServiceHost host = new TestServices(port).MakeUnsecureServiceHost("CoreStatus.svc", statusServer);
            host.Open();
            var client = new ConsoleServiceClient(null, "localhost:" + port);
            try
            {
                // A server that has not come online refuses the console before any secure call.
                Assert.Throws<ServerNotInitializedException>(() => client.Connect(new CoreServiceConnectStatus()));
                Assert.False(client.Connected);

                CoreStatus status = client.ServerStatus;
                Assert.Equal(new VersionNumber(ConsoleConstants.AssemblyVersion), status.Version);
                // The loadins the server offers, the core loadin among them.
                Assert.Contains(ObvilixCoreConstants.CoreLoadinProductId, status.Loadins.Select(l => l.ProductId));
                Assert.Equal(loadins.LoadinInfo.Select(l => l.ProductId), status.Loadins.Select(l => l.ProductId));
                Assert.Equal(loadins.LoadinInfo.Select(l => l.Version), status.Loadins.Select(l => l.Version));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void StatusCallOpensAgainWhereTheServerLeavesItsConnectionUnanswered()
        {
            InitializeConsole();
            int port = FreePort();
            // Takes the client's first connection and never answers it, as Mono's listener does
            // with one it accepts while closing the one before; the status service then listens.
            var silent = new TcpListener(IPAddress.Loopback, port);
            silent.Start();
            var client = new QuickOpenClient("localhost:" + port);
            var call = System.Threading.Tasks.Task.Run(() => client.ServerStatus);
            using (TcpClient unanswered = silent.AcceptTcpClient())
            {
                silent.Stop();
                ServiceHost host = new TestServices(port).MakeUnsecureServiceHost("CoreStatus.svc", new CoreStatusServer(() => new LoadinInfo[0]));
                host.Open();
                try
                {
                    Assert.True(call.Wait(TimeSpan.FromSeconds(30)), "the status call still waits");
                    Assert.Equal(new VersionNumber(ConsoleConstants.AssemblyVersion), call.Result.Version);
                }
                finally
                {
                    host.Close();
                }
            }
        }

        [Fact]
        public void ConsoleRefusesAServerItCannotReach()
        {
            InitializeConsole();
            var client = new ConsoleServiceClient(null, "localhost:" + FreePort());
            Assert.ThrowsAny<Exception>(() => client.Connect(new CoreServiceConnectStatus()));
            Assert.False(client.Connected);
            Assert.Empty(client.ServerStatus.Loadins ?? new System.Collections.Generic.List<LoadinDescription>());
        }

        #region the loadin cache

        private static readonly BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        private static IList Cache
        {
            get { return (IList)typeof(LoadinManager).GetProperty("CachedLoadinInfo", Members).GetValue(null); }
        }

        private static object Call(LoadinManager manager, string method, params object[] args)
        {
            try
            {
                return typeof(LoadinManager).GetMethod(method, Members).Invoke(manager, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// A loadin as the server describes it.
        /// </summary>
        private static LoadinInfo Loadin(ProductId product, string version)
        {
            var info = new LoadinInfo();
            typeof(LoadinDescription).GetProperty("ProductId").SetValue(info, product);
            typeof(LoadinDescription).GetProperty("DisplayName").SetValue(info, product.ToString());
            typeof(LoadinDescription).GetProperty("Version").SetValue(info, new VersionNumber(version));
            return info;
        }

        private static LoadinManager EmptyCacheManager()
        {
            InitializeConsole();
            var manager = new LoadinManager((ICoreConsole)null);
            Call(manager, "ClearStaticLoadinCache");
            return manager;
        }

        [Fact]
        public void CachedLoadinsWhoseVersionTheServerChangedAreRefusedTogether()
        {
            LoadinManager manager = EmptyCacheManager();
            try
            {
                Call(manager, "AddLoadinToCache", Loadin(ConsoleConstants.AEE_ProductId, "3.1.0.0"));
                Call(manager, "AddLoadinToCache", Loadin(ConsoleConstants.DFE_ProductId, "2.0.0.0"));
                Call(manager, "AddLoadinToCache", Loadin(ConsoleConstants.WSE_ProductId, "1.0.0.0"));

                // The server's list: one loadin older, one newer, one as cached; a cached loadin
                // the server does not name is left alone.
                manager.LoadinInfo.Clear();
                manager.LoadinInfo.Add(Loadin(ConsoleConstants.AEE_ProductId, "3.0.0.0"));
                manager.LoadinInfo.Add(Loadin(ConsoleConstants.DFE_ProductId, "2.1.0.0"));
                manager.LoadinInfo.Add(Loadin(ConsoleConstants.PSE_ProductId, "1.0.0.0"));

                var mismatch = Assert.Throws<LoadinVersionMismatchException>(() => Call(manager, "ValidateCachedLoadins"));
                var errors = mismatch.Errors.ToDictionary(e => e.Loadin.ProductId);
                Assert.Equal(2, errors.Count);
                Assert.Equal(new VersionNumber("3.1.0.0"), errors[ConsoleConstants.AEE_ProductId].Expected);
                Assert.Equal(new VersionNumber("3.0.0.0"), errors[ConsoleConstants.AEE_ProductId].Actual);
                Assert.Equal(new VersionNumber("2.1.0.0"), errors[ConsoleConstants.DFE_ProductId].Actual);
                Assert.True(mismatch.ServerNeedsUpgrade);
                Assert.True(mismatch.ConsoleNeedsUpgrade);

                manager.LoadinInfo[0] = Loadin(ConsoleConstants.AEE_ProductId, "3.1.0.0");
                manager.LoadinInfo[1] = Loadin(ConsoleConstants.DFE_ProductId, "2.0.0.0");
                Call(manager, "ValidateCachedLoadins");
            }
            finally
            {
                Call(manager, "ClearStaticLoadinCache");
            }
        }

        [Fact]
        public void CacheHoldsEachProductOnceAndNeverTheCoreLoadinAndRestoresAfterTheCore()
        {
            LoadinManager manager = EmptyCacheManager();
            try
            {
                Call(manager, "AddLoadinToCache", Loadin(ConsoleConstants.AEE_ProductId, "3.0.0.0"));
                Call(manager, "AddLoadinToCache", Loadin(ConsoleConstants.AEE_ProductId, "3.1.0.0"));
                Call(manager, "AddLoadinToCache", Loadin(ObvilixCoreConstants.CoreLoadinProductId, "3.0.0.0"));
                Call(manager, "AddLoadinToCache", Loadin(ConsoleConstants.DFE_ProductId, "2.0.0.0"));
                Assert.Equal(2, Cache.Count);

                // A console's own manager starts with the core loadin, then the cached ones in order.
                var restored = new LoadinManager((ICoreConsole)null);
                Assert.Equal(new[] { ObvilixCoreConstants.CoreLoadinProductId, ConsoleConstants.AEE_ProductId, ConsoleConstants.DFE_ProductId },
                    restored.LoadinInfo.Select(l => l.ProductId));
                Assert.Equal(new VersionNumber("3.0.0.0"), restored.LoadinInfo[1].Version);
            }
            finally
            {
                Call(manager, "ClearStaticLoadinCache");
            }
        }

        #endregion
    }
}
