/*
 * A serializable user identified by name, with a LoadinUser subtype that also records a ProductId.
 * Clone goes through protected copy constructors, so each type copies its own fields and then
 * defers to the base. Cloning a LoadinUser through a User reference therefore still yields a
 * LoadinUser that keeps its ProductId.
 */
using System;

using System.Runtime.Serialization;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// KnownType lets data-contract serialization accept a LoadinUser wherever a User is declared.
    /// </summary>
    [Serializable, KnownType(typeof(LoadinUser))]
    public class User
    {
        public string Name { get; set; }

        public User(string username)
        {
            Name = username;
        }

        protected User(User src)
        {
            Name = src.Name;
        }

        public virtual User Clone()
        {
            return new User(this);
        }

        public override string ToString()
        {
            return Name;
        }
    }


    [Serializable]
    public class LoadinUser : User
    {
        public ProductId ProductId { get; private set; }

        /// <summary>
        /// The display name of the product becomes the user name, so ToString shows the product.
        /// </summary>
        public LoadinUser(ProductInfo productInfo)
            : base(productInfo.DisplayName)
        {
            ProductId = productInfo.ProductId;
        }

        protected LoadinUser(LoadinUser user)
            : base(user)
        {
            ProductId = user.ProductId;
        }

        public override User Clone()
        {
            return new LoadinUser(this);
        }
    }
}
