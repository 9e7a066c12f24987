using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Ids of the core loadin's actions. The console's task processor, the server's task processor
    /// and the core loadin compare actions against these instances (some with ==), so each id is
    /// made once here. Each id's name is the field's name, the form the database holds (047's
    /// DatabaseStorage selects remote launch tasks by ActionId 'remoteLaunchActionId').
    /// </summary>
    public static class CoreLoadinConstants
    {
        public static readonly ActionId wakeupActionId = CoreAction("wakeupActionId");
        public static readonly ActionId shutdownActionId = CoreAction("shutdownActionId");
        public static readonly ActionId restartActionId = CoreAction("restartActionId");
        public static readonly ActionId remoteLaunchActionId = CoreAction("remoteLaunchActionId");
        public static readonly ActionId pushAgentActionId = CoreAction("pushAgentActionId");
        public static readonly ActionId uninstallCoreActionId = CoreAction("uninstallCoreActionId");
        public static readonly ActionId upgradeCoreActionId = CoreAction("upgradeCoreActionId");
        public static readonly ActionId getStatusActionId = CoreAction("getStatusActionId");
        public static readonly ActionId checkWksOnlineStatusActionId = CoreAction("checkWksOnlineStatusActionId");
        public static readonly ActionId takeOverWorkstationActionId = CoreAction("takeOverWorkstationActionId");

        private static ActionId CoreAction(string name)
        {
            return new ActionId(ObvilixCoreConstants.CoreLoadinProductId, name);
        }
    }
}
