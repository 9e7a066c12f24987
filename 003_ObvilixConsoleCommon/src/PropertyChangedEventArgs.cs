using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Carries a watched setting's value before and after a change to the handlers subscribed to
    /// it (see PropertyValueChangedHandler).
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
    }
}
