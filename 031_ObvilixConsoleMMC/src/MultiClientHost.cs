/*
 * Declares the delegate types used for console callbacks: the web wake-on-LAN initialization
 * result, loadin configuration changes, and role and membership manager events. It also declares
 * IMultiClientHost, which extends ICoreConsoleMultiServer with a call that returns every core
 * service client.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.WolRelay;
using Obvilix.Common.Asset;
using Obvilix.Common.Groups;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Common.Data.Common;
using Obvilix.Common.Loadins;

namespace Obvilix.Console.MMC
{
    public delegate void WebWolInitializationResultHandler (WebConsoleInstallResult result);
    public delegate void LoadinConfigurationChangedHandler (ProductId product);
    public delegate void RoleManagerEventHandler (object caller, RoleManagerEventArgs args);
    public delegate void MembershipManagerEventHandler (object caller, MembershipManagerEventArgs args);

    public interface IMultiClientHost : ICoreConsoleMultiServer
    {
        List<CoreServiceClient> GetAllCoreClients();
    }
}
