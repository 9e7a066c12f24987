using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies one TaskId by a Guid; identity, hashing and printing come from UniqueId.
    /// </summary>
    [Serializable]
    public sealed class TaskId : UniqueId
    {
        public TaskId()
        {
        }

        public TaskId(string guid) : base(guid)
        {
        }
    }
}
