using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Obvilix.Common.Server.Security;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Core.Common.Alerts;
using Obvilix.Server.Common;
using Xunit;
using SDK = Obvilix.Console.SDK;

namespace Obvilix.Tests
{
    /// <summary>
    /// ServerConfig reads and saves the one settings file of this machine, so these run one after
    /// the other and put back what they change.
    /// </summary>
    [Collection("ServerConfig")]
    public class ServerConfigTests
    {
        [Fact]
        public void SaveNotifiesTheWatchersOfTheChangedSettingOnly()
        {
            ServerConfig config = ServerConfig.Instance;
            Assert.True(File.Exists(ServerConfig.ConfigFilePath));
            int port = config.ServicePortNumber;
            int threads = config.TaskProcessor.MaxThreads;

            var portChanges = new List<PropertyChangedEventArgs>();
            var storeChanges = new List<PropertyChangedEventArgs>();
            int reloads = 0;
            PropertyValueChangedHandler onPort = (sender, args) => portChanges.Add(args);
            PropertyValueChangedHandler onStore = (sender, args) => storeChanges.Add(args);
            ServerConfigReloadHanlder onReload = () => reloads++;
            ServerConfig.Subscribe(EWatchableServerProperties.ServiceConfigProperty, onPort);
            ServerConfig.Subscribe(EWatchableServerProperties.DataStore, onStore);
            ServerConfig.OnReload += onReload;
            try
            {
                ServerConfig.Instance.TaskProcessor.MaxThreads = threads + 1;
                ServerConfig.Save();
                Assert.Empty(portChanges);

                ServerConfig.Instance.ServicePortNumber = port + 1000;
                ServerConfig.Save();

                Assert.Single(portChanges);
                Assert.Equal(port, (int)portChanges[0].OldValue);
                Assert.Equal(port + 1000, (int)portChanges[0].NewValue);
                Assert.Empty(storeChanges);
                Assert.Equal(2, reloads);
                Assert.Equal(threads + 1, ServerConfig.Instance.TaskProcessor.MaxThreads);

                ServerConfig.Unsubscribe(EWatchableServerProperties.ServiceConfigProperty, onPort);
                ServerConfig.Instance.ServicePortNumber = port;
                ServerConfig.Save();
                Assert.Single(portChanges);
            }
            finally
            {
                ServerConfig.Unsubscribe(EWatchableServerProperties.ServiceConfigProperty, onPort);
                ServerConfig.Unsubscribe(EWatchableServerProperties.DataStore, onStore);
                ServerConfig.OnReload -= onReload;
                ServerConfig.Instance.ServicePortNumber = port;
                ServerConfig.Instance.TaskProcessor.MaxThreads = threads;
                ServerConfig.Save();
            }
        }

        [Fact]
        public void AnEditOfTheFileIsReadBackAndNotified()
        {
            string host = ServerConfig.Instance.DataStore.HostName;
            var changed = new ManualResetEvent(false);
            PropertyChangedEventArgs change = null;
            PropertyValueChangedHandler onStore = (sender, args) => { change = args; changed.Set(); };
            ServerConfig.Subscribe(EWatchableServerProperties.DataStore, onStore);
            try
            {
                // Another program (the console's setup, an editor) rewrites the file.
                var serializer = new XmlSerializer(typeof(ServerConfig));
                ServerConfig edited;
                using (var stream = File.OpenRead(ServerConfig.ConfigFilePath))
                    edited = (ServerConfig)serializer.Deserialize(stream);
                edited.DataStore.HostName = "edited-host";
                using (var stream = File.Create(ServerConfig.ConfigFilePath))
                    serializer.Serialize(stream, edited);

                Assert.True(changed.WaitOne(TimeSpan.FromSeconds(20)), "no notification after the file was edited");
                Assert.Equal("DataStore", change.PropertyName);
                Assert.Equal("edited-host", ((SqlConfig)change.NewValue).HostName);
                Assert.Equal("edited-host", ServerConfig.Instance.DataStore.HostName);
            }
            finally
            {
                ServerConfig.Unsubscribe(EWatchableServerProperties.DataStore, onStore);
                ServerConfig.Instance.DataStore.HostName = host;
                ServerConfig.Save();
            }
        }

