/*
 * A flat string-to-string settings bag that WCF carries as its private dictionary, with
 * hand-written XML reading and writing. ReadXml turns each element into a key holding its text,
 * and WriteXml writes one element per entry. Values are read in two ways: the indexer throws on a
 * missing key, while ReadValue falls back to a default. Two instances count as equal when they
 * hold the same key-value pairs.
 */
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Obvilix.Core
{
    [DataContract(Namespace = "http://www.obvilix.com")]
    public sealed class ServiceConfiguration
    {
        public ServiceConfiguration()
        {
            m_Entries = new Dictionary<string, string>();
        }

        /// <summary>
        /// The getter throws KeyNotFoundException for an absent key. The setter adds a new key or
        /// replaces an existing one.
        /// </summary>
        public string this[string index]
        {
            get
            {
                return m_Entries[index];
            }
            set
            {
                m_Entries[index] = value;
            }
        }

        public int ElementCount
        {
            get
            {
                return m_Entries.Count;
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                return m_Entries.Keys;
            }
        }

        /// <summary>
        /// Flattens the document: each element's name becomes a key and its text becomes the value,
        /// whatever its nesting. When a name repeats, the later value wins, and entries already
        /// present stay unless they are overwritten.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.Read();
            do
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    m_Entries[reader.Name] = reader.ReadString();
                }
            } while (reader.Read());
        }

        /// <summary>
        /// Writes the entries as sibling elements with no wrapper, in dictionary enumeration order.
        /// Each key must therefore be a valid XML element name.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (KeyValuePair<string, string> pair in m_Entries)
            {
                writer.WriteStartElement(pair.Key);
                writer.WriteString(pair.Value);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// For example, ReadValue("Port", "0") returns "0" when no Port entry exists.
        /// </summary>
        public string ReadValue(string name, string defaultValue)
        {
            string ret;
            if (m_Entries.TryGetValue(name, out ret))
            {
                return ret;
            }
            return defaultValue;
        }

        /// <summary>
        /// Equal only to another ServiceConfiguration with the same count and, for each key, the
        /// same value by ordinal string comparison. The count check ensures the other object holds
        /// no extra keys.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var cfg = obj as ServiceConfiguration;
            if (cfg == null)
            {
                return false;
            }
            if (cfg.ElementCount != ElementCount)
            {
                return false;
            }
            foreach (KeyValuePair<string, string> kv in m_Entries)
            {
                if (!cfg.HasProperty(kv.Key))
                {
                    return false;
                }
                if (cfg[kv.Key] != kv.Value)
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return m_Entries.GetHashCode();
        }

        /// <summary>
        /// Private, but serialized by DataContractSerializer through DataMember.
        /// </summary>
        [DataMember]
        private Dictionary<string, string> m_Entries;

        private bool HasProperty(string name)
        {
            return m_Entries.ContainsKey(name);
        }
    }
}
