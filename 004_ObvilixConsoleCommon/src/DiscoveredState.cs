/*
 * Flags enum of discovery states; Both equals Reported OR Discovered (22 | 8 = 30).
 */
namespace Obvilix.Console.Common
{
    using System;

    [Serializable]
    [Flags]
    public enum DiscoveredState
    {
        None = 0,
        Unknown = 1,
        Discovered = 8,
        Reported = 22,
        Both = 30,
    }
}
