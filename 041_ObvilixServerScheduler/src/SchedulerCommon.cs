namespace Obvilix.Server.Scheduler
{
    using Obvilix.Server.Common;

    internal static class SchedulerCommon
    {
        /// <summary>
        /// The schedules are kept beside the server's configuration.
        /// </summary>
        public static string PersistedSchedulesFilePath(string fileName)
        {
            return ServerConstants.ServerConfigPath + fileName;
        }
    }
}
