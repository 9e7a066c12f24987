using System;
using Obvilix.Console.SDK;

namespace Obvilix.Core
{
	/// <summary>
	/// Common exception to client->workstation or server->client communication
	/// </summary>
	public class AgentCommunicationException : Exception
	{
		/// <exception cref="ArgumentNullException">reason is null</exception>
		public AgentCommunicationException(TaskActionResult reason)
		{
			if (reason == null)
			{
				throw new ArgumentNullException("reason");
			}
			Reason = reason;
		}

		/// <summary>
		/// Result of whatever action raised this exception
		/// </summary>
		public TaskActionResult Reason
		{
			get; private set;
		}
	}
}
