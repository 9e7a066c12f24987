using System;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// A server event as its publisher raises it and the event client hands it on: the event's
    /// name (what subscribers select on, e.g. "MembershipManager") and its values.
    /// </summary>
    public class PublishedEventArgs : EventArgs {
        public PublishedEventArgs( string name, ServerEventInfo details ) {
            Name = name;
            Details = details;
        }

        public string Name { get; private set; }
        public ServerEventInfo Details { get; private set; }
    }
}
