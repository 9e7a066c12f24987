// Stand-in for IIS's management API (Microsoft.Web.Administration): sites, applications, virtual
// directories and bindings as the suite's site managers use them, each over its element of the
// in-memory applicationHost configuration (see ServerManager.cs). Whether a site or pool runs is
// not configuration: Start and Stop take effect at once, as in IIS, and last for the process.
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public sealed class Site : ConfigurationElement
    {
        private static readonly Dictionary<string, ObjectState> s_States = new Dictionary<string, ObjectState>();

        internal Site(XElement element) : base(element) { }

        public string Name
        {
            get { return Get("name"); }
        }

        public long Id
        {
            get { return long.Parse(Get("id") ?? "0"); }
            set { SetAttributeValue("id", value); }
        }

        public bool ServerAutoStart
        {
            get { return Get("serverAutoStart") != "false"; }
            set { SetAttributeValue("serverAutoStart", value ? "true" : "false"); }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(GetCollection("bindings").Element); }
        }

        public ObjectState State
        {
            get
            {
                lock (s_States)
                {
                    ObjectState state;
                    return Name != null && s_States.TryGetValue(Name, out state) ? state : ObjectState.Stopped;
                }
            }
        }

        public ObjectState Start()
        {
            lock (s_States)
            {
                return s_States[Name] = ObjectState.Started;
            }
        }

        public ObjectState Stop()
        {
            lock (s_States)
            {
                return s_States[Name] = ObjectState.Stopped;
            }
        }
    }

    public sealed class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement sites) : base(sites, "site") { }

        internal override Site Wrap(XElement element)
        {
            return new Site(element);
        }

        /// <summary>
        /// The site of that name, or null.
        /// </summary>
        public Site this[string name]
        {
            get { return Find("name", name); }
        }
    }

    public sealed class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element) { }

        public string Path
        {
            get { return Get("path"); }
        }

        public string ApplicationPoolName
        {
            get { return Get("applicationPool"); }
        }

        /// <summary>
        /// The protocols the application serves, comma-separated; IIS's default is "http".
        /// </summary>
        public string EnabledProtocols
        {
            get { return Get("enabledProtocols") ?? "http"; }
            set { SetAttributeValue("enabledProtocols", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories
        {
            get { return new VirtualDirectoryCollection(Element); }
        }
    }

    public sealed class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement site) : base(site, "application") { }

        internal override Application Wrap(XElement element)
        {
            return new Application(element);
        }

        /// <summary>
        /// The application at that path ("/", "/WakeupApi"), or null.
        /// </summary>
        public Application this[string path]
        {
            get { return Find("path", path); }
        }
    }

    public sealed class VirtualDirectory : ConfigurationElement
    {
        internal VirtualDirectory(XElement element) : base(element) { }

        public string PhysicalPath
        {
            get { return Get("physicalPath"); }
        }
    }

    public sealed class VirtualDirectoryCollection : ConfigurationElementCollectionBase<VirtualDirectory>
    {
        internal VirtualDirectoryCollection(XElement application) : base(application, "virtualDirectory") { }

        internal override VirtualDirectory Wrap(XElement element)
        {
            return new VirtualDirectory(element);
        }
    }

    public sealed class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element) { }

        /// <summary>
        /// "address:port:host", as "*:80:".
        /// </summary>
        public string BindingInformation
        {
            get { return Get("bindingInformation"); }
        }
    }

    public sealed class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement bindings) : base(bindings, "binding") { }

        internal override Binding Wrap(XElement element)
        {
            return new Binding(element);
        }
    }
}
