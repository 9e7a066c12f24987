using System;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Identifies a node of the console's scope tree, so a loadin can ask the console to select
    /// it.
    /// </summary>
    [Serializable]
    public sealed class ScopeNodeId : UniqueId
    {
    }
}
