/*
 * Parses a few command-line switches into LaunchParams, then either prints usage and exits or
 * hosts an EventReceiver on a plain HTTP endpoint on localhost. Main creates a
 * WorkstationMessageQueue sized by the queue option and starts a MessageQueueProcessor on it. It
 * then gives that same queue and an AutoResetEvent to the EventReceiver instance served by the
 * ServiceHost. The process runs until Enter is pressed or, with /waitOnEvent, until that event is
 * signalled, and then stops the processor.
 */
using System;
using System.Text;
using System.ServiceModel;
using Obvilix.Console.EventReceiverWebService;
using System.Threading;
using System.ServiceModel.Channels;

namespace Obvilix.Console.EventReceiverWebServiceConsoleHost
{
    using EventReceiver = Obvilix.Console.EventReceiverWebService.EventReceiver;
    /// <summary>
    /// A value type, so the parser takes it by ref to fill in the caller's copy, while
    /// showLaunchParams only reads its own copy.
    /// </summary>
    struct LaunchParams
    {
        public bool ShowHelp;
        public int Port;
        public bool WaitOnEvent;
        public int MessageQueueSize;
        public int ReceivedMessageSize;
    }

    class ConsoleHost
    {
        private const int DEFAULT_MESSAGE_QUEUE_CAPACITY = 1000;
        private const int DEFAULT_RECEIVED_MESSAGE_CAPACITY = 8192;
        private const int DEFAULT_LISTENING_PORT = 7777;

        /// <summary>
        /// Matching ignores case. A value switch must be its own token ending in '=', with the
        /// number in the next argument, as in "/port= 8080". A token such as "/port=8080" trims to
        /// "port=8080", which matches nothing and turns on help. A missing or non-numeric value
        /// makes the indexer or Int32.Parse throw.
        /// </summary>
        private static void parseCommandLineArgs(string[] args, ref LaunchParams launchParams)
        {
            //
            // lightweight parsing for only a few args
            //
            for (int i = 0; i < args.Length; i++ )
            {
                // TrimStart strips every leading '/', '-' or '\\', so "/help", "--help" and
                // "\\-help" all become "help".
                string s = args[i].TrimStart(new char[] { '/', '-', '\\' });
                s = s.ToLower();
                if (s == "?" || s == "help")
                {
                    launchParams.ShowHelp = true;
                }
                else if (s == "port=")
                {
                    // The pre-increment reads the next argument and also advances the loop index,
                    // so the value is not parsed again as a switch.
                    launchParams.Port = Int32.Parse(args[++i]);
                }
                else if (s == "waitonevent")
                {
                    launchParams.WaitOnEvent = true;
                }
                else if (s == "queuesize=")
                {
                    launchParams.MessageQueueSize = Int32.Parse(args[++i]);
                }
                else if (s == "receivedmessagesize=")
                {
                    launchParams.ReceivedMessageSize = Int32.Parse(args[++i]);
                }
                else
                {
                    // Any token that is not recognised asks for help, so Main returns before
                    // anything is opened.
                    launchParams.ShowHelp = true;
                }
            }
        }

        private static void showHelpMessage()
        {
            string thisExeName = AppDomain.CurrentDomain.FriendlyName;

            System.Console.WriteLine("\r\n------------------------------------------------");
            System.Console.WriteLine(@"Usage: {0} [/?] [/help]", thisExeName);
            System.Console.WriteLine(@"Usage: {0} [/port= <n>] [/waitOnEvent] [/queueSize= <n>]", thisExeName);
            System.Console.WriteLine(@"");
            System.Console.WriteLine(@"  /? | /help       :show this help message");
            System.Console.WriteLine(@"  /port= <n>       :listen for connections on this port");
            System.Console.WriteLine(@"  /waitOnEvent     :keep running until internal event set");
            System.Console.WriteLine(@"  /queueSize= <n>  :receive buffer size");
            System.Console.WriteLine(@"  /receivedmessagesize= <n>:binding max received message size");
            System.Console.WriteLine("\r\n------------------------------------------------\r\n");
        }

