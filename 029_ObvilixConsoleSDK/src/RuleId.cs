using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Identifies one public rule by a Guid; identity, hashing and printing come from UniqueId.
    /// </summary>
    [Serializable]
    public sealed class RuleId : UniqueId
    {
        public RuleId()
        {
        }
    }
}
