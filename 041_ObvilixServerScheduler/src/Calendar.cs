namespace Obvilix.Server
{
    using System;
    using System.Collections.Generic;
    using Obvilix.Server.Scheduler;

    /// <summary>
    /// A named set of scheduled events. The scheduler keeps one default calendar and may import
    /// or merge others. Declared in Obvilix.Server so that the trigger infos, which import
    /// System.Globalization inside the Scheduler namespace, still see the framework's Calendar.
    /// </summary>
    [Serializable]
    public abstract class Calendar
    {
        protected Calendar(string name)
        {
            Name = name;
            ID = Guid.NewGuid().ToString("B");
            Events = new List<EventDefinition>();
        }

        public string Name { get; private set; }

        public string ID { get; private set; }

        public List<EventDefinition> Events { get; private set; }

        public abstract SchedulerErrorCodes AddEvent(EventDefinition eventToAdd);

        public abstract SchedulerErrorCodes DeleteEvent(EventDefinition eventToDelete);

        public override bool Equals(object obj)
        {
            Calendar other = obj as Calendar;
            return other != null && ID.Equals(other.ID);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
