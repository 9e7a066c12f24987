/*
 * Contract for one IPC transport: CorePlatform asks each provider in turn whether it can generate
 * or use an address, and hands the operation to the first that says yes.
 */
using Obvilix.Console.Common;
using System;

namespace Obvilix.CoreWorkstation
{
    public abstract class IPCProvider : Disposable
    {
        public abstract bool HasMessageInfo { get; }

        public abstract IPCMessageInfo GetMessageInfo();
        public abstract bool CanGenerateAddress(Type serviceType);
        public abstract Uri GetAddress(Type serviceType);
        public abstract bool CanUseAddress(Uri address);
        public abstract void Using<TService>(IPCServiceContext context, Uri address, Action<TService> lambda);
        public abstract IPCServiceInfo CreateServiceInfo(object instance);
        public abstract IPCServiceContext RegisterService(IPCServiceInfo serviceInfo);
        public abstract bool UnregisterService(IPCServiceContext context);
    }
}
