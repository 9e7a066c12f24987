using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A right a product defines (such as canSetLicense), granted to users through privilege
    /// groups. Two privileges are the same when product and name match.
    /// </summary>
    [Serializable]
    public class Privilege
    {
        public Privilege(ProductId productId, string name, string description, string comment)
        {
            ProductId = productId;
            Name = name;
            Description = description;
            Comment = comment;
        }

        public ProductId ProductId { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        public string Comment { get; private set; }

        public override bool Equals(object obj)
        {
            Privilege other = obj as Privilege;
            return other != null && object.Equals(other.ProductId, ProductId) && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return (ProductId == null ? 0 : ProductId.GetHashCode()) ^ (Name == null ? 0 : Name.GetHashCode());
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
