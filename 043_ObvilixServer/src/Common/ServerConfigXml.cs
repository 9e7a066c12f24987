/*
 * Declares an attribute that carries one or more names, and an abstract XML serializer base wired
 * to the server configuration's tracer, whose encryption key is the configuration's machine id and
 * which returns true for every property passed to EvaluateProperty.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using System.Reflection;

namespace Obvilix.Server.Common
{
    class WatchableAttribute : Attribute
    {
        public List<String> Names { get; set; }
        public WatchableAttribute( params String[] names) 
        {
            // A params call with no arguments arrives as an empty array, so this rejects it.
            if (names.Length < 1)
                throw new ArgumentException("Names must contain at least one name");
            this.Names = new List<string>(names);
        }
    }



    public abstract class ServerConfigXmlBase : XmlSerializerBase
    {
        public ServerConfigXmlBase()
            : base(ServerConfig.Tracer)
        {
            
        }
        protected override string EncryptionKey
        {
            // Read from ServerConfig.Instance on each access.
            get { return ServerConfig.Instance.MachineId; }
        }
        protected override bool EvaluateProperty(PropertyInfo property)
        {
            return true;
        }
    }
}
