/*
 * Serializable name and address of an IPC service, whose identity is its name alone: two infos
 * with the same name and different addresses are equal and hash alike.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace="http://www.obvilix.com")]
    public class IPCServiceInfo
    {
        public static readonly IPCServiceInfo Anonymous;
        static IPCServiceInfo()
        {
            // Anonymous uses WCF's anonymous endpoint URI and serves as the placeholder source and
            // the basis of the default context.
            Anonymous = new IPCServiceInfo("Anonymous", EndpointAddress.AnonymousUri);
        }

        [DataMember]
        public string Name { get; protected set; }
        [DataMember]
        public Uri Address { get; set; }

        public IPCServiceInfo(string name, Uri address)
        {
            Name = name;
            Address = address;
        }

        public override bool Equals(object obj)
        {
            var info = obj as IPCServiceInfo;
            if (info == null) return false;
            if (object.ReferenceEquals(info, this))
                return true;

            return info.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        public override string ToString()
        {
            // Returns only the name, which is what messages such as CorePlatform's invalid-service
            // error show.
            return Name;
        }
    }
}
