/*
 * Holds WCF settings with defaults set in the constructor; concrete subclasses supply the binding
 * through CreateBinding. WcfFactory reads the fault, object graph, concurrency and buffer values
 * when it builds hosts and channel factories. XmlQuotas carries XML reader limits in data-contract
 * form and turns them into XmlDictionaryReaderQuotas on request.
 */
using System;
using System.ServiceModel.Channels;
using System.Xml;
using Obvilix.Console.Common;
using System.Runtime.Serialization;

namespace Obvilix.CoreWorkstation.Hosting
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/netframework/aa486781
    /// </summary>
    public abstract class WcfServiceConfig : XmlSerializerBase
    {
        /// <summary>
        /// WcfFactory calls this anew for every channel factory and service host it creates, so
        /// each one gets its own binding.
        /// </summary>
        public abstract Binding CreateBinding();

        public bool IncludeExceptionDetailsInFaults { get; set; }

        public int MaxConcurrentCalls { get; set; }
        public int MaxConcurrentInstances { get; set; }
        public int MaxConcurrentSessions { get; set; }

        public int MaxBufferSize { get; set; }
        public int MaxBufferPoolSize { get; set; }
        public int MaxReceivedMessageSize { get; set; }
        public TimeSpan SendTimeout { get; set; }
        public TimeSpan ReceiveTimeout { get; set; }

        public int MaxItemsInObjectGraph { get; set; }
        public XmlQuotas ReaderQuotas { get; set; }

        protected WcfServiceConfig()
        {
            IncludeExceptionDetailsInFaults = false;
            // Defaults are 16 concurrent calls, unlimited instances, 2 sessions, 1 MiB (1,048,576
            // bytes) for the buffer, pool and received message sizes, a one-minute send timeout, a
            // ten-minute receive timeout, and 65,536 items in an object graph.
            MaxConcurrentCalls = 16;
            MaxConcurrentInstances = Int32.MaxValue;
            MaxConcurrentSessions = 2;
            MaxBufferSize = 1024 * 1024; // Has no effect with streaming transfer mode
            MaxBufferPoolSize = 1024 * 1024;
            MaxReceivedMessageSize = 1024 * 1024;
            SendTimeout = new TimeSpan(0, 1, 0);
            ReceiveTimeout = new TimeSpan(0, 10, 0);
            MaxItemsInObjectGraph = 1024 * 64;
            ReaderQuotas = new XmlQuotas();
        }
    }

    public class XmlQuotas : XmlSerializerBase
    {
        /// http://msdn.microsoft.com/en-us/library/bb924547.aspx

        /// deafult 16K
        [DataMember]
        public int MaxArrayLength { get; set; }
        /// deafult 4K
        [DataMember]
        public int MaxBytesPerRead { get; set; }
        /// default 32 
        [DataMember]
        public int MaxDepth { get; set; }
        /// default 16K
        [DataMember]
        public int MaxNameTableCharCount { get; set; }
        /// default 8K
        [DataMember]
        public int MaxStringContentLength { get; set; }

        public XmlQuotas()
        {
            // Starts from the library's XmlDictionaryReaderQuotas defaults for every limit except
            // string content length.
            var defaults = new XmlDictionaryReaderQuotas();
            MaxArrayLength = defaults.MaxArrayLength;
            MaxBytesPerRead = defaults.MaxBytesPerRead;
            MaxDepth = defaults.MaxDepth;
            MaxNameTableCharCount = defaults.MaxNameTableCharCount;
            // 50 * 1024 * 1024 allows strings of up to 52,428,800 characters.
            MaxStringContentLength = 50 * 1024 * 1024;
        }

        public XmlDictionaryReaderQuotas ToDictionaryQuotas()
        {
            // Builds a new quotas object on each call, so later changes to this instance do not
            // affect quotas already handed out.
            return new XmlDictionaryReaderQuotas()
            {
                MaxArrayLength = MaxArrayLength,
                MaxBytesPerRead = MaxBytesPerRead,
                MaxDepth = MaxDepth,
                MaxNameTableCharCount = MaxNameTableCharCount,
                MaxStringContentLength = MaxStringContentLength
            };
        }
    }
}
