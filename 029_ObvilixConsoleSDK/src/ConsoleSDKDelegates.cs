/*
 * Declares the callback signatures for matched event filters, alert model events and alert events,
 * each passing the sender first.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    public delegate void EventFilterMatchHandler(object sender, EventFilter filter, List<WorkstationProductEvent> events);
    public delegate void AlertModelEventHandler(object sender, AlertModelEvent args);
    public delegate void AlertEventHandler(object sender, AlertEvent args);
    
}
