/*
 * Saves and loads CommunicationFactorySettings as indented XML by reflecting over public
 * properties rather than using the data contract. Save writes one element per writable property:
 * primitives, strings, enums and TimeSpans go in a value attribute, other types are written by a
 * nested serializer for that type, and null values are skipped. Load constructs the type, walks
 * its child elements, matches each element name to a property, parses the attribute back and
 * recurses for nested types. Unknown or empty elements are ignored, so missing values keep the
 * constructor defaults.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Obvilix.CoreCommon
{
	public class CommunicationSettingsSerializer
	{
		public void Save(Stream output, CommunicationFactorySettings settings)
		{
			var writerSettings = new XmlWriterSettings();
			writerSettings.Indent = true;
			writerSettings.IndentChars = "   ";

			using (var writer = XmlWriter.Create(output, writerSettings))
			{
				writer.WriteStartDocument();
				// The root element is named after the runtime type, and Restore stops at the end
				// tag with that name.
				var propertySerializer = new PropertyXmlSerializer(settings.GetType());
				propertySerializer.Save(writer, settings);
				writer.WriteEndDocument();
			}
		}

		public CommunicationFactorySettings Load(Stream input)
		{
			var readerSettings = new XmlReaderSettings();
			readerSettings.IgnoreWhitespace = true;
			readerSettings.IgnoreComments = true;

			using (var reader = XmlReader.Create(input))
			{
				var propertySerializer = new PropertyXmlSerializer(typeof(CommunicationFactorySettings));
				var result = (CommunicationFactorySettings)propertySerializer.Restore(reader);
				return result;
			}
		}

		private class PropertyXmlSerializer
		{
			public PropertyXmlSerializer(Type type)
			{
				Target = type;
			}

			private Type Target
			{
				get; set;
			}

			public void Save(XmlWriter writer, Object instance)
			{
				writer.WriteStartElement(Target.Name);
				// Only properties with a setter are written, since Restore can only set those
				// back.
				var properties = Target.GetProperties().Where(p => p.CanWrite);
				foreach (var property in properties)
				{
					SaveProperty(writer, property, instance);
				}
				writer.WriteEndElement();
			}

			private void SaveProperty(XmlWriter writer, PropertyInfo property, Object owner)
			{
				var value = property.GetValue(owner, null);
				if (value == null)
				{
					return;
				}
				var type = value.GetType();

				// TimeSpan is tested first because it is a struct but not primitive; its ToString
				// form, e.g. 00:05:00 for five minutes, is what TimeSpan.Parse reads back.
				if (value is TimeSpan)
				{
					WriteElementWithAttributeValue(writer, property.Name, value.ToString());
					return;
				}

				if (value.GetType().IsPrimitive || type == typeof(String) || type.IsEnum)
				{
					WriteElementWithAttributeValue(writer, property.Name, value);
					return;
				}

				// Any other type, such as XmlQuotas, becomes a property element wrapping an
				// element named after that type, e.g. ReaderQuotas containing XmlQuotas, which
				// holds that object's own writable properties.
				writer.WriteStartElement(property.Name);

				var propertySerializer = new PropertyXmlSerializer(type);
				propertySerializer.Save(writer, value);

				writer.WriteEndElement();
			}

			private void WriteElementWithAttributeValue(XmlWriter writer, String elementName, Object attributeValue)
			{
				writer.WriteStartElement(elementName);
				writer.WriteAttributeString("value", attributeValue.ToString());
				writer.WriteEndElement();
			}

			public Object Restore(XmlReader reader)
			{
				Object result = Activator.CreateInstance(Target);
				// A self-closing element with no attributes has no content, so the freshly
				// constructed instance with its defaults is returned as is.
				if(reader.IsEmptyElement && reader.AttributeCount == 0)
				{
					return result;
				}
				while (reader.Read())
				{
					// Reading ends at the closing tag named after the target type, which bounds a
					// nested object inside its parent's elements.
					if (reader.NodeType == XmlNodeType.EndElement && reader.Name == Target.Name)
					{
						break;
					}
					if (reader.NodeType != XmlNodeType.Element)
					{
						continue;
					}
					// Elements whose name matches no property, or that are empty with no
					// attributes, are passed over, leaving that property at its default.
					var empty = reader.IsEmptyElement && reader.AttributeCount == 0;
					var property = Target.GetProperty(reader.Name);
					if (property != null && !empty)
					{
						ReadProperty(reader, property, result);
					}
				}
				return result;
			}

			private void ReadProperty(XmlReader reader, PropertyInfo property, Object owner)
			{
				Object result;
				var type = property.PropertyType;
				if (type.IsPrimitive || type == typeof(String) || type.IsEnum)
				{
					result = ReadElementWithAttributeValue(reader);
					result = GetPropertyValue(property.PropertyType, result.ToString());
					property.SetValue(owner, result, null);
					return;
				}
				if (type.Equals(typeof(TimeSpan)) || type.IsSubclassOf(typeof(TimeSpan)))
				{
					result = ReadElementWithAttributeValue(reader);
					result = TimeSpan.Parse(result.ToString());
					property.SetValue(owner, result, null);
					return;
				}
				
				// For a nested object the reader moves from the property element onto the inner
				// type element written by Save, and the nested Restore reads up to that element's
				// end tag.
				reader.Read();

				var propertySerializer = new PropertyXmlSerializer(type);
				result = propertySerializer.Restore(reader);
				property.SetValue(owner, result, null);
			}

			private Object GetPropertyValue(Type type, String value)
			{
				if(type == typeof(Boolean))
				{
					// Booleans compare against true ignoring case, so any other text gives false
					// rather than a parse error.
					return value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
				}
				if(type == typeof(Byte))
				{
					return Byte.Parse(value);
				}
				if(type == typeof(Char))
				{
					return Char.Parse(value);
				}
				if(type == typeof(Decimal))
				{
					return Decimal.Parse(value);
				}
				if(type == typeof(Double))
				{
					return Double.Parse(value);
				}
				if(type == typeof(Single))
				{
					return Single.Parse(value);
				}
				if(type == typeof(Int32))
				{
					return Int32.Parse(value);
				}
				if(type == typeof(Int64))
				{
					return Int64.Parse(value);
				}
				if(type == typeof(SByte))
				{
					return SByte.Parse(value);
				}
				if(type == typeof(Int16))
				{
					return Int16.Parse(value);
				}
				if(type == typeof(String))
				{
					return value;
				}
				if(type == typeof(UInt32))
				{
					return UInt32.Parse(value);
				}
				if(type == typeof(UInt64))
				{
					return UInt64.Parse(value);
				}
				if(type == typeof(UInt16))
				{
					return UInt16.Parse(value);
				}
				if(type.IsEnum)
				{
					return Enum.Parse(type, value);
				}
				// Types not listed here yield null.
				return null;
			}

			private Object ReadElementWithAttributeValue(XmlReader reader)
			{
				var attributeValue = reader.GetAttribute("value");
				return attributeValue;
			}
		}
	}
}
