using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifiers and limits of the core product that the SDK and every loadin share.
    /// </summary>
    public static class ObvilixCoreConstants
    {
        /// <summary>
        /// The core's own product id (the core loadin).
        /// </summary>
        public static readonly ProductId CoreLoadinProductId = new ProductId(new Guid("{B6267655-C0DE-4057-B801-F9FF8612A9C9}"));

        /// <summary>
        /// The shortest active time an action behaviour may have, in minutes.
        /// </summary>
        public const int ActionBehaviour_MinMinutes = 1;

        /// <summary>
        /// Stands for every workstation in an event filter.
        /// </summary>
        public static readonly WorkstationId AnyWorkstationId = new WorkstationId(Guid.Empty);

        public const string standardExportReportActionName = "exportReport";
        public static readonly ActionId printReportActionId = new ActionId(CoreLoadinProductId, "printReport");
        public static readonly ActionId emailReportActionId = new ActionId(CoreLoadinProductId, "emailReport");

        /// <summary>
        /// What the core offers its loadins beyond the SDK. None of the suite's parts implements
        /// one (a loadin drops its own keyboard-and-mouse lock actions only when the core names
        /// IMPLEMENTS_LOCK_KEYBOARD_AND_MOUSE), so the list is empty.
        /// </summary>
        public static readonly Capability[] g_CoreCapabilities = new Capability[0];
    }
}
