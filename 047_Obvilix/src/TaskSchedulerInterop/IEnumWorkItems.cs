using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// Enumerates the tasks in the Scheduled Tasks folder.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("148BD528-A2AB-11CE-B11F-00AA00530503")] // SchedulerGUID.IEnumWorkItems
    internal interface IEnumWorkItems
    {
        /// <summary>
        /// Returns a specified number of task names.
        /// </summary>
        /// <param name="RequestCount">[in] Contains the number of tasks for which to get names.</param>
        /// <param name="Names">[out] An array that contains the task names. The array contains less than the requested number of names if fewer names remain in the enumeration or if an error occurs.</param>
        /// <param name="Fetched">[out] Contains the number of tasks picked up from the enumeration.</param>
        /// <returns>An HRESULT.</returns>
        /// <remarks>
        /// <note type="caller">
        /// The caller must free each string in the array by calling the CoTaskMemFree function, and must free the array itself by calling CoTaskMemFree.
        /// </note>
        /// </remarks>
        [PreserveSig] 
        int Next([In] uint RequestCount, out System.IntPtr Names, out uint Fetched);

        /// <summary>
        /// Skips a specified number of tasks in the enumeration.
        /// </summary>
        /// <param name="Count">[in] The number of tasks to be skipped.</param>
        void Skip([In] uint Count);
        
        /// <summary>
        /// Resets the enumeration offset to the beginning of the list.
        /// </summary>
        /// <remarks>
        /// <note type="caller">
        /// If the number of tasks in the folder changes after the index has been reset, the enumeration may contain tasks that were added, and may not contain tasks that were deleted.
        /// </note>
        /// </remarks>
        void Reset();

        /// <summary>
        /// Creates a copy of the enumeration with the same enumeration position as the current enumeration.
        /// </summary>
        /// <param name="EnumWorkItems">[out, retval] The IEnumWorkItems interface for the copy of the enumeration.</param>
        void Clone([MarshalAs(UnmanagedType.Interface)] out IEnumWorkItems EnumWorkItems);
    }
}
