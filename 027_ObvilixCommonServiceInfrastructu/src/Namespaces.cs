// Namespaces that this part's files import but that hold none of the types those files use;
// declared here so that the imports resolve.
namespace CommonTypes.Helpers { }
namespace Obvilix.Common.Types { }
namespace Obvilix.Common.ServiceInfrastructure.Security { }
