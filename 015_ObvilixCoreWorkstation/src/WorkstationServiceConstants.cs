/*
 * Shared names: the XML namespace for headers and data contracts, the server signature header
 * name, a service path, and the event names of the async service.
 */
namespace Obvilix.CoreWorkstation
{
    public static class WorkstationServiceConstants
    {
        public const string ServiceNamespace = "http://www.obvilix.com";

        public const string ServerSignatureHeaderName = "ServerSignature";

        public const string ServicePath = "Obvilix/WorkstationServices";

        public static class AsyncService
        {
            //events
            public const string OperationCancelledEventName = "OperationCancelled";
            public const string OperationCompletedEventName = "OperationCompleted";
            public const string OperationProgressEventName = "OperationProgress";

            /// <summary>
            /// These event objects are built from the same strings as the name constants above and
            /// are tied to IAsyncService, so changing one name requires changing both.
            /// </summary>
            public static readonly ServiceEvent OperationCancelledEvent = ServiceEvent.Create<IAsyncService>("OperationCancelled");
            public static readonly ServiceEvent OperationCompletedEvent = ServiceEvent.Create<IAsyncService>("OperationCompleted");
            public static readonly ServiceEvent OperationProgressEvent = ServiceEvent.Create<IAsyncService>("OperationProgress");
        }
    }
}
