/*
 * Holds P/Invoke declarations for the netapi32 server-enumeration API and small wrappers around
 * them. EnumerateServers makes one NetServerEnum call at level 101, which hands back a native
 * buffer of SERVER_INFO_101 records along with the number of records read.
 * StructSize_SERVER_INFO_101 gives the marshaled size of one record for stepping through that
 * buffer, and FreeBuffer releases it and resets the pointer. A buffer obtained from
 * EnumerateServers has to be freed before the same variables are passed in again, because
 * EnumerateServers asserts that they are zero.
 */
using System;
using Obvilix.Console.Common;
using System.Runtime.InteropServices;

namespace Obvilix.Server.DiscoveryGroupsManager
{
    public class NetApi32
    {
        #region Defined Constants
		/// <summary>
		/// Applied to version_major to isolate the major version number from the other bits that
		/// the field carries.
		/// </summary>
		public const uint MAJOR_VERSION_MASK            = 0x0F;

		// NetAPI return values
		public const uint NERR_Success					= 0;
        #endregion

        #region enums, structs

        // this is from LMSERVER.H
        public enum PLATFORM_ID : int
        {
            /// <summary>
            /// Numeric values must match the native platform identifiers, since platform_id is
            /// marshaled straight into this enum.
            /// </summary>
            PLATFORM_ID_DOS         = 300,
            PLATFORM_ID_OS2         = 400,
            PLATFORM_ID_NT          = 500,
            PLATFORM_ID_OSF         = 600,
            PLATFORM_ID_VMS         = 700,
        }

        // from LMSERVER.H
        [Flags]
            public enum SV_101_TYPE : uint
        {
            SV_TYPE_WORKSTATION     = 0x00000001,
            SV_TYPE_SERVER          = 0x00000002,
            SV_TYPE_SQLSERVER       = 0x00000004,
            SV_TYPE_DOMAIN_CTRL     = 0x00000008,
            SV_TYPE_DOMAIN_BAKCTRL  = 0x00000010,
            SV_TYPE_TIME_SOURCE     = 0x00000020,
            SV_TYPE_AFP             = 0x00000040,
            SV_TYPE_NOVELL          = 0x00000080,
            SV_TYPE_DOMAIN_MEMBER   = 0x00000100,
            SV_TYPE_PRINTQ_SERVER   = 0x00000200,
            SV_TYPE_DIALIN_SERVER   = 0x00000400,
            SV_TYPE_SERVER_UNIX     = 0x00000800,
            SV_TYPE_NT              = 0x00001000,
            SV_TYPE_WFW             = 0x00002000,
            SV_TYPE_SERVER_MFPN     = 0x00004000,
            SV_TYPE_SERVER_NT       = 0x00008000,
            SV_TYPE_POTENTIAL_BROWSER = 0x00010000,
            SV_TYPE_BACKUP_BROWSER  = 0x00020000,
            SV_TYPE_MASTER_BROWSER  = 0x00040000,
            SV_TYPE_DOMAIN_MASTER   = 0x00080000,
            SV_TYPE_SERVER_OSF      = 0x00100000,
            SV_TYPE_SERVER_VMS      = 0x00200000,
            SV_TYPE_WINDOWS         = 0x00400000,
            SV_TYPE_DFS             = 0x00800000,
            SV_TYPE_CLUSTER_NT      = 0x01000000,
            SV_TYPE_TERMINALSERVER  = 0x02000000,
            SV_TYPE_CLUSTER_VS_NT   = 0x04000000,
            SV_TYPE_DCE             = 0x10000000,
            SV_TYPE_ALTERNATE_XPORT = 0x20000000,
            SV_TYPE_LOCAL_LIST_ONLY = 0x40000000,
            SV_TYPE_DOMAIN_ENUM     = 0x80000000,
            /// <summary>
            /// All bits set; EnumerateServers passes this value to request every server type.
            /// </summary>
            SV_TYPE_ALL             = 0xFFFFFFFF,
        }

