/*
 * Holds workstation messages in a fixed-size circular buffer, and every index change is made under
 * one lock. EnqueueMessage writes a message and signals QueueNotEmptyEvent, and consumers then
 * Peek or DequeueMessage the oldest entry. One slot always stays unused, so equal indices mean the
 * queue is empty. Save and Load persist the array and its indices with BinaryFormatter, behind a
 * version number.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Obvilix.Console.Common;

namespace Obvilix.Console.EventReceiverWebService
{
	[Serializable]
	public class WorkstationMessageQueue
	{
		/// <summary>
		/// Load deserializes the queue only when the stored number equals this one.
		/// </summary>
		private const int SERIALIZATION_VERSION = 1;

		public AutoResetEvent QueueNotEmptyEvent 
		{
			get 
			{
				return _queueNotEmptyEvent;
			}
		}

		/// <summary>
		/// With a capacity of 1, every enqueue throws MessageQueueFullException.
		/// </summary>
		public WorkstationMessageQueue(int capacity)
		{
			_queue = new WorkstationMessage[capacity];
			_currPos = 0;
			_lastPos = 0;
			_capacity = capacity;
		}

		public void Reset()
		{
			lock(_lock)
			{
				_currPos = 0;
				_lastPos = 0;
			}
		}

		public void EnqueueMessage(WorkstationMessage message)
		{
			lock (_lock)
			{
				// Full if currPos is one behind lastPos
				if (NextPos(_currPos) == _lastPos)
				{
					// For example, with capacity 4, _lastPos 0 and _currPos 3, the queue holds
					// three messages; NextPos(3) is 0, so a fourth is refused.
					throw new MessageQueueFullException();
				}

				_queue[_currPos] = message;
				_currPos = NextPos(_currPos);
				// Wakes one waiting consumer; the AutoResetEvent stays set until a waiter passes
				// it.
				_queueNotEmptyEvent.Set();
			}
		}

		public WorkstationMessage DequeueMessage()
		{
			WorkstationMessage message;

			lock (_lock)
			{
				// Empty if currPos == lastPos
				if (_currPos == _lastPos)
				{
					throw new MessageQueueEmptyException();
				}
			
				message = _queue[_lastPos];
				_lastPos = NextPos(_lastPos);
			}

			return message;
		}

		public WorkstationMessage Peek()
		{
			WorkstationMessage message;

			lock (_lock)
			{
				// Empty if currPos == lastPos
				if (_currPos == _lastPos)
				{
					throw new MessageQueueEmptyException();
				}
			
				// Unlike DequeueMessage, this does not advance _lastPos.
				message = _queue[_lastPos];
			}

			return message;
		}

		/// <summary>
		/// Returns the number of free slots left in the queue.
		/// </summary>
		/// <returns>Number of messages that can still be enqueued.</returns>
		public int GetCurrentLoadPercent()
		{
			int free;

			lock (_lock)
			{
				// Both branches give capacity minus 1 minus the used count: capacity 8, _lastPos 2
				// and _currPos 5 give 4; when wrapped, _lastPos 5 and _currPos 2 give 2.
				if (_currPos >= _lastPos)
				{
					// Whole queue minus the part that has been used
					free = _capacity - (_currPos - _lastPos + 1);
				}
				else
				{
					// End of the buffer minus the part that has been used
					free = _lastPos - _currPos - 1;
				}
			}

			return free;
		}

		public bool QueueEmpty()
		{
			bool empty;

			lock (_lock)
			{
				empty = (_currPos == _lastPos);
			}

			return empty;
		}

		public bool QueueNotEmpty()
		{
			bool notEmpty;

			lock (_lock)
			{
				// The lock is reentrant, so QueueEmpty taking it again on the same thread does not
				// block.
				notEmpty = !QueueEmpty();
			}

			return notEmpty;
		}

		private int NextPos(int pos)
		{
			return (pos+1) % _capacity;
		}

		public static WorkstationMessageQueue Load(string filename)
		{
			Tracing tracer = new Tracing("EventReceiver", "WorkstationMessageQueue");

			tracer.Trace("WorkstationMessageQueue: Load entered.");

			Stream stream = null;
			WorkstationMessageQueue queue = null;

			try
			{
				IFormatter formatter = new BinaryFormatter();
			    stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.None);

			    int version = (int)formatter.Deserialize(stream);
				if (version == SERIALIZATION_VERSION) 
				{
					queue = (WorkstationMessageQueue)formatter.Deserialize(stream);
					tracer.Trace("WorkstationMessageQueue: Load finished deserializing.");
				
					// NonSerialized fields come back null, so the lock and the event are rebuilt
					// here; the event starts signalled if restored messages are waiting.
					queue._lock = new object();
					queue._queueNotEmptyEvent = new AutoResetEvent(queue.QueueNotEmpty());
				}

				// On a version mismatch, queue is still null here, so this call throws and Load
				// returns null.
				tracer.Trace("WorkstationMessageQueue: Load complete.  Space available: " + queue.GetCurrentLoadPercent());
			}
			catch (Exception e)
			{
				tracer.Trace("WorkstationMessageQueue: Load caught exception: ", e);
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}

			return queue;
		}

		public static void Save(WorkstationMessageQueue messageQueue, string filename)
		{
			Tracing tracer = new Tracing("EventReceiver", "WorkstationMessageQueue");

			tracer.Trace("WorkstationMessageQueue: Save entered.");

			Stream stream = null;

			try
			{
				IFormatter formatter = new BinaryFormatter();
				stream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
				
				// Write file version first
				formatter.Serialize(stream, SERIALIZATION_VERSION);
				// The order must match Load: the version int first, then the queue.
				formatter.Serialize(stream, messageQueue);

				tracer.Trace("WorkstationMessageQueue: Save complete.");
			}
			catch (Exception e)
			{
				// Failures are only traced, and no exception reaches the caller.
				tracer.Trace("WorkstationMessageQueue: Save caught exception: ", e);
			}
			finally
			{
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		[NonSerialized]
		private object _lock = new object();
		/// <summary>
		/// _currPos is the next slot to write and _lastPos the next slot to read.
		/// </summary>
		private WorkstationMessage[] _queue;
		private int _currPos, _lastPos, _capacity;

		[NonSerialized]
		private AutoResetEvent _queueNotEmptyEvent = new AutoResetEvent(false);
	}

	class MessageQueueFullException : ConsoleException
	{
		public MessageQueueFullException() 
		{
		}
	}

	class MessageQueueEmptyException : ConsoleException
	{
		public MessageQueueEmptyException() 
		{
		}
	}
}
