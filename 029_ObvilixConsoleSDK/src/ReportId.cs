using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies one ReportId by a Guid; identity, hashing and printing come from UniqueId.
    /// </summary>
    [Serializable]
    public sealed class ReportId : UniqueId
    {
        public ReportId()
        {
        }

        public ReportId(string guid) : base(guid)
        {
        }
    }
}
