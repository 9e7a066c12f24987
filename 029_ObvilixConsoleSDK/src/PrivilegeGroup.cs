using System;
using System.Collections.Generic;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// A role of a product (Administrator, PowerUser, User, Guest) and the privileges it holds.
    /// </summary>
    [Serializable]
    public class PrivilegeGroup
    {
        public PrivilegeGroup(string name, string productId, string displayName, List<Privilege> privileges)
        {
            Name = name;
            ProductId = productId;
            DisplayName = displayName;
            Privileges = privileges ?? new List<Privilege>();
        }

        public string Name { get; private set; }
        public string ProductId { get; private set; }
        public string DisplayName { get; private set; }
        public List<Privilege> Privileges { get; private set; }

        /// <summary>
        /// The role name the group is stored under: product and name, such as
        /// "{b6267655-...}:Administrator".
        /// </summary>
        public string Identifier
        {
            get { return ProductId + ":" + Name; }
        }
    }
}
