/*
 * Extension methods that read typed values from LINQ to XML elements and attributes. They return
 * default(T) instead of throwing when the element is null, the child or attribute is missing, the
 * text does not convert, or T is not int, bool, DateTime or string.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using System;
    using System.Globalization;
    using System.Xml.Linq;

    public static class XElementExtensionMethods
    {
        public static T ElementValue<T>(this XElement Element, string name)
        {
            if (Element != null)
            {
                // A slash-separated path recurses one level at a time: "a/b/c" reads child a, then
                // asks it for "b/c". A missing child along the way becomes null, and the recursive
                // call then returns default.
                var arr = name.Split(new char[]{'/'});
                if (arr.Length > 1) {
                    return Element.Element(arr[0]).ElementValue<T>(name.Replace(arr[0] + "/", ""));
                }
                var el = Element.Element(name);
                if (el != null)
                {
                    try
                    {
                        // Booleans must be numeric text: "1" gives true and "0" gives false, while
                        // "true" fails the UInt32 conversion and the catch yields false. Dates
                        // must match MM/dd/yyyy HH:mm:ss exactly.
                        if (typeof(T) == typeof(int)) return (T)(object)Convert.ToInt32(el.Value);
                        else if (typeof(T) == typeof(bool)) return (T)(object)Convert.ToBoolean(Convert.ToUInt32(el.Value));
                        else if (typeof(T) == typeof(DateTime)) return (T)(object)DateTime.ParseExact(el.Value.ToString(), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        else if (typeof(T) == typeof(string)) return (T)(object)el.Value;

                    }
                    catch { }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Uses the same conversions and defaults as ElementValue, but reads an attribute of this
        /// element, with no path splitting.
        /// </summary>
        public static T AttributeValue<T>(this XElement Element, XName name)
        {
            if (Element != null) {
                var el = Element.Attribute(name);
                if (el != null) {
                    try {
                        if (typeof(T) == typeof(int)) return (T)(object)Convert.ToInt32(el.Value);
                        else if (typeof(T) == typeof(bool)) return (T)(object)Convert.ToBoolean(Convert.ToUInt32(el.Value));
                        else if (typeof(T) == typeof(DateTime)) return (T)(object)DateTime.ParseExact(el.Value.ToString(), "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        else if (typeof(T) == typeof(string)) return (T)(object)el.Value;

                    }
                    catch { }
                }
            }
            return default(T);
        }
    }
}
