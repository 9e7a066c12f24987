using System;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The core loadin's settings kept by the console.
    /// </summary>
    [Serializable]
    public class CoreLoadinConsoleConfiguration : ConsoleLoadinConfiguration
    {
        /// <summary>
        /// Whether the task views also list the tasks that loadins own (LoadinUser); off by default.
        /// </summary>
        public bool DisplayLoadinOwnedTasks { get; set; }

        public CoreLoadinConsoleConfiguration()
        {
            Product = ObvilixCoreConstants.CoreLoadinProductId;
        }
    }
}
