/*
 * A ServiceHost that keeps what it was built from, either the singleton instance or the service
 * type, and can create a fresh service object from that type.
 */
using System;
using System.Diagnostics.Contracts;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Obvilix.Common.ServiceInfrastructure {
    public class WcfServiceHost : ServiceHost {
        private Type ServiceType { get; set; }

        public object Singleton { get; private set; }

        public WcfServiceHost(object singleton) : base (singleton) {
            Singleton = singleton;
        }

        public WcfServiceHost(Type serviceType) : base(serviceType) {
            ServiceType = serviceType;
        }
        
        /// <summary>
        /// Needs a host built from a Type with a public parameterless constructor; otherwise
        /// ServiceType or the constructor is null and the call throws.
        /// </summary>
        public object MakeInstance() {
            var constructor = ServiceType.GetConstructor(Type.EmptyTypes);
            object serviceInstance = constructor.Invoke(new object[] { });
            return serviceInstance;
        }
    }
}
