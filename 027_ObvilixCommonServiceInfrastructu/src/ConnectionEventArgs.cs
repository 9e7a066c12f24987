/*
 * Event data for connection changes: an EConnectionError code and an optional exception.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure {
    public class ConnectionEventArgs : EventArgs {
        public EConnectionError ErrorCode { get; set; }
        public Exception        Exception { get; set; }
    }
}
