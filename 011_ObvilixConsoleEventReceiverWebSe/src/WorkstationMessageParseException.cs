/*
 * Wraps a message in a ConsoleException subtype so that parse failures can be caught on their own.
 */
using System;

using Obvilix.Console.Common;

namespace Obvilix.Console.EventReceiverWebService
{
	public class WorkstationMessageParseException : ConsoleException
	{
		public WorkstationMessageParseException(string message) 
			: base(message)
		{
		}
	}
}
