namespace Obvilix.Server.DiscoveryGroupsManager
{
    using System;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Console.SDK.Groups;

    /// <summary>
    /// Browses the Windows network neighbourhood (NetNeighbourhoodManager.svc): the network's
    /// domains and workgroups, and the computers in each, through the WNet enumeration API.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class NetNeighbourhoodManager : INetNeighbourhoodManager
    {
        private const int RESOURCE_GLOBALNET = 0x00000002;
        private const int RESOURCETYPE_ANY = 0x00000000;
        private const int RESOURCEUSAGE_CONTAINER = 0x00000002;
        private const int RESOURCEDISPLAYTYPE_SERVER = 0x00000002;
        private const int NO_ERROR = 0;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NO_MORE_ITEMS = 259;
        private const int EnumBufferSize = 16384;

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        private static extern int WNetOpenEnum(int dwScope, int dwType, int dwUsage, [In] NetResource lpNetResource, out IntPtr lphEnum);

        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        private static extern int WNetEnumResource(IntPtr hEnum, ref int lpcCount, IntPtr lpBuffer, ref int lpBufferSize);

        [DllImport("mpr.dll")]
        private static extern int WNetCloseEnum(IntPtr hEnum);

        /// <summary>
        /// The Windows network itself: the first container of the network's top level, whose
        /// children are the domains and workgroups.
        /// </summary>
        public NetResource GetRootNetResource()
        {
            NetNeighbourhoodGroupData top = DiscoverChildren(null);
            return top.Groups.Count > 0 ? top.Groups[0].NetResource : new NetResource();
        }

        /// <summary>
        /// Lists the containers (domains, workgroups) and the computers directly under parent;
        /// null lists the network's top level.
        /// </summary>
        public NetNeighbourhoodGroupData DiscoverChildren(ref NetResource parent)
        {
            return DiscoverChildren(parent);
        }

        public IAsyncResult BeginGroupRefresh(GroupId group, NetResource parentContainer, AsyncCallback callback, object state)
        {
            var result = new NetworkGroupRefreshResult { Group = group, Resource = parentContainer };
            return new NetworkDiscoveryAsyncResult(result, callback, state);
        }

        public NetworkGroupRefreshResult EndGroupRefresh(IAsyncResult asyncResult)
        {
            return ((NetworkDiscoveryAsyncResult)asyncResult).Result;
        }

        private NetNeighbourhoodGroupData DiscoverChildren(NetResource parent)
        {
            var data = new NetNeighbourhoodGroupData(parent);

            IntPtr handle;
            int error = WNetOpenEnum(RESOURCE_GLOBALNET, RESOURCETYPE_ANY, 0, parent, out handle);
            if (error != NO_ERROR)
            {
                throw new InvalidOperationException("WNetOpenEnum failed with error " + error);
            }

            IntPtr buffer = Marshal.AllocHGlobal(EnumBufferSize);
            try
            {
                int entrySize = Marshal.SizeOf(typeof(NetResource));
                while (true)
                {
                    int count = -1;
                    int size = EnumBufferSize;
                    error = WNetEnumResource(handle, ref count, buffer, ref size);
                    if (error == ERROR_NO_MORE_ITEMS)
                    {
                        break;
                    }
                    if (error != NO_ERROR && error != ERROR_MORE_DATA)
                    {
                        throw new InvalidOperationException("WNetEnumResource failed with error " + error);
                    }

                    for (int i = 0; i < count; i++)
                    {
                        var entry = new NetResource();
                        Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + (long)i * entrySize), entry);
                        if (entry.DisplayType == RESOURCEDISPLAYTYPE_SERVER)
                        {
                            data.Workstations.Add(new NetNeighbourhoodWorkstationData(entry));
                        }
                        else if ((entry.Usage & RESOURCEUSAGE_CONTAINER) != 0)
                        {
                            data.Groups.Add(new NetNeighbourhoodGroupData(entry));
                        }
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                WNetCloseEnum(handle);
            }
            return data;
        }
    }
}
