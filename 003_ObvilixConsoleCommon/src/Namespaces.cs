// Namespaces under Obvilix.Console.Common that files name in a using directive but whose types
// none of the parts use; declared so those using lines compile.
namespace Obvilix.Console.Common.AntiExecutable { }   // 001 AntiExecutableLoadin.ServerInitialization.cs
namespace Obvilix.Console.Common.Data { }             // 001 TEMActionProcessor.cs
namespace Obvilix.Console.Common.Licensing { }        // 001 AntiExecutableLoadin.ListsInstallsAndReports.cs
namespace Obvilix.Console.Common.RDBHelpers { }       // 001 AntiExecutableLoadin.ServerInitialization.cs
namespace Obvilix.Console.Common.ServiceInterface { } // 001 MigrationHelper.cs
namespace Obvilix.Console.Common.Threading { }        // 031 AlertsManagerClient.cs
namespace Obvilix.Console.Common.Toolkit { }          // 050 WebWakeupImpl.cs
namespace Obvilix.Console.Common.Utilities { }        // 038 LoadinConfigurationRepository.cs
namespace Obvilix.Console.Common.Utility { }          // 001 AELoadinActionResult.cs
