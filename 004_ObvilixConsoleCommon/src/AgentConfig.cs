/*
 * Holds an agent's configuration and converts it to and from a versioned XML document. ToXml
 * writes one ObvilixProductConfig/Product element with a fixed series of Feature sections, and
 * leaves out any value that is null. FromXml reads the same layout back through XPath queries,
 * using GetTextValue to pull single text children. It returns false instead of throwing when
 * parsing fails, and any fields assigned before the failure keep their new values. A static helper
 * turns a plain-text password into a salted, hex-encoded SHA1 string or returns it unchanged, and
 * a small struct maps request-setting strings onto enum values.
 */
using System;
using System.Xml;
using System.Text;
using System.IO;
using System.Reflection;

using Obvilix.Console.SDK;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Core.Logging;




namespace Obvilix.Console.Common
{

    /// <summary>
    /// Most settings are nullable, where null means "not specified". ToXml leaves null values out,
    /// so a partial configuration produces a partial document.
    /// </summary>
    [Serializable]
    public class AgentConfig
    {
        #region Members
        /// <summary>
        /// GetSaltedHashFromPlainTextPassword puts this value in front of the password before SHA1
        /// hashing. Changing it changes every hash that method produces, so stored hashes would
        /// stop matching.
        /// </summary>
        public static readonly string g_PasswordSalt_1 = "_C0~$0|e3_$@1+_";
        private ProductId m_productId;
        private String m_propProductVer;
        private String m_serverMachineName;
        private String m_soapPortNo;
        private String m_soapWksPortNo;
        private string m_agentPassword;
        private string m_agentPasswordSignature;
        /// <summary>
        /// Null means the PasswordEnabled element is neither written nor overwritten when reading.
        /// </summary>
        private System.Nullable<bool> m_agentPasswordEnabled;
        private System.Nullable<UInt32> m_HeartbeatPeriodMins;
        private System.Nullable<UInt32> m_ReportingPeriodSec;
        private System.Nullable<bool> m_bActAsWolRelay;
        private System.Nullable<bool> m_bOverrideErrors;
        private String m_b64ServerPublicCertificate;
        private String m_ServerPublicCertificateName;
        private String m_ServerPublicCertificateThumbprint;
        #endregion


        #region Public Declarations
        /// <summary>
        /// The numbers are given explicitly. GetSaltedHashFromPlainTextPassword handles only these
        /// two members and throws NotSupportedException for any other value cast to this type.
        /// </summary>
        public enum PasswordHashingAlgorithm { PlainText = 0, SHA1 = 1 }

        public ProductId ProductId
        {
            get { return m_productId; }
            set { m_productId = value; }
        }

        /// <summary>
        /// Parses the stored version string on every call. When FromXml found no Version element
        /// the field is null, and the result is 0.0.0.0.0.
        /// </summary>
        public VersionNumber ProductVersion { get { if (null != m_propProductVer) return (new VersionNumber(m_propProductVer)); else return (new VersionNumber(0, 0, 0, 0, 0)); } }

        public String ServerMachineName { get { return m_serverMachineName; } set { m_serverMachineName = value; } }

        public String SoapPortNo { get { return m_soapPortNo; } set { m_soapPortNo = value; } }

        public String SoapWksPortNo { get { return m_soapWksPortNo; } set { m_soapWksPortNo = value; } }

        public System.Nullable<UInt32> ReportingPeriodSeconds { get { return m_ReportingPeriodSec; } set { m_ReportingPeriodSec = value; } }

        public System.Nullable<System.UInt32> HeartbeatPeriodMins
        {
            get { return m_HeartbeatPeriodMins; }
            set { m_HeartbeatPeriodMins = value; }
        }

        public System.Nullable<bool> ActAsWolRelay
        {
            get { return m_bActAsWolRelay; }
            set { m_bActAsWolRelay = value; }
        }

        public System.Nullable<bool> OverrideErrors
        {
            get { return m_bOverrideErrors; }
            set { m_bOverrideErrors = value; }
        }

