namespace Obvilix.Server.Scheduler
{
    using System;

    /// <summary>
    /// Identifies an event definition; action definitions and event instances refer to their
    /// event by it.
    /// </summary>
    [Serializable]
    public class EventID : IComparable<EventID>
    {
        public EventID()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; private set; }

        public int CompareTo(EventID other)
        {
            return other == null ? 1 : Id.CompareTo(other.Id);
        }

        public override bool Equals(object obj)
        {
            EventID other = obj as EventID;
            return other != null && Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return Id.ToString("B");
        }
    }
}
