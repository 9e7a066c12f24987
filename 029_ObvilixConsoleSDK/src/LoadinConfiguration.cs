using System;
using System.Reflection;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A loadin's settings, kept per product as an XML file (XmlSerializerBase writes each public
    /// property) and compared setting by setting.
    /// </summary>
    [Serializable]
    public abstract class LoadinConfiguration : XmlSerializerBase
    {
        protected LoadinConfiguration()
        {
        }

        /// <summary>
        /// The product the settings belong to.
        /// </summary>
        public ProductId Product { get; set; }

        /// <summary>
        /// Copies the settings of src into this object, so that references already handed out
        /// see them. src must be of this object's type or a subclass of it.
        /// </summary>
        internal void InternalCopyFrom(LoadinConfiguration src)
        {
            if (src == null)
                throw new ArgumentNullException("src");
            if (!GetType().IsInstanceOfType(src))
                throw new ArgumentException(string.Format("Cannot copy a {0} into a {1}", src.GetType(), GetType()), "src");

            for (Type type = GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(this, field.GetValue(src));
                }
            }
        }
    }
}
