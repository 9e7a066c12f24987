using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Fires once, at FireTime.
    /// </summary>
    [Serializable]
    public class OneTimeTrigger : TimeTrigger
    {
        protected internal OneTimeTrigger(DateTime fireTime)
            : base(fireTime)
        {
        }

        public override bool Recurrent
        {
            get { return false; }
        }

        public override TimeSpan MinimumRecurrenceInterval
        {
            get { return TimeSpan.MaxValue; }
        }

        protected override bool IsFiringDay(DateTime day)
        {
            return day == FireTime.Date;
        }
    }
}
