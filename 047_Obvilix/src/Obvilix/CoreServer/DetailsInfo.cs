using System;

namespace Obvilix.CoreServer.Services
{
    /// <summary>
    /// One detail shown with a task's action data: the resource id of its display name and its
    /// value, read from the "id;value" text the action data stores.
    /// </summary>
    [Serializable]
    public class DetailsInfo
    {
        public string DisplayNameId { get; set; }

        public string Value { get; set; }
    }
}
