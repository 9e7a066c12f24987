/*
 * Reads core server status from the CoreStatus.svc endpoint. Retrieve lets failures surface, while
 * the Status property falls back to an empty CoreStatus.
 */
using System;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{

    public class CoreStatusProxyClient : WcfClient<ICoreStatusContract>
    {

        public CoreStatusProxyClient(CoreServiceClient coreClient)
            : base(coreClient, "CoreStatus.svc")
        {
            // Assigns RCState after the base constructor has run, giving this client a
            // NonSecureRemoteCallState for the same endpoint.
            RCState = new NonSecureRemoteCallState<ICoreStatusContract>(coreClient, "CoreStatus.svc");
        }

        /// <summary>
        /// Force re-retrieval of status
        /// </summary>
        /// <returns>CoreStatus</returns>
        public CoreStatus Retrieve()
        {
            // Unlike Status, no OnError fallback is given; Throws<Exception> is declared instead.
            return RemoteCall<CoreStatus>(service => service.Retrieve())
                        .Throws<Exception>()
                        .Execute();
        }

        /// <summary>
        /// Retrieve core server status
        /// </summary>
        /// <returns>CoreStatus</returns>
        public CoreStatus Status
        {
            get
            {
                // Each read makes a fresh remote call. On error a default CoreStatus is returned,
                // so failure looks like an empty status.
                return RemoteCall(service => service.Retrieve())
                            .OnError(() => new CoreStatus())
                            .Execute();
            }
        }
    }
}
