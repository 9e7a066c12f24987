/*
 * Defines the public logging calls, which subclasses back by supplying Enabled and the two
 * LogMessage overloads. Each public method checks its arguments, builds the text with
 * String.Format where a format is given, and hands it to LogMessage tagged with a MessageType; the
 * returned text is discarded. Only the Trace overloads consult Enabled, returning before any
 * argument check when it is false, so warnings, errors and failed asserts are always forwarded.
 * Assert forwards only when its condition is false.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Microsoft.Win32;

namespace Obvilix.CoreWorkstation
{
    public abstract class CoreTracer
    {
        protected abstract bool Enabled { get; }

        /// <summary>
        /// The subclass picks the output for each kind and may reject a kind it does not handle.
        /// </summary>
        protected enum MessageType
        {
            Trace,
            Warning,
            Error,
            Assert
        }
        /// <summary>
        /// Every public method here that calls this overload has already rejected a null ex.
        /// </summary>
        protected abstract string LogMessage(MessageType type, string message, Exception ex);
        protected abstract string LogMessage(MessageType type, string message);

        #region Interface

        public void Trace(string format, params object[] objs)
        {
            // A disabled tracer returns before the argument checks, so even a null format is
            // ignored rather than throwing.
            if (Enabled == false)
                return;

            //--guard against null format
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            // Example: "{0} of {1}" with 3 and 5 gives "3 of 5"; a placeholder index beyond objs
            // throws FormatException to the caller.
            string message = String.Format(format, objs);

            LogMessage(MessageType.Trace, message);
        }

        public void Trace(Exception ex, string format, params object[] objs)
        {
            if (Enabled == false)
                return;

            //--guard against null format
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");       
            }

            string message = String.Format(format, objs);

            LogMessage(MessageType.Trace, message, ex);
        }

        public void Trace(Exception ex, string message)
        {
            if (Enabled == false)
                return;

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogMessage(MessageType.Trace, message, ex);
        }

        public void Trace(string message)
        {
            if (Enabled == false)
                return;
            
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            LogMessage(MessageType.Trace, message);
        }

        /// <summary>
        /// There is no Enabled check here or in any Warning or Error overload, so these reach
        /// LogMessage even when tracing is off.
        /// </summary>
        public void Warning(string format, params object[] objs)
        {
            //--guard against null format
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            string message = String.Format(format, objs);

            LogMessage(MessageType.Warning, message);
        }

        public void Warning(Exception ex, string format, params object[] objs)
        {
            //--guard against null format
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");      
            }

            string message = String.Format(format, objs);

            LogMessage(MessageType.Warning, message, ex);
        }

        public void Warning(Exception ex, string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogMessage(MessageType.Warning, message, ex);
        }

        public void Warning(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            LogMessage(MessageType.Warning, message);
        }

        public void Error(string format, params object[] objs)
        {
            //--guard against null format
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            string message = String.Format(format, objs);

            LogMessage(MessageType.Error, message);
        }

        public void Error(Exception ex, string format, params object[] objs)
        {
            //--guard against null format
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            string message = String.Format(format, objs);

            LogMessage(MessageType.Error, message, ex);
        }

        public void Error(Exception ex, string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogMessage(MessageType.Error, message, ex);
        }

        public void Error(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            LogMessage(MessageType.Error, message);
        }

        /// <summary>
        /// Many callers hand the exception after the message; these take that order too, so the
        /// exception is logged instead of being taken for a format argument. A null exception logs
        /// the message alone.
        /// </summary>
        public void Trace(string message, Exception ex)
        {
            // The argument checks and, for Trace, the Enabled check run in whichever overload this
            // forwards to.
            if (ex == null)
                Trace(message);
            else
                Trace(ex, message);
        }

        public void Warning(string message, Exception ex)
        {
            if (ex == null)
                Warning(message);
            else
                Warning(ex, message);
        }

        public void Error(string message, Exception ex)
        {
            if (ex == null)
                Error(message);
            else
                Error(ex, message);
        }

        /// <summary>
        /// The message is checked only when the condition fails, so a passing assert with a null
        /// message does nothing; asserts ignore Enabled.
        /// </summary>
        public void Assert(bool condition, string message)
        {
            if (!condition)
            {
                if (message == null)
                {
                    throw new ArgumentNullException("message");
                }

                LogMessage(MessageType.Assert, message);
            }
        }

        public void Assert(bool condition, string format, params object[] objs)
        {
            if (!condition)
            {
                //--guard against null format
                if (format == null)
                {
                    throw new ArgumentNullException("format");
                }

                // Formatting happens only for a failing assert, so passing asserts never pay for
                // String.Format or throw on a bad format.
                string message = String.Format(format, objs);

                LogMessage(MessageType.Assert, message);
            }
        }

        #endregion

    }
}
