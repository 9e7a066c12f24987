using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Obvilix.Server.DiscoveryGroupsManager
{
    class LdapSerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;
            
            // Types serialized under the console snap-in namespace and assembly, remapped to the
            // common assembly so older data still deserializes.
            var relevantPlaces = new[] {"Obvilix.Console.MMC.LdapSerializedGroupData", "Obvilix.Console.MMC.SerializedWorkstationData", "Obvilix.Console.MMC.SerializedGroupData", "Obvilix.Console.MMC.LDAP_Discovery.LdapConnectionInfo+AuthenticationMode", "Obvilix.Console.MMC.LDAP_Discovery.LdapConnectionInfo" };
            foreach (var place in relevantPlaces)
            {
                // Contains, not equality, so generic type names that embed one of these types also
                // match.
                if (typeName.Contains(place))
                {

                    // if it's a list, then we have to replace the types without confusing the translation process
                    // The first character encountered above is the actually type name, so just replace that type
                    // name, without regard to where it appears
                    if (typeName.Contains("System.Collections.Generic.List"))
                    {
                        // replace "Obvilix.Console.MMC" in the type name and the assembly name
                        var serializedType = place.Replace("Obvilix.Console.MMC", "Obvilix.Console.Common");
                        
                        var serializedString = typeName.Replace(place, serializedType);
                        // Assembly names embedded inside the generic type name are renamed too,
                        // while the outer assembly name is kept.
                        typeName = serializedString.Replace("ObvilixConsoleSnapin", "CommonTypes");

                        break;
                    }

                    // swap namespace: Obvilix.Console.MMC.123.456 => Obvilix.Console.Common.123.456
                    // and swap assembly name: ObvilixConsoleSnapin => CommonTypes

                    var prefix = place.Contains("Obvilix.Console.MMC.LDAP_Discovery") ? "Obvilix.Console.MMC.LDAP_Discovery" : "Obvilix.Console.MMC";
                    typeName = typeName.Replace(place, place.Replace(prefix, "Obvilix.Console.Common")).Replace("ObvilixConsoleSnapin", "CommonTypes");
                    assemblyName = "CommonTypes";
                    break;
                }
            }

            // Unmatched names fall through unchanged; Type.GetType returns null when the type
            // cannot be resolved.
            typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));

            return typeToDeserialize;
        }
    }
}
