/*
 * Resolves a serialized type by joining its type and assembly names into an assembly-qualified
 * name for Type.GetType, and returns null if the lookup throws.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            try
            {
                return Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
