/*
 * Declares the Reporting WCF contract for sending lists of status items and numeric event codes.
 * Either can carry an XML fragment and SendStatusOptions or SendEventOptions. LastConnected is a
 * read-only timestamp.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Console.SDK;

namespace Obvilix.CoreWorkstation
{
    [ServiceContract(Name="Reporting", Namespace="http://www.vendor.example")]
    public interface IReportingService : IObvilixWorkstationService
    {
        [ObvilixProperty]
        DateTime LastConnected
        {
            [OperationContract]
            get;
        }

        /// <summary>
        /// Each overload carries an explicit Name because WCF rejects two operations with the same
        /// name. SendStatus and SendEvent therefore appear as six distinct operations, such as
        /// SendEventWithXmlWithOptions.
        /// </summary>
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(Name="SendStatus")]
        void SendStatus(List<StatusItem> statusItems);

        /// <summary>
        /// The options default to Blocking false, and Force false for status; the static
        /// Synchronous instances set Blocking to true.
        /// </summary>
        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(Name="SendStatusWithOptions")]
        void SendStatus(List<StatusItem> statusItems, SendStatusOptions options);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(Name="SendEvent")]
        void SendEvent(int eventCode);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(Name="SendEventWithXml")]
        void SendEvent(int eventCode, string xmlFragment);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(Name="SendEventWithOptions")]
        void SendEvent(int eventCode, SendEventOptions options);

        [FaultContract(typeof(IPCServiceContextRequiredException))]
        [OperationContract(Name="SendEventWithXmlWithOptions")]
        void SendEvent(int eventCode, string xmlFragment, SendEventOptions options);
    }
}
