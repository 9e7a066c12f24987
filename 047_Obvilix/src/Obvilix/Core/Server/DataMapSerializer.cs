/*
 * Converts an IActionDataMap to and from a compact XML form: a <dataMap> element holding one <item
 * id type> element per entry, with the value as text. The static alias table names each supported
 * primitive for writing, and ReadValue's switch parses those same names back, so the two must be
 * kept in step. Nested maps get type "map" with a child <dataMap> and are handled recursively in
 * both directions. Read adds entries to the map given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

using Obvilix.Console.SDK;

namespace Obvilix.Core.Server
{
  public class DataMapSerializer
  {
    /// <summary>
    /// Keyed by the value's exact runtime type, so for example an Int32 value is tagged "int".
    /// </summary>
    static Dictionary<Type, string> _Aliases;

    static DataMapSerializer()
    {
      _Aliases = new Dictionary<Type, string>();

      _Aliases[typeof(Byte)] = "byte";
      _Aliases[typeof(SByte)] = "sbyte";
      _Aliases[typeof(Int16)] = "short";
      _Aliases[typeof(UInt16)] = "ushort";
      _Aliases[typeof(Int32)] = "int";
      _Aliases[typeof(UInt32)] = "uint";
      _Aliases[typeof(Int64)] = "long";
      _Aliases[typeof(UInt64)] = "ulong";
      _Aliases[typeof(Char)] = "char";
      _Aliases[typeof(Single)] = "float";
      _Aliases[typeof(Double)] = "double";
      _Aliases[typeof(Decimal)] = "decimal";
      _Aliases[typeof(Boolean)] = "bool";
      _Aliases[typeof(String)] = "string";
      _Aliases[typeof(Guid)] = "guid";
      _Aliases[typeof(TimeSpan)] = "timespan";
      _Aliases[typeof(DateTime)] = "datetime";
    }

    public IActionDataMap Map { get; private set; }

    public DataMapSerializer(IActionDataMap map)
    {
      Map = map;
    }

    /// <summary>
    /// Produces a fragment with no declaration and no indentation; a map holding count = 3 gives
    /// &lt;dataMap&gt;&lt;item id="count" type="int"&gt;3&lt;/item&gt;&lt;/dataMap&gt;.
    /// </summary>
    public string ToXmlString()
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = false;
      settings.OmitXmlDeclaration = true;

      StringBuilder sb = new StringBuilder();
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        Write(writer);
      }
      return sb.ToString();
    }

    public void Write(XmlWriter writer)
    {
      writer.WriteStartElement("dataMap");

      foreach (var item in Map)
      {
        // Resolved before the item element opens, so an unsupported value throws before any part
        // of its item is written.
        string typeName = GetTypeName(item.Value);

        writer.WriteStartElement("item");
        writer.WriteAttributeString("id", item.Key);
        writer.WriteAttributeString("type", typeName);

        WriteValue(writer, item.Value);

        writer.WriteEndElement();
      }

      writer.WriteEndElement();
    }

    public void Read(XmlReader reader)
    {
      XName idName = XName.Get("id");
      XName typeName = XName.Get("type");

      foreach (XElement element in ReadItems(reader))
      {
        // Every item must carry both an id and a type attribute; the id becomes the key and the
        // type selects the parser.
        string key = element.Attribute(idName).Value;
        string type = element.Attribute(typeName).Value;
        Map[key] = ReadValue(type, element);
      }
    }

    /// <summary>
    /// Tries the aliases first and then the map interface; a null value or any other type throws,
    /// which aborts the whole write.
    /// </summary>
    private string GetTypeName(object value)
    {
      if (value == null)
        throw new ArgumentNullException("value");

      var type = value.GetType();

      string result;
      if (_Aliases.TryGetValue(type, out result))
        return result;

      if (value is IActionDataMap)
        return "map";

      throw new InvalidOperationException(
        string.Format("Invalid data map type: {0}", type));
    }

    private void WriteValue(XmlWriter writer, object value)
    {
      // A nested map writes its own <dataMap> element as the item's content instead of text.
      if (value is IActionDataMap)
      {
        DataMapSerializer serializer = new DataMapSerializer((IActionDataMap)value);
        serializer.Write(writer);
        return;
      }

      // Guids are formatted by XmlConvert and written as a string, the same form XmlConvert.ToGuid
      // reads back.
      if (value is Guid)
      {
        string str = XmlConvert.ToString((Guid)value);
        writer.WriteValue(str);
        return;
      }

      writer.WriteValue(value);
    }

    /// <summary>
    /// Parses element.Value according to the type name that GetTypeName wrote. For "map",
    /// element.Value would only be concatenated text, so the nested map is rebuilt from the element
    /// structure instead.
    /// </summary>
    private object ReadValue(string typename, XElement element)
    {
      switch (typename)
      {
        case "byte":
          return XmlConvert.ToByte(element.Value);
        case "sbyte":
          return XmlConvert.ToSByte(element.Value);
        case "short":
          return XmlConvert.ToInt16(element.Value);
        case "ushort":
          return XmlConvert.ToUInt16(element.Value);
        case "int":
          return XmlConvert.ToInt32(element.Value);
        case "uint":
          return XmlConvert.ToUInt32(element.Value);
        case "long":
          return XmlConvert.ToInt64(element.Value);
        case "ulong":
          return XmlConvert.ToUInt64(element.Value);
        case "char":
          return XmlConvert.ToChar(element.Value);
        case "float":
          return XmlConvert.ToSingle(element.Value);
        case "double":
          return XmlConvert.ToDouble(element.Value);
        case "decimal":
          return XmlConvert.ToDecimal(element.Value);
        case "bool":
          return XmlConvert.ToBoolean(element.Value);
        case "string":
          return element.Value;
        case "guid":
          return XmlConvert.ToGuid(element.Value);
        case "timespan":
          return XmlConvert.ToTimeSpan(element.Value);
        case "datetime":
          // Local mode converts the parsed time to local time on read.
          return XmlConvert.ToDateTime(element.Value, XmlDateTimeSerializationMode.Local);
        case "map":
          return ReadDataMap(element);
      }

      throw new InvalidOperationException(string.Format("Unkown data type {0}", typename));
    }

    /// <summary>
    /// A TaskActionLogEntry created with 0 serves as the container that the nested items are read
    /// into, and it is returned as the map.
    /// </summary>
    private IActionDataMap ReadDataMap(XElement element)
    {
      TaskActionLogEntry entry = new TaskActionLogEntry(0);
      DataMapSerializer serializer = new DataMapSerializer(entry);

      using (XmlReader reader = element.CreateReader())
      {
        serializer.Read(reader);
      }

      return entry;
    }

    /// <summary>
    /// MoveToContent moves to the first element, and each Read steps through the nodes. Each
    /// &lt;item&gt; found is read whole with XNode.ReadFrom, so any items nested inside it are
    /// consumed with it and are not yielded at this level.
    /// </summary>
    private IEnumerable<XElement> ReadItems(XmlReader reader)
    {
      reader.MoveToContent();

      while (reader.Read())
      {
        // ReadFrom leaves the reader on the node after the element, so this inner loop checks
        // again without calling Read; otherwise an item that directly follows another would be
        // skipped.
        while (reader.NodeType == XmlNodeType.Element &&
               reader.Name == "item")
        {
          XElement element = (XElement)XNode.ReadFrom(reader);
          yield return element;
        }
      }
    }
  }
}
