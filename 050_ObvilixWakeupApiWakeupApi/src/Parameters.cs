/*
 * Holds the objects the WakeupApiImpl constructor builds once (ServerStandin, core loadin, wake-up
 * action description, task processor and groups manager) so its query and wake-up methods can
 * share them.
 */
namespace Obvilix.WakeupApi.WakeupApi
{
    using Obvilix.Common.Groups;
    using Obvilix.Console.Common;
    using Obvilix.Console.MMC;
    using Obvilix.Console.SDK;

    public class Parameters
    {
        #region Member variables
        //------------------------------------------------------------------
        public ServerStandin serverStandin;
        public CoreLoadin coreLoadin;
        public ActionInfo wakeUpActionInfo;
        public ITaskProcessor taskProcessorHelper;
        public WorkstationGroupsManagerServer groupManager;
        //---------------------------------------------------------------------
        #endregion
    }
}
