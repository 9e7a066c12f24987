// Stand-in for IIS's management API (Microsoft.Web.Administration): the configuration element,
// section and collection types the suite's site managers use, each over one element of the
// in-memory configuration (see ServerManager.cs).
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ConfigurationElement
    {
        internal XElement Element { get; private set; }

        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        public object GetAttributeValue(string attributeName)
        {
            XAttribute attribute = Element.Attribute(attributeName);
            return attribute == null ? null : attribute.Value;
        }

        public void SetAttributeValue(string attributeName, object value)
        {
            Element.SetAttributeValue(attributeName, value);
        }

        public ConfigurationAttribute GetAttribute(string attributeName)
        {
            return new ConfigurationAttribute(Element, attributeName);
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            XElement child = Element.Element(collectionName);
            if (child == null)
            {
                child = new XElement(collectionName);
                Element.Add(child);
            }
            return new ConfigurationElementCollection(child);
        }

        internal string Get(string attributeName)
        {
            return (string)GetAttributeValue(attributeName);
        }
    }

    public sealed class ConfigurationAttribute
    {
        private readonly XElement m_Element;
        private readonly string m_Name;

        internal ConfigurationAttribute(XElement element, string name)
        {
            m_Element = element;
            m_Name = name;
        }

        public object Value
        {
            get
            {
                XAttribute attribute = m_Element.Attribute(m_Name);
                return attribute == null ? null : attribute.Value;
            }
            set { m_Element.SetAttributeValue(m_Name, value); }
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element) { }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }
    }

    public class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element) { }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            foreach (XElement child in new List<XElement>(Element.Elements()))
            {
                yield return new ConfigurationElement(child);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A configuration file: applicationHost.config or a web.config.
    /// </summary>
    public sealed class Configuration
    {
        private readonly XElement m_Root;

        internal Configuration(XElement root)
        {
            m_Root = root;
        }

        /// <summary>
        /// The section at a path such as "system.applicationHost/sites", made when missing.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            XElement element = m_Root;
            foreach (string name in sectionPath.Split('/'))
            {
                XElement child = element.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    element.Add(child);
                }
                element = child;
            }
            return new ConfigurationSection(element);
        }
    }

    /// <summary>
    /// A collection of one kind of element (sites, applications, ...) under one configuration
    /// element; T wraps each child element.
    /// </summary>
    public abstract class ConfigurationElementCollectionBase<T> : IEnumerable<T> where T : ConfigurationElement
    {
        private readonly XElement m_Parent;
        private readonly string m_ChildName;

        internal ConfigurationElementCollectionBase(XElement parent, string childName)
        {
            m_Parent = parent;
            m_ChildName = childName;
        }

        internal abstract T Wrap(XElement element);

        public int Count
        {
            get { return new List<XElement>(m_Parent.Elements(m_ChildName)).Count; }
        }

        public T this[int index]
        {
            get { return Wrap(new List<XElement>(m_Parent.Elements(m_ChildName))[index]); }
        }

        /// <summary>
        /// A new element, not in the collection until Add.
        /// </summary>
        public T CreateElement()
        {
            return Wrap(new XElement(m_ChildName));
        }

        public T Add(T element)
        {
            m_Parent.Add(element.Element);
            return element;
        }

        public void Remove(T element)
        {
            if (element.Element.Parent == m_Parent)
            {
                element.Element.Remove();
            }
        }

        public void Clear()
        {
            m_Parent.Elements(m_ChildName).Remove();
        }

        /// <summary>
        /// The first element whose key attribute has the value, or null.
        /// </summary>
        internal T Find(string keyAttribute, string value)
        {
            foreach (XElement child in m_Parent.Elements(m_ChildName))
            {
                if ((string)child.Attribute(keyAttribute) == value)
                {
                    return Wrap(child);
                }
            }
            return null;
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (XElement child in new List<XElement>(m_Parent.Elements(m_ChildName)))
            {
                yield return Wrap(child);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
