using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Xml;
using Obvilix.Common.CertificateManager;
using Obvilix.Console.Common;
using Obvilix.Core;
using Obvilix.CoreCommon;
using Obvilix.CoreWorkstation;
using Obvilix.CoreWorkstation.Hosting;
using Obvilix.Server.DiscoveryGroupsManager;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The common layer's rules: certificate export and reload (002), the agent settings file
    /// (013), workstation service addressing and async tokens (015), and the encrypted message
    /// encoding and workstation header on the workstation channel (017), and the discovery groups'
    /// group files (039).
    /// </summary>
    public class CoreTests
    {
        // A self-signed test certificate "CN=ObvilixTestCert" with its RSA key, PFX password "test".
        const string TestPfx =
            "MIIJWQIBAzCCCR8GCSqGSIb3DQEHAaCCCRAEggkMMIIJCDCCA78GCSqGSIb3DQEHBqCCA7AwggOsAgEAMIIDpQYJKoZIhvcNAQcB" +
            "MBwGCiqGSIb3DQEMAQMwDgQIyZsXfhywQRUCAggAgIIDePfL6eC25ZUxKL04H3c8gzDDW0rU2tvSPoIH9BOo+Io0HL82yMUpAk8z" +
            "OjTG11E96izKw48sYKOm3bopxkxGGTW4D9xY1CjcmAPc7WY8pn7W4cj4lBkpklRGpDBOELsyD1bLBcCkRDgQ/TSGXt8+jDnOXVb7" +
            "8F0ur5oiCMBW7asSqDuP0mKeVjju2CIuftkF6QPsgZaP+EQvCc8jjV9IZWBaVKJYN5mrzoILznZ9487HH7eITd2TIKJcAU2z3l7G" +
            "rBFw2TLZvpmVVk68GhISMLvuUxe/hg4IXQOamOCjRCW5eOzzcB0u2mmlwaP1aNyks5dgpKd/QWZpMoN05SY9ciZQlSA2ZkIyh1Cn" +
            "OuwLhZg7+skUOLg7VMTwzlCr45EjX9H7q/uZ31ZxPKIMH9F3J8SfjQVkJYMvCxt0Vat+zHjNh+bq0iDVbTAaH8EZN2FrnK1VYK3D" +
            "KYzo008aSN9aVLHSFUmIOhhrXD531HZTgCIjK0CwgXdkIH9izVX6kynMassnzqF5+tNNmBzWcLy7Aws0kFmtY+6nTOnvyqdjey2N" +
            "e0Wtw3zjTA75uxtoc7XYcJIm3F/ZdzqFPxxpvEYJ+odGO7klOvnWXb1E35IL4tdgTpj5ALWgPpmXgo6FcxT24sGoBeUAWiJAWYNR" +
            "c1UCG5ORHEu0DTsHjlmy1/+etDz1kxQ+Pt2t5GzL2iEVtnl2QJ8hoUy2C5yHrSlu4z7f6WlsleebX5HlGxcJCHKrbCPg2Y0Q85Lf" +
            "9U/79ptnSFS+zhdB9kaJPcFdlps2M0Wtc42yVSZ374QhOrkSa8mFJ+uGclXGooYVX9jo2TZS7Rh6Uk4kzTcR1zSLHKokuR4Ujui7" +
            "52/inu3vdNqm6Ak+GTLmWyvNSgk7P3A5wkOBGhlQo4TZDGW8h4pj0FhmS0UhbhlYzQm4mXRmEGHVfc6ed2bXwEoYHc5Cxw15eVef" +
            "iz3x1dMJfBm3j9Hmyt0qAXAOAFeawLWJ+HOWi1kIHo1T+GKSDS2M1M3e0CKnDR5nNnyoJbeAYymb9VU4HWitdk1HiIzeqZyDmQw+" +
            "NvVw4/BIm9OjSvZ0pzp4zoVgi+NkikFwvPWla8KaXE3q0r4sO4c0nTdG7ukQKVQkil4BPj3K+Z1iMmk7+Wy+dWVWC+vLvsDjcRdg" +
            "+Tel/thhtY0wwyuVWYOPdDoSZ3HhVjCCBUEGCSqGSIb3DQEHAaCCBTIEggUuMIIFKjCCBSYGCyqGSIb3DQEMCgECoIIE7jCCBOow" +
            "HAYKKoZIhvcNAQwBAzAOBAgRYX5VrA3j6QICCAAEggTIEhEtcHfo5azK/3qrGYdI3D38Rf9H4wf72HAbLRbFNXiIUtsZj5ipmVvc" +
            "mIOec04egAMc83X87yJcf1Z7rnGBN9NrIP5IELHLv15zd8G1lvAnR7bsEWPxRrE3jSn4S0X9NCrF7y0FbDMipzE4lilDEuVh6vXc" +
            "k8XTbZ5TyLxWwUnyvlvs7LMNHWx956CEnNroBC7O8hhJe20Jq0roXYTVAx7fUJRddnLYntMD3j/pOVeuqKEN1R+e2KcjgDJ0G0kg" +
            "SfDUwihv91bODYz56klvJRKGuc6RGuFLw8EMQE5JtABBK+1NAtnsQzoUS3+eqI21xpFOYHgNcBb7FVsxIhQqszHpXFhTLj9dsvta" +
            "vRlkZ9ihNLc/PS53bDEUVZv9ay4Dko/0YS2bz47iG181iVqmmbURdERW37oA19wFJrd4zAUKhEoNtd1fxcczmxLsjO3m/vJIEvQf" +
            "S1fJcf6W9gPwGzs1+MXnsl7ezg8sgqOdR2ciNI5BadeAI6URQONIz2ZEwd3I4JzHgtlonT6YMAK9PhG9J2mMXqJf1AqISp3z6x7m" +
            "o5BV+sAFn2RqupqoY2eou4jcN+tuzk99mnyEDDY40Xb/RHzAYuxLmoueR1kHBPNCVtNBB03qUiw0y0ohbodd5KL2FFVFNtkukAtf" +
            "Bn7zDODy35bOzTEIGm54tQelfoR7atpKXE2g9LCOkOmOssYVb7tMzE8KpP1F5hT6tfXibkxF8diHbNMpUKwsiu0itb2UBkAiuHtu" +
            "/TofXo3hSWTVrvgRTeAVUoCUJoSghttBfxgFRzZ8RB04cKrOqtS3CIiI8Ei7SCJYDXcbRhdk4c36DB2yPAi17kgwD0apgQdDz5VB" +
            "tgxy6rn76dx0fFsI/DLDqGtNkP1Qhjrh4N0PpYuZDTWfeOZHV4nvX9NWfOP976Umc1h/v2ab8RdK7hjmST8TvpFpH7Pz5K5WdL8d" +
            "CDHQhTb9fhTmBi3yJM4PCDFW3wYzZoBUw1o+xjrs4fDW0CKmUcbPbH5v4XJNbNxDEe11rIX6newMTLbwW1Ur0tDoZsC1DZxzGOb6" +
            "Dg2xdYfqS2+3BSP3A4v52sFFwHTssarMsKfvnQczX/H9NIhVEqsB7e55pVtpITb1Q3Y1Xnqfc0beDGHTGUHTiR+i9Q6kq/g9TQ0N" +
            "4ZzbNEFhIJ2g/ZBnYhrOncaaAklitYCBFBx2jbodgjtqF4I8LgDL3vivPNgtV8lA9WNQJPN7QauyWjAqKjKtWz5CL4TNjT+oQzkR" +
            "bcPKxtrYZ0V6c0sfded0T9O5b5ItwauuyvemQxFvjQCxXagILmEBAU+hIexLCsqeXPmhoTOVUj8wBaSfwiL5hZDyDaeZH+3QHJ3/" +
            "eplwUtUhuOR2X6M/Ikiex0UFiU2y7JXDk7/3UV7b1VRcPCK/gj5tTvfRDHCHVkpw8VR8OlCNhqvnc+x6S2x+XmU7rHWfm+iFwhHB" +
            "2uA7OUJYwOw1zGqB9OgnykgYpfU4qmG73H5Vxg+XXyKRuJy2gniwMq+2bt5QLNsS//bw5jcZD09EjLvMAnV77jLASV+Auyja7JCA" +
            "RTkXgFov9hlLMWTk/Gtppg3/3sLHMjeN9nJuYJ5FCbTGLT6gLp5Nat6aLUUPOYI9Dc4MxCmy1k2SMSUwIwYJKoZIhvcNAQkVMRYE" +
            "FP5n6V0OJa9kbzE4S+80bQ39WD7iMDEwITAJBgUrDgMCGgUABBTqQIzCkmriu6jM92LVUz3FIVfCKwQIcWCCYA/2F0UCAggA";

        static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ObvilixCoreTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        // --- 002: certificate export and reload ---

        [Fact]
        public void CertificateExportsReloadAsTheSameCertificateAndOnlyThePfxCarriesTheKey()
        {
            string dir = NewTempDir();
            string pfxPath = Path.Combine(dir, "server.pfx");
            File.WriteAllBytes(pfxPath, Convert.FromBase64String(TestPfx));

            var manager = new CertificateManager(pfxPath, "test", true);
            Assert.Equal("ObvilixTestCert", manager.CertificateName);

            // The extension is forced to .pfx / .cer whatever the caller gave.
            manager.ExportPrivateKey(Path.Combine(dir, "copy.txt"), "other");
            manager.ExportPublicKey(Path.Combine(dir, "public.txt"));
            Assert.True(File.Exists(Path.Combine(dir, "copy.pfx")));
            Assert.True(File.Exists(Path.Combine(dir, "public.cer")));

            var copy = new CertificateManager(Path.Combine(dir, "copy.pfx"), "other", true);
            Assert.Equal(manager.CertificateThumbPrint, copy.CertificateThumbPrint);
            Assert.True(copy.Certificate.HasPrivateKey);

            var pub = new CertificateManager(Path.Combine(dir, "public.cer"), null, false);
            Assert.Equal(manager.CertificateThumbPrint, pub.CertificateThumbPrint);
            Assert.False(pub.Certificate.HasPrivateKey);
            Assert.Equal(File.ReadAllText(Path.Combine(dir, "public.cer")), manager.ExportPublicKey());

            // A file without the private key is refused where a key pair is required.
            Assert.ThrowsAny<Exception>(() => new CertificateManager(Path.Combine(dir, "public.cer"), null, true));
        }

        // --- 013: the agent settings file ---

        [Fact]
        public void AgentConfigSurvivesItsXmlFileAndMissingSettingsKeepTheirDefaults()
        {
            var config = CoreAgentConfig.CreateDefault();
            config.ServerAddress = "core-server";
            config.EventReceiverPort = 9000;
            config.ListeningPort = 9001;
            config.ReportingPeriod = TimeSpan.FromSeconds(45);
            config.HeartbeatPeriod = TimeSpan.FromMinutes(5);
            config.ActAsWolRelay = false;
            config.SecurityPasswordEnabled = false;
            config.ServerCertificateName = "ObvilixTestCert";
            config.SecurityPassword = "secret";

            string path = Path.Combine(NewTempDir(), "EwiConfig.xml");
            File.WriteAllText(path, config.ToXmlString());
            var read = CoreAgentConfig.CreateFromConfigFile(path);

            Assert.Equal("core-server", read.ServerAddress);
            Assert.Equal(9000, read.EventReceiverPort);
            Assert.Equal(9001, read.ListeningPort);
            Assert.Equal(TimeSpan.FromSeconds(45), read.ReportingPeriod);
            Assert.Equal(TimeSpan.FromMinutes(5), read.HeartbeatPeriod);
            Assert.False(read.ActAsWolRelay);
            Assert.False(read.SecurityPasswordEnabled);
            Assert.Equal("ObvilixTestCert", read.ServerCertificateName);
            Assert.Equal("secret", read.SecurityPassword);
            Assert.Equal(string.Empty, read.ServerCertificateThumbprint);

            var partial = CoreAgentConfig.CreateDefault();
            partial.FromXmlString("<ObvilixProductConfig><Feature><SoapWksPortNo>7000</SoapWksPortNo></Feature></ObvilixProductConfig>");
            Assert.Equal(7000, partial.ListeningPort);
            Assert.Equal(7752, partial.EventReceiverPort);
            Assert.True(partial.ActAsWolRelay);
        }

        // --- 015: workstation service addressing and async tokens ---

        class TestServiceConfig : WcfServiceConfig
        {
            public override Binding CreateBinding() { return new NetTcpBinding(); }
        }

        class TestPlatformFactory : CorePlatformFactory
        {
            public override CoreTracer CreateTracer(string name) { return new DebugViewTracer("Tests", name); }
            public override CoreTracer CreateTracer(string module, string name) { return new DebugViewTracer("Tests", name); }
            public override WcfServiceConfig CreateServiceConfiguration() { return new TestServiceConfig(); }
        }

        [ServiceContract(Name = "NotAWorkstationService")]
        interface INotAWorkstationService
        {
            [OperationContract]
            void Ping();
        }

        class WmiService : IWmiAccess
        {
            public int InvokeStaticMethod(string className, string methodName, string[] input, out string[] output) { throw new NotImplementedException(); }
            public void AsyncInvokeStaticMethod(AsyncToken token, string className, string methodName, string[] input) { throw new NotImplementedException(); }
            public bool EnableAdminMode(TimeSpan duration) { throw new NotImplementedException(); }
        }

        [Fact]
        public void OnlyWorkstationServicesGetAnAddressNamedAfterTheirContract()
        {
            var provider = new WcfProvider(new TestPlatformFactory(), new TestServiceConfig());

            Assert.True(provider.CanGenerateAddress(typeof(IWmiAccess)));
            Assert.True(provider.CanGenerateAddress(typeof(WmiService)));
            Assert.True(provider.CanGenerateAddress(typeof(ICoreAgent)));
            Assert.False(provider.CanGenerateAddress(typeof(INotAWorkstationService)));

            // An implementing class is addressed by its contract's name, not by the workstation
            // service base it shares with every other contract.
            Uri address = provider.GetAddress(typeof(WmiService));
            Assert.Equal("wcf://localhost/Obvilix/WorkstationServices/WMI", address.ToString());
            Assert.Equal(address, provider.GetAddress(typeof(IWmiAccess)));
            Assert.True(provider.CanUseAddress(address));
            Assert.False(provider.CanUseAddress(new Uri("http://localhost/Obvilix/WorkstationServices/WMI")));
        }

        [Fact]
        public void AsyncTokenTravelsAsTextAndInOperationData()
        {
            var token = AsyncToken.Create("install");

            var parsed = AsyncToken.Parse(token.ToString());
            Assert.Equal(token, parsed);
            Assert.Equal("install", parsed.Name);
            Assert.NotEqual(token, AsyncToken.Create("install"));

            var data = new OperationData("result");
            token.AppendToken(data);
            Assert.Equal(token, AsyncToken.Create(data));

            Assert.Throws<ArgumentException>(() => AsyncToken.Parse(Guid.NewGuid().ToString()));
            Assert.Throws<ArgumentException>(() => AsyncToken.Create(new OperationData("empty")));
        }

        [Fact]
        public void ServiceEventsExistOnlyForEventsTheContractDeclares()
        {
            var completed = ServiceEvent.Create<IAsyncService>("OperationCompleted");
            Assert.Equal(typeof(IAsyncService).FullName + "/OperationCompleted", completed.Id);
            Assert.True(completed == WorkstationServiceConstants.AsyncService.OperationCompletedEvent);

            Assert.Throws<InvalidOperationException>(() => ServiceEvent.Create<IAsyncService>("OperationStarted"));
        }

        [Fact]
        public void SessionKeySentUnderTheCertificateComesBackWithItsPrivateKey()
        {
            var withKey = new ObvilixCertificate(new X509Certificate2(Convert.FromBase64String(TestPfx), "test", X509KeyStorageFlags.Exportable));
            var publicOnly = new ObvilixCertificate(new X509Certificate2(withKey.Certificate.RawData));

            var key = new ObvilixSymmetricKey();
            byte[] cipher = key.Encrypt(Encoding.UTF8.GetBytes("payload"));

            // The agent sends its session key encrypted for the server; the server decrypts it.
            var sent = new ObvilixSymmetricKey(key);
            sent.Encrypt(publicOnly);
            Assert.Throws<InvalidOperationException>(() => sent.Decrypt(publicOnly));
            sent.Decrypt(withKey);
            Assert.Equal("payload", Encoding.UTF8.GetString(sent.Decrypt(cipher)));
        }

        // --- 017: the workstation channel's message encoding and header ---

        static Message NewMessage(MessageVersion version, string body)
        {
            return Message.CreateMessage(version, "urn:test/Action", body);
        }

        [Fact]
        public void SecureEncodingEncryptsWithTheSessionKeyAndRefusesWithoutOne()
        {
            var key = new ObvilixSymmetricKey();
            ObvilixSymmetricKey current = key;
            var factory = new SecureCommunicationFactory(new CommunicationFactorySettings(), () => current);

            var binding = (CustomBinding)factory.CreateBinding();
            var encoder = binding.Elements.Find<MessageEncodingBindingElement>().CreateMessageEncoderFactory().Encoder;
            var buffers = BufferManager.CreateBufferManager(1024 * 1024, 1024 * 1024);

            ArraySegment<byte> wire = encoder.WriteMessage(NewMessage(encoder.MessageVersion, "secret body text"), 64 * 1024, buffers);
            string wireText = Encoding.UTF8.GetString(wire.Array, wire.Offset, wire.Count);
            Assert.DoesNotContain("secret body text", wireText);

            // The key's own decryption reads what the encoder wrote.
            byte[] cipher = new byte[wire.Count];
            Array.Copy(wire.Array, wire.Offset, cipher, 0, wire.Count);
            Assert.Contains("secret body text", Encoding.UTF8.GetString(key.Decrypt(cipher)));

            Message read = encoder.ReadMessage(new ArraySegment<byte>(cipher), buffers, encoder.ContentType);
            Assert.Equal("secret body text", read.GetBody<string>());

            // No key negotiated yet: nothing goes out in plain text.
            current = null;
            Assert.Throws<InvalidOperationException>(() =>
                encoder.WriteMessage(NewMessage(encoder.MessageVersion, "secret body text"), 64 * 1024, buffers));
        }

        [Fact]
        public void WorkstationHeaderNamesTheTargetAndWhetherItWasOnlyDiscovered()
        {
            var workstation = new WorkstationId(Guid.NewGuid());
            foreach (bool discovered in new[] { true, false })
            {
                // A workstation with no known agent version is one only discovered.
                var info = new ConnectionInfo();
                if (!discovered)
                    info.CoreAgentVersion = "8.0";

                var written = new StringWriter();
                using (var writer = XmlDictionaryWriter.CreateDictionaryWriter(XmlWriter.Create(written)))
                    new ObvilixMessageHeader(workstation, info).WriteHeader(writer, MessageVersion.Soap12WSAddressing10);
                var header = new XmlDocument();
                header.LoadXml(written.ToString());

                Assert.Equal("Obvilix", header.DocumentElement.LocalName);
                Assert.Equal("www.obvilix.com", header.DocumentElement.NamespaceURI);
                XmlElement target = (XmlElement)header.DocumentElement.GetElementsByTagName("TargetWorkstation")[0];
                Assert.Equal(workstation.guid.ToString("B").ToUpperInvariant(), target.InnerText);
                Assert.Equal(discovered ? "true" : "", target.GetAttribute("isDiscovered"));
            }
        }

        // --- 039: the discovery groups' group files ---

        [Fact]
        public void LegacyGroupsAreMergedIntoTheFileThatWasLoaded()
        {
            // The legacy file where LoadGroup looks for it, its path built the same way.
            string upgradeFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade";
            bool hadUpgradeFolder = Directory.Exists(upgradeFolder);
            string legacyFile = Path.Combine(upgradeFolder, "LDAPGroups.bin");
            var config = Obvilix.Server.Common.ServerConfig.Instance.DiscoveryGroupsConfig;
            string configured = config.LDAPGroupsFile;
            string dir = NewTempDir();
            config.LDAPGroupsFile = Path.Combine(dir, "ldap.xml");
            try
            {
                Directory.CreateDirectory(upgradeFolder);
                var store = new WorkstationGroups<LdapSerializedGroupData>(GroupCategory.LDAP);
                var legacy = new LdapSerializedGroupData();
                legacy.AddGroup(new LdapSerializedGroupData("Legacy", "legacy", null, false));
                store.SaveGroup(legacy, legacyFile);
                var current = new LdapSerializedGroupData();
                current.AddGroup(new LdapSerializedGroupData("Current", "current", null, false));
                string other = Path.Combine(dir, "other.bin");
                store.SaveGroup(current, other);

                store.LoadGroup(other);

                Assert.False(File.Exists(legacyFile));
                Assert.False(File.Exists(config.LDAPGroupsFile));
                Assert.Equal(new[] { "Current", "Legacy" }, store.LoadGroup(other).Groups.Select(g => g.DisplayName));
            }
            finally
            {
                config.LDAPGroupsFile = configured;
                if (File.Exists(legacyFile))
                    File.Delete(legacyFile);
                if (!hadUpgradeFolder && Directory.Exists(upgradeFolder))
                    Directory.Delete(upgradeFolder, true);
            }
        }
    }
}
