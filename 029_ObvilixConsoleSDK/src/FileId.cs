using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies one FileId by a Guid; identity, hashing and printing come from UniqueId.
    /// </summary>
    [Serializable]
    public sealed class FileId : UniqueId
    {
        public FileId()
        {
        }

        public FileId(string guid) : base(guid)
        {
        }
    }
}
