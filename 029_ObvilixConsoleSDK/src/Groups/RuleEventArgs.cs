using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// A public rule was added, changed or removed.
    /// </summary>
    [Serializable]
    public class RuleEventArgs : GroupEventArgsBase
    {
        public RuleEventArgs(PublicRule rule, EWorkstationGroupsEvents eventMask)
            : base(eventMask)
        {
            Rule = rule;
        }

        public PublicRule Rule { get; private set; }
    }
}
