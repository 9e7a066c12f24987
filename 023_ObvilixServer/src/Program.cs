/*
 * Entry point that registers a logger for unhandled exceptions, calls SetCoreRecovery(10) on a
 * controller for the CaldeTix service, and then runs that service.
 */
using System.ServiceProcess;
using System;
using Obvilix.Console.Common;
using Obvilix.Server.Common;

namespace Obvilix.Server
{
    static class Program
    {
        static void Main()
        {
            // Registered first so failures during service construction are also logged.
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

            var caldeTix = new CaldeTix();
            var controller = new ServiceController(caldeTix.ServiceName);
            controller.SetCoreRecovery(10);
            
            ServiceBase.Run(caldeTix);
        }

        static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // Thrown objects that are not Exception instances are not logged.
            if (args.ExceptionObject is Exception)
            {
                var tracer = new Tracing("CoreServer", "CoreService");
                tracer.Error("Unhandled exception in CoreService, application is shutting down.", (Exception)args.ExceptionObject);
            }
        }
    }
}
