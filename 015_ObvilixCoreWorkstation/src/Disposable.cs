using System;

namespace Obvilix.CoreWorkstation
{
    public class Disposable : IDisposable
    {
        protected bool Disposed { get; private set; }

        protected Disposable()
        {
            Disposed = false;
        }

        ~Disposable()
        {
            // Finalizer for unmanaged resources
            UnmanagedDispose();
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                ManagedDispose();
                UnmanagedDispose();
                Disposed = true;
                GC.SuppressFinalize(this); // no finalize required
            }
        }

        /// <summary>
        /// Called by Dispose() to release managed resources
        /// </summary>
        protected virtual void ManagedDispose()
        {
        }

        /// <summary>
        /// Called by Dispose() and finalizer to release unmanaged resources
        /// </summary>
        protected virtual void UnmanagedDispose()
        {
        }
    }
}
