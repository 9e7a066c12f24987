/*
 * Declares private delegate types in one part of a partial form class that also subscribes to task
 * events; three take a single bool and one takes no arguments.
 */
namespace Obvilix.Console.MMC.AntiExecutable {
    using System;
    using System.Windows.Forms;
    using System.Security.AccessControl;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.CoreLib;

    public partial class AEConfigUI: CoreForm, Obvilix.Console.SDK.ITaskEventSubscriber {

        #region Types 
        private delegate void SetBtnState(bool i_bStatus);

        private delegate void SetBtnStateBL(bool i_bStatus);
        private delegate void EnableApplyBtnState(bool i_bVal);
        private delegate void VisibleUpdateLinkCallback();
        #endregion
    }
}
