namespace Obvilix.Console.MMC
{
    /// <summary>
    /// The console host's client for one remote Core Server, named "host:port".
    /// </summary>
    public class ConsoleServiceClient : CoreServiceClient
    {
        public ConsoleServiceClient(IMultiClientHost console, string remoteHost)
            : base(console, remoteHost)
        {
        }
    }
}
