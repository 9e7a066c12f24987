using System;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.EventReceiverWebService
{
	/// <summary>
	/// One parsed workstation report as it waits in the message queue: either a log event of a
	/// workstation or a workstation's status for one product. Serializable, since the queue is
	/// saved to disk with its messages.
	/// </summary>
	[Serializable]
	public class WorkstationMessage
	{
		public WorkstationMessage(WorkstationId wksId, ProductEvent logEvent)
		{
			WorkstationId = wksId;
			LogEvent = logEvent;
		}

		public WorkstationMessage(WorkstationStatus status)
		{
			WorkstationId = status.WorkstationId;
			Status = status;
		}

		public WorkstationId WorkstationId { get; private set; }

		/// <summary>
		/// Null for a status message.
		/// </summary>
		public ProductEvent LogEvent { get; private set; }

		/// <summary>
		/// Null for a log event message.
		/// </summary>
		public WorkstationStatus Status { get; private set; }
	}
}
