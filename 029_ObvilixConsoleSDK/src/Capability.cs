using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// One named feature the core offers its loadins, with its value (such as
    /// IMPLEMENTS_LOCK_KEYBOARD_AND_MOUSE = true).
    /// </summary>
    [Serializable]
    public class Capability
    {
        public Capability(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}
