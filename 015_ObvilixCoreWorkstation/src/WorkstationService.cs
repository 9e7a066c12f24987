/*
 * Base class for hosted services that registers itself with CorePlatform on construction and
 * unregisters in Dispose, so CorePlatform.Initialize must already have run. GetType inside
 * CreateServiceInfo sees the derived type even during base construction.
 */
using Obvilix.Console.Common;
using System.Runtime.Serialization.Json;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    public class WorkstationService : Disposable
    {
        public IPCServiceContext Context { get; protected set; }

        protected WorkstationService()
        {
            var serviceInfo = CorePlatform.CreateServiceInfo(this);
            Context = CorePlatform.RegisterService(serviceInfo);
        }

        protected override void ManagedDispose()
        {
            CorePlatform.UnregisterService(Context);
            base.ManagedDispose();
        }
    }
}
