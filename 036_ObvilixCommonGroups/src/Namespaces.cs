// Namespaces that 036's files import and that hold nothing they use: declared here so that the
// using lines resolve.
namespace Obvilix.Console.SDK.Groups.Comparisons { }
namespace Obvilix.Console.SDK.Utilities { }
namespace Obvilix.Common.SharedEnvironment { }
namespace Obvilix.NetworkDiscovery { }
