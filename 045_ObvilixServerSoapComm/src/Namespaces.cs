// Namespaces that this part's files import but that hold none of the types those files use;
// declared here so that the imports resolve.
namespace Obvilix.Console.Engines { }
namespace Obvilix.Console.SDK.Common.Security.Types { }
