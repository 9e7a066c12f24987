using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A property page that belongs to the console rather than to the server (see
    /// Loadin.ConsolePropertyPages).
    /// </summary>
    public abstract class CoreConsolePropertyPage : CorePropertyPage
    {
    }
}
