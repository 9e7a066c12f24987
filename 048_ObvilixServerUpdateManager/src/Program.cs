/*
 * Entry point of a console tool that checks for exactly two non-empty arguments, a source
 * directory and an error directory, and passes them to UpdateManager.Execute. It also defines the
 * process exit codes and the WaitMutex and ReleaseMutex helpers that UpdateManager calls around
 * its directory scan.
 */
using System;
using System.Threading;

using Obvilix.Console.Common;

namespace Obvilix.Server.UpdateManager {
  class Program {
    private static Tracing m_tracer = new Tracing("CoreServer", "UpdateManager");

    /// <summary>
    /// Process exit codes: zero is success and each error has its own negative value, so a caller
    /// can tell them apart from the exit code alone.
    /// </summary>
    public enum ReturnCodes {
      OK = 0,
      Error_MissingArguments = -1,
      Error_NullArguments = -2,
      Error_EmptyArguments = -3,
      Error_SourceDirectoryDidNotExist = -4,
      Error_CouldNotCreateErrorDirectory = -5,
      Error_CouldNotAcquireMutex = -6,
      Error_CouldNotStopCoreService = -7,
      Error_CouldNotStartCoreService = -8,
      Error_CouldNotInstallOneOrMoreFiles = -9,
    }

    /// <summary>
    /// Ensures that args is not null empty or missing.
    /// </summary>
    private static ReturnCodes ValidateArgs(string[] args) {
      ReturnCodes rc = ReturnCodes.OK;
      // Any count other than two, including zero, returns here before the null and empty checks
      // run.
      if (args.Length != 2) {
        m_tracer.Error("UpdateManager was called with invalid arguments");
        return ReturnCodes.Error_MissingArguments;
      }

      foreach (string s in args) {
        if (String.IsNullOrEmpty(s)) {
          // Only the first null or empty argument sets the code: null gives -2 and an empty string
          // gives -3.
          rc = (s == null) ? ReturnCodes.Error_NullArguments : ReturnCodes.Error_EmptyArguments;
          m_tracer.Error("UpdateManager was called with null/empty arguments.");
          break;
        }
      }

      return rc;
    }

    public static ReturnCodes WaitMutex(Mutex m) {
      m_tracer.Trace("Waiting for update manager mutex.");
      try {
        m.WaitOne();
        m_tracer.Trace("Acquired update manager mutex.");
      } catch (AbandonedMutexException e) {
        m_tracer.Warning("Obvilix Core Update Manager acquired an abandoned mutex.  It is probable that the Core Server or the Update Manager stopped unexpectedly during a previous operation.", e);
      } catch (Exception e) {
        m_tracer.Error("Obvilix Core Update Manager encountered an exception while acquiring a necessary mutex.", e);
        return ReturnCodes.Error_CouldNotAcquireMutex;
      }

      return ReturnCodes.OK;
    }

    public static void ReleaseMutex(Mutex m) {
      m_tracer.Trace("Releasing update manager mutex.");
      m.ReleaseMutex();
    }

    private static int Main(string[] args) {
      m_tracer.Trace("UpdateManager started.");
      ReturnCodes rc = ValidateArgs(args);
      if (rc != ReturnCodes.OK)
        return (int)rc;

      try {
        // args[0] is the directory scanned for installers, and args[1] is where failed installers
        // are moved.
        UpdateManager mgr = new UpdateManager(args[0], args[1]);
        mgr.Execute();
      } catch (Exception e) {
        m_tracer.Error("Unhandled exception in UpdateManager, some products may not be installed", e);
      }
      m_tracer.Trace("UpdateManager completed.");

      // rc still holds the validation result, so failures inside Execute are logged but do not
      // change the exit code.
      return (int)rc;
    }
  }
}
