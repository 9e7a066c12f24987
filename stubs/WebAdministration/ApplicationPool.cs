// Stand-in for IIS's management API (Microsoft.Web.Administration): application pools as the
// suite's site managers use them, over the applicationPools element of the in-memory
// applicationHost configuration (see ServerManager.cs).
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public sealed class ApplicationPool : ConfigurationElement
    {
        private static readonly Dictionary<string, ObjectState> s_States = new Dictionary<string, ObjectState>();

        internal ApplicationPool(XElement element) : base(element) { }

        public string Name
        {
            get { return Get("name"); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), Get("managedPipelineMode") ?? "Integrated"); }
            set { SetAttributeValue("managedPipelineMode", value.ToString()); }
        }

        public bool Enable32BitAppOnWin64
        {
            get { return Get("enable32BitAppOnWin64") == "true"; }
            set { SetAttributeValue("enable32BitAppOnWin64", value ? "true" : "false"); }
        }

        public string ManagedRuntimeVersion
        {
            get { return Get("managedRuntimeVersion"); }
            set { SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(GetCollection("processModel").Element); }
        }

        public ObjectState Stop()
        {
            lock (s_States)
            {
                return s_States[Name] = ObjectState.Stopped;
            }
        }
    }

    public sealed class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element) { }

        public ProcessModelIdentityType IdentityType
        {
            get { return (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), Get("identityType") ?? "ApplicationPoolIdentity"); }
            set { SetAttributeValue("identityType", value.ToString()); }
        }
    }

    public sealed class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement pools) : base(pools, "add") { }

        internal override ApplicationPool Wrap(XElement element)
        {
            return new ApplicationPool(element);
        }

        /// <summary>
        /// The pool of that name, or null.
        /// </summary>
        public ApplicationPool this[string name]
        {
            get { return Find("name", name); }
        }

        public ApplicationPool Add(string name)
        {
            ApplicationPool pool = CreateElement();
            pool.SetAttributeValue("name", name);
            return Add(pool);
        }
    }
}
