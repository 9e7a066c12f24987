/*
 * Handler signature for WcfObjectFactory's Opened, Faulted and Closed events.
 */
namespace Obvilix.Common.ServiceInfrastructure {
    public delegate void ConnectionChangedDelegate( object sender, ConnectionEventArgs args );
}
