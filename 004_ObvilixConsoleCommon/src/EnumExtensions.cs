namespace Obvilix.Console.Common
{
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Looks up the text for an enum value through the resource key stored in its
    /// DescriptionAttribute.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Extension for 'Enum' to simply allow us to get the 'Description' attached to the enum value.
        /// Use like:
        /// DayOfWeek testDay = DayOfWeek.Wednesday; testDay.GetDescription ( );
        /// </summary>
        /// <param name="value">enum value</param>
        /// <param name="defaultValue">default value to be used when no Description is associated with Enum</param>
        /// <returns>Description in case there is one or value passed in defaultValue</returns>
        public static string GetDescription(this Enum value, string defaultValue)
        {
            var fieldInfo = value.GetType().GetField(value.ToString());

            if (fieldInfo != null)
            {
                var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                var defaultAttribute = attributes.FirstOrDefault();
                // The attribute's Description is a resource key, not display text. A missing
                // attribute or an empty key returns defaultValue instead.
                var description = defaultAttribute == null || string.IsNullOrEmpty(defaultAttribute.Description) ? defaultValue : ConsoleResourceMgr.GetString(attributes[0].Description);

                return description;
            }

            // GetField finds nothing when ToString names no single field, such as a combined flags
            // value or an undefined number. The generic resource string is returned then, not
            // defaultValue.
            var trace = new Tracing("Core", "EnumExtensions");
            trace.Warning(string.Format("No field info for value: {0} of Type: {1}", value, value.GetType()));

            var resultDescription = ConsoleResourceMgr.GetString("tag_tmar_ErrorNoDescForResultCode");

            return resultDescription;
        }

        public static string GetDescription(this Enum value)
        {
            // The fallback is the value's own name.
            return value.GetDescription(value.ToString());
        }
    }
}
