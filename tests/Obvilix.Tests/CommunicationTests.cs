using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Text;
using System.Xml;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.CoreCommon;
using Obvilix.CoreWorkstation;
using Obvilix.Server.SoapComm;
using Xunit;

namespace Obvilix.Tests
{
    public class CommunicationTests
    {
        const string SoapEnvelopeNs = "http://schemas.xmlsoap.org/soap/envelope/";

        [Fact]
        public void Base64CodecTerminatesStringsAndRoundTripsIntsAndBytes()
        {
            // "42" goes out as the bytes 34 32 00.
            Assert.Equal("NDIA", Base64Codec.EncodeString("42"));
            Assert.Equal("h\u00e9llo\0", Base64Codec.DecodeToUTF8String(Base64Codec.EncodeString("h\u00e9llo")));
            Assert.Equal(-17, Base64Codec.DecodeToInt(Base64Codec.EncodeInt(-17)));

            var bytes = new byte[] { 0, 1, 2, 250, 255 };
            Assert.Equal(bytes, Base64Codec.DecodeToBinaryBytes(Base64Codec.EncodeBinary(bytes)));
            Assert.Equal("Hi", Base64Codec.DecodeToUnicodeString(Base64Codec.EncodeBinary(Encoding.Unicode.GetBytes("Hi"))));
        }

        [Fact]
        public void SoapSerializerWritesTheMethodInASoapEnvelope()
        {
            var method = new EmbeddedSoapMethod { FunctionName = "InvokeWMIMethod", Parameters = new object[] { "root\\Obvilix", 42, null } };

            var doc = new XmlDocument();
            doc.LoadXml(Serialize(method));

            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", SoapEnvelopeNs);
            XmlNode body = doc.SelectSingleNode("/s:Envelope/s:Body", ns);
            Assert.NotNull(body);
            Assert.Equal("InvokeWMIMethod", body.SelectSingleNode("EmbeddedSoapMethod/FunctionName").InnerText);
            var items = body.SelectNodes("EmbeddedSoapMethod/Parameters/ParameterItem").Cast<XmlNode>().Select(n => n.InnerText);
            Assert.Equal(new[] { "root\\Obvilix", "42", "" }, items);

            // No parameters still gives an open and a close tag, never a self-closing one.
            Assert.Contains("<Parameters></Parameters>", Serialize(new EmbeddedSoapMethod { FunctionName = "F" }));
        }

        [Fact]
        public void SoapSerializerReadsTypedReplyValuesAndDropsEmptyItems()
        {
            string reply = Envelope(
                "<EmbeddedSoapMethodResponse><EmbeddedSoapMethodResult>" +
                "<HResult>0</HResult>" +
                "<ReturnValue xsi:type=\"xsd:int\">7</ReturnValue>" +
                "<OutParams>" +
                "<OutParamItem>createdFileFullPath</OutParamItem>" +
                "<OutParamItem xsi:type=\"xsd:string\">C:\\temp\\a.msi</OutParamItem>" +
                "<OutParamItem xsi:type=\"xsd:int\"></OutParamItem>" +
                "<OutParamItem xsi:type=\"xsd:boolean\">true</OutParamItem>" +
                "<OutParamItem xsi:type=\"xsd:long\">5000000000</OutParamItem>" +
                "<OutParamItem xsi:type=\"xsd:byte\">-1</OutParamItem>" +
                "</OutParams>" +
                "</EmbeddedSoapMethodResult></EmbeddedSoapMethodResponse>");

            EmbeddedSoapMethodResponse response = new SoapSerializer(typeof(EmbeddedSoapMethodResponse))
                .DeserializeEmbeddedSoapMethodResponse(XmlReader.Create(new StringReader(reply)));

            Assert.Equal(0, response.HResult);
            Assert.Equal(7, response.ReturnValue);
            Assert.Equal(new object[] { "createdFileFullPath", "C:\\temp\\a.msi", true, 5000000000L, (sbyte)-1 }, response.OutParams);
        }

        [Fact]
        public void SoapSerializerTurnsAFaultReplyIntoAFaultException()
        {
            string reply = Envelope(
                "<s:Fault><faultcode>Server.SecureComm.InvalidSession</faultcode>" +
                "<faultstring>session expired</faultstring><detail>key 12</detail></s:Fault>");

            var serializer = new SoapSerializer(typeof(EmbeddedSoapMethodResponse));
            var fault = Assert.Throws<FaultException<ExceptionDetail>>(
                () => serializer.DeserializeEmbeddedSoapMethodResponse(XmlReader.Create(new StringReader(reply))));

            Assert.Equal("Server.SecureComm.InvalidSession", fault.Code.Name);
            Assert.Equal("session expired", fault.Reason.ToString());
            Assert.Equal("key 12", fault.Detail.Message);
        }

