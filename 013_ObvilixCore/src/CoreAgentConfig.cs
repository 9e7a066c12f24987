/*
 * Holds the workstation agent's settings: server address and ports, reporting and heartbeat
 * periods, the Wake-on-LAN relay switch, certificate identity and the security password fields.
 * Every factory starts from the private constructor's defaults and then overwrites whatever its
 * source supplies, so a setting the source leaves out keeps its default. The settings can come
 * from an XML file or string through FromXml, or from IWorkstationConfigurationService, which is
 * asked for one ServiceConfiguration per feature name. ToXml writes them back out in the same
 * element names, grouped under Feature elements whose ids are the feature constants. The
 * DataContract markup lets WCF carry the object through ICoreAgent.SetConfig and GetConfig.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Runtime.Serialization;

using Obvilix.CoreWorkstation;

namespace Obvilix.Core
{
    /// <summary>
    /// Serialized by DataContractSerializer through the DataMember properties, separately from the
    /// hand-written XML format in ToXml and FromXml.
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class CoreAgentConfig
    {
        /// <summary>
        /// Private, so instances come only from the Create methods. Strings are set to empty rather
        /// than null so that ToXml's IsNullOrEmpty checks skip them. SecurityPassword and
        /// SecurityPasswordSignature are not set here and stay null.
        /// </summary>
        private CoreAgentConfig()
        {
            ServerAddress = String.Empty;

            EventReceiverPort = 0x1E48; // 7752
            ListeningPort = 0x1E47; // 7751

            // Defaults: a 30-second reporting period, a 60-minute heartbeat, relaying on and the
            // password check on.
            ReportingPeriod = TimeSpan.FromSeconds(30);
            HeartbeatPeriod = TimeSpan.FromMinutes(60);
            ActAsWolRelay = true;

            SecurityPasswordEnabled = true;

            ServerCertificateName = String.Empty;
            ServerCertificateThumbprint = String.Empty;
        }

        public static CoreAgentConfig CreateDefault()
        {
            var retCfg = new CoreAgentConfig();
            return retCfg;
        }

        /// <summary>
        /// Passing null throws ArgumentNullException before any file access, and File.OpenRead
        /// throws if the file cannot be opened. Both the stream and the reader are disposed even
        /// when FromXml throws. Elements missing from the file leave the constructor defaults in
        /// place.
        /// </summary>
        public static CoreAgentConfig CreateFromConfigFile(String filepath)
        {
            if (filepath == null)
            {
                throw new ArgumentNullException("filepath");
            }

            var retCfg = new CoreAgentConfig();
            using (var stream = File.OpenRead(filepath))
            {
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    retCfg.FromXml(reader);
                }
            }

            return retCfg;
        }

        /// <summary>
        /// The delegate passed to CorePlatform.Using receives the configuration service and fills
        /// retCfg, which is returned after the call.
        /// </summary>
        public static CoreAgentConfig CreateFromService()
        {
            var retCfg = new CoreAgentConfig();
            CorePlatform.Using<IWorkstationConfigurationService>(delegate(IWorkstationConfigurationService wcs)
                                                                  {
                                                                      // Every lookup below uses the ServiceConfiguration
                                                                      // indexer, which throws KeyNotFoundException when a
                                                                      // key is absent. Int32.Parse throws on text that is
                                                                      // not a number. A single missing or bad entry
                                                                      // therefore aborts the whole load instead of falling
                                                                      // back to a default.
                                                                      ServiceConfiguration cfg =
                                                                          wcs.GetConfiguration(
                                                                              CoreWorkstationConstants.
                                                                                  EventReportingFeature);

                                                                      // For example, "30" gives a 30-second period and a
                                                                      // HeartbeatPeriodMinutes of "60" gives one hour.
                                                                      int seconds = Int32.Parse(cfg["ReportingPeriodSeconds"]);
                                                                      retCfg.ReportingPeriod = TimeSpan.FromSeconds(seconds);
                                                                      int minutes = Int32.Parse(cfg["HeartbeatPeriodMinutes"]);
                                                                      retCfg.HeartbeatPeriod = TimeSpan.FromMinutes(minutes);
                                                                      cfg =
                                                                          wcs.GetConfiguration(
                                                                              CoreWorkstationConstants.CoreAgentFeature);
                                                                      // Only the exact text "1" turns relaying on; "0",
                                                                      // "true" or an empty value all give false.
                                                                      retCfg.ActAsWolRelay = (cfg["WolRelay"] == "1");

                                                                      cfg =
                                                                          wcs.GetConfiguration(
                                                                              CoreWorkstationConstants.ReceiverFeature);
                                                                      retCfg.ServerAddress = cfg["SoapServerName"];
                                                                      retCfg.EventReceiverPort = Int32.Parse(cfg["SoapServerPortNo"]);
                                                                      retCfg.ListeningPort = Int32.Parse(cfg["SoapWksPortNo"]);

                                                                      cfg = wcs.GetConfiguration(CoreWorkstationConstants.EncryptionFeature);
                                                                      retCfg.ServerCertificateName = cfg["ServerCertificateName"];
                                                                      retCfg.ServerCertificateThumbprint = cfg["ServerCertificateThumbprint"];

                                                                      // The security feature is looked up by the literal
                                                                      // name "Security", which is also the Feature id that
                                                                      // ToXml writes.
                                                                      cfg = wcs.GetConfiguration("Security");
                                                                      retCfg.SecurityPassword = cfg["Password"];
                                                                      retCfg.SecurityPasswordSignature = cfg["PasswordSignature"];
                                                                      retCfg.SecurityPasswordEnabled = (cfg["PasswordEnabled"] == "1");
                                                                  });

            return retCfg;
        }

        /// <summary>
        /// Left out of ToXml's output when empty, so an unset address does not overwrite anything
        /// when the XML is read back.
        /// </summary>
        [DataMember]
        public String ServerAddress
        {
            get;
            set;
        }

        [DataMember]
        public int EventReceiverPort
        {
            get;
            set;
        } // Port on which EventReceiver service is listening

        [DataMember]
        public int ListeningPort
        {
            get;
            set;
        } // Port on which CoreAgent will listen for SoapEvents

        /// <summary>
        /// ToXml writes this as whole seconds, dropping any fraction: 90.7 seconds becomes 90.
        /// </summary>
        [DataMember]
        public TimeSpan ReportingPeriod
        {
            get;
            set;
        }

        /// <summary>
        /// ToXml writes this as whole minutes, so 90 seconds is written as 1.
        /// </summary>
        [DataMember]
        public TimeSpan HeartbeatPeriod
        {
            get;
            set;
        }

        /// <summary>
        /// Stored in XML and in the service as "1" or "0".
        /// </summary>
        [DataMember]
        public bool ActAsWolRelay
        {
            get;
            set;
        }

        [DataMember]
        public bool SecurityPasswordEnabled
        {
            get;
            set;
        }

        [DataMember]
        public String ServerCertificateName
        {
            get;
            set;
        }
        [DataMember]
        public String ServerCertificateThumbprint
        {
            get;
            set;
        }
        /// <summary>
        /// Null unless a source sets it. ToXml leaves it out when null or empty, as it does the
        /// signature below.
        /// </summary>
        [DataMember]
        public String SecurityPassword
        {
            get;
            set;
        }

        [DataMember]
        public String SecurityPasswordSignature
        {
            get;
            set;
        }

        /// <summary>
        /// Wraps the string in a StringReader and hands it to FromXml. A null input throws from the
        /// StringReader constructor.
        /// </summary>
        public void FromXmlString(String input)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(input)))
            {
                FromXml(reader);
            }
        }

        /// <summary>
        /// Walks every node of the document and matches elements by name alone, ignoring where they
        /// sit. The ObvilixProductConfig, Product and Feature wrappers fall through the switch, and
        /// so does any other unknown element. The results are written into this instance, so a
        /// repeated element leaves its last value and an absent one leaves the current value.
        /// ReadElementContentAsInt throws when the content is not an integer.
        /// </summary>
        public void FromXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "ReportPeriodSeconds":
                            // For example, <ReportPeriodSeconds>45</ReportPeriodSeconds> sets a
                            // 45-second period.
                            ReportingPeriod = TimeSpan.FromSeconds(reader.ReadElementContentAsInt());
                            break;
                        case "HeartbeatPeriodMinutes":
                            HeartbeatPeriod = TimeSpan.FromMinutes(reader.ReadElementContentAsInt());
                            break;
                        case "WolRelay":
                            {
                                String val = reader.ReadElementContentAsString();
                                // Same rule as the service path: only "1" means true.
                                ActAsWolRelay = (val == "1");
                                break;
                            }
                        case "SoapServerName":
                            ServerAddress = reader.ReadElementContentAsString();
                            break;
                        case "SoapServerPortNo":
                            EventReceiverPort = reader.ReadElementContentAsInt();
                            break;
                        case "SoapWksPortNo":
                            ListeningPort = reader.ReadElementContentAsInt();
                            break;
                        case "ServerCertificateName":
                            ServerCertificateName = reader.ReadElementContentAsString();
                            break;
                        case "ServerCertificateThumbprint":
                            ServerCertificateThumbprint = reader.ReadElementContentAsString();
                            break;
                        case "Password":
                            SecurityPassword = reader.ReadElementContentAsString();
                            break;
                        case "PasswordSignature":
                            SecurityPasswordSignature = reader.ReadElementContentAsString();
                            break;
                        case "PasswordEnabled":
                            {
                                String val = reader.ReadElementContentAsString();
                                SecurityPasswordEnabled = (val == "1");
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a complete document, so the writer must not have written anything yet. The shape
        /// is root ObvilixProductConfig (docVer 1.0), then Product, then one Feature per group, in
        /// this order: event reporting, agent misc, receiver, encryption and Security. Each leaf
        /// element uses a name that FromXml recognizes, so the output can be read back.
        /// </summary>
        public void ToXml(XmlWriter writer)
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("ObvilixProductConfig");
            writer.WriteAttributeString("docVer", "1.0");
            writer.WriteStartElement("Product");
            // The product id is written in lower case.
            writer.WriteAttributeString("id", "{B6267655-C0DE-4057-B801-F9FF8612A9C9}".ToLower());
            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", CoreWorkstationConstants.EventReportingFeature);
            writer.WriteStartElement("ReportPeriodSeconds");
            // The cast truncates toward zero, matching the whole-second and whole-minute rule
            // noted on the properties.
            writer.WriteValue((int)ReportingPeriod.TotalSeconds);
            writer.WriteEndElement();
            writer.WriteStartElement("HeartbeatPeriodMinutes");
            writer.WriteValue((int)HeartbeatPeriod.TotalMinutes);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", CoreWorkstationConstants.CoreAgentFeature);
            writer.WriteStartElement("WolRelay");
            writer.WriteValue(ActAsWolRelay ? "1" : "0");
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", CoreWorkstationConstants.ReceiverFeature);
            // Optional elements are written only when they have text. Ports and the two flags are
            // always written.
            if (!String.IsNullOrEmpty(ServerAddress))
            {
                writer.WriteStartElement("SoapServerName");
                writer.WriteValue(ServerAddress);
                writer.WriteEndElement();
            }
            writer.WriteStartElement("SoapServerPortNo");
            writer.WriteValue(EventReceiverPort);
            writer.WriteEndElement();
            writer.WriteStartElement("SoapWksPortNo");
            writer.WriteValue(ListeningPort);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", CoreWorkstationConstants.EncryptionFeature);
            if (!String.IsNullOrEmpty(ServerCertificateName))
            {
                writer.WriteStartElement("ServerCertificateName");
                writer.WriteValue(ServerCertificateName);
                writer.WriteEndElement();
            }
            if (!String.IsNullOrEmpty(ServerCertificateThumbprint))
            {
                writer.WriteStartElement("ServerCertificateThumbprint");
                writer.WriteValue(ServerCertificateThumbprint);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "Security");
            if (!String.IsNullOrEmpty(SecurityPassword))
            {
                writer.WriteStartElement("Password");
                writer.WriteValue(SecurityPassword);
                writer.WriteEndElement();
            }
            if (!String.IsNullOrEmpty(SecurityPasswordSignature))
            {
                writer.WriteStartElement("PasswordSignature");
                writer.WriteValue(SecurityPasswordSignature);
                writer.WriteEndElement();
            }
            // Written as "1" or "0" even when the password itself is left out.
            writer.WriteStartElement("PasswordEnabled");
            writer.WriteValue(SecurityPasswordEnabled ? "1" : "0");
            writer.WriteEndElement();

            // These close, in order, the Security Feature, Product and the root element.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Produces the XML from ToXml as a string, UTF-8 and indented with three spaces. The
        /// writer is disposed before sw.ToString so that its buffered output is flushed into sw.
        /// </summary>
        public String ToXmlString()
        {
            var settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "   ";
            // A plain StringWriter reports UTF-16, and XmlWriter copies the target's encoding into
            // the XML declaration. This subclass makes the declaration say utf-8 instead.
            var sw = new StringWriterWithEncoding(Encoding.UTF8);
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                ToXml(writer);
            }
            return sw.ToString();
        }

        /// <summary>
        /// A StringWriter whose Encoding property returns the encoding given to its constructor,
        /// and that value decides the XML declaration.
        /// </summary>
        private class StringWriterWithEncoding : StringWriter
        {
            public StringWriterWithEncoding(Encoding encoding)
            {
                this.encoding = encoding;
            }

            public override Encoding Encoding
            {
                get { return encoding; }
            }

            private readonly Encoding encoding;
        }
    }
}
