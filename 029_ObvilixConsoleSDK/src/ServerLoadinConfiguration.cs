using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Settings of a loadin kept by the core server.
    /// </summary>
    [Serializable]
    public class ServerLoadinConfiguration : LoadinConfiguration
    {
        public ServerLoadinConfiguration()
        {
        }
    }
}
