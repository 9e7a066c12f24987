// Namespaces that 031's files name in a using directive but whose types none of the parts use;
// declared so those using lines compile.
namespace Obvilix.Common.Asset { }                        // MultiClientHost.cs
namespace Obvilix.Common.Data.Common { }                  // MultiClientHost.cs
namespace Obvilix.Common.Logging { }                      // LdapGroupsProxy.cs
namespace Obvilix.Common.Security.Control { }             // CoreServiceClient.cs, DataStoreAccessor.cs
namespace Obvilix.Common.Tasks { }                        // CoreConfigProxyClient.cs
namespace Obvilix.Console.CoreCommon { }                  // DataStoreAccessor.cs
namespace Obvilix.Console.CoreConsole.Core.Loadin { }     // LoadinManager.cs
namespace Obvilix.Console.CoreConsole.Core.GroupManager { } // LoadinManager.cs
namespace Obvilix.Console.Exceptions { }                  // LdapGroupsProxy.cs
namespace Obvilix.Console.LoadinCommon { }                // CoreServiceConnectStatus.cs
