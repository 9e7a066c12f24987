/*
 * Event data carrying a ReportInfo whose setter is internal, so only code in this assembly assigns
 * it.
 */
using System;
using Obvilix.Console.SDK;

namespace Obvilix.Core.Console
{
	public class ReportManagerEventArgs : EventArgs
	{
		public Obvilix.Console.SDK.ReportInfo ReportInfo { get; internal set; }

		public ReportManagerEventArgs ()
			: base ()
		{
		}
	}
}