        public String ServerPublicCertificateForTransport_Optional { get { return m_b64ServerPublicCertificate; } set { m_b64ServerPublicCertificate = value; } }
        public String ServerCertificateName { get { return (m_ServerPublicCertificateName); } set { m_ServerPublicCertificateName = value; } }
        public String ServerCertificateThumbprint { get { return m_ServerPublicCertificateThumbprint; } set { m_ServerPublicCertificateThumbprint = value; } }

        public string AgentPassword { get { return m_agentPassword; } set { m_agentPassword = value; } }
        public string AgentPasswordSignature { get { return m_agentPasswordSignature; } set { m_agentPasswordSignature = value; } }
        public System.Nullable<bool> AgentPasswordEnabled
        {
            get { return m_agentPasswordEnabled; }
            set { m_agentPasswordEnabled = value; }
        }

        /// <summary>
        /// Used by FromXml and GetTextValue to record parse problems, which are not thrown to the
        /// caller.
        /// </summary>
        private Tracing m_tracer = new Tracing("CoreConsole", "ConsoleCommon");

        #endregion



        #region Constructors

        /// <summary>
        /// Starts from the executing assembly's version and the two ports as decimal strings, for
        /// example 8080 becomes "8080". The password is an empty string rather than null, so ToXml
        /// writes an empty Password element by default. ProductId is left null and must be set
        /// before ToXml, which calls ToString on it.
        /// </summary>
        public AgentConfig(int workstationPort, int eventReceiverPort)
        {
            m_productId = null;
            m_propProductVer = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            m_serverMachineName = null;
            m_soapPortNo = eventReceiverPort.ToString();
            m_soapWksPortNo = workstationPort.ToString();
            m_agentPassword = String.Empty;
            m_agentPasswordEnabled = null;
            m_ReportingPeriodSec = null;
            m_HeartbeatPeriodMins = null;
            m_bActAsWolRelay = null;
            m_bOverrideErrors = null;
        }

        /// <summary>
        /// Copies the product, version, SOAP, timing, relay, override and password settings from
        /// src. The three certificate fields and the password signature are not among the
        /// assignments.
        /// </summary>
        public AgentConfig(AgentConfig src)
        {
            m_productId = src.m_productId;
            m_propProductVer = src.m_propProductVer;
            m_serverMachineName = src.m_serverMachineName;
            m_soapPortNo = src.m_soapPortNo;
            m_soapWksPortNo = src.m_soapWksPortNo;
            m_agentPassword = src.m_agentPassword;
            m_agentPasswordEnabled = src.m_agentPasswordEnabled;
            m_ReportingPeriodSec = src.m_ReportingPeriodSec;
            m_HeartbeatPeriodMins = src.m_HeartbeatPeriodMins;
            m_bActAsWolRelay = src.m_bActAsWolRelay;
            m_bOverrideErrors = src.m_bOverrideErrors;
        }
        #endregion // Constructors

        #region Xml

