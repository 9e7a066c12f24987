/*
 * Describes a product by name, version and file path for data-contract serialization. Equality and
 * hashing use Name alone, so two entries with different versions compare equal.
 */
using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    [DataContractAttribute()]
    public class UpdateManagerProduct
    {
        [DataMemberAttribute]
        public string Name { get; set; }

        [DataMemberAttribute]
        public string Version { get; set; }

        [DataMemberAttribute]
        public string Filepath { get; set; }

        public UpdateManagerProduct()
        {
            Name = string.Empty;
            Version = string.Empty;
        }

        public override bool Equals(object obj)
        {
            UpdateManagerProduct input = obj as UpdateManagerProduct;

            if (null == input)
            {
                return false;
            }

            // string.Equals here is ordinal and case-sensitive, so "Tool" and "tool" count as
            // different products.
            return Name.Equals(input.Name);
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }
}
