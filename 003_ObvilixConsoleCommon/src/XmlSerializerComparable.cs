using System;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// A settings item kept inside other settings (for example one entry of a dictionary of
    /// column settings); it reads and writes as XmlSerializerBase does and two items are equal when
    /// their settings are.
    /// </summary>
    [Serializable]
    public abstract class XmlSerializerComparable : XmlSerializerBase
    {
    }
}
