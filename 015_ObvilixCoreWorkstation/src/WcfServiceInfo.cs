/*
 * Describes a WCF service: its contract interface, name, address and the way to obtain the
 * implementing object. Create(object, WcfFactory) derives the contract from the service's
 * interfaces, the name from the contract's ServiceContractAttribute, and the address from an
 * ObvilixServiceAttribute or from the factory. Create(string, Uri) records only a name and an
 * address, as is done for message sources. GetInstance returns the registered object or builds one
 * from a registered Type.
 */
namespace Obvilix.CoreWorkstation
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.ServiceModel;
    using Obvilix.CoreWorkstation.Hosting;

    internal class WcfServiceInfo : IPCServiceInfo
    {
        #region Fields

        private ConstructorInfo m_Constructor;

        #endregion

        #region Properties

        /// <summary>
        /// Looked up once through reflection as the public parameterless constructor of
        /// InstanceType, then cached.
        /// </summary>
        private ConstructorInfo Constructor
        {
            get
            {
                if (m_Constructor == null)
                {
                    m_Constructor = InstanceType.GetConstructor(Type.EmptyTypes);
                }

                return m_Constructor;
            }
        }

        /// <summary>
        /// Set only by Create(object, WcfFactory); infos built from a name and an address leave it
        /// null.
        /// </summary>
        public Type ContractType { get; private set; }

        public Type InstanceType { get; private set; }

        /// <summary>
        /// Holds either a ready object or a Type, and GetInstance treats the two differently.
        /// </summary>
        public object Instance { get; private set; }

        #endregion

        #region Constructors and Destructors

        protected WcfServiceInfo(string name, Uri address)
            : base(name, address)
        {
        }

        #endregion

        #region Methods

        internal static WcfServiceInfo Create(string name, Uri address)
        {
            return new WcfServiceInfo(name, address);
        }

        internal static WcfServiceInfo Create(object service, WcfFactory factory)
        {
            // Accepts either an instance or a Type. When a Type is given it is stored as Instance,
            // so each GetInstance call creates a new object.
            Type instanceType = service is Type ? (Type)service : service.GetType();

            Type contractType = GetServiceContract(instanceType);
            string serviceName = GetServiceName(contractType);

            Uri serviceAddress = GenerateAddress(instanceType, factory);

            var info = new WcfServiceInfo(serviceName, serviceAddress)
                           {ContractType = contractType, InstanceType = instanceType, Instance = service};

            return info;
        }

        internal static Uri GenerateAddress(Type serviceType, WcfFactory factory)
        {
            Type contractType = GetServiceContract(serviceType);
            string serviceName = GetServiceName(contractType);

            Uri address;

            // Precedence is an ObvilixServiceAttribute on the given type, then one on its
            // contract, then the factory's address for the service name. GetServiceContract runs
            // first, so a type without a service contract throws even if it carries an address
            // attribute.
            if (TryGetAddressFromType(factory, serviceType, out address))
            {
                return address;
            }

            if (TryGetAddressFromType(factory, contractType, out address))
            {
                return address;
            }

            EndpointAddress serviceAddress = factory.GetServiceAddress(serviceName);

            return serviceAddress.Uri;
        }

        public bool HasServiceController()
        {
            // GetInterfaces lists the interfaces the contract inherits, so this is true when the
            // contract extends IServiceControl.
            return ContractType.GetInterfaces().Contains(typeof(IServiceControl));
        }

        public object GetInstance()
        {
            if (Instance is Type)
            {
                return SpawnInstance();
            }

            return Instance;
        }

        private object SpawnInstance()
        {
            object instance = Constructor.Invoke(null);

            return instance;
        }

        private static Type GetServiceContract(Type baseType)
        {
            Type retval = null;

            Type[] types = baseType.GetInterfaces();

            // The first inherited interface carrying ServiceContractAttribute is taken, in the
            // order GetInterfaces returns them, and that order is not guaranteed.
            foreach (Type type in types)
            {
                object[] attributes = type.GetCustomAttributes(typeof(ServiceContractAttribute), true);

                if (attributes != null && attributes.Length > 0)
                {
                    retval = type;
                    break;
                }
            }

            // An interface that itself carries the attribute takes precedence over any contract it
            // inherits.
            if (baseType.IsInterface)
            {
                object[] attributes = baseType.GetCustomAttributes(typeof(ServiceContractAttribute), true);

                if (attributes != null && attributes.Length > 0)
                {
                    retval = baseType;
                }
            }

            if (retval == null)
            {
                throw new InvalidOperationException(string.Format("Type {0} does not implement the ServiceContractAttribute", baseType));
            }

            return retval;
        }

        private static string GetServiceName(Type serviceContract)
        {
            object[] attributes = serviceContract.GetCustomAttributes(typeof(ServiceContractAttribute), true);

            foreach (object attr in attributes)
            {
                var sca = attr as ServiceContractAttribute;

                // Falls back to the type's simple name when no attribute sets a non-empty Name;
                // for example, a contract IFoo with no Name gives "IFoo".
                if (!string.IsNullOrEmpty(sca.Name))
                {
                    return sca.Name;
                }
            }

            return serviceContract.Name;
        }

        private static bool TryGetAddressFromType(WcfFactory factory, Type serviceType, out Uri address)
        {
            object[] attributes = serviceType.GetCustomAttributes(typeof(ObvilixServiceAttribute), true);

            // Exactly one attribute is required; any other count falls through to the next address
            // source.
            if (attributes.Length == 1)
            {
                var wcfInfo = (ObvilixServiceAttribute)attributes[0];

                if (wcfInfo.Address.Scheme != WcfProvider.AddressScheme)
                {
                    // Used only to show an example of a valid address in the error message.
                    string testAddress = factory.GetServiceAddress("TestService").ToString();

                    string msg =
                        string.Format(
                                      "Address for WCF service must use the WCF address scheme (ex. '{0}'). Please check the {1} attribute on type {2}", 
                                      testAddress, 
                                      typeof(ObvilixServiceAttribute), 
                                      serviceType);

                    throw new InvalidOperationException(msg);
                }

                address = wcfInfo.Address;
                return true;
            }

            address = null;
            return false;
        }

        #endregion
    }
}
