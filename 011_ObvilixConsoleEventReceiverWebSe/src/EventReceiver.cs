using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.EventReceiver;

namespace Obvilix.Console.EventReceiverWebService
{
	/// <summary>
	/// The queueing receiver: each report is parsed into WorkstationMessages, which wait in the
	/// message queue until the MessageQueueProcessor writes them to the database. One instance
	/// serves every call. A report the parser rejects, or one that does not fit in the queue, is
	/// refused as a whole.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class EventReceiver : IEventReceiverContract
	{
		private Tracing m_tracer = new Tracing("EventReceiver", "EventReceiver");
		private WorkstationMessageQueue m_queue;
		private WorkstationMessageParser m_parser = new WorkstationMessageParser();
		private object m_enqueueLock = new object();

		/// <summary>
		/// The quit event belongs to the host, which signals it when the receiver stops.
		/// </summary>
		public EventReceiver(WorkstationMessageQueue queue, AutoResetEvent quitEvent)
		{
			m_queue = queue;
			QuitEvent = quitEvent;
		}

		public AutoResetEvent QuitEvent { get; private set; }

		public bool ReportLogEvents(string eventInfoXml)
		{
			return Receive(() => m_parser.ParseLogEvents(eventInfoXml));
		}

		public bool ReportStatus(string statusInfoXml)
		{
			return Receive(() => m_parser.ParseStatusMessages(statusInfoXml));
		}

		/// <summary>
		/// The parser leaves a null in the list for each entry it could not read; those are
		/// dropped. The report's messages go in together or not at all, so a refused report can be
		/// sent again without doubling the part that fitted.
		/// </summary>
		private bool Receive(Func<List<WorkstationMessage>> parse)
		{
			List<WorkstationMessage> messages;
			try
			{
				messages = parse().FindAll(m => m != null);
			}
			catch (Exception ex)
			{
				m_tracer.Warning("EventReceiver: dropped a report that could not be parsed.", ex);
				return false;
			}

			lock (m_enqueueLock)
			{
				if (m_queue.GetCurrentLoadPercent() < messages.Count)
				{
					m_tracer.Warning("EventReceiver: message queue full, report refused.");
					return false;
				}
				foreach (WorkstationMessage message in messages)
				{
					m_queue.EnqueueMessage(message);
				}
			}
			return true;
		}
	}
}
