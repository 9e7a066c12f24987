using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Base of the settings classes. Through XmlSerializer (IXmlSerializable) each public property
    /// that can be read and written, and is not XmlIgnore, becomes one element named after the
    /// property or its XmlElement name. A plain value (number, string, bool, enum, TimeSpan as
    /// TimeSpan.ToString, DateTime, byte[] in base 64) stands in its value attribute,
    /// <c>&lt;ServicePortNumber value="7753" /&gt;</c>, the form the server's other readers of the
    /// settings file take; nested settings and dictionaries (one Item element per entry, keyed by
    /// its Key attribute) hold child elements; other values go through XmlSerializer. An element with
    /// no matching property goes to HandleUnkownPropertyName and is skipped, so settings dropped
    /// from a class do not stop an old file from loading.
    /// Two settings objects are Equal when their properties that EvaluateProperty accepts and that
    /// are not marked NoEvaluate hold equal values.
    /// Secrets are kept with Encrypt/Decrypt (DPAPI, EncryptionKey as entropy).
    /// </summary>
    [Serializable]
    public abstract class XmlSerializerBase : IXmlSerializable
    {
        [NonSerialized]
        private Tracing m_tracer;

        protected XmlSerializerBase()
        {
        }

        protected XmlSerializerBase(Tracing tracer)
        {
            m_tracer = tracer;
        }

        protected Tracing Tracer
        {
            get
            {
                if (m_tracer == null)
                {
                    m_tracer = new Tracing("CoreCommon", "XmlSerializerBase");
                }
                return m_tracer;
            }
        }

        #region Overridables

        /// <summary>
        /// Entropy for Encrypt and Decrypt.
        /// </summary>
        protected virtual string EncryptionKey
        {
            get { return String.Empty; }
        }

        protected virtual DataProtectionScope ProtectionScope
        {
            get { return DataProtectionScope.LocalMachine; }
        }

        /// <summary>
        /// Written as a comment at the top of the element, for a person reading the file.
        /// </summary>
        protected virtual string FileDescription
        {
            get { return null; }
        }

        /// <summary>
        /// Whether the property counts when two settings objects are compared.
        /// </summary>
        protected virtual bool EvaluateProperty(PropertyInfo property)
        {
            return true;
        }

        /// <summary>
        /// Called with the reader on an element that matches no property; the element is skipped
        /// after this returns.
        /// </summary>
        protected virtual void HandleUnkownPropertyName(XmlReader reader)
        {
            Tracer.Warning("{0}: unknown setting {1} ignored", GetType().Name, reader.Name);
        }

        protected virtual byte[] Encrypt(string value)
        {
            if (value == null)
            {
                return null;
            }

            byte[] entropy = Encoding.ASCII.GetBytes(this.EncryptionKey);
            return ProtectedData.Protect(Encoding.ASCII.GetBytes(value), entropy, this.ProtectionScope);
        }

        /// <summary>
        /// Returns an empty string when the data can not be decrypted.
        /// </summary>
        protected virtual string Decrypt(byte[] value)
        {
            try
            {
                byte[] entropy = Encoding.ASCII.GetBytes(this.EncryptionKey);
                byte[] decryptedArray = ProtectedData.Unprotect(value, entropy, this.ProtectionScope);
                return Encoding.ASCII.GetString(decryptedArray);
            }
            catch (Exception e)
            {
                Tracer.Error(e, "Error Decrypting data");
                return String.Empty;
            }
        }

        #endregion

        #region Comparison

        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            foreach (PropertyInfo property in GetSettingProperties())
            {
                if (!EvaluateProperty(property) || property.IsDefined(typeof(NoEvaluateAttribute), true))
                {
                    continue;
                }

                object mine = property.GetValue(this, null);
                object theirs = property.GetValue(obj, null);

                if (!ValuesEqual(mine, theirs))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Settings are mutable: only the type is stable.
            return GetType().GetHashCode();
        }

        private static bool ValuesEqual(object a, object b)
        {
            if (a is byte[] && b is byte[])
            {
                return Convert.ToBase64String((byte[])a) == Convert.ToBase64String((byte[])b);
            }

            IDictionary da = a as IDictionary;
            IDictionary db = b as IDictionary;
            if (da != null && db != null)
            {
                if (da.Count != db.Count)
                {
                    return false;
                }
                foreach (DictionaryEntry entry in da)
                {
                    if (!db.Contains(entry.Key) || !Object.Equals(entry.Value, db[entry.Key]))
                    {
                        return false;
                    }
                }
                return true;
            }

            return Object.Equals(a, b);
        }

        #endregion

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (!String.IsNullOrEmpty(FileDescription))
            {
                writer.WriteComment(" " + FileDescription + " ");
            }

            foreach (PropertyInfo property in GetSettingProperties())
            {
                if (property.IsDefined(typeof(XmlIgnoreAttribute), true))
                {
                    continue;
                }

                object value = property.GetValue(this, null);
                if (value == null)
                {
                    continue;
                }

                writer.WriteStartElement(GetElementName(property));
                WriteValue(writer, value);
                // A settings element always gets its end tag: readers walk to it even when empty.
                if (IsText(value.GetType())) writer.WriteEndElement(); else writer.WriteFullEndElement();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }

            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    reader.MoveToContent();
                    continue;
                }

                PropertyInfo property = FindProperty(reader.Name);
                if (property == null)
                {
                    HandleUnkownPropertyName(reader);
                    reader.Skip();
                }
                else
                {
                    try
                    {
                        object current = property.GetValue(this, null);
                        property.SetValue(this, ReadValue(reader, property.PropertyType, current), null);
                    }
                    catch (Exception e)
                    {
                        // One bad value leaves that setting at its default; the rest still load.
                        Tracer.Error(e, String.Format("{0}: cannot read setting {1}", GetType().Name, property.Name));
                    }
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        #endregion

        #region Helpers

        private IEnumerable<PropertyInfo> GetSettingProperties()
        {
            foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0
                    && property.GetGetMethod() != null && property.GetSetMethod() != null)
                {
                    yield return property;
                }
            }
        }

        private static string GetElementName(PropertyInfo property)
        {
            XmlElementAttribute element = (XmlElementAttribute)Attribute.GetCustomAttribute(property, typeof(XmlElementAttribute), true);
            if (element != null && !String.IsNullOrEmpty(element.ElementName))
            {
                return element.ElementName;
            }
            return property.Name;
        }

        private PropertyInfo FindProperty(string elementName)
        {
            foreach (PropertyInfo property in GetSettingProperties())
            {
                if (!property.IsDefined(typeof(XmlIgnoreAttribute), true) && GetElementName(property) == elementName)
                {
                    return property;
                }
            }
            return null;
        }

        private static bool IsText(Type type)
        {
            return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal)
                || type == typeof(TimeSpan) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(byte[]);
        }

        private static string ToText(object value)
        {
            if (value is TimeSpan) return ((TimeSpan)value).ToString();
            if (value is DateTime) return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is bool) return XmlConvert.ToString((bool)value);
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text.ToLowerInvariant());
            if (type == typeof(byte[])) return Convert.FromBase64String(text);
            if (type == typeof(Guid)) return new Guid(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static void WriteValue(XmlWriter writer, object value)
        {
            Type type = value.GetType();

            if (IsText(type))
            {
                writer.WriteAttributeString("value", ToText(value));
            }
            else if (value is XmlSerializerBase)
            {
                ((XmlSerializerBase)value).WriteXml(writer);
            }
            else if (value is IDictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WriteStartElement("Item");
                    writer.WriteAttributeString("Key", ToText(entry.Key));
                    if (entry.Value != null)
                    {
                        WriteValue(writer, entry.Value);
                    }
                    writer.WriteEndElement();
                }
            }
            else
            {
                new XmlSerializer(type).Serialize(writer, value);
            }
        }

        private static object ReadValue(XmlReader reader, Type type, object current)
        {
            if (IsText(type))
            {
                // Without a value attribute the setting keeps what it holds.
                string text = reader.GetAttribute("value");
                reader.Skip();
                return text == null ? current : FromText(text, type);
            }

            if (typeof(XmlSerializerBase).IsAssignableFrom(type))
            {
                // Read into the instance the constructor made, so its defaults stand for any
                // setting the file lacks.
                XmlSerializerBase target = current as XmlSerializerBase ?? (XmlSerializerBase)Activator.CreateInstance(type);
                target.ReadXml(reader);
                return target;
            }

            if (typeof(IDictionary).IsAssignableFrom(type) && type.IsGenericType)
            {
                Type[] args = type.GetGenericArguments();
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
                bool isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();
                if (!isEmpty)
                {
                    reader.MoveToContent();
                    while (reader.NodeType == XmlNodeType.Element)
                    {
                        object key = FromText(reader.GetAttribute("Key"), args[0]);
                        dictionary[key] = ReadValue(reader, args[1], null);
                        reader.MoveToContent();
                    }
                    reader.ReadEndElement();
                }
                return dictionary;
            }

            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return current;
            }
            reader.MoveToContent();
            object result = new XmlSerializer(type).Deserialize(reader);
            reader.MoveToContent();
            reader.ReadEndElement();
            return result;
        }

        #endregion
    }
}
