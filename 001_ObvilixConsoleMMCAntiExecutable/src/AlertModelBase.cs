/*
 * Abstract base for alert models: each subclass implements the check-and-add step, and every
 * instance starts enabled and owns its own tracer.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    public abstract class AlertModelBase
    {
        ///<summary>
        /// Checks and adds alert if required.
        ///</summary>
        public abstract void CheckAndAddAlertIfRequired();
        protected AlertModelBase(){}
        public bool IsEnabled = true;
        protected Obvilix.Console.Common.Tracing _Tracer = new Obvilix.Console.Common.Tracing("AntiExecutable Loadin","AlertModelBase");
    }
}
