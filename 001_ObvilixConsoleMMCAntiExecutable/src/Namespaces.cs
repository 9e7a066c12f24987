// Namespaces that this part's files name in a using directive but that no part declares and
// whose types those files do not use; declared here so that the using lines compile.
namespace Obvilix.Console.ActiveDirectoryHelper { }              // AEConfigUI.cs
namespace Obvilix.Console.Ae.Server { }                          // AntiExecutableLoadin.WorkstationSyncAndLicensing.cs
namespace Obvilix.Console.Ae.Server.Common { }                   // AntiExecutableLoadin.WorkstationSyncAndLicensing.cs
namespace Obvilix.Console.Ae.Server.Datastore { }                // AntiExecutableLoadin.WorkstationSyncAndLicensing.cs
namespace Obvilix.Console.DataProvider { }                       // AEWksInstallPropPageControl.cs
namespace Obvilix.Console.DataProvider.SQL { }                   // AEWksInstallPropPageControl.cs
namespace Obvilix.Console.GenericControls { }                    // AntiExecutableLoadin.cs
namespace Obvilix.Console.HelperLibrary { }                      // MigrationHelper.cs
namespace Obvilix.Console.MMC.AntiExecutable.BL.DAO { }          // ReassignPolicyActionProcessor.cs
namespace Obvilix.Console.MMC.AntiExecutable.BL.DAO.MSSQL { }    // ReassignPolicyActionProcessor.cs
namespace Obvilix.Console.MMC.AntiExecutable.Resources { }       // AntiExecutableLoadin.cs
namespace Obvilix.Console.MMC.AntiExecutable.SharedLoadinForm { } // AntiExecutableLoadin.cs
namespace Obvilix.Console.MMC.Core.Utils { }                     // FilesDlg.cs
namespace Obvilix.Console.MMC.JitbitReports { }                  // AEServerConfiguration.cs
namespace Obvilix.Console.MMCClient { }                          // AEConfigUI.Designer.cs
namespace Obvilix.Console.Mmc { }                                // AntiExecutableLoadin.cs
namespace Obvilix.Console.SDK.Extensions { }                     // AntiExecutableLoadin.ServerInitialization.cs/.ReportsAndProductActions.cs
namespace Obvilix.Console.SDK.Server { }                         // AntiExecutableLoadin.ServerInitialization.cs/.ReportsAndProductActions.cs
namespace Obvilix.Core.LoadinServiceExtensions { }               // AEConfigUI*.cs, AntiExecutableLoadin.*.cs and others
namespace Obvilix.SDKHelper { }                                  // Loadin-Data.cs
namespace Obvilix.SDKLicensing { }                               // AEDBHandler.cs
namespace Obvilix.Console.MMC.AntiExecutable.AEPolicyConstants { } // ConsoleLoadinExtensions.cs (alias Configurations, not used)
namespace AE_NativeMethods { }                                   // AEWksInstallPropPageControl.cs
namespace Obvilix.Console.Common.Extensions { }                 // AlertsDlg.cs (047 declares it too; an empty namespace may stand twice)
