// Namespaces that 047's files import and that no part declares with anything they use:
// declared here so that the using lines resolve.
namespace Obvilix.CoreServer { }
namespace Obvilix.CoreServer.Services { }
namespace Obvilix.CoreServer.Remediation { }
namespace Obvilix.CoreServer.Reports.Database { }
namespace Obvilix.CoreServer.OpCodes { }
namespace Obvilix.CoreServer.OpCodes.TaskInformation { }
namespace Obvilix.CoreServer.CommonTypes.Communication { }
namespace Obvilix.CoreServer.CommunicationProvider { }
namespace Obvilix.Core.Server.WCACommunication { }
namespace Obvilix.Console.SDK.ServerManagement { }
namespace Obvilix.Console.SDK.ClientManagement { }
namespace Obvilix.Console.SDK.Tasks { }
namespace Obvilix.Console.SDK.Loadins { }
namespace Obvilix.Console.Common.Exceptions { }
namespace Obvilix.Console.Common.Search.Groups { }
namespace Obvilix.Console.Common.Search.ClientManagement { }
namespace Obvilix.Console.Common.Extensions { }
namespace Obvilix.Console.Common.Overlay { }
namespace Obvilix.Console.UserStorePlugin { }
namespace Obvilix.Server.Core.ServiceHelpers { }
namespace Obvilix.Core.WorkstationCommunication.DatastructConvert { }
namespace Obvilix.Core.WorkstationCommunication.Core { }
namespace Obvilix.Infrastructure.WorkstationCommunication { }
