using System;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Action attributes that may put the core server among a task's targets: a server action run
    /// on the connected server, one run on every server, or an action sent to every workstation.
    /// TaskProcessor tests them against ActionInfo.Attributes, whose 32 bits (ActionAttributes)
    /// are all taken, and no loadin sets them; so they lie above bit 31, where no action carries
    /// them, and the core-server prompt then rests on AllowedServerActions alone.
    /// </summary>
    [Flags]
    public enum EActionAttributes : long
    {
        IsServerActionLocal = 0x100000000,
        IsServerActionGlobal = 0x200000000,
        TargetsEveryone = 0x400000000
    }
}
