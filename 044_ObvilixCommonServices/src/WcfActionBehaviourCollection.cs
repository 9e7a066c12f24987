/*
 * Sends action definitions and their behaviours, both keyed by ActionId, as one WCF data contract.
 */
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System.Runtime.Serialization;

namespace Obvilix.Common.Services
{
    [DataContract(Namespace = "Obvilix.Services.Data", Name = "WcfActionBehaviourCollection")]
    public class WcfActionBehaviourCollection
    {
        [DataMember]
        public Dictionary<ActionId, ActionBehaviour> ActionBehaviours { get; private set; }
        [DataMember]
        public Dictionary<ActionId, ActionInfo> Actions { get; private set; }

        public WcfActionBehaviourCollection(Dictionary<ActionId, ActionInfo> actions, Dictionary<ActionId, ActionBehaviour> behaviours)
        {
            // Stores the caller's dictionaries by reference, so later changes to them show through
            // this object.
            this.Actions = actions;
            this.ActionBehaviours = behaviours;
        }
    }
}
