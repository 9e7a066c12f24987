/*
 * Source of published events, delivered to handlers through the OnEvent event.
 */
using System;

namespace Obvilix.Common.ServiceInfrastructure {
    public interface IEventPublisher {
        event Action<object, PublishedEventArgs> OnEvent;
    }
}
