/*
 * Records, per thread, the caller context for an outgoing proxy call. Construction pushes onto a
 * chain through Previous and disposal restores it, so nested scopes unwind in reverse order.
 */
namespace Obvilix.CoreWorkstation
{
    using System;

    internal class LocalUsingScope : Disposable
    {
        [ThreadStatic]
        private static LocalUsingScope m_CurrentScope;

        internal static LocalUsingScope Current
        {
            get
            {
                return m_CurrentScope;
            }
        }

        private LocalUsingScope Previous { get; set; }

        /// <summary>
        /// This is the caller context that GetServiceContext returns while no LocalServiceScope is
        /// active.
        /// </summary>
        public IPCServiceContext Service { get; private set; }

        internal LocalUsingScope(IPCServiceContext service)
        {
            Service = service;
            Previous = Current;
            m_CurrentScope = this;
        }

        protected override void ManagedDispose()
        {
            m_CurrentScope = Previous;
            base.ManagedDispose();
        }
    }
}
