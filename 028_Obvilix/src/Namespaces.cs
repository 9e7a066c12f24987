// Namespaces that 028's using lines name and that hold nothing of their own.
namespace Obvilix.Server.Core.Utils { }
namespace Obvilix.Console.ActiveDirectoryApi { }
namespace Obvilix.Core.FileManager { }
namespace Obvilix.Core.Server.AlertsManager { }