        [Fact]
        public void TheServiceFactoryReadsTheShippedSettingsAfterASave()
        {
            // 032's ServiceFactory takes the port, certificate and WCF limits from the same file
            // through its own reader (ServerConfigReader).
            ServerConfig current = ServerConfig.Instance;
            var before = new ServerConfig();
            before.DeepCopyFrom(current);
            ServerConfig shipped;
            using (var stream = File.OpenRead(ServerConstants.GetExecutionDir() + ServerConstants.ServerConfigFilename))
                shipped = (ServerConfig)new XmlSerializer(typeof(ServerConfig)).Deserialize(stream);
            try
            {
                ServerConfig.Instance.DeepCopyFrom(shipped);
                ServerConfig.Save();

                Type readerType = typeof(Obvilix.Core.Extensions.ServiceFactory).Assembly.GetType("Obvilix.Core.Extensions.ServerConfigReader", true);
                object reader = Activator.CreateInstance(readerType, true);
                object read = readerType.GetMethod("ReadConfiguration").Invoke(reader, null);
                Func<object, string, object> get = (o, name) => o.GetType().GetProperty(name).GetValue(o, null);
                Assert.Equal(7753, get(read, "PortNumber"));
                Assert.Equal(50, get(get(read, "Parameters"), "MaxConcurrentSessions"));
                Assert.Equal(TimeSpan.FromMinutes(1), get(get(read, "Parameters"), "SendTimeout"));
                Assert.Equal("", get(get(read, "Certificate"), "Thumbprint"));
                Assert.Equal("", get(get(read, "Certificate"), "Name"));
            }
            finally
            {
                ServerConfig.Instance.DeepCopyFrom(before);
                ServerConfig.Save();
            }
        }

        [Fact]
        public void AnEmptyInstanceNameConnectsToTheHostsDefaultInstance()
        {
            SqlConfig store = ServerConfig.Instance.DataStore;
            string instance = store.InstanceName;
            try
            {
                store.InstanceName = "";
                foreach (string connection in new[] { store.ConnectionString, store.RDBConnectionString, store.ConnectionStringFcc24, store.SecurityDbConnString })
                {
                    Assert.Equal(store.HostName, new System.Data.SqlClient.SqlConnectionStringBuilder(connection).DataSource);
                }
            }
            finally
            {
                store.InstanceName = instance;
            }
        }
    }

    public class SecureCommTests
    {
        private static X509Certificate2 Certificate()
        {
            string pfx = Path.Combine(TestPaths.Root, "tests", "Obvilix.Tests", "TestData", "CommunicationTestServer.pfx");
            return new X509Certificate2(pfx, "test", X509KeyStorageFlags.Exportable);
        }

        [Fact]
        public void TheNegotiatedKeyResponseDecodesToTheSameSession()
        {
            X509Certificate2 certificate = Certificate();
            SymmetricKey key = SecureCommCS.GenerateSymmetricKey();
            var issued = new DateTime(2020, 1, 2, 3, 4, 5);
            SessionState sent;

            string response = SecureCommCS.EncodeNegotiateKeyResponse(key, issued, certificate, 5, TimeSpan.FromMinutes(30), out sent);
            SessionState received = SecureCommCS.DecodeNegotiateKeyResponse(response, certificate, false);

            Assert.Equal(key.KeyBytes, received.SessionKey.KeyBytes);
            Assert.Equal(sent.SessionId, received.SessionId);
            Assert.Equal(issued, received.SessionStartTime);
            Assert.Equal(5, received.RemainingUses);
            Assert.Equal(TimeSpan.FromMinutes(30), received.SessionLifeTime);
        }