        [Fact]
        public void SoapSerializerRoundTripsAnObjectThroughItsEnvelope()
        {
            var serializer = new SoapSerializer(typeof(UnencryptedSoapMethod));
            var stream = new MemoryStream();
            serializer.Serialize(stream, new UnencryptedSoapMethod { FunctionName = "GetStatus", Parameters = new object[] { "wmiClass", "string", "ObvilixEwi" } });

            stream.Position = 0;
            var back = (UnencryptedSoapMethod)serializer.Deserialize(stream);

            Assert.Equal("GetStatus", back.FunctionName);
            Assert.Equal(new object[] { "wmiClass", "string", "ObvilixEwi" }, back.Parameters);
        }

        [Fact]
        public void FileChunkerReadsFullChunksThenTheRemainderThenNothing()
        {
            string file = TempFile(10);
            try
            {
                using (var chunker = new FileChunker(file) { ChunkSizeBytes = 4 })
                {
                    var read = new List<byte>();
                    var sizes = new List<int>();
                    byte[] chunk;
                    while ((chunk = chunker.GetNextFileChunk()).Length != 0)
                    {
                        sizes.Add(chunk.Length);
                        read.AddRange(chunk);
                    }

                    Assert.Equal(new[] { 4, 4, 2 }, sizes);
                    Assert.Equal(File.ReadAllBytes(file), read.ToArray());
                    Assert.Equal(0, chunker.BytesLeftToRead);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FileCacheHandsEveryReaderTheFileInBase64ChunksOfTheConfiguredSize()
        {
            int chunkSize = Obvilix.Server.Common.ServerConfig.Instance.SoapComm.FileChunkSize;
            string file = TempFile(2 * chunkSize + 10);
            try
            {
                var cache = new FileCache();
                using (FileCache.CachedChunker first = cache.GetFileChunker(file))
                using (FileCache.CachedChunker second = cache.GetFileChunker(file))
                {
                    List<byte[]> firstChunks = ReadAll(first);
                    List<byte[]> secondChunks = ReadAll(second);

                    Assert.Equal(new[] { chunkSize, chunkSize, 10 }, firstChunks.Select(c => c.Length));
                    Assert.Equal(File.ReadAllBytes(file), firstChunks.SelectMany(c => c).ToArray());
                    Assert.Equal(firstChunks, secondChunks);
                }

                string emptyFile = TempFile(0);
                using (FileCache.CachedChunker empty = cache.GetFileChunker(emptyFile))
                {
                    Assert.True(empty.Finished);
                }
                File.Delete(emptyFile);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void WorkstationStatusGeneratorReadsBackTheStatusAWorkstationReports()
        {
            var workstation = new WorkstationId(Guid.NewGuid());
            var product = new ProductId(Guid.NewGuid());
            var status = new WorkstationStatus(workstation, new List<StatusItem>
            {
                new StatusItem(new StatusItemId(product, "Version"), StatusItemType._String, "6.1.0"),
                new StatusItem(new StatusItemId(product, "WorkstationPort"), StatusItemType._Int32, 1701),
            });

            WorkstationStatus read = CreateStatusFromXml(status.ToXml());

            Assert.Equal(workstation, read.WorkstationId);
            Assert.Equal(2, read.StatusItems.Count);
            Assert.Equal("6.1.0", read.GetStatusItemValue(new StatusItemId(product, "Version")));
            Assert.Equal(1701, read.GetStatusItemValue(new StatusItemId(product, "WorkstationPort")));
            Assert.Equal(StatusItemType._Int32, read[new StatusItemId(product, "WorkstationPort")].ItemType);
        }

        [Fact]
        public void WorkstationStatusGeneratorReadsPastAProductWithNoItems()
        {
            var workstation = new WorkstationId(Guid.NewGuid());
            var empty = new ProductId(Guid.NewGuid());
            var product = new ProductId(Guid.NewGuid());
            var status = new WorkstationStatus(workstation, new List<StatusItem>
            {
                // An item with no value is not written, so its product element is empty.
                new StatusItem(new StatusItemId(empty, "Version"), StatusItemType._String, null),
                new StatusItem(new StatusItemId(product, "Version"), StatusItemType._String, "6.1.0"),
            });

            WorkstationStatus read = CreateStatusFromXml(status.ToXml());

            Assert.Single(read.StatusItems);
            Assert.Equal("6.1.0", read.GetStatusItemValue(new StatusItemId(product, "Version")));
        }

        [Fact]
        public void WorkstationStatusGeneratorRejectsAnUnknownDocumentVersion()
        {
            string xml = "<ProductStatusInfo docVer=\"2.0\"><wksId value=\"" + Guid.NewGuid() + "\" /></ProductStatusInfo>";

            var error = Assert.Throws<ArgumentException>(() => CreateStatusFromXml(xml));
            Assert.Equal("Bad Header information", error.Message);
        }

        [Theory]
        [InlineData(true, "x-3des")]
        [InlineData(false, null)]
        public void RequestsAreMarkedEncryptedOnlyOnceASessionKeyExists(bool haveKey, string contentEncoding)
        {
            ObvilixSymmetricKey key = haveKey ? new ObvilixSymmetricKey() : null;
            Type inspectorType = typeof(WorkstationClientFactory).Assembly
                .GetType("Obvilix.CoreCommon.MessageEncoding.ContentEncodingClientMessageInspector", true);
            var inspector = (IClientMessageInspector)Activator.CreateInstance(inspectorType, (Func<ObvilixSymmetricKey>)(() => key));

            Message request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, "urn:poll");
            inspector.BeforeSendRequest(ref request, null);

            object property;
            request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property);
            var http = property as HttpRequestMessageProperty;
            Assert.Equal(contentEncoding, http == null ? null : http.Headers[HttpRequestHeader.ContentEncoding]);
        }

        [Fact]
        public void NegotiationCallsGoToTheRouterSecurityServiceAtTheGivenAddress()
        {
            var certificate = new X509Certificate2(
                Path.Combine(TestPaths.Root, "tests", "Obvilix.Tests", "TestData", "CommunicationTestServer.pfx"), "test", X509KeyStorageFlags.Exportable);
            int port = FreePort();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            try
            {
                var request = System.Threading.Tasks.Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    var seen = Tuple.Create(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Content-Encoding"]);
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return seen;
                });

                var workstation = new WorkstationId(Guid.NewGuid());
                using (var clients = new WorkstationClientFactory(new ObvilixCertificate(certificate), workstation, new ConnectionInfo(ConnectionType.corePublic)))
                {
                    var factory = new NegotiateCommunicationFactory(new CommunicationFactorySettings());
                    IRouterSecurityContract router = clients.CreateClient<IRouterSecurityContract>(factory, "localhost", port);
                    Assert.ThrowsAny<CommunicationException>(() => router.GenerateSessionKey(new SecuritySessionInfo()));
                }

                Assert.True(request.Wait(TimeSpan.FromSeconds(30)));
                Assert.Equal(Tuple.Create("POST", "/ObvilixWorkstation/RouterSecurity", (string)null), request.Result);
            }
            finally
            {
                listener.Close();
            }
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static string Serialize(EmbeddedSoapMethod method)
        {
            var text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                new SoapSerializer(typeof(EmbeddedSoapMethod)).SerializeEmbeddedSoapMethod(writer, method);
            }
            return text.ToString();
        }

        static string Envelope(string body)
        {
            return "<s:Envelope xmlns:s=\"" + SoapEnvelopeNs + "\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" +
                   "<s:Body>" + body + "</s:Body></s:Envelope>";
        }

        static List<byte[]> ReadAll(FileCache.CachedChunker chunker)
        {
            var chunks = new List<byte[]>();
            while (!chunker.Finished)
            {
                chunks.Add(Convert.FromBase64String(chunker.NextChunk()));
            }
            return chunks;
        }

        static string TempFile(int size)
        {
            string path = Path.GetTempFileName();
            var bytes = new byte[size];
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>The generator is internal to the library; it is reached by reflection.</summary>
        static WorkstationStatus CreateStatusFromXml(string xml)
        {
            MethodInfo create = typeof(Base64Codec).Assembly
                .GetType("Obvilix.Server.SoapComm.WorkstationStatusGenerator", true)
                .GetMethod("CreateFromXml", new[] { typeof(string) });
            try
            {
                return (WorkstationStatus)create.Invoke(null, new object[] { xml });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
