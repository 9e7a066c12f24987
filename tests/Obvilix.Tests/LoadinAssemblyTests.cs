using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Obvilix.Common.Loadins;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.MMC.AntiExecutable;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The server's loadin step, from the files the build puts beside the library: CoreLoadin.dll
    /// and the AE loadin that LoadinXml/AntiExecutableLoadin.xml names.
    /// </summary>
    public class LoadinAssemblyTests
    {
        /// <summary>
        /// The server the loadin manager is made for; making the loadins calls none of its members.
        /// </summary>
        private class UncalledServer : RealProxy
        {
            public UncalledServer() : base(typeof(ICoreServer)) { }

            public override IMessage Invoke(IMessage msg)
            {
                throw new NotSupportedException(((IMethodCallMessage)msg).MethodName);
            }
        }

        [Fact]
        public void ServerCreatesTheCoreAndTheAntiExecutableLoadinFromTheBuiltFiles()
        {
            // As CoreServiceHost makes its loadin list at start.
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            var manager = new LoadinManagerServer((ICoreServer)new UncalledServer().GetTransparentProxy());
            manager.CreateLoadins(ConsoleResourceMgr.CurrCulture, new VersionNumber(ConsoleConstants.AssemblyVersion), false, true);

            Assert.IsType<CoreLoadin>(manager.CoreLoadin);
            var antiExecutable = Assert.Single(manager.Loadins.OfType<AntiExecutableLoadin>());
            Assert.Equal(2, manager.Loadins.Count);
            // The AE loadin is its own action handler, as the XML file's ActionHandlerDll names it.
            Assert.Same(antiExecutable, manager.GetActionHandler(antiExecutable));
        }
    }
}
