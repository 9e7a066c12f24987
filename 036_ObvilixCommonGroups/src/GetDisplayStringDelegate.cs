using Obvilix.Console.SDK;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Gives the text a status item shows for a workstation (the console's column text), which
    /// string clauses compare when asked to match the displayed value.
    /// </summary>
    public delegate string GetDisplayStringDelegate(StatusItemId statusItem, WorkstationStatus status);
}
