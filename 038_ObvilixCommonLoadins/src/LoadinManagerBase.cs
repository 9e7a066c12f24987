/*
 * Loads add-on "loadin" components from LoadinInfo records and keeps the created objects in
 * Loadins, with the core loadin first. It can also shut them all down in parallel within a time
 * limit. A static constructor hooks the AppDomain assembly-resolve event so that requests can be
 * answered from assemblies already loaded, and each name it cannot resolve is logged once.
 * CreateLoadins fills LoadinInfo through the overridable PrepareLoadinInfo and creates each object
 * through the overridable CreateAndAddLoadin. It then drops records that failed or fall outside
 * their console version range, and sorts both lists. Shutdown runs a background thread that gives
 * each loadin its own ShutdownHandler and waits until every one has signalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// Exactly one of CoreServer or CoreConsole is set, depending on which constructor was used,
    /// and CreateLoadins asserts this before creating each loadin.
    /// </summary>
    public class LoadinManagerBase
    {
        /// <summary>
        /// Names already reported as unresolved, so that each failure is logged only once. The list
        /// is static, so all instances share it.
        /// </summary>
        private static List<string> UnresolvedAssemblies;

        /// <summary>
        /// Runs once before the type is first used, so Tracer exists before either constructor's
        /// Assert, and the resolve handler is installed once for the whole AppDomain.
        /// </summary>
        static LoadinManagerBase()
        {
            Tracer = new Tracing("CoreCommon", "LoadinManager");
            UnresolvedAssemblies = new List<string> ();
            AppDomain.CurrentDomain.AssemblyResolve += HandleAssemblyResolve;
        }

        /// <summary>
        /// Any requested name that contains one of these, in any case and at any position, is
        /// declined without a lookup and without logging.
        /// </summary>
        private static readonly string[] excludedAssemblies = new string[] { "Microsoft.mshtml" };

        /// <summary>
        /// The runtime calls this after normal probing has failed. Returning null lets the load
        /// fail, and returning an assembly satisfies the request.
        /// </summary>
        private static System.Reflection.Assembly HandleAssemblyResolve (object sender, ResolveEventArgs args)
        {
            foreach (var excluded in excludedAssemblies) {
                if (args.Name.IndexOf (excluded, 0, StringComparison.InvariantCultureIgnoreCase) >= 0) {
                    return null;
                }
            }

            // Satellite resource assemblies and serializer assemblies are commonly probed and may
            // be absent, so they are declined silently.
            if (args.Name.Contains (".resources")) {
                return null;
            }

            if (args.Name.Contains (".XmlSerializers")) {
                return null;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies ()) {
                if (args.Name.Contains (assembly.GetName().Name + ",")) {
                    Tracer.Trace ("Resolved assembly manually: " + args.Name);
                    return assembly;
                }
            }

            // The key is the exact full display name including the version, so each distinct
            // version of an assembly is logged once.
            var logged = UnresolvedAssemblies.FirstOrDefault ((e) => {
                return e == args.Name;
            });

            if (logged == null) {
                UnresolvedAssemblies.Add (args.Name);
                Tracer.Error ("Unable to resolve assembly: " + args.Name);
            }

            return null;
        }

        protected static Tracing Tracer  {
            get;
            set;
        }

        protected ICoreServer CoreServer {
            get;
            set;
        }

        protected ICoreConsole CoreConsole {
            get;
            set;
        }

        public List<LoadinInfo>  LoadinInfo {
            get;
            private set;
        }

        public List<SDK.Loadin>  Loadins {
            get;
            private set;
        }

        public Obvilix.Console.SDK.Loadin CoreLoadin {
            get;
            private set;
        }

        /// <summary>
        /// Counts every created loadin, so a single entry (normally the core loadin) means that no
        /// other loadins were loaded.
        /// </summary>
        public bool HasNonCoreLoadins {
            get {
                return Loadins.Count > 1;
            }
        }

        /// <summary>
        /// Server-side constructor, which leaves CoreConsole null. Both lists stay empty until
        /// CreateLoadins runs.
        /// </summary>
        public LoadinManagerBase (ICoreServer coreServer)
        {
            Tracer.Assert (null == CoreConsole, "LoadinManagerBase 1");
            CoreServer = coreServer;
            LoadinInfo = new List<LoadinInfo> ();
            Loadins = new List<SDK.Loadin> ();
        }

        /// <summary>
        /// Console-side constructor, which leaves CoreServer null.
        /// </summary>
        public LoadinManagerBase (ICoreConsole coreConsole)
        {
            Tracer.Assert (null == CoreConsole, "LoadinManagerBase 2");

            CoreConsole = coreConsole;
            LoadinInfo = new List<LoadinInfo> ();
            Loadins = new List<SDK.Loadin> ();
        }

        /// <summary>
        /// Blocks the caller until every loadin has finished or been aborted. All loadins get
        /// maxDelay at the same time, so with three loadins and 10 s the wait is about 10 s, not 30
        /// s.
        /// </summary>
        public void Shutdown (TimeSpan maxDelay)
        {
            var thread = new System.Threading.Thread (ShutdownLoadinsThread);
            thread.Start (maxDelay);
            thread.Join ();        
        }

        public bool IsCoreLoadin (SDK.Loadin loadin)
        {
            // Compares product IDs, not references, and throws NullReferenceException if no core
            // loadin was ever created.
            return loadin.ProductInfo.ProductId == CoreLoadin.ProductInfo.ProductId;
        }

        /// <summary>
        /// Shuts down one loadin on its own thread and arms a timer that aborts that thread after
        /// MaxWait. FinishHandle is set when the thread ends, whatever the outcome.
        /// </summary>
        class ShutdownHandler {

            public System.Threading.AutoResetEvent FinishHandle {
                get;
                private set;
            }

            System.Threading.Thread ShutdownThread {
                get;
                set;
            }

            SDK.Loadin TargetLoadin {
                get;
                set;
            }

            Tracing Tracer {
                get;
                set;
            }

            TimeSpan MaxWait {
                get;
                set;
            }

            System.Threading.Timer AbortShutdownTimer {
                get;
                set;
            }

            /// <summary>
            /// The tracer doubles as the lock around AbortShutdownTimer. Every handler receives the
            /// same static Tracer, so all handlers share this one lock.
            /// </summary>
            object SyncLock {
                get {
                    return Tracer;
                }
            }

            public ShutdownHandler (Tracing tracer, TimeSpan maxWait, SDK.Loadin target)
            {
                Tracer = tracer;
                MaxWait = maxWait;
                TargetLoadin = target;
                // Due time and period are both maxWait, so the first callback comes after maxWait,
                // and that callback disposes the timer.
                AbortShutdownTimer = new System.Threading.Timer (AbortShutdownCallback, null, maxWait, maxWait);
                FinishHandle = new System.Threading.AutoResetEvent (false);
                ShutdownThread = new System.Threading.Thread (ShutdownLoadinThread);
                // The thread starts from the constructor, so creating a handler immediately begins
                // that loadin's shutdown.
                ShutdownThread.Start ();
            }

            void AbortShutdownCallback (object state)
            {
                lock (SyncLock) {
                    AbortShutdownTimer.Dispose ();
                    // Setting the field to null under the lock tells the finally block in
                    // ShutdownLoadinThread that the timer is already disposed.
                    AbortShutdownTimer = null;
                }

                // ShutdownThread is set to null after a normal return from Shutdown, so a callback
                // that comes after a clean finish has nothing to abort.
                if (ShutdownThread != null) {
                    ShutdownThread.Abort ();
                }
            }

            void ShutdownLoadinThread ()
            {
                try {
                    Tracer.Trace (string.Format ("Shutting down {0}", TargetLoadin.ProductInfo.DisplayName));
                    // The loadin receives the same limit in milliseconds, for example 30 s becomes
                    // 30000.
                    TargetLoadin.Shutdown ((int)MaxWait.TotalMilliseconds);
                    ShutdownThread = null;

                } catch (System.Threading.ThreadAbortException) {
                    // Reached when AbortShutdownCallback aborts this thread after MaxWait.
                    Tracer.Warning ("Could not finish shutting down " + TargetLoadin.ProductInfo.DisplayName + ", operation timed out after " + MaxWait.ToString ());

                } catch (Exception exception) {
                    Tracer.Error ("Unhandled exception while shutting down " + TargetLoadin.ProductInfo.DisplayName, exception);

                } finally {
                    // Set on every exit path, abort included, so WaitAll in ShutdownLoadinsThread
                    // receives one signal per handler.
                    FinishHandle.Set ();
                    lock (SyncLock) {
                        if (AbortShutdownTimer != null) {
                            AbortShutdownTimer.Dispose ();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the thread started by Shutdown. Each handler starts its loadin's shutdown as
        /// soon as it is constructed, so the loop starts them all before the single wait.
        /// </summary>
        void ShutdownLoadinsThread (object maxDelay)
        {
            try {
                if (Loadins.Count == 0) {
                    return;
                }

                List<ShutdownHandler> handlers = new List<ShutdownHandler> ();
                System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[Loadins.Count];
                int count = 0;

                foreach (SDK.Loadin loadin in Loadins) {
                    ShutdownHandler handler = new ShutdownHandler (Tracer, (TimeSpan)maxDelay, loadin);
                    handlers.Add (handler);
                    waitHandles [count++] = handler.FinishHandle;
                }

                // Returns once each handler has signalled, whether its loadin finished, threw or
                // was aborted.
                System.Threading.WaitHandle.WaitAll (waitHandles);

            } catch (System.Threading.ThreadAbortException) {
                Tracer.Warning ("Thread abort exception received while shutting down loadins");

            } catch (Exception exception) {
                Tracer.Error ("Unhandled exception while shutting down loadins", exception);
                throw;
            }
        }

        /// <summary>
        /// Linear search by product ID that traces and returns null when nothing matches. HasLoadin
        /// relies on that null.
        /// </summary>
        public virtual SDK.Loadin FindLoadin (ProductId product)
        {
            foreach (SDK.Loadin loadin in this.Loadins) {
                if (loadin.ProductInfo.ProductId == product) {
                    return loadin;
                }
            }
            Tracer.Trace ("Cannot find loadin for product: " + product);

            return null;
        }

        /// <summary>
        /// After CreateLoadins, LoadinInfo holds only the records whose loadin was created and
        /// passed the version check.
        /// </summary>
        public LoadinInfo FindLoadinInfo (ProductId product)
        {
            foreach (LoadinInfo loadinInfo in this.LoadinInfo) {
                if (loadinInfo.ProductId == product) {
                    return loadinInfo;
                }
            }
            Tracer.Trace ("Cannot find loadin info for product: " + product);

            return null;
        }

        public bool HasLoadin (ProductId product)
        {
            return (null != FindLoadin (product));
        }

        /// <summary>
        /// With bPrepareLoadinInfo true, LoadinInfo is rebuilt and Loadins is not cleared. With
        /// false, the existing LoadinInfo is reused and Loadins is emptied first. Each loadin is
        /// created before its version range is checked, so a version-rejected loadin has already
        /// been added to Loadins and only its LoadinInfo record is removed.
        /// </summary>
        public virtual void CreateLoadins (System.Globalization.CultureInfo culture, VersionNumber version, bool allowUI, bool bPrepareLoadinInfo = true)
        {
            List<LoadinInfo> loadinToBeRemoved = new List<LoadinInfo> ();

            if (bPrepareLoadinInfo) {
                PrepareLoadinInfo ();
            } else {
                Loadins.Clear ();
            }
            // Failed records are collected and removed after the loop, because the list cannot
            // change while it is being enumerated.
            foreach (LoadinInfo loadin in this.LoadinInfo) {
                try {
                    Tracer.Assert (((CoreConsole != null || CoreServer != null) && !(CoreConsole != null && CoreServer != null)), "CreateLoadins");
                    CreateAndAddLoadin (loadin, culture, allowUI);

                    // A null bound means no limit on that side. For example, console 3.2 with
                    // minimum 3.0 and maximum 3.1 passes the first test and fails the second.
                    if (loadin.MinimumConsoleVersion != null && VersionNumber.LessThan (version, loadin.MinimumConsoleVersion, true)) {
                        string msg = String.Format ("The current console version ({0}) is less than the minimum required console version ({1}) for product: {2}.", version.ToString (), loadin.MinimumConsoleVersion.ToString (), loadin.DisplayName);
                        throw new ConsoleException (msg);
                    } else if (loadin.MaximumConsoleVersion != null && VersionNumber.GreaterThan (version, loadin.MaximumConsoleVersion, true)) {
                        string msg = String.Format ("The current console version ({0}) is greater than the maximum allowed console version ({1}) for product: {2}.", version.ToString (), loadin.MaximumConsoleVersion.ToString (), loadin.DisplayName);
                        throw new ConsoleException (msg);
                    }
                } catch (ConsoleException ex) {
                    Tracer.Error (ex);
                    loadinToBeRemoved.Add (loadin);
                } catch (Exception ex) {
                    if (ex.InnerException != null && ex.InnerException.Message != null)
                        Tracer.Error ("Failed to load the loadin in the following dll: " + loadin.LoadinDllPath, ex);
                    else {
                        Tracer.Error ("Failed to load the loadin in the following dll: " + loadin.LoadinDllPath, ex);
                    }
                    loadinToBeRemoved.Add (loadin);
                }
            }
            Tracer.Trace ("Finished creating loadins");
            foreach (LoadinInfo loadinInfo in loadinToBeRemoved) {
                LoadinInfo.Remove (loadinInfo);
            }
            SortLoadins ();
        }

        /// <summary>
        /// Replaces LoadinInfo completely with the records LoadinInfoManager prepares for
        /// CoreConsole.
        /// </summary>
        protected virtual void PrepareLoadinInfo ()
        {
            this.LoadinInfo = LoadinInfoManager.PrepareLoadins (CoreConsole, false);
        }

        /// <summary>
        /// Orders both lists by display name and then moves the core entry to the front. For
        /// example, Zeta, Alpha and Core (core) become Core, Alpha, Zeta.
        /// </summary>
        void SortLoadins ()
        {
            if (this.LoadinInfo.Count > 0) {
                // Sort the loadins
                this.LoadinInfo = this.LoadinInfo.OrderBy ((LoadinInfo loadinInfo) => loadinInfo.DisplayName).ToList ();
                int index = this.LoadinInfo.FindIndex ((LoadinInfo loadinInfo) => loadinInfo.IsCoreLoadin);
                if (index >= 0) {
                    LoadinInfo coreLoadin = this.LoadinInfo [index];
                    this.LoadinInfo.RemoveAt (index);
                    this.LoadinInfo.Insert (0, coreLoadin);
                }
            }

            if (this.Loadins.Count > 0) {
                this.Loadins = this.Loadins.OrderBy ((Obvilix.Console.SDK.Loadin loadin) => loadin.ProductInfo.DisplayName).ToList ();
                // Found by reference. If CoreLoadin is null or absent from the list, IndexOf
                // returns -1 and the alphabetical order is kept.
                int index = this.Loadins.IndexOf (CoreLoadin);
                if (index >= 0) {
                    this.Loadins.RemoveAt (index);
                    this.Loadins.Insert (0, CoreLoadin);
                }
            }
        }

        /// <summary>
        /// Stores the core instance in CoreLoadin. LoadinManagerServer overrides this to also
        /// attach an action handler.
        /// </summary>
        protected virtual SDK.Loadin CreateAndAddLoadin (LoadinInfo loadin, System.Globalization.CultureInfo culture, bool allowUI)
        {
            Tracer.Trace (string.Format ("Creating instance of Loadin from: {0}", loadin.LoadinDllPath));
            SDK.Loadin newLoadin = loadin.CreateLoadinObject (culture, allowUI);

            if (loadin.IsCoreLoadin) {
                CoreLoadin = newLoadin;
            }

            this.Loadins.Add (newLoadin);

            return newLoadin;
        }
    }
}
