using System;
using System.Threading;

using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.EventReceiverWebService
{
	/// <summary>
	/// Drains the message queue into the database on a thread of its own: a status message updates
	/// the workstation's status, a log event message is logged. A message leaves the queue only once
	/// it is written; while the database fails, it stays at the head and is tried again.
	/// </summary>
	public class MessageQueueProcessor
	{
		private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

		private Tracing m_tracer = new Tracing("EventReceiver", "MessageQueueProcessor");
		private WorkstationMessageQueue m_queue;
		private ManualResetEvent m_stopEvent = new ManualResetEvent(false);
		private Thread m_thread;

		public MessageQueueProcessor(WorkstationMessageQueue queue)
		{
			m_queue = queue;
		}

		public void StartProcessingMessages()
		{
			m_stopEvent.Reset();
			m_thread = new Thread(ProcessMessages) { Name = "MessageQueueProcessor", IsBackground = true };
			m_thread.Start();
		}

		/// <summary>
		/// Returns once the thread has ended; the message being written is finished first and what
		/// is left stays in the queue.
		/// </summary>
		public void StopProcessingMessages()
		{
			m_stopEvent.Set();
			if (m_thread != null)
			{
				m_thread.Join();
				m_thread = null;
			}
		}

		private void ProcessMessages()
		{
			WaitHandle[] handles = { m_stopEvent, m_queue.QueueNotEmptyEvent };
			DataStoreAccessHelper dataStore = null;
			try
			{
				while (WaitHandle.WaitAny(handles) != 0)
				{
					while (m_queue.QueueNotEmpty() && !m_stopEvent.WaitOne(0))
					{
						try
						{
							if (dataStore == null)
							{
								dataStore = ConsoleDataStoreAccess.CreateServerDataStoreAccess(false);
							}
							Write(dataStore, m_queue.Peek());
							m_queue.DequeueMessage();
						}
						catch (Exception ex)
						{
							m_tracer.Error("MessageQueueProcessor: could not write a message, retrying.", ex);
							if (dataStore != null)
							{
								dataStore.Dispose();
								dataStore = null;
							}
							if (m_stopEvent.WaitOne(RetryDelay))
							{
								return;
							}
						}
					}
				}
			}
			finally
			{
				if (dataStore != null)
				{
					dataStore.Dispose();
				}
			}
		}

		private static void Write(DataStoreAccessHelper dataStore, WorkstationMessage message)
		{
			if (message.Status != null)
			{
				dataStore.UpdateStatus(message.Status);
			}
			else if (message.LogEvent != null)
			{
				dataStore.LogProductEvent(message.WorkstationId, message.LogEvent);
			}
		}
	}
}
