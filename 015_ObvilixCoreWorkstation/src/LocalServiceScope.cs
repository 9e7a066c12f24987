/*
 * Keeps a per-thread stack of in-process service calls. The constructor pushes the new scope by
 * saving Current as Previous and making itself Current, and disposal pops back to Previous.
 */
namespace Obvilix.CoreWorkstation
{
    using System;

    internal class LocalServiceScope : Disposable
    {
        [ThreadStatic]
        private static LocalServiceScope m_CurrentScope;

        internal static LocalServiceScope Current
        {
            get
            {
                return m_CurrentScope;
            }
        }

        private LocalServiceScope Previous { get; set; }

        public IPCServiceContext Callee { get; private set; }

        public IPCServiceContext Caller { get; private set; }

        #region Constructors and Destructors

        internal LocalServiceScope(IPCServiceContext callee, IPCServiceContext caller)
        {
            Callee = callee;
            Caller = caller;

            // Scopes must be disposed in reverse order of creation on the same thread, as a using
            // block does; otherwise Current is restored to the wrong scope.
            Previous = Current;
            m_CurrentScope = this;
        }

        #endregion

        #region Methods

        protected override void ManagedDispose()
        {
            m_CurrentScope = Previous;
            base.ManagedDispose();
        } 

        #endregion
    }
}
