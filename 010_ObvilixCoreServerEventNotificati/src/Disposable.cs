namespace Obvilix.Core.Server.EventNotification
{
    /// <summary>
    /// Class for enforcing an IDisposable pattern, with children overriding methods  appropriately.
    /// </summary>
    public abstract class Disposable : System.IDisposable
    {
        /// <summary>
        /// Override this to release managed resources
        /// </summary>
        protected abstract void ReleaseManagedResources ();

        /// <summary>
        /// Override this to release unmanaged resources.
        /// </summary>
        protected abstract void ReleaseUnmanagedResources ();

        /// <summary>
        /// Constructor - set disposed flag to false
        /// </summary>
        public Disposable ()
        {
            disposed = false;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Disposable ()
        {
            DisposeUnmanagedResources ();
        }

        /// <summary>
        /// Called by Framework code, or an application, to release resources deterministically (through the IDisposable interface). [alternate to calling the destructor]
        /// Calls both release resource methods on the object.
        /// </summary>
        public void Dispose ()
        {
            // Runs at most once per instance: later calls see the disposed flag and do nothing.
            DisposeManagedAndUnmanagedResources ();
        }

        /// <summary>
        /// Calls both release resource methods on the object, ensuring the object is in a disposed state.
        /// </summary>
        private void DisposeManagedAndUnmanagedResources ()
        {
            // The flag is set in finally, so a release method that throws still leaves the object
            // disposed and it is never retried.
            if (!disposed)
            {
                try
                {
                    ReleaseManagedResources ();
                    ReleaseUnmanagedResources ();
                }
                finally
                {                    
                    // Suppressing the finalizer keeps it from releasing unmanaged
                    // resources a second time.
                    System.GC.SuppressFinalize (this);
                    disposed = true;
                }
            }
        }

        /// <summary>
        /// Releases still allocated unmanaged resources by calling the appropriate method,
        /// ensuring the object is in a disposed state.
        /// </summary>
        private void DisposeUnmanagedResources ()
        {
            // This path releases only unmanaged resources; the finalizer calls it.
            if (!disposed)
            {
                try
                {
                    ReleaseUnmanagedResources ();
                }
                finally
                {
                    disposed = true;
                }
            }
        }

        private bool disposed;

    }
}
