// Stand-in for IIS's management API (Microsoft.Web.Administration): only what the suite's site
// managers use. IIS keeps its sites and application pools in applicationHost.config; here that
// configuration lives in memory for the life of the process. Each ServerManager works on its own
// copy of it and CommitChanges writes that copy back, so changes not committed are lost, as in IIS.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager
    {
        private static readonly object s_Lock = new object();

        private static XElement s_ApplicationHost = new XElement("configuration",
            new XElement("system.applicationHost", new XElement("sites"), new XElement("applicationPools")));

        private static readonly Dictionary<string, XElement> s_WebConfigs = new Dictionary<string, XElement>();

        private readonly XElement m_ApplicationHost;
        private readonly Dictionary<string, XElement> m_WebConfigs = new Dictionary<string, XElement>();

        public ServerManager()
        {
            lock (s_Lock)
            {
                m_ApplicationHost = new XElement(s_ApplicationHost);
            }
        }

        public SiteCollection Sites
        {
            get { return new SiteCollection(m_ApplicationHost.Element("system.applicationHost").Element("sites")); }
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get { return new ApplicationPoolCollection(m_ApplicationHost.Element("system.applicationHost").Element("applicationPools")); }
        }

        public Configuration GetApplicationHostConfiguration()
        {
            return new Configuration(m_ApplicationHost);
        }

        /// <summary>
        /// The web.config of the site's root.
        /// </summary>
        public Configuration GetWebConfiguration(string siteName)
        {
            XElement config;
            if (!m_WebConfigs.TryGetValue(siteName, out config))
            {
                lock (s_Lock)
                {
                    XElement committed;
                    config = s_WebConfigs.TryGetValue(siteName, out committed) ? new XElement(committed) : new XElement("configuration");
                }
                m_WebConfigs[siteName] = config;
            }
            return new Configuration(config);
        }

        public void CommitChanges()
        {
            lock (s_Lock)
            {
                s_ApplicationHost = new XElement(m_ApplicationHost);
                foreach (KeyValuePair<string, XElement> webConfig in m_WebConfigs)
                {
                    s_WebConfigs[webConfig.Key] = new XElement(webConfig.Value);
                }
            }
        }
    }
}
