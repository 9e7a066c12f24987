/*
 * Identifies a registered service by its IPCServiceInfo and carries free-form State. Default wraps
 * the Anonymous info and is what CorePlatform.Using passes when no context is given.
 */
using System;

namespace Obvilix.CoreWorkstation
{
    public class IPCServiceContext
    {
        public static readonly IPCServiceContext Default;
        static IPCServiceContext()
        {
            Default = new IPCServiceContext(IPCServiceInfo.Anonymous);
        }

        private int ServiceHash { get; set; }
        public object State { get; set; }
        public IPCServiceInfo ServiceInfo { get; private set; }

        public IPCServiceContext(IPCServiceInfo serviceInfo)
        {
            ServiceInfo = serviceInfo;
            // The hash is taken once here; it matches equality, which compares service infos and
            // so their names.
            ServiceHash = ServiceInfo.GetHashCode();
        }

        #region Equality
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(obj, this)) return true;

            var other = obj as IPCServiceContext;
            if (other == null) return false;

            return ServiceInfo.Equals(other.ServiceInfo);
        }

        public override int GetHashCode()
        {
            return ServiceHash;
        }
        #endregion
    }
}
