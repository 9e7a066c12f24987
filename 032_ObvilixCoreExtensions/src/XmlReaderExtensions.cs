/*
 * Reads settings from an element's value attribute and parses them. A missing attribute yields
 * null, which the int, bool and TimeSpan parsers reject; '00:01:30' parses to ninety seconds.
 */
using System;
using System.Xml;

namespace Obvilix.Core.Extensions
{
	internal static class XmlReaderExtensions
	{
		public static string ReadStringValue(this XmlReader reader)
		{
			return reader.GetAttribute("value");
		}

		public static int ReadIntValue(this XmlReader reader)
		{
			return int.Parse(reader.ReadStringValue());
		}

		public static bool ReadBoolValue(this XmlReader reader)
		{
			return bool.Parse(reader.ReadStringValue())
				;
		}

		public static TimeSpan ReadTimeSpanValue(this XmlReader reader)
		{
			return TimeSpan.Parse(reader.ReadStringValue());
		}
	}
}