        /// <summary>
        /// Builds the document in this order: Properties, EventReporting, MiscConfig,
        /// SoapEventReporting, Encryption, Security. Every Feature element is always written, even
        /// when it ends up empty. Child elements appear only when their value is non-null. The
        /// Version element also requires a non-blank string.
        /// </summary>
        public String ToXml(bool bUseSpecialFirstInstallAttribute)
        {
            String xmlConfigString = null;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = UTF8Encoding.UTF8;
            settings.Indent = true;
            settings.IndentChars = "   ";

            // A plain StringWriter reports UTF-16, and XmlWriter takes the declared encoding from
            // the writer it wraps. The wrapper here is built with UTF8, matching
            // settings.Encoding.
            StringWriter sw = new StringWriterWithEncoding(UTF8Encoding.UTF8);
            XmlWriter writer = XmlWriter.Create(sw, settings);

            writer.WriteStartDocument();
            writer.WriteStartElement("ObvilixProductConfig");
            writer.WriteAttributeString("docVer", "1.0");
            writer.WriteStartElement("Product");
            writer.WriteAttributeString("id", m_productId.ToString());

            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "Properties");
            if (null != m_propProductVer && m_propProductVer.Trim() != String.Empty)
            {
                writer.WriteStartElement("Version");
                writer.WriteValue(m_propProductVer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "EventReporting");
            // The first-install flag takes precedence. With it, forceSet is "install" whatever
            // OverrideErrors holds. Without it, forceSet is "true" or "false", or absent when
            // OverrideErrors is null.
            if (bUseSpecialFirstInstallAttribute)
            {
                writer.WriteAttributeString("forceSet", "install");
            }
            else if (null != OverrideErrors)
            {
                writer.WriteAttributeString(
                    "forceSet",
                    (bool)OverrideErrors ? "true" : "false");
            }

            if (null != m_ReportingPeriodSec)
            {
                writer.WriteStartElement("ReportPeriodSeconds");
                writer.WriteValue(m_ReportingPeriodSec.ToString());
                writer.WriteEndElement();
            }
            if (null != m_HeartbeatPeriodMins)
            {
                writer.WriteStartElement("HeartbeatPeriodMinutes");
                writer.WriteValue(m_HeartbeatPeriodMins.ToString());
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "MiscConfig");
            if (null != m_bActAsWolRelay)
            {
                writer.WriteStartElement("WolRelay");
                // The flag is stored as "1" or "0". FromXml treats any non-empty text other than
                // "0" as true.
                writer.WriteValue((bool)m_bActAsWolRelay ? "1" : "0");
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "SoapEventReporting");
            if (null != m_serverMachineName)
            {
                writer.WriteStartElement("SoapServerName");
                writer.WriteValue(m_serverMachineName);
                writer.WriteEndElement();
            }
            if (null != m_soapPortNo)
            {
                writer.WriteStartElement("SoapServerPortNo");
                writer.WriteValue(m_soapPortNo);
                writer.WriteEndElement();
            }
            if (null != m_soapWksPortNo)
            {
                writer.WriteStartElement("SoapWksPortNo");
                writer.WriteValue(m_soapWksPortNo);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "Encryption");
            if (null != m_b64ServerPublicCertificate)
            {
                writer.WriteStartElement("ServerPublicCertificate");
                writer.WriteValue(m_b64ServerPublicCertificate);
                writer.WriteEndElement();
            }
            if (null != m_ServerPublicCertificateName)
            {
                writer.WriteStartElement("ServerCertificateName");
                writer.WriteValue(m_ServerPublicCertificateName);
                writer.WriteEndElement();
            }
            if (null != m_ServerPublicCertificateThumbprint)
            {
                writer.WriteStartElement("ServerCertificateThumbprint");
                writer.WriteValue(m_ServerPublicCertificateThumbprint);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            // Write Security Settings
            writer.WriteStartElement("Feature");
            writer.WriteAttributeString("id", "Security");

            if (AgentPasswordEnabled.HasValue)
            {
                writer.WriteStartElement("PasswordEnabled");
                writer.WriteValue((bool)AgentPasswordEnabled ? "1" : "0");
                writer.WriteEndElement();
            }
            // The check is against null, not empty. An empty password string still produces an
            // empty Password element.
            if (AgentPassword != null)
            {
                writer.WriteStartElement("Password");
                writer.WriteValue(m_agentPassword);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteEndElement(); // Close the Product element
            writer.WriteEndElement(); // Close the ObvilixProductConfig element
            writer.WriteEndDocument();
            // Closing the writer flushes buffered output into sw. Reading sw before this could
            // return an incomplete document.
            writer.Close();

            xmlConfigString = sw.ToString();

            return xmlConfigString;
        }

        /// <returns>true is values in xml are valid, false otherwise</returns>
        public bool FromXml(String xmlConfigString)
        {
            bool bSucceeded = true;

            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities that the
                // input refers to.
                doc.XmlResolver = null;

                doc.LoadXml(xmlConfigString);

                // The Product element is matched against this constant in lower case, not against
                // m_productId. A document written by ToXml for another product id, or with
                // different casing, matches nothing below.
                string prodId = ObvilixCoreConstants.CoreLoadinProductId.ToString().ToLower();
                // The trailing slash plus each feature's leading slash yields "//", so a Feature
                // is found at any depth beneath the matching Product.
                string xpathProduct = string.Format("//ObvilixProductConfig[@docVer='1.0']/Product[@id='{0}']/", prodId);
                string xpathPropertiesFeature = xpathProduct + "/Feature[@id='Properties']/";
                string xpathEventReporting = xpathProduct + "/Feature[@id='EventReporting']/";
                string xpathMisc = xpathProduct + "/Feature[@id='MiscConfig']/";
                string xpathSoapEventReporting = xpathProduct + "/Feature[@id='SoapEventReporting']/";
                string xpathEncryption = xpathProduct + "/Feature[@id='Encryption']/";
                string xpathSecurity = xpathProduct + "/Feature[@id='Security']/";




                // Get the properties feature info

                // Get Version
                XmlNode node = doc.SelectSingleNode(xpathPropertiesFeature + "Version");

                // Version, server name and the three certificate values are reset to null when
                // their element is missing. The timing, relay and security values below are left
                // unchanged in that case.
                if (null != node)
                {
                    m_propProductVer = GetTextValue(node);
                }
                else
                {
                    m_propProductVer = null;            // reset it up
                }

                // Get the information about the EventReporting feature

                // Get ReportingPeriodSec
                node = doc.SelectSingleNode(xpathEventReporting + "ReportPeriodSeconds");
                // Parse throws on an empty element (GetTextValue returns null) or on non-numeric
                // text. The catch below then makes FromXml return false, and earlier fields keep
                // the values already assigned.
                if (null != node)
                    ReportingPeriodSeconds = UInt32.Parse(GetTextValue(node));

                // Get HeartbeatPeriodMins
                node = doc.SelectSingleNode(xpathEventReporting + "HeartbeatPeriodMinutes");
                if (null != node)
                {
                    string strHeartbeatPeriodMins = GetTextValue(node);
                    if (!string.IsNullOrEmpty(strHeartbeatPeriodMins))
                    {
                        uint val = 0;
                        // The TryParse result is ignored, so text such as "abc" or "-5" sets the
                        // period to 0 rather than failing.
                        UInt32.TryParse(strHeartbeatPeriodMins, out val);
                        HeartbeatPeriodMins = val;
                    }
                }

                node = doc.SelectSingleNode(xpathMisc + "WolRelay");
                if (null != node)
                {
                    string strWolRelay = GetTextValue(node);
                    if (!string.IsNullOrEmpty(strWolRelay))
                        ActAsWolRelay = ("0" != strWolRelay) ? true : false;
                }

                // Get the information about the SoapEventReporting feature

                // Get SoapServerName
                node = doc.SelectSingleNode(xpathSoapEventReporting + "SoapServerName");
                ServerMachineName = (null != node) ? GetTextValue(node) : null;

                // Get SoapPortNo
                node = doc.SelectSingleNode(xpathSoapEventReporting + "SoapServerPortNo");
                // Unlike the server name, there is no null check here. If the element is missing,
                // GetTextValue dereferences a null node, the exception is caught below, and
                // FromXml returns false.
                SoapPortNo = GetTextValue(node);

                // Get SoapWksPortNo
                node = doc.SelectSingleNode(xpathSoapEventReporting + "SoapWksPortNo");
                SoapWksPortNo = GetTextValue(node);


                // Get the information about the Encryption feature

                // Get ServerPublicCertificate
                node = doc.SelectSingleNode(xpathEncryption + "ServerPublicCertificate");
                if (null != node)
                {
                    ServerPublicCertificateForTransport_Optional = GetTextValue(node);
                }
                else
                {
                    ServerPublicCertificateForTransport_Optional = null;        // Reset it up
                }

                // Get ServerPublicCertificateName
                node = doc.SelectSingleNode(xpathEncryption + "ServerCertificateName");
                ServerCertificateName = (null != node) ? GetTextValue(node) : null;


                // Get ServerPublicCertificateThumbprint
                node = doc.SelectSingleNode(xpathEncryption + "ServerCertificateThumbprint");
                ServerCertificateThumbprint = (null != node) ? GetTextValue(node) : null;




                // Get the information about the Security feature
                // Get the agent password enabled
                node = doc.SelectSingleNode(xpathSecurity + "PasswordEnabled");
                if (null != node)
                {
                    string tempStr = GetTextValue(node);
                    if (!string.IsNullOrEmpty(tempStr))
                    {
                        // Uses the same rule as WolRelay: only the exact text "0" disables the
                        // password.
                        AgentPasswordEnabled = ("0" != tempStr) ? true : false;
                    }
                }
                // Get the agent password
                node = doc.SelectSingleNode(xpathSecurity + "Password");
                if (null != node)
                {
                    // An element with no text child sets the password to null. ToXml then skips
                    // the Password element on the next write.
                    AgentPassword = GetTextValue(node);
                }
            }
            catch (Exception ex)
            {
                // Every parse failure ends here. The method reports false, and the fields assigned
                // before the failing step are not rolled back.
                m_tracer.Error("Got exception in AgentConfig.FromXml()", ex);
                bSucceeded = false;
            }

            return bSucceeded;
        }

        /// <summary>
        /// Returns the text only when the node has exactly one child and that child is text or
        /// CDATA. An empty element such as &lt;Version/&gt;, or text mixed with a comment (two
        /// children), yields null and a trace message. The node must not be null.
        /// </summary>
        private string GetTextValue(XmlNode node)
        {
            string val = null;
            if (node.HasChildNodes && node.ChildNodes.Count == 1)
            {
                XmlNode textNode = node.FirstChild;
                if (textNode.NodeType == XmlNodeType.Text
                    || textNode.NodeType == XmlNodeType.CDATA)
                {
                    val = textNode.Value;
                }
                else
                {
                    m_tracer.Trace(String.Format("Could not GetTextValue for node '{0}' because its child is not a valid type. Child is {1}, but must be text or CDATA.",
                        node.Name,
                        textNode.NodeType.ToString()));
                }
            }
            else
            {
                m_tracer.Trace(String.Format("Could not GetTextValue for node '{0}' because it does not have a single child node. (InnerText = {1})",
                    node.Name,
                    node.InnerText));
            }
            return val;
        }
        #endregion //Xml

        /// <summary>
        /// With PlainText the input is returned as is. With SHA1 the salt is prepended, the result
        /// is UTF-8 encoded and hashed, and the 20-byte digest becomes 40 lowercase hex characters.
        /// The same password therefore always gives the same string. A null password throws
        /// ArgumentNullException before any choice is made.
        /// </summary>
        public static String GetSaltedHashFromPlainTextPassword(String plainTextPassword, PasswordHashingAlgorithm hashToUse)
        {
            String returnableHash = null;

            Tracing tracer = new Tracing("CoreConsole", "ConsoleCommon");
            tracer.Trace("GetSaltedGashFromPlainTextPassword called");
            if (null == plainTextPassword)
            {
                tracer.Trace("In GetSaltedGashFromPlainTextPassword(): 'plainTextPassword' is null but should not be");
                throw new ArgumentNullException("GetHashFromPlainTextPassword(): argument 'plainTextPassword' cannot be null");
            }


            String salt;
            String saltedPassword;
            // Only the hashing path uses the salt. Prepending it for PlainText would change the
            // returned value.
            if (PasswordHashingAlgorithm.PlainText == hashToUse)
            {
                tracer.Trace("In GetSaltedGashFromPlainTextPassword(): Plaintext password chosen; no salt needed & salt needs to stay secret");
                saltedPassword = plainTextPassword;
            }
            else
            {
                tracer.Trace("In GetSaltedGashFromPlainTextPassword(): adding salt value");
                salt = AgentConfig.g_PasswordSalt_1;
                saltedPassword = salt + plainTextPassword;
            }

            #region Get the hash
            tracer.Trace("GetSaltedGashFromPlainTextPassword(): Creating the password hash");
            byte[] hashedPwdAsByteArr = null;

            switch (hashToUse)
            {
                case PasswordHashingAlgorithm.PlainText:
                    tracer.Trace("GetSaltedGashFromPlainTextPassword():  Chosen password hashing algorithm is 'PlainText'. No need to hash, so nothing to do.");
                    break;

                case PasswordHashingAlgorithm.SHA1:
                    tracer.Trace("GetSaltedGashFromPlainTextPassword(): Chosen password hashing algorithm is 'SHA1'. Creating SHA1 hash.");
                    SHA1 sha = SHA1.Create();
                    hashedPwdAsByteArr = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(saltedPassword));
                    break;

                default:
                    tracer.Trace("GetSaltedGashFromPlainTextPassword():  Error: Unhandled password hashing algorithm encountered. ");
                    // GetName returns null for a number with no enum member, so the message then
                    // shows an empty name.
                    String enumMemberName = System.Enum.GetName(typeof(PasswordHashingAlgorithm), hashToUse);
                    throw new NotSupportedException("the PasswordHashingAlgorithm '" + enumMemberName + "'is not supported");
            } // end of switch

            #endregion

            // This check runs after the switch, so the PlainText branch returns the original
            // argument, not saltedPassword. The two are the same string for PlainText anyway.
            if (PasswordHashingAlgorithm.PlainText == hashToUse)
            {
                tracer.Trace("GetSaltedGashFromPlainTextPassword(): Using plaintext password: in == out");
                returnableHash = plainTextPassword;
            }
            else
            {
                #region Convert the hash to a string
                if (null == hashedPwdAsByteArr)
                    throw new InvalidOperationException("'hashedPwdAsByteArr' should not be null after getting the hash when the hashing algorithm is not plain text. ");

                tracer.Trace("GetSaltedGashFromPlainTextPassword(): Using Hashed password: Converting hash bytes to string");
                StringBuilder convertedHash = new StringBuilder();
                foreach (var b in hashedPwdAsByteArr)
                {
                    // Each byte becomes two lowercase hex digits, for example 0x0A becomes "0a"
                    // and 0xFF becomes "ff". This keeps the output length fixed at twice the
                    // digest size.
                    var bStr = b.ToString("x2"); // convert one byte at a time to a string. Use x2 'format string' so every byte takes two hex digits.
                    convertedHash.Append(bStr);
                }
                returnableHash = convertedHash.ToString();
                #endregion //convert the hash to a string

            }
            tracer.Trace("GetSaltedGashFromPlainTextPassword(): Done. Returning the password hash (or plaintext)");
            return returnableHash;
        }

    } // End class AgentConfig

