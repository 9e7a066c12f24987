/*
 * Abstract base for report action processors. It passes null to the ActionProcessor base and keeps
 * an ActionInfo in a property. Subclasses must supply CreateReport for single-server and
 * multi-server consoles, while Create and GetActionParams throw NotImplementedException unless
 * overridden.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using System;
    using Obvilix.Console.SDK;

    abstract class ReportBase : ActionProcessor, IAEReportActionProcessor {
        protected ReportBase() : base(null) {
        }

        /// <summary>
        /// The given ActionInfo is stored in the property, not passed to the base constructor,
        /// which receives null here as well.
        /// </summary>
        protected ReportBase(ActionInfo actionInfo) : base(null) {
            ActionInfo = actionInfo;
        }
        
        public virtual ActionProcessor Create(ICoreServer console, ActionId action, INetworkCommunication netComm, ProductInfo pi) {
            throw new NotImplementedException();
        }
        public abstract ActionProcessor CreateReport(ICoreConsole console, ActionId action);
        public abstract ActionProcessor CreateReport(ICoreConsoleMultiServer multiClient, ActionId action);
        public virtual TaskActionParams GetActionParams() {
            throw new NotImplementedException();
        }

        public ActionInfo ActionInfo { get; set; }
    }
}
