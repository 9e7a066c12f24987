using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// The configuration of a product's loadin changed.
    /// </summary>
    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationChangedEventArgs(ProductId product)
        {
            Product = product;
        }

        public ProductId Product { get; private set; }
    }
}
