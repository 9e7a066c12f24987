// SDK namespaces that the suite's files import but that hold none of the types those files use;
// declared here so that the imports resolve.
namespace Obvilix.Console.SDK.Caches { }
namespace Obvilix.Console.SDK.Common { }
namespace Obvilix.Console.SDK.Configuration.Common { }
namespace Obvilix.Console.SDK.CoreLib { }
namespace Obvilix.Console.SDK.Executors { }
namespace Obvilix.Console.SDK.Extensions.Client { }
namespace Obvilix.Console.SDK.Interfaces { }
namespace Obvilix.Console.SDK.JobManager { }
namespace Obvilix.Console.SDK.Loadins { }
namespace Obvilix.Console.SDK.LowLevelServices { }
namespace Obvilix.Console.SDK.PCI { }
namespace Obvilix.Console.SDK.Server.ConsoleCommunication { }
namespace Obvilix.Console.SDK.Services { }
namespace Obvilix.Console.SDK.Tables { }
namespace Obvilix.Console.SDK.TaskManagement { }
namespace Obvilix.Console.SDK.TaskStateProcessing { }
namespace Obvilix.Console.SDK.Tasks { }
namespace Obvilix.Console.SDK.Types { }
namespace Obvilix.Console.SDK.Utils { }
namespace Obvilix.Console.SDK.WolRelay { }
