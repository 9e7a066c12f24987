using System;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// A change of a user's roles, as RoleManager publishes it and the console's proxy reads it
    /// back from the published event.
    /// </summary>
    public class RoleManagerEventArgs : EventArgs {
        public RoleManagerEventArgs( string user, string role, ERoleEventType eventType ) {
            User = user;
            Role = role;
            EventType = eventType;
        }

        public string User { get; private set; }
        public string Role { get; private set; }
        public ERoleEventType EventType { get; private set; }
    }
}
