using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Settings of a loadin kept by the console.
    /// </summary>
    [Serializable]
    public class ConsoleLoadinConfiguration : LoadinConfiguration
    {
        public ConsoleLoadinConfiguration()
        {
        }
    }
}
