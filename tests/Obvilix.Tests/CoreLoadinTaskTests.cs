using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Obvilix.Common.Loadins;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Server.Common;
using Obvilix.Server.DiscoveryGroupsManager;
using Obvilix.Server.Scheduler;
using Obvilix.Server.TaskProcessor;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The core loadin and the task path it serves (047, 050, 016, 027): a wake-up task run by
    /// the Core Server's task processor sends the magic packet, a scheduled task outlives a
    /// restart, and each service is hosted under its own contract.
    /// </summary>
    [Collection("ServerConfig")]
    public class CoreLoadinTaskTests : IDisposable
    {
        // The wake-up sends to each of the workstation's addresses on ConsoleConstants'
        // default ports; the first of them is caught here on the workstation's address.
        static readonly int WolPort = ConsoleConstants.DefaultWolPorts[0];
        const string Mac = "00-1A-2B-3C-4D-5E";

        static readonly WorkstationId Good = new WorkstationId(new Guid("51111111-1111-1111-1111-111111111111"));
        static readonly WorkstationId BadMac = new WorkstationId(new Guid("52222222-2222-2222-2222-222222222222"));

        readonly string m_Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly string m_SavedTaskFile = ServerConfig.Instance.TaskProcessor.TaskDataFile;
        readonly string m_SavedBehaviourFile = ServerConfig.Instance.TaskProcessor.ConfigActionBehaviourFile;
        readonly string m_SavedCertificateName = ServerConfig.Instance.DefaultCertificate.CertificateName;
        readonly string m_SavedCertificateThumbprint = ServerConfig.Instance.DefaultCertificate.CertificateThumbprint;
        // Every action's thread opens its channels to the workstation with the server's
        // certificate, which the settings name in the machine's store.
        readonly X509Certificate2 m_Certificate = new X509Certificate2(PfxPath, "test");

        public CoreLoadinTaskTests()
        {
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
            Directory.CreateDirectory(m_Dir);
            ServerConfig.Instance.TaskProcessor.TaskDataFile = Path.Combine(m_Dir, "TaskState.dat");
            ServerConfig.Instance.TaskProcessor.ConfigActionBehaviourFile = Path.Combine(m_Dir, "ActionBehaviours.xml");
            // Mono's certificate manager puts the certificate in the machine's store with its key,
            // where the store finds it.
            Certmgr("-importKey -c -m -p test My \"" + PfxPath + "\"");
            Certmgr("-add -c -m -p test My \"" + PfxPath + "\"");
            ServerConfig.Instance.DefaultCertificate.CertificateName = m_Certificate.GetNameInfo(X509NameType.SimpleName, false);
            ServerConfig.Instance.DefaultCertificate.CertificateThumbprint = m_Certificate.Thumbprint;
        }

        static string PfxPath => Path.Combine(TestPaths.Root, "tests", "Obvilix.Tests", "TestData", "CommunicationTestServer.pfx");

        static void Certmgr(string arguments)
        {
            using (var certmgr = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("certmgr", arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                certmgr.StandardOutput.ReadToEnd();
                certmgr.WaitForExit();
            }
        }

        public void Dispose()
        {
            ServerConfig.Instance.TaskProcessor.TaskDataFile = m_SavedTaskFile;
            ServerConfig.Instance.TaskProcessor.ConfigActionBehaviourFile = m_SavedBehaviourFile;
            ServerConfig.Instance.DefaultCertificate.CertificateName = m_SavedCertificateName;
            ServerConfig.Instance.DefaultCertificate.CertificateThumbprint = m_SavedCertificateThumbprint;
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(m_Certificate);
            store.Close();
            Directory.Delete(m_Dir, true);
        }

        /// <summary>
        /// The server the task processor runs in: the workstations' status in memory, the loadins
        /// as the program's loadin manager loads them.
        /// </summary>
        class Server : ICoreServer
        {
            public readonly WorkstationStatusProvider Status = new WorkstationStatusProvider(new ComputedStatusProvider());
            public readonly LoadinManagerServer Loadins;

            public Server()
            {
                // As the Core Server loads them: the core loadin from CoreLoadin.dll beside the library.
                Loadins = new LoadinManagerServer(this);
                Loadins.CreateLoadins(CultureInfo.InvariantCulture, new VersionNumber(ConsoleConstants.AssemblyVersion), false, true);
            }

            public void SetWorkstation(WorkstationId id, string name, string adapters)
            {
                StatusItem Item(string item, StatusItemType type, object value) =>
                    new StatusItem(new StatusItemId(ObvilixCoreConstants.CoreLoadinProductId, item), type, value);
                Status.Update(new List<WorkstationStatus> { new WorkstationStatus(id, new List<StatusItem> {
                    Item(ConsoleConstants.coreStatusItemName_MachineName, StatusItemType._String, name),
                    Item(ConsoleConstants.coreStatusItemName_IpAdapters, StatusItemType._String, adapters),
                    Item(ConsoleConstants.coreStatusItemName_ServerId, StatusItemType._String, ServerConfig.Instance.ServerId.ToString()),
                    Item(ConsoleConstants.coreStatusItemName_WksPortNo, StatusItemType._Int32, 7751),
                    Item(ConsoleConstants.coreStatusItemName_IsDiscovered, StatusItemType._Bool, false),
                    Item(ConsoleConstants.coreStatusItemName_WksAgentLastEvent, StatusItemType._Int32, 0),
                }) });
            }

            public VersionNumber ObvilixCoreVersion => new VersionNumber(ConsoleConstants.AssemblyVersion);
            public Capability[] ObvilixCoreCapabilities => new Capability[0];
            public Obvilix.Console.SDK.Groups.IWorkstationGroupsManager GroupsManager => null;
            public IEmailManager EmailManager => null;
            public IAlertsManager AlertsManager => null;
            public ITaskProcessor TaskProcessor => null;
            public IFileManager FileManager => null;
            public IWorkstationStatusProvider WorkstationStatus => Status;
            public IAdvancedWorkstationStatusProvider AdvancedWorkstationStatus => Status;
            public DataStoreAccessHelper CreateDataStoreAccessHelper() => CreateDataStoreAccessHelper(false);
            public DataStoreAccessHelper CreateDataStoreAccessHelper(bool withNotification) => new MemoryDataStore(withNotification);
            public string GetLoadinConfigDir(ProductId id) => Path.GetTempPath();
            public string GetLoadinTempDir(ProductId id) => Path.GetTempPath();
            public bool HasLoadin(ProductId id) => Loadins.HasLoadin(id);
            public bool SaveConfiguration(LoadinConfiguration configuration) => false;
            public bool SaveConfiguration(LockId key, LoadinConfiguration configuration) => false;
            public LockId Lock(LoadinConfiguration configuration) => null;
            public bool IsLocked(LoadinConfiguration configuration) => false;
            public bool Unlock(LockId key, LoadinConfiguration configuration) => false;
            public string RDBConnectionString => ServerConfig.Instance.DataStore.ConnectionString;
            public IEventFilterSubscriptionManager EventNotificationManager => null;
            public IEventFilterFactory EventFilterManager => null;
        }

        /// <summary>
        /// The data store in memory; it has no workstation id changes to tell of.
        /// </summary>
        class MemoryDataStore : ComputedStatusDataStoreAccess
        {
            public MemoryDataStore(bool withNotification) : base(withNotification) { }
            public override void SubscribeToLksNotifications(DBChanged delegateChanged, EnterpiseNotification notifType) { }
        }

        static Server TwoWorkstations()
        {
            var server = new Server();
            // The workstations' own address points the packet at this machine.
            server.SetWorkstation(Good, "good", Mac + "/127.0.0.1/255.0.0.0");
            server.SetWorkstation(BadMac, "badmac", "00-1A-ZZ/127.0.0.1/255.0.0.0");
            return server;
        }

        static Task WakeupTask(TaskProcessorServer processor, ETaskTense tense)
        {
            TaskActionParams parameters = WakeupActionProcessor.GetActionParams(TimeSpan.FromSeconds(5), false);
            parameters.TaskName = "Wake up " + Guid.NewGuid();
            var workstations = new TaskWorkstations(new[] { new WorkstationInfo(Good, "good"), new WorkstationInfo(BadMac, "badmac") });
            return processor.Factory.CreateTask(parameters, workstations, tense, new ActionBehaviour());
        }

        static byte[] Receive(UdpClient listener, int timeoutMs)
        {
            listener.Client.ReceiveTimeout = timeoutMs;
            var from = new IPEndPoint(IPAddress.Any, 0);
            return listener.Receive(ref from);
        }

        static void AssertMagicPacket(byte[] packet)
        {
            byte[] mac = new MACAddress(Mac).MacBytes;
            Assert.Equal(102, packet.Length);
            Assert.All(packet.Take(6), b => Assert.Equal(0xFF, b));
            for (int i = 1; i <= 16; i++)
                Assert.Equal(mac, packet.Skip(i * 6).Take(6).ToArray());
        }

        static TaskStatus WaitUntilCompleted(TaskProcessorServer processor, TaskId task)
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            TaskStatus status = processor.GetTaskStatus(task);
            while (status.Tense != ETaskTense.Completed && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(200);
                status = processor.GetTaskStatus(task);
            }
            return status;
        }

        [Fact]
        public void AWakeupTaskSendsTheMagicPacketAndFailsOnlyTheWorkstationWithAMalformedMac()
        {
            var server = TwoWorkstations();
            var processor = new TaskProcessorServer(server, server.Loadins);
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, WolPort)))
            {
                try
                {
                    processor.StartProcessingTasks();
                    Task task = WakeupTask(processor, ETaskTense.InProgress);

                    Assert.True(processor.Enqueue(task));

                    AssertMagicPacket(Receive(listener, 30000));
                    TaskStatus status = WaitUntilCompleted(processor, task.Id);
                    Assert.Equal(ETaskTense.Completed, status.Tense);
                    Assert.Equal(EWksState.eFinished, processor.GetTaskWorkstationsStatus(task.Id)[Good].WksState);
                    WorkstationTaskStatus bad = processor.GetTaskWorkstationsStatus(task.Id)[BadMac];
                    Assert.Equal(EWksState.eFailed, bad.WksState);
                    Assert.Equal((int)Obvilix.Core.WolActionFailureCode.failed, bad.ActionResult.ResultCode);
                }
                finally
                {
                    processor.Shutdown();
                }
            }
        }

        [Fact]
        public void AScheduledWakeupTaskIsRestoredAfterARestartAndFires()
        {
            var server = TwoWorkstations();
            var first = new TaskProcessorServer(server, server.Loadins);
            first.StartProcessingTasks();
            Task task = WakeupTask(first, ETaskTense.Scheduled);
            task.Schedule = first.Factory.CreateTaskSchedule();
            task.Schedule.Add(first.Factory.CreateOneTimeTrigger(DateTime.Now.AddSeconds(8)));
            Assert.True(first.Enqueue(task));
            first.Shutdown();

            var second = new TaskProcessorServer(server, server.Loadins);
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, WolPort)))
            {
                try
                {
                    second.StartProcessingTasks();

                    TaskStatus restored = second.GetTaskStatus(task.Id);
                    Assert.NotNull(restored);
                    Assert.Equal(ETaskTense.Scheduled, restored.Tense);
                    AssertMagicPacket(Receive(listener, 40000));
                }
                finally
                {
                    second.Shutdown();
                }
            }
        }

        class ContractFactory : WcfObjectFactory
        {
            public ContractFactory() : base("localhost:7753") { }
            public Type ContractOf(Type service) => GetServiceContract(service);
        }

        [Theory]
        [InlineData(typeof(TaskProcessorServer), typeof(ITaskProcessorServiceContract))]
        [InlineData(typeof(LdapGroupsServer), typeof(ILdapGroupsManagerContract))]
        [InlineData(typeof(SchedulerService), typeof(IScheduler))]
        public void EachServiceIsHostedUnderItsOwnContract(Type service, Type contract)
        {
            Assert.Equal(contract, new ContractFactory().ContractOf(service));
        }
    }
}
