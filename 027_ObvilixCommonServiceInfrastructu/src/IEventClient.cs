/*
 * Client-side event subscription: a callback is registered under a name and removed by passing the
 * same delegate.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure {
    public interface IEventClient {
        void Subscribe( string name, Action<object, PublishedEventArgs> callback);
        void Unsubscribe( Action<object, PublishedEventArgs> callback );
    }
}
