using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Leaves a property out when two XmlSerializerBase settings objects are compared, e.g. the
    /// encrypted bytes of a password, which differ on every encryption of the same text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NoEvaluateAttribute : Attribute
    {
    }
}
