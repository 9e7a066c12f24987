using System;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// The Windows Task Scheduler (mstask) object: activates and deletes the tasks of the
    /// Scheduled Tasks folder. Methods are in vtable order; those not called are declared so the
    /// ones after them land at their slots.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("148BD527-A2AB-11CE-B11F-00AA00530503")] // SchedulerGUID.ITaskScheduler
    internal interface ITaskScheduler
    {
        void SetTargetComputer([In, MarshalAs(UnmanagedType.LPWStr)] string Computer);

        void GetTargetComputer(out IntPtr Computer);

        void Enum([MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems EnumWorkItems);

        [PreserveSig]
        int Activate([In, MarshalAs(UnmanagedType.LPWStr)] string Name, [In] ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object obj);

        [PreserveSig]
        int Delete([In, MarshalAs(UnmanagedType.LPWStr)] string Name);
    }

    /// <summary>
    /// The Task Scheduler's class object.
    /// </summary>
    [ComImport]
    [Guid("148BD52A-A2AB-11CE-B11F-00AA00530503")] // SchedulerGUID.CTaskScheduler
    internal class CTaskScheduler
    {
    }
}
