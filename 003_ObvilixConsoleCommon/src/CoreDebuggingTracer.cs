using System;
using System.Diagnostics;
using System.IO;

using Obvilix.CoreWorkstation;

namespace Obvilix.Console.Common
{
	/// <summary>
	/// The suite's tracer: new Tracing(product, module). Output goes through DebugViewTracer to the
	/// trace listeners and, for warnings, errors, asserts and logged info, to the event log.
	/// </summary>
	public class Tracing : DebugViewTracer
	{
		public Tracing (string product, string module)
			: base(product, module)
		{
		}

		/// <summary>
		/// Info worth keeping (service started, stopped): with logToEventLog it is written to the
		/// event log as well as trace output, otherwise it is a plain trace.
		/// </summary>
		public void TraceLogInfo (string message, bool logToEventLog)
		{
			if (logToEventLog)
				ForceLog (message);
			else
				Trace (message);
		}

		/// <summary>
		/// An error known only by its exception: the exception's message is the text.
		/// </summary>
		public void Error (Exception ex)
		{
			Error (ex, ex.Message);
		}

		/// <summary>
		/// An assert without a message reports only the failed condition and where it failed.
		/// </summary>
		public void Assert (bool condition)
		{
			Assert (condition, String.Empty);
		}


		protected override string LogMessage (CoreTracer.MessageType type, string message)
		{
			return base.LogMessage (type, message);
		}

		protected override string LogMessage (CoreTracer.MessageType type, string message, Exception ex)
		{
			string outString = base.LogMessage (type, message, ex);
			return outString;
		}

		private string MakeStackString (StackTrace st)
		{
			StackFrame frame;
			string outString = "";
			// Caps the frames read at five; since the loop starts at 1, at most four "called from"
			// lines are added.
			int framesToDump = (st.FrameCount > 5) ? 5 : st.FrameCount;
			outString += "\r\n\r\n";
			for (int i = 1; i < framesToDump; i++) {
				frame = st.GetFrame (i);
				string fileName = Path.GetFileName (frame.GetFileName ());
				// Frames without source file information give no file name and are left out.
				if (fileName != null && fileName.Length > 0) {
					string frameString = string.Format ("** called from {0} ({1}, line: {2})\r\n", frame.GetMethod (), fileName, frame.GetFileLineNumber ());
					outString += frameString;
				}
			}
			return outString;
		}
	}
}
