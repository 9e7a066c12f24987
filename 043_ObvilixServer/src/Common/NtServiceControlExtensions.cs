using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Provides extensions for controling Windows NT services.
    /// </summary>
    public static class NtServiceControlExtensions
    {
        [DllImport("advapi32.dll", EntryPoint = "ChangeServiceConfig2W")]
        static extern bool ChangeServiceFailureActions(IntPtr hService, int dwInfoLevel,
            [MarshalAs(UnmanagedType.Struct)] ref SERVICE_FAILURE_ACTIONS lpInfo);

        [DllImport("advapi32.dll", EntryPoint = "QueryServiceConfig2W", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool QueryServiceConfig2( IntPtr hService, uint dwInfoLevel, IntPtr buffer, uint cbBufSize, out uint pcbBytesNeeded);

        [DllImport("Kernel32.dll")]
        private static extern int GetLastError();


        const int SERVICE_ALL_ACCESS = 983551;
        const int SC_MANAGER_ALL_ACCESS = 983103;
        const int SERVICE_CONFIG_DESCRIPTION = 1;
        const int SERVICE_CONFIG_FAILURE_ACTIONS = 2;
        const int SERVICE_NO_CHANGE = -1;
        const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Field order and types must match the native SERVICE_FAILURE_ACTIONS layout; reordering
        /// breaks marshaling in both directions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SERVICE_FAILURE_ACTIONS
        {
            public int dwResetPeriod;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpRebootMsg;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpCommand;
            public int cActions;
            public IntPtr lpsaActions;
        }

        /// <summary>
        /// Sets restart recovery actions for a service if it has no recovery actions configured.
        /// </summary>
        /// <param name="controller">The service in question.</param>
        /// <param name="restarts">Optional amount of restarts to perform (default 10).</param>
        public static void SetCoreRecovery(this ServiceController controller, int restarts = 10)
        {
            // Set number of retries:
            var recoveryActions = controller.GetRecoveryActions();
            // Runs only when no actions exist, so recovery settings already configured on the
            // service are left untouched.
            if (!recoveryActions.Any())
            {
                var actions = new List<ServiceFailureAction>();
                for (int i = 0; i < restarts; i++)
                    actions.Add(ServiceFailureAction.SC_ACTION_RESTART);

                // Each restart waits 3 seconds; with the default 10 restarts, failures 1 through
                // 10 each get a restart.
                controller.SetRecoveryActions(actions, TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Sets the recovery action for a service.
        /// </summary>
        /// <param name="controller">The service in question.</param>
        /// <param name="actions">The actions that will be performed after a failure, in order.
        /// If the second failure required actions, the first action in this collection will be used; if the third failure requires an action, the second action in the collection will be used; and so on. 
        /// If a failure occurs and the number of failures is greater than the number of actions in the list, the service will perform the last action in the list each time it fails.</param>
        /// <param name="delay">Delay before each action.</param>
        /// <param name="daysBeforeFailureReset">Number of days of no failures before the counter will be reset.</param>
        public static void SetRecoveryActions(this ServiceController controller, IEnumerable<ServiceFailureAction> actions,
            TimeSpan delay, int daysBeforeFailureReset = 0)
        {
            // Fractional milliseconds are truncated, so 1.5 ms becomes 1.
            int delayMs = (int)delay.TotalMilliseconds;

            var ints = new List<int>();
            foreach (var action in actions)
            {
                ints.Add((int)action);
                // The native action array is flat pairs of (action type, delay in ms), so 3
                // actions become 6 ints.
                ints.Add(delayMs);
            }

            var actionsArray = ints.ToArray();

            // Each int takes 4 bytes, so 3 actions, which are 6 ints, need 24 bytes.
            IntPtr actionsPtr = Marshal.AllocHGlobal(actionsArray.Length * 4);
            try
            {
                Marshal.Copy(actionsArray, 0, actionsPtr, actionsArray.Length);
                SERVICE_FAILURE_ACTIONS fa;
                // This counts actions, not ints, and enumerates the sequence a second time, so it
                // must yield the same items both times.
                fa.cActions = actions.Count();
                fa.dwResetPeriod = (int)TimeSpan.FromDays(daysBeforeFailureReset).TotalSeconds;
                fa.lpCommand = null;
                fa.lpRebootMsg = null;
                fa.lpsaActions = actionsPtr;

                IntPtr service = controller.ServiceHandle.DangerousGetHandle();

                bool success = ChangeServiceFailureActions(service, SERVICE_CONFIG_FAILURE_ACTIONS, ref fa);

                if ( !success )
                {
                    int err = GetLastError();
                    if ( err == ERROR_ACCESS_DENIED  )
                        throw new COMException("Access denied while setting failure actions.", err);
                    else
                        throw new COMException("Unknown error while setting failure actions.", err);
                }

            }
            finally
            {
                // Free the allocated memory.
                Marshal.FreeHGlobal(actionsPtr);
                actionsPtr = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Gets the recovery actions for this service.
        /// </summary>
        /// <param name="controller">The service in question.</param>
        /// <returns>An enumerable collection of ServiceFailureActions, in order.
        /// If the second failure required actions, the first action in this collection will be used; if the third failure requires an action, the second action in the collection will be used; and so on. 
        /// If a failure occurs and the number of failures is greater than the number of actions in the list, the service will perform the last action in the list each time it fails.</returns>
        public static IEnumerable<ServiceFailureAction> GetRecoveryActions(this ServiceController controller)
        {
            uint bytesNeeded;
            
            var handle = controller.ServiceHandle.DangerousGetHandle();
            // This first call passes no buffer and only reports the size needed; its failure is
            // expected.
            QueryServiceConfig2(handle, SERVICE_CONFIG_FAILURE_ACTIONS, IntPtr.Zero, 0, out bytesNeeded);
            IntPtr ptr = Marshal.AllocHGlobal((int)bytesNeeded);
            QueryServiceConfig2(handle, SERVICE_CONFIG_FAILURE_ACTIONS, ptr, bytesNeeded, out bytesNeeded);
            // lpsaActions points inside the ptr buffer, so the actions must be read before that
            // buffer is freed.
            SERVICE_FAILURE_ACTIONS fa = (SERVICE_FAILURE_ACTIONS)Marshal.PtrToStructure(ptr, typeof(SERVICE_FAILURE_ACTIONS));
            var ret = new List<ServiceFailureAction>();

            int offset = 0;
            for (int i = 0; i < fa.cActions; i++)
            {
                int action = Marshal.ReadInt32(fa.lpsaActions, offset);
                ret.Add((ServiceFailureAction)action);
                // Each entry is 8 bytes (type then delay); only the type is read and the delay is
                // skipped.
                offset += 8;
            }

            Marshal.FreeHGlobal(ptr);

            return ret;
        }



        
    }
}