        /// <summary>
        /// The agent's side of the session: 3DES in CBC mode, the IV the key's first 8 bytes.
        /// </summary>
        private static ICryptoTransform AgentCipher(byte[] key, bool encrypt)
        {
            var tdes = new TripleDESCryptoServiceProvider { Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            byte[] iv = new byte[8];
            Array.Copy(key, iv, 8);
            return encrypt ? tdes.CreateEncryptor(key, iv) : tdes.CreateDecryptor(key, iv);
        }

        [Fact]
        public void MessagesRoundTripWithTheAgentUnderTheSessionKeyOnly()
        {
            // Fixed keys: under a random wrong key the padding comes out valid one time in 256.
            var key = new SymmetricKey(Convert.FromBase64String("Q/MEkOBHLNjOILF8B7X6CLC206WJW5o/"));
            const string text = "status: online";

            // Agent to server: UTF-16 text, sometimes base-64 encoded a second time.
            byte[] plain = Encoding.Unicode.GetBytes(text);
            string fromAgent = Convert.ToBase64String(AgentCipher(key.KeyBytes, true).TransformFinalBlock(plain, 0, plain.Length));
            Assert.Equal(text, SecureCommCS.DecryptMessage(fromAgent, key));
            string twiceEncoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(fromAgent));
            Assert.Equal(text, SecureCommCS.DecryptMessage(twiceEncoded, key));

            // Server to agent: UTF-8 text.
            byte[] toAgent = Convert.FromBase64String(SecureCommCS.EncryptMessage(text, key));
            Assert.Equal(text, Encoding.UTF8.GetString(AgentCipher(key.KeyBytes, false).TransformFinalBlock(toAgent, 0, toAgent.Length)));

            var wrongKey = Assert.Throws<SecureCommException>(() => SecureCommCS.DecryptMessage(fromAgent, new SymmetricKey(Convert.FromBase64String("1a/5zjtvnrKPs5mGXKezKFZeMguwUeYi"))));
            Assert.Equal(SecureCommException.ESecureCommReason.ErrorDecryptingData, wrongKey.Reason);
        }
    }

    public class LockManagerTests
    {
        [Fact]
        public void ALockIsGrantedOnceAndReleasedOnlyWithItsKey()
        {
            var locks = new LockManager<string>();

            LockId key = locks.Lock("task-1");
            Assert.NotNull(key);
            Assert.Null(locks.Lock("task-1"));
            Assert.NotNull(locks.Lock("task-2"));

            Assert.False(locks.Unlock(new LockId(), "task-1"));
            Assert.True(locks.IsAnyPartLocked("task-1"));
            Assert.False(locks.Unlock(key, "task-2"));

            Assert.True(locks.Unlock(key, "task-1"));
            Assert.False(locks.IsAnyPartLocked("task-1"));
            Assert.False(locks.Unlock(key, "task-1"));
            Assert.NotNull(locks.Lock("task-1"));
        }

        [Fact]
        public void ListLocksCollideOnAnySharedItemAndUnlockAsAWhole()
        {
            var locks = new LockManager<List<int>>(
                LockManager<List<int>>.ListCollisionDetectorStrategy,
                LockManager<List<int>>.ListSubsetDetectorStrategy);

            LockId key = locks.Lock(new List<int> { 1, 2 });
            Assert.NotNull(key);
            Assert.Null(locks.Lock(new List<int> { 2, 3 }));
            LockId other = locks.Lock(new List<int> { 3 });
            Assert.NotNull(other);

            Assert.True(locks.IsEveryPartLocked(key, new List<int> { 2 }));
            Assert.False(locks.IsEveryPartLocked(key, new List<int> { 2, 3 }));

            // Unlocking a part releases everything the key holds.
            Assert.True(locks.Unlock(key, new List<int> { 1 }));
            Assert.False(locks.IsAnyPartLocked(new List<int> { 2 }));
            Assert.True(locks.IsAnyPartLocked(new List<int> { 3 }));
        }
    }

