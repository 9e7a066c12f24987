/*
 * Serves a WCF status endpoint for the core server. Retrieve takes a snapshot of settings and
 * database state from the ServerConfig singleton, together with the loadin list from a delegate
 * given at construction, and WebStatus renders that same snapshot as an HTML page. The single
 * service instance accepts concurrent calls, so Online and CurrentTaskStatus are plain shared
 * properties that are set from outside and read by every call. GetHtmlStatus serializes the
 * snapshot to XML, reindents and escapes it, and wraps it in a fixed page.
 */
namespace Obvilix.Server.Core {
    #region Header

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using System.Text;
    using System.Xml;

    using Obvilix.Common.Loadins;
    using Obvilix.Common.Services;
    using Obvilix.Console.Common;
    using Obvilix.Server.Common;

    #endregion

    /// <summary>
    /// The status server for the core. Implements the ICoreStatusContract (WCF-Contract).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CoreStatusServer : ICoreStatusContract
    {
        #region Properties

        /// <summary>
        /// Invoked on every Retrieve, so each status reflects the loadins known at that moment.
        /// </summary>
        Func<IEnumerable<LoadinInfo>> GetLoadinInfo { get; set; }

        Tracing m_tracer { get; set; }

        public bool Online { get; set; }

        public ECurrentTaskStatus
            CurrentTaskStatus { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Ctor.
        /// </summary>
        public CoreStatusServer(Func<IEnumerable<LoadinInfo>> getLoadinInfo)
        {
            m_tracer = new Tracing("CoreServer", "CoreStatusServer");

            GetLoadinInfo = getLoadinInfo;
            // Starts offline with no task until these are set from outside.
            Online = false;
            CurrentTaskStatus = ECurrentTaskStatus.TS_NONE;
        }

        #endregion

        #region Public Methods

        public Stream WebStatus()
        {
            // ASCII encoding turns any non-ASCII character into a question mark.
            var contents = Encoding.ASCII.GetBytes(GetHtmlStatus());
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/html";
            return new MemoryStream(contents);
        }

        /// <summary>
        /// Implements the contract method. Returns the status of the core.
        /// </summary>
        /// <returns>The status of the core</returns>
        public CoreStatus Retrieve()
        {
            var status = new CoreStatus();

            status.HostName = ServerConfig.Instance.DataStore.HostName;

            status.IsServerConfigured = ServerConfig.Instance.Configured;
            // Reported online only when the server is configured and Online is set; if either is
            // false, the result is false.
            status.IsOnline = ServerConfig.Instance.Configured && Online;
            status.CurrentTaskStatus = CurrentTaskStatus;
            status.ServerId = ServerConfig.Instance.ServerId;
            // The version comes from the assembly containing this class, while the minimum console
            // version is a constant.
            status.Version = new Obvilix.Console.SDK.VersionNumber(GetType().Assembly.GetName().Version);
            status.MinimumConsoleVersion = new Obvilix.Console.SDK.VersionNumber(ServerConstants.MinimumConsoleVersion);

            status.SqlServerStatus = ServerConfig.Instance.DataStore.ServerStatus;
            status.IsDatabaseConnectionConfigured = ServerConfig.Instance.DataStore.Configured;
            status.EnterpriceDatabaseStatus = ServerConfig.Instance.DataStore.EnterpriseDatabaseStatus;
            status.ReportingDatabaseStatus = ServerConfig.Instance.DataStore.ReportingDatabaseStatus;
            status.MembershipDatabaseStatus = ServerConfig.Instance.DataStore.MembershipDatabaseStatus;
            status.CoreDatabaseVersion = ServerConfig.Instance.DataStore.CoreDatabaseVersion;

            status.Loadins = new List<LoadinDescription>();
            // Each loadin is stored as a LoadinDescription; the serializer in GetHtmlStatus lists
            // LoadinInfo as a known type so these items can be written out.
            foreach (var loadin in GetLoadinInfo())
            {
                status.Loadins.Add(loadin);
            }

            status.CertificateName = ServerConfig.Instance.DefaultCertificate.CertificateName;
            status.CertificateThumbprint = ServerConfig.Instance.DefaultCertificate.CertificateThumbprint;
            status.ServicePortNo = ServerConfig.Instance.ServicePortNumber;

            // False only when the number of connected users exactly equals the session limit; with
            // a limit of 10, 9 users gives true and 10 gives false.
            status.IsServerAvailable = ServerConfig.Instance.ServiceConfig.MaxConcurrentSessions != ServerConfig.Instance.ConnectedUsers.Count();
            status.MaxBufferSize = ServerConfig.Instance.ServiceConfig.MaxBufferSize;
            status.MaxBufferPoolSize = ServerConfig.Instance.ServiceConfig.MaxBufferPoolSize;
            status.MaxReceivedMessageSize = ServerConfig.Instance.ServiceConfig.MaxReceivedMessageSize;
            status.SendTimeout = ServerConfig.Instance.ServiceConfig.SendTimeout;
            status.ReceiveTimeout = ServerConfig.Instance.ServiceConfig.ReceiveTimeout;
            status.IncludeExceptionDetailsInFaults = ServerConfig.Instance.ServiceConfig.IncludeExceptionDetailsInFaults;
            status.MaxItemsInObjectGraph = ServerConfig.Instance.ServiceConfig.MaxItemsInObjectGraph;
            status.XmlQuotas = ServerConfig.Instance.ServiceConfig.ReaderQuotas;

            return status;
        }

        #endregion

        #region Private Methods
        
        string GetHtmlStatus()
        {
            var result = new StringBuilder();
            
            // Reuses Retrieve, so the page shows exactly what the contract call returns.
            var server = Retrieve();

            var cpXml = string.Empty;
            using (var xmlStream = new MemoryStream())
            {
                using (var xmlWriter = XmlDictionaryWriter.CreateTextWriter(xmlStream))
                {
                    var cpSerializer = new System.Runtime.Serialization.DataContractSerializer(typeof(CoreStatus), new List<Type> { typeof(LoadinInfo) });
                    cpSerializer.WriteObject(xmlWriter, server);
                    // Flushing pushes buffered text into the stream, and rewinding to 0 lets the
                    // reader start at the beginning instead of at the end where writing stopped.
                    xmlWriter.Flush();
                    xmlStream.Flush();
                    xmlStream.Position = 0;
                    using (var streamReader = new StreamReader(xmlStream))
                    {
                        cpXml = streamReader.ReadToEnd();
                    }

                }
            }

            var formattedXml = string.Empty;
            using (var sw = new StringWriter())
            {
                var xmlDoc = new XmlDocument();
                // Reparsing the compact serializer output lets XmlTextWriter rewrite it with one
                // tab per nesting level, which later becomes visible indentation.
                xmlDoc.LoadXml(cpXml);
                var xReader = new XmlNodeReader(xmlDoc);
                var xWriter = new XmlTextWriter(sw) { Formatting = Formatting.Indented };
                xWriter.Indentation = 1;
                xWriter.IndentChar = '\t';
                xWriter.WriteNode(xReader, true);
                formattedXml = sw.ToString();
            }

            // Escaping happens before the line-break and tab replacements, so the inserted br tags
            // and space entities stay markup while the XML's own angle brackets and ampersands
            // show as text.
            var sanitizedXml = System.Security.SecurityElement.Escape(formattedXml);
            var html = sanitizedXml.Replace("\r\n", "<br>").Replace("\t", "&nbsp&nbsp&nbsp&nbsp&nbsp&nbsp");

            var stringTemplate = string.Empty;
            stringTemplate += "<html>";
            stringTemplate += "<head><title>Core Server Status</title></head>";
            stringTemplate += "<body>";
            stringTemplate += "<h1>Obvilix Core Server</h1>";

            // The escaped XML is the only value substituted, and the template holds no other
            // braces, so string.Format sees just this placeholder.
            stringTemplate += "{0}";
            stringTemplate += "</body>";
            stringTemplate += "</html>";

            var cleanedResponse = string.Format(stringTemplate, html);

            return cleanedResponse;
        }

        string GenerateLoadinString(List<LoadinDescription> loadins)
        {
            var sb = new StringBuilder();
            foreach (var loadin in loadins)
            {
                sb.AppendLine(string.Format("<tr><td>{0}</td><td>{1}</td></tr>", loadin.DisplayName, loadin.Version));
            }
            return sb.ToString();
        }

        #endregion
    }
}
