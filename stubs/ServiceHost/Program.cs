// Stand-in for the Windows service control manager, which this machine lacks. It does the
// manager's part for a service exe of the suite: loads the exe in a domain of its own folder and
// settings file, creates its ServiceBase class, calls OnStart(args), and calls OnStop on SIGTERM,
// SIGINT or Enter. The exe's Main is not run (it talks to the service manager through
// ServiceController, which Mono does not implement).
//   mono ServiceHost.exe <service exe> [start arguments]
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Mono.Unix;
using Mono.Unix.Native;

namespace ServiceHost
{
    public class ServiceRunner : MarshalByRefObject
    {
        private ServiceBase m_Service;

        public string Start(string exePath, string[] args)
        {
            Assembly exe = Assembly.LoadFrom(exePath);
            Type type = exe.GetTypes().First(t => typeof(ServiceBase).IsAssignableFrom(t) && !t.IsAbstract);
            m_Service = (ServiceBase)Activator.CreateInstance(type, true);
            Call("OnStart", new object[] { args });
            return m_Service.ServiceName;
        }

        public void Stop()
        {
            Call("OnStop", new object[0]);
        }

        private void Call(string name, object[] args)
        {
            try
            {
                typeof(ServiceBase).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(m_Service, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: ServiceHost.exe <service exe> [start arguments]");
                return 2;
            }
            string exePath = Path.GetFullPath(args[0]);
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(exePath),
                ConfigurationFile = exePath + ".config",
            };
            AppDomain domain = AppDomain.CreateDomain(Path.GetFileName(exePath), null, setup);
            ServiceRunner runner = (ServiceRunner)domain.CreateInstanceFromAndUnwrap(typeof(ServiceRunner).Assembly.Location, typeof(ServiceRunner).FullName);
            string name = runner.Start(exePath, args.Skip(1).ToArray());
            Console.WriteLine("Service " + name + " started; SIGTERM or Enter stops it.");

            UnixSignal[] signals = { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) };
            // With no standard input (ReadLine gives null) only a signal stops the service.
            bool entered = false;
            new Thread(() => entered = Console.In.ReadLine() != null) { IsBackground = true }.Start();
            while (!entered && !signals.Any(s => s.IsSet))
            {
                UnixSignal.WaitAny(signals, 500);
            }

            Console.WriteLine("Stopping service " + name);
            runner.Stop();
            Console.WriteLine("Service " + name + " stopped.");
            return 0;
        }
    }
}
