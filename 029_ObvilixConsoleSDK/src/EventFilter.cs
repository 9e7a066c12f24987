using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Which product events on which workstations a subscriber is told of. Made by the server's
    /// IEventFilterFactory; filters that select the same events are equal.
    /// </summary>
    [Serializable]
    public abstract class EventFilter
    {
    }
}