    /// <summary>
    /// Settings for an updates request, filled from strings through the two setter methods.
    /// </summary>
    public struct SFarLabsXmlRequestSettings
    {
        public EUpdatesResponseType responseType;
        public EUpdatesTestingCode testingCode;
        public string emailAddressForErrors;
        public string languageOverride;


        /// <summary>
        /// The comparison ignores case through ToLower, so "xml" and "Xml" both select XML. Any
        /// other text, including an empty string, falls back to HTML. A null value throws on
        /// ToLower.
        /// </summary>
        public void SetResponseType(string value)
        {
            if (value.ToLower().Equals(EUpdatesResponseType.XML.ToString().ToLower()))
                responseType = EUpdatesResponseType.XML;
            else
                responseType = EUpdatesResponseType.HTML;
        }

        /// <summary>
        /// Matches test first, then devt, both ignoring case. Anything else, including an empty
        /// string, becomes live. A null value throws on ToLower.
        /// </summary>
        public void SetTestingCode(string value)
        {
            if (value.ToLower().Equals(EUpdatesTestingCode.test.ToString().ToLower()))
                testingCode = EUpdatesTestingCode.test;
            else if (value.ToLower().Equals(EUpdatesTestingCode.devt.ToString().ToLower()))
                testingCode = EUpdatesTestingCode.devt;
            else
                testingCode = EUpdatesTestingCode.live;
        }
    }

} // End namespace Obvilix.Console.Common
