using System;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Marks a class (a task result, say) as belonging to the product with this id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ProductAttribute : Attribute
    {
        public ProductAttribute(string productId)
        {
            ProductId = productId;
        }

        public string ProductId { get; private set; }
    }
}
