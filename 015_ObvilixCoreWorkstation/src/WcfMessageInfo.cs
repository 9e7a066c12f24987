/*
 * Describes the message currently being handled: who sent it, whether the call is in-process, and
 * whether it carries a valid server signature. The sender comes from the local scope or from the
 * incoming IPCSource header. The signature comes from the context that
 * ServerMessageDispatchInspector attached.
 */
namespace Obvilix.CoreWorkstation
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Obvilix.CoreWorkstation.MessageInfo;

    internal class WcfMessageInfo : IPCMessageInfo
    {
        public override bool IsLocal
        {
            get
            {
                // True only during an in-process call, whatever WCF OperationContext exists.
                return !(LocalServiceScope.Current == null);
            }
        }

        /// <summary>
        /// Later checks override earlier ones: Anonymous by default, then the incoming header
        /// inside a WCF operation, then the local caller inside a LocalServiceScope.
        /// </summary>
        internal WcfMessageInfo()
        {
            Source = IPCServiceInfo.Anonymous;

            if (OperationContext.Current != null)
            {
                Source = GetOperationSource();
            }

            if (LocalServiceScope.Current != null)
            {
                Source = LocalServiceScope.Current.Caller.ServiceInfo;
            }
        }

        public override bool HasCoreServerOrigin()
        {
            bool hasOrigin = false;

            ServerSignatureContext sigContext = GetServerSignatureContext();

            if (sigContext != null)
            {
                hasOrigin = sigContext.IsSigned();
            }
            
            return hasOrigin;
        }

        private IPCServiceInfo GetOperationSource()
        {
            MessageHeaders headers = OperationContext.Current.IncomingMessageHeaders;

            if (headers == null)
            {
                return IPCServiceInfo.Anonymous;
            }

            int index = IPCMessageHeader.GetIPCSourceHeaderIndex(headers);

            if (index != -1)
            {
                var xmlReader = headers.GetReaderAtHeader(index);

                var hdr = new IPCMessageHeader(xmlReader);

                // The Uri constructor throws if the header's address is missing or is not a valid
                // URI.
                var sourceAddress = new Uri(hdr.ServiceAddress);

                var source = WcfServiceInfo.Create(hdr.ServiceName, sourceAddress);

                return source;
            }

            return IPCServiceInfo.Anonymous;
        }

        private ServerSignatureContext GetServerSignatureContext()
        {
            ServerSignatureContext sigContext = null;

            if (OperationContext.Current != null)
            {
                int count = OperationContext.Current.Extensions.Count(item => item is ServerSignatureContext);

                // Zero or several ServerSignatureContext extensions both yield null, so
                // HasCoreServerOrigin returns false in either case.
                if (count == 1)
                {
                    sigContext = OperationContext.Current.Extensions.Find<ServerSignatureContext>();
                }
            }
             
            return sigContext;
        }
    }
}