    public class AlertSubscriptionTests
    {
        [Fact]
        public void PublishedAlertEventsReachTheSubscribersOfTheirAlertAndType()
        {
            var subscriptions = new AlertSubscriptionManager<string>();
            var alert = new SDK.AlertId(7);
            subscriptions.SubscribeToAlertEvents(alert, SDK.AlertEvent.EAlertEventType.AddAlert, "console");
            subscriptions.SubscribeToAlertEvents(new SDK.AlertId(7), SDK.AlertEvent.EAlertEventType.DeleteAlert, "console");
            subscriptions.SubscribeToAlertEvents(null, SDK.AlertEvent.EAlertEventType.UpdateAlertStatus, "mailer");

            Func<SDK.AlertEvent.EAlertEventType, long, List<string>> publish = (type, id) =>
                subscriptions.GetSubscribers(new SDK.AlertEvent(type, new List<SDK.AlertId> { new SDK.AlertId(id) }, null, null));

            Assert.Equal(new[] { "console" }, publish(SDK.AlertEvent.EAlertEventType.DeleteAlert, 7));
            Assert.Empty(publish(SDK.AlertEvent.EAlertEventType.DeleteAlert, 8));
            Assert.Equal(new[] { "mailer" }, publish(SDK.AlertEvent.EAlertEventType.UpdateAlertStatus, 8));
            Assert.Equal(2, subscriptions.GetAllSubscribed().Count);

            subscriptions.UnsubscribeFromAlertEvents(alert, SDK.AlertEvent.EAlertEventType.AddAlert, "console");
            Assert.False(subscriptions.IsSubscribed(alert, SDK.AlertEvent.EAlertEventType.AddAlert));
            Assert.True(subscriptions.IsSubscribed(alert, SDK.AlertEvent.EAlertEventType.DeleteAlert));
            subscriptions.UnsubscribeFromAlertEvents(alert, SDK.AlertEvent.EAlertEventType.DeleteAlert, "console");
            Assert.Empty(publish(SDK.AlertEvent.EAlertEventType.DeleteAlert, 7));
            Assert.Single(subscriptions.GetAllSubscribed());
        }

        [Fact]
        public void AlertModelEventsReachTheSubscribersOfTheirModel()
        {
            var subscriptions = new AlertModelSubscriptionManager<string>();
            var product = new ProductId(Guid.NewGuid().ToString());
            var model = new SDK.AlertModelId(product, 3);
            subscriptions.SubscribeToEvents(model, SDK.AlertModelEvent.EAlertModelEventType.Update, "console");

            Func<SDK.AlertModelEvent.EAlertModelEventType, int, List<string>> publish = (type, alertType) =>
                subscriptions.GetSubscribers(new SDK.AlertModelEvent(type, new SDK.AlertModelId(product, alertType), null, null));

            Assert.Equal(new[] { "console" }, publish(SDK.AlertModelEvent.EAlertModelEventType.Update, 3));
            Assert.Empty(publish(SDK.AlertModelEvent.EAlertModelEventType.Delete, 3));
            Assert.Empty(publish(SDK.AlertModelEvent.EAlertModelEventType.Update, 4));
        }

        [Fact]
        public void AlertValuesTravelInAServerEventAndReadBack()
        {
            var product = new ProductId(Guid.NewGuid().ToString());
            var info = new ServerEventInfo();
            info.Put("model", new SDK.AlertModelId(product, 12));
            info.Put("status", 2);

            var copy = new ServerEventInfo(info);
            Assert.Equal(new SDK.AlertModelId(product, 12), copy.GetAlertModelId("model"));
            Assert.Equal(2, copy.GetAlertStatus("status"));
            Assert.Null(copy.GetAlert("status-less"));
        }
    }
}
