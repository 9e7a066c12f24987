// Namespaces that 050's WebWakeupImpl.cs names in using lines and that no part holds a type of.
namespace Obvilix.ServiceInfrastructure.ServiceContracts.MachineServices { }
namespace Obvilix.WakeupApi.ServerCommon { }
