/*
 * Filters and writes diagnostic messages for one product and module. The constructor decides once,
 * from per-user registry values, whether trace-level output is on, and the CoreTracer entry points
 * then route each message through LogMessage. Trace messages go only to System.Diagnostics.Trace,
 * while errors, warnings and failed asserts also become Windows event log entries whose source is
 * the product tag. Every line is prefixed with the eight-character module tag, and exception
 * details, including each inner exception, are appended as labelled lines. #define TRACE keeps the
 * Trace.WriteLine calls here compiled in, since those calls are conditional on that symbol.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Microsoft.Win32;

using Obvilix.CoreWorkstation;

namespace Obvilix.Console.Common
{
    public class DebugViewTracer : CoreTracer
    {
        /// <summary>
        /// Base per-user key, created in the constructor if absent; the tracing values read below
        /// sit under it in "Tracing" and "Tracing\&lt;product&gt;".
        /// </summary>
        private const string ObvilixRegistryKey = "SOFTWARE\\Obvilix\\Core Console";
        /// <summary>
        /// Registry flags are compared against this after lowering both sides, so "True" or "TRUE"
        /// also enable; any other text, including "false", disables.
        /// </summary>
        private const string ObvilixTracingEnabled = "true";

        /// <summary>
        /// Set once by the constructor and true only when both the global EnableTracing value and
        /// this module's own value read as true; later registry changes do not reach an existing
        /// instance.
        /// </summary>
        private bool m_Enabled;

        /// <summary>
        /// Used as the event log source name for every entry this tracer writes.
        /// </summary>
        private string m_ProductTag;
        /// <summary>
        /// Always exactly eight characters after the constructor, so the bracketed prefixes in the
        /// log line up.
        /// </summary>
        private string m_ModuleTag;

        /// <summary>
        /// Read by the CoreTracer Trace overloads and by ForceLog; Warning, Error and Assert do not
        /// consult it.
        /// </summary>
        protected override bool Enabled
        {
            get { return m_Enabled; }
        }

        /// <summary>
        /// Exposes the padded or cut eight-character form, not the tag passed in.
        /// </summary>
        public string ModuleTag
        {
            get { return m_ModuleTag; }
        }
        
        /// <summary>
        /// moduleTag must not be null, since its Length is read before any check. Example: "Net"
        /// becomes "Net     " and "Networking" becomes "Networki". The registry value name,
        /// however, is the moduleTag as passed, not this eight-character form.
        /// </summary>
        public DebugViewTracer(string productTag, string moduleTag)
        {
            // format module tag
            m_ModuleTag = moduleTag.Length < 8 ? (m_ModuleTag = moduleTag.PadRight(8, ' ')) : (m_ModuleTag = moduleTag.Substring(0, 8));

            // format product tag
            m_ProductTag = String.IsNullOrEmpty(productTag) ? "UnkownProduct" : productTag;

            bool enableTracing;

            // Per-product key holding one string value per module, named by the module tag as
            // given.
            string tracingSubKey = "SOFTWARE\\Obvilix\\Core Console\\Tracing\\" + productTag;

            // These defaults stand if the registry cannot be read, so a failure leaves tracing
            // off.
            enableTracing = false;
            bool tracingEnabledInRegistry = false;
            bool defaultModuleTracingFlag;
       
            try
            {
                // Ensures the base key exists before the tracing values are read.
                Registry.CurrentUser.CreateSubKey(ObvilixRegistryKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                // Check if tracing is enabled/disabled in the registry
                tracingEnabledInRegistry = GetGlobalTracingFlag(out defaultModuleTracingFlag);
       
                // With global tracing off, the per-product key is neither read nor created, and
                // m_Enabled ends false whatever the module value says.
                if (tracingEnabledInRegistry == true)
                {
                    // determine if the product is tracing enabled
                    RegistryKey key = Registry.CurrentUser.OpenSubKey(tracingSubKey, true);

                    if (key == null)
                    {
                        // OpenSubKey returns null when the key is missing, so the product key is
                        // created on first use.
                        key = Registry.CurrentUser.CreateSubKey(tracingSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    }

                    if (key != null)
                    {
                        // GetValue followed by "as string" yields null both for a missing value
                        // and for a non-string value such as a DWORD; both take the else branch
                        // below.
                        string sValue = key.GetValue(moduleTag) as string;

                        // value already set in the registry
                        if (sValue != null)
                        {
                            enableTracing = sValue.ToLower() == ObvilixTracingEnabled.ToLower();

                        }

                        // value not set - create a new registry entry for the module and
                        // set the value depending on the default module tracing flag
                        else
                        {
                            // The default flag picks Yes or No, and either case stores the
                            // module's value so later runs read it instead of the default.
                            // Example: with TracingDefault "true", a new module gets "true"
                            // written and traces at once; with "false" it gets "false" and stays
                            // silent until edited.
                            DialogResult dr = (DialogResult)(defaultModuleTracingFlag ? DialogResult.Yes : DialogResult.No);

                            switch (dr)
                            {
                                case DialogResult.Yes:
                                    key.SetValue(moduleTag, ObvilixTracingEnabled);
                                    enableTracing = true;
                                    break;
                                case DialogResult.No:
                                    key.SetValue(moduleTag, "false");
                                    enableTracing = false;
                                    break;
                                case DialogResult.Cancel:
                                    enableTracing = true;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch(Exception error)
            {
                // A registry failure is absorbed here so it does not stop construction; the flags
                // keep whatever values were set before it.
                string errorMsg = error.Message;
            }

            // Example: global EnableTracing "true" with the module value "false" gives a disabled
            // tracer.
            m_Enabled = tracingEnabledInRegistry && enableTracing;
        }

        /// <summary>
        /// Assert and Error become Error event log entries, Warning a Warning entry, and Trace goes
        /// only to Trace.WriteLine. Returns the formatted text, or an empty string when a step
        /// throws, since the catch below absorbs it, including the ArgumentException for an
        /// unhandled type.
        /// </summary>
        protected override string LogMessage(MessageType type, string message, Exception ex)
        {
            string logMessage = String.Empty;

            try
            {
                switch (type)
                {
                    case MessageType.Assert:
                        {
                            // Assert takes no exception; the text carries the file and line of a
                            // stack frame instead.
                            logMessage = GenerateAssertMessage(message);

                            EventLogMessage(logMessage, EventLogEntryType.Error);
                        }
                        break;
                    case MessageType.Error:
                        {
                            logMessage = GenerateMessage("ERROR", message, ex);

                            EventLogMessage(logMessage, EventLogEntryType.Error);
                        }
                        break;
                    case MessageType.Warning:
                        {
                            logMessage = GenerateMessage("WARNING", message, ex);

                            EventLogMessage(logMessage, EventLogEntryType.Warning);
                        }
                        break;
                    case MessageType.Trace:
                        {
                            logMessage = GenerateMessage("TRACE", message, ex);
                            
                            System.Diagnostics.Trace.WriteLine(logMessage);
                        }
                        break;
                    default:
                        {
                            string outputMessage = String.Format("LogMessage does not handle message type {0} but probably should.", type);
                            throw new ArgumentException(outputMessage);
                        }
                }
            }
            catch (Exception e)
            {
                e.GetType();
            }

            return logMessage;
        }

        /// <summary>
        /// Formats like a trace but writes an Information event log entry, so it reaches the event
        /// log where Trace does not; it still does nothing when this tracer is disabled.
        /// </summary>
        internal void ForceLog(string message)
        {
            if (Enabled == false)
                return;
            
            string trace = GenerateMessage("TRACE", message, null);
            EventLogMessage(trace, EventLogEntryType.Information);
        }

        /// <summary>
        /// Passes a null exception, so GenerateMessage appends no exception block.
        /// </summary>
        protected override string LogMessage(MessageType type, string message)
        {
            return LogMessage(type, message, null);
        }

        /// <summary>
        /// Each call opens and disposes its own listener. The message goes to Trace output first,
        /// so it still appears there if the event log write fails, and that failure is itself
        /// reported through Trace output only.
        /// </summary>
        private void EventLogMessage(string message, EventLogEntryType type)
        {
            using (EventLogTraceListener list = new EventLogTraceListener(m_ProductTag))
            {
                try
                {
                    System.Diagnostics.Trace.WriteLine(message);
                    list.EventLog.WriteEntry(message, type);
                }
                catch (Exception ex)
                {
                    try
                    {
                        System.Diagnostics.Trace.WriteLine("FATAL ERROR: Cannot write entry to event log. Reason: " + ex.Message);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Example: prefix "ERROR", message "disk full" and tag "Net     " give "[Net     ] ERROR:
        /// disk full", followed by the exception lines when ex is not null.
        /// </summary>
        private string GenerateMessage(string prefix, string message, Exception ex)
        {
            string output = String.Format("[{1}] {2}: {0}", message, m_ModuleTag, prefix);

            if (ex != null)
            {
                output += GenerateExceptionMessage(ex);
            }

            return output;
        }

        private string GenerateAssertMessage(string message)
        {
            // Skipping one frame drops this method's own frame, so frame 0 is the method that
            // called it. Passing true asks for file and line data, which exists only when symbols
            // are available; otherwise the line reads 0 and the file name is null.
            StackTrace trace = new StackTrace(1, true);
            StackFrame frame = trace.GetFrame(0);
            string fileName = Path.GetFileName(frame.GetFileName());

            string output = string.Empty;

            // The condition is always false once an assert is logged, so the first placeholder
            // prints "False" in both forms.
            if (string.IsNullOrEmpty(message))
            {
                output = string.Format("[{3}] ASSERT FAILED: {0} (line {1} of '{2}')", new object[] { false.ToString(), frame.GetFileLineNumber(), fileName, m_ModuleTag });
            }
            else
            {
                // Example: message "x > 0" gives "[Net     ] ASSERT FAILED: (False) - x > 0 -
                // (line N of 'Foo.cs')".
                output = string.Format("[{4}] ASSERT FAILED: ({0}) - {1} - (line {2} of '{3}')", new object[] { false.ToString(), message, frame.GetFileLineNumber(), fileName, m_ModuleTag });
            }

            return output;
        }

        /// <summary>
        /// Every part starts with CR LF so the block can follow the one-line prefix built by
        /// GenerateMessage.
        /// </summary>
        private string GenerateExceptionMessage(Exception ex)
        {
            StringBuilder output = new StringBuilder();

            if (!String.IsNullOrEmpty(ex.Message))
            {
                output.Append("\r\nEXCEPTION MESSAGE: " + ex.Message);
            }

            if (!String.IsNullOrEmpty(ex.GetType().ToString()))
            {
                output.Append("\r\nEXCEPTION TYPE: " + ex.GetType().ToString());
            }

            // An exact type comparison, so only COMException itself adds its error code in
            // lowercase hex; derived types do not.
            if (ex.GetType().Equals(typeof(COMException)))
            {
                output.AppendFormat("COMException ERROR CODE: 0x{0:x}", ((COMException)ex).ErrorCode);
            }

            // Also an exact type match; each DataStoreException field is added only when it is not
            // empty.
            if (ex.GetType().Equals(typeof(DataStoreException))) 
            {
                DataStoreException dsException = (DataStoreException)ex;

                if (!String.IsNullOrEmpty(dsException.DESCRIPTION)) 
                {
                    output.AppendFormat("\r\nDataStoreException.DESCRIPTION: {0}", dsException.DESCRIPTION);
                }

                if (!String.IsNullOrEmpty(dsException.FILENAME))
                {
                    output.Append("\r\nDataStoreException.FILENAME: " + dsException.FILENAME);
                }

                if (!String.IsNullOrEmpty(dsException.FUNCTION))
                {
                    output.Append("\r\nDataStoreException.FUNCTION: " + dsException.FUNCTION);
                }

                if (!String.IsNullOrEmpty(dsException.ORIGINALDESCRIPTION))
                {
                    output.Append("\r\nDataStoreException.ORIGINALDESCRIPTION: " + dsException.ORIGINALDESCRIPTION);
                }

                if (!String.IsNullOrEmpty(dsException.ORIGINALEXCEPTIONCLASS))
                {
                    output.Append("\r\nDataStoreException.ORIGINALEXCEPTIONCLASS: " + dsException.ORIGINALEXCEPTIONCLASS);
                }

            }

            // The outer stack trace line is always present, reading "<null>" when the exception
            // carries no trace.
            if (!String.IsNullOrEmpty(ex.StackTrace))
            {
                output.AppendFormat("\r\nSTACKTRACE: {0}", ex.StackTrace);
            }
            else
            {
                output.Append("\r\nSTACKTRACE: <null>");
            }

            //--inner exception
            if (ex.InnerException != null)
            {
                // Inner exceptions are numbered from 1 by depth. Example: A wrapping B wrapping C
                // yields entries [1] for B and [2] for C. Unlike the outer one, an empty inner
                // stack trace is left out.
                int innerExceptionIndex = 1;

                Exception innerException = ex.InnerException;

                while (innerException != null)
                {
                    if (!String.IsNullOrEmpty(innerException.GetType().ToString()))
                    {
                        output.AppendFormat("\r\nINNER EXCEPTION TYPE[{0}]: {1}", innerExceptionIndex, innerException.GetType().ToString());
                    }

                    if (!String.IsNullOrEmpty(innerException.Message))
                    {
                        output.AppendFormat("\r\nINNER EXCEPTION MESSAGE[{0}]: {1}", innerExceptionIndex, innerException.Message);
                    }

                    if (!String.IsNullOrEmpty(innerException.StackTrace))
                    {
                        output.AppendFormat("\r\nINNER EXCEPTION STACKTRACE[{0}]: {1}", innerExceptionIndex, innerException.StackTrace);
                    }

                    innerException = innerException.InnerException;
                    innerExceptionIndex++;
                }
            }

            return output.ToString();

        }

        /// <summary>
        /// Returns EnableTracing and reports TracingDefault through the out parameter; each is
        /// false when the key or value is missing, not a string, or unreadable. A missing
        /// TracingDefault is written as "false", but only when the Tracing key already exists, and
        /// EnableTracing is never written here, so tracing stays off until someone sets it to
        /// "true".
        /// </summary>
        private bool GetGlobalTracingFlag(out bool defaultModuleTracingFlag)
        {
            bool enableTracing = false;

            defaultModuleTracingFlag = false;
            
            // check if tracing is enabled
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Obvilix\\Core Console\\Tracing", true);
                if (key != null)
                {
                    string sValue = key.GetValue("EnableTracing") as string;

                    if (sValue != null)
                    {
                        enableTracing = sValue.ToLower().Equals(ObvilixTracingEnabled.ToLower());
                    }

                    sValue = key.GetValue("TracingDefault") as string;

                    if (sValue != null)
                    {
                        defaultModuleTracingFlag = sValue.ToLower().Equals(ObvilixTracingEnabled.ToLower());
                    }
                    else
                    {
                        key.SetValue("TracingDefault", "false");
                    }
                }
            }
            catch (Exception)
            {

            }

            return enableTracing;
        }
    }
}
