using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
}