        private static void showLaunchParams(LaunchParams launchParams)
        {
            string thisExeName = AppDomain.CurrentDomain.FriendlyName;

            System.Console.WriteLine("\r\n------------------------------------------------");
            System.Console.WriteLine(@"{0} running, listening for messages on port: {1}", thisExeName, launchParams.Port);
            if (launchParams.WaitOnEvent)
            {
                System.Console.WriteLine(@"Waiting on event signal to shut down");
            }
            else
            {
                System.Console.WriteLine(@"Hit Enter to Exit...");
            }
        }

        static void Main(string[] args)
        {
            //
            // Initialize launch commmand status
            //
            LaunchParams launchParams = new LaunchParams();
            // These defaults stay in force for any switch not given, for example port 7777 and a
            // message size limit of 8192.
            launchParams.ShowHelp = false;
            launchParams.Port = DEFAULT_LISTENING_PORT;
            launchParams.WaitOnEvent = false;
            launchParams.MessageQueueSize = DEFAULT_MESSAGE_QUEUE_CAPACITY;
            launchParams.ReceivedMessageSize = DEFAULT_RECEIVED_MESSAGE_CAPACITY;
            
            parseCommandLineArgs(args, ref launchParams);
            if (launchParams.ShowHelp)
            {
                showHelpMessage();
                return;
            }                
            showLaunchParams(launchParams);

            string sBaseMachineName = string.Format(@"http://localhost:{0}/ObvilixService/EventReceiver", launchParams.Port);
            Uri baseMachineName = new Uri(sBaseMachineName);
            Uri[] baseAdresses = new[] { baseMachineName };

            AutoResetEvent configurationChangedEvent = new AutoResetEvent(false);
            WorkstationMessageQueue messageQueue = new WorkstationMessageQueue(launchParams.MessageQueueSize);
            MessageQueueProcessor messageQueueProcessor = new MessageQueueProcessor(messageQueue);
            // The consumer starts before the host opens, so messages the receiver queues already
            // have a reader.
            messageQueueProcessor.StartProcessingMessages();

            EventReceiver eventReceiver = new EventReceiver(messageQueue, configurationChangedEvent);
            // Because ServiceHost is given an object and not a type, WCF uses this one instance
            // for every call.
            ServiceHost serviceHost = new ServiceHost(eventReceiver, baseAdresses);
            var mainServiceBinding = new BasicHttpBinding();
            // Security is off, so the endpoint takes plain unauthenticated HTTP.
            mainServiceBinding.Security.Mode = BasicHttpSecurityMode.None;
            mainServiceBinding.TextEncoding = Encoding.UTF8;
            // Under WCF's default buffered transfer, MaxBufferSize must equal
            // MaxReceivedMessageSize, so both take the same option value.
            mainServiceBinding.MaxBufferSize = launchParams.ReceivedMessageSize;
            mainServiceBinding.MaxReceivedMessageSize = launchParams.ReceivedMessageSize;
            // The string content quota is raised to the same value, so one large string field is
            // not rejected below the message limit.
            mainServiceBinding.ReaderQuotas.MaxStringContentLength = launchParams.ReceivedMessageSize;
            serviceHost.AddServiceEndpoint(typeof(Obvilix.Console.EventReceiver.IEventReceiverContract), mainServiceBinding, sBaseMachineName);

            serviceHost.Open();

            if (launchParams.WaitOnEvent)
            {
                //
                // Wait for the configuration changed event to be signalled 
                // by the EventReceiverContract
                //
                configurationChangedEvent.WaitOne();
                System.Console.WriteLine("Shutting down...");
                messageQueueProcessor.StopProcessingMessages();
                // Pauses 100 ms after the stop request before Main returns.
                Thread.Sleep(100);
            }
            else
            {
                // Blocks until a line is read from standard input.
                System.Console.ReadLine();
                System.Console.WriteLine("Shutting down...");
                messageQueueProcessor.StopProcessingMessages();
            }
        }
    }
}
