using System;
using System.Xml.Serialization;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Common
{
	/// <summary>
	/// Timing and transfer settings for agent communication, with defaults set in the constructor.
	/// </summary>
	public class WorkstationCommunication : ServerConfigXmlBase
	{
		/// <summary>
		/// The amount of time between calls to see if the WCP async was still running or not, for states where we are expecting a response
		/// </summary>
		public TimeSpan DefaultAsyncCallExpiry { get; set; }

		/// <summary>
		/// Time between failed pings in either OKAY or PENDING states
		/// </summary>
		public TimeSpan AsyncUpdatePeriod { get; set; }

		/// <summary>
		/// The default amount of time between async contact between agent and the core.  If this <see cref="TimeSpan"/> is exceedd, the agent will be considered OFFLINE and reported as such
		/// </summary>
		public TimeSpan DefaultSessionExpiry { get; set; }
		
		/// <summary>
		/// Instantiates a default list of WCP configurations
		/// </summary>
		public WorkstationCommunication()
		{
			// Two hours, against a one-minute update period and a six-hour session expiry.
			DefaultAsyncCallExpiry = new TimeSpan(2, 0, 0);
			AsyncUpdatePeriod = new TimeSpan(0, 1, 0);
			DefaultConsecutiveHandledErrors = 3;
			DefaultSessionExpiry = new TimeSpan(6, 0, 0);
			// Setting this writes DotNetAgentVersionString, which is what gets serialized.
			DotNetAgentVersion = new VersionNumber(3, 7, 0, 0, 0);
			// 65536 bytes = 64 KB; a 200 KB file becomes four chunks, the last 8 KB.
			FileChunkSize = 65536; // the default size of a file chunk (64 KB)
		}

		/// <summary>
		/// The default number of consecutive handled errors before a uninstall fails
		/// </summary>
		public int DefaultConsecutiveHandledErrors { get; set; }

		/// <summary>
		/// The string value of the default version between the 3.7.0.x agents and the 3.8.0.0 core.
		/// </summary>
		public string DotNetAgentVersionString { get; set; }

		/// <summary>
		/// The version number object for <see cref="DotNetAgentVersionString"/>
		/// </summary>
		[XmlIgnore]
		public VersionNumber DotNetAgentVersion
		{
			// Builds a new object from the string on every read, so changing the returned object
			// does not change the stored version.
			get { return new VersionNumber(DotNetAgentVersionString); }
			set
			{
				// A null assignment is ignored and keeps the previous string.
				if (value != null)
				{
					DotNetAgentVersionString = value.ToString();
				}
			}
		}

		/// <summary>
		/// The value with which workstation will divide a file into chunks to be sent to Server
		/// </summary>
		public int FileChunkSize{get; set;}
	}
}
