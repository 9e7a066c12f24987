/*
 * Option objects passed with the reporting service's SendStatus and SendEvent overloads. Both
 * types share a serialized Blocking flag, false by default. SendStatusOptions adds Force, also
 * false by default. Each class offers a static Default instance and a Synchronous instance with
 * Blocking set.
 */
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace="http://www.vendor.example")]
    public abstract class ReportingServiceOptions
    {
        /// <summary>
        /// The base constructor sets Blocking before the object initializer runs, so the
        /// initializer on Synchronous overrides it to true.
        /// </summary>
        [DataMember]
        public bool Blocking { get; set; }

        protected ReportingServiceOptions()
        {
            this.Blocking = false;
        }
    }

    [DataContract(Namespace="http://www.vendor.example")]
    public sealed class SendEventOptions : ReportingServiceOptions
    {
        public static readonly SendEventOptions Default = new SendEventOptions();
        
        public static readonly SendEventOptions Synchronous = new SendEventOptions { Blocking = true };

        public SendEventOptions()
        {}
    }

    [DataContract(Namespace="http://www.vendor.example")]
    public sealed class SendStatusOptions : ReportingServiceOptions
    {
        [DataMember]
        public bool Force { get; set; }

        public static readonly SendStatusOptions Default = new SendStatusOptions();

        public static readonly SendStatusOptions Synchronous = new SendStatusOptions { Blocking = true };

        public SendStatusOptions()
        {
            this.Force = false;
        }
    }
}