        // from LMSERVER.H
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
        public struct SERVER_INFO_101 
        {
            /// <summary>
            /// Field order and the four-byte and wide-string marshaling must follow the native
            /// record exactly, or reading the buffer will misalign every field after the first.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public PLATFORM_ID      platform_id;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string name;

            [MarshalAs(UnmanagedType.U4)]
            public uint version_major;

            [MarshalAs(UnmanagedType.U4)]
            public uint version_minor;

            [MarshalAs(UnmanagedType.U4)]
            public SV_101_TYPE type;

            [MarshalAs(UnmanagedType.LPWStr)]
            public string comment;
        }

        #endregion

        #region external library calls
        
        // the old c# interop for "NetApiBufferFree"
        [DllImport("netapi32.dll", SetLastError=true)]
        static extern int NetApiBufferFree(IntPtr buffer);

        // the old c# interop for "NetServerEnum"
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int NetServerEnum(
				string sServerName,		// must be null
				uint uiLevel,			// use "101"; IntPtr refers to "SERVER_INFO_101" structure
				ref IntPtr bufptr,		// returned buffer; we are responsible for freeing it
				uint uiPrefMaxLength, 	// max length
				ref uint uiEntriesRead,	// entries returned
				ref uint uiTotalEntries, // total available
                SV_101_TYPE uiServerType,	// server types
                string sDomain,			// enumerate domain named here; must support browser role
				ref uint uiResumeHandle	// NULL to begin enumeration; if error, something else
				);
        #endregion

        #region public interface

        // a wrapper for "NetApiBufferFree" that sets the buffer to null after freeing
        static public void FreeBuffer(ref IntPtr pBuffer)
		{
			// The pointer is zeroed even when the free call reports a failure, and the failure is
			// only logged, so the caller cannot free the same buffer twice through this variable.
			int ret = NetApi32.NetApiBufferFree(pBuffer);
			pBuffer = new IntPtr(0);

            if (ret != 0)
            {
                Tracing tracer = new Tracing("CoreConsole", "Network Neighborhood");
                tracer.Error("Unable to free NetAPI buffer");
            }
		}

        /// <summary>
        /// Returns true only when NetServerEnum reports 0; any other status is logged and yields
        /// false.
        /// </summary>
        static public Boolean EnumerateServers(ref IntPtr pBuffer, ref UInt32 entriesReadCount)
        {
            Boolean ret = false;
            Tracing tracer = new Tracing("CoreConsole", "Network Neighborhood");
            tracer.Assert(pBuffer == new IntPtr(0), "EnumerateServers 1");
            tracer.Assert(entriesReadCount == 0, "EnumerateServers 2");

            // Both outputs are reset even if the asserts fail, so the call always starts from a
            // null buffer and a zero count.
            pBuffer = new IntPtr(0);
            entriesReadCount = 0;

            uint iTotalEntries = 0;
            uint iResumeHandle = 0;

            string sDomain = null;
            // A null server name and domain are passed as-is, 0xFFFFFFFF is passed as the
            // preferred maximum length, and the resume handle starts at 0 and is not reused, so
            // exactly one call is made.
            int netret = NetApi32.NetServerEnum(
                null, 101, ref pBuffer, 0xFFFFFFFF,
                ref entriesReadCount, ref iTotalEntries,
                SV_101_TYPE.SV_TYPE_ALL, sDomain, ref iResumeHandle);

            if (netret == 0)
            {
                ret = true;
            }
            else
            {
                tracer.Error("EnumerateServers() received a network error: " + netret);
            }
            return ret;
        }


        static public int StructSize_SERVER_INFO_101
        {
            get
            {
                // Marshaled size of one record, which is the stride between consecutive entries in
                // the buffer.
                return Marshal.SizeOf(typeof(SERVER_INFO_101));
            }
        }
        #endregion
    }
}
