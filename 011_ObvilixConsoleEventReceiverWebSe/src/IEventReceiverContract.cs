using System.ServiceModel;

namespace Obvilix.Console.EventReceiver
{
	/// <summary>
	/// The SOAP service (BasicHttpBinding, .../ObvilixService/EventReceiver) the workstations post
	/// their reports to. Each report is the XML text WorkstationMessageParser reads: the log
	/// events of a workstation (ProductEventInfo) or its status (ProductStatusInfo). True when
	/// the report was taken; false asks the workstation to send it again later.
	/// </summary>
	[ServiceContract(Namespace = "Obvilix.Services.EventReceiver", Name = "Contract")]
	public interface IEventReceiverContract
	{
		[OperationContract(Name = "ReportLogEvents")]
		bool ReportLogEvents(string eventInfoXml);

		[OperationContract(Name = "ReportStatus")]
		bool ReportStatus(string statusInfoXml);
	}
}
