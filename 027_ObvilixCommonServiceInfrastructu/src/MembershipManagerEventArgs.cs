using System;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// A change of a user (created, deleted, activated, deactivated) as the console's proxy reads
    /// it back from MembershipManager's published event.
    /// </summary>
    public class MembershipManagerEventArgs : EventArgs {
        public MembershipManagerEventArgs( string user, EMembershipEventType eventType ) {
            User = user;
            EventType = eventType;
        }

        public string User { get; private set; }
        public EMembershipEventType EventType { get; private set; }
    }
}
