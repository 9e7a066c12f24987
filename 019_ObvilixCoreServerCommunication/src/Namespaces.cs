// Namespaces that this part's files import but that hold none of the types those files use;
// declared here so that the imports resolve.
namespace Obvilix.CoreServer.Communication.Enum { }
namespace Obvilix.CoreCommon.Logging { }
namespace Obvilix.Server.Common.Logging { }
namespace Obvilix.Core.Crypto { }
namespace Obvilix.Core.WorkstationCommunication { }
