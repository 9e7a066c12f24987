using System;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// A rule kept by the groups manager under its own id, so several filters can share it.
    /// </summary>
    [Serializable]
    public abstract class PublicRule : Rule
    {
        /// <summary>
        /// The name users know the rule by; unique among the public rules unless GenerateName.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// True when the name was made up for the rule rather than given by a user.
        /// </summary>
        public bool GenerateName { get; set; }

        /// <summary>
        /// Gives the rule the id of a rule the manager no longer holds, so an event about that
        /// rule still names it.
        /// </summary>
        internal abstract void SetRuleId(RuleId id);
    }
}
