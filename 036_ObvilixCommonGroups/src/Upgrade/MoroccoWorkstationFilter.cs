/*
 * Reads a workstation filter stored in the older serialized format and converts it into a filter
 * built by the current factory. The serialization keys are the stored field names, and the
 * constructor and GetObjectData use the same three keys. ToFilter adds the preconditions, then the
 * rules, then the static workstation ids to a new filter. It skips any list that is null and any
 * null rule entry.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using Obvilix.Console.SDK;
using System.Runtime.Serialization;


namespace Obvilix.Common.Groups.Upgrade
{
    [Serializable]
    class MoroccoWorkstationFilter : ISerializable
    {
        public List<MoroccoRule> PreConditions;

        public List<MoroccoRule> Rules;

        public List<WorkstationId> StaticWorkstations;

        /// <summary>
        /// This is the deserialization constructor required by ISerializable. The formatter calls
        /// it with the values written under these keys.
        /// </summary>
        public MoroccoWorkstationFilter(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            PreConditions = (List<MoroccoRule>)info.GetValue("m_preConditions", typeof(List<MoroccoRule>));
            Rules = (List<MoroccoRule>)info.GetValue("m_rules", typeof(List<MoroccoRule>));
            StaticWorkstations = (List<WorkstationId>)info.GetValue("m_staticWorkstations", typeof(List<WorkstationId>));
        }

        /// <summary>
        /// Writes the same three keys that the constructor reads, so a round trip restores every
        /// list.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("m_preConditions", PreConditions, typeof(List<MoroccoRule>));
            info.AddValue("m_rules", Rules, typeof(List<MoroccoRule>));
            info.AddValue("m_staticWorkstations", StaticWorkstations, typeof(List<WorkstationId>));
        }

        /// <summary>
        /// Builds a new filter through the factory. Preconditions are converted without the shared
        /// rule list, while regular rules receive it.
        /// </summary>
        public WorkstationFilter ToFilter(GroupManagerFactoryBase factory, List<PublicRule> rules)
        {
            Console.SDK.Groups.WorkstationFilter filter = factory.CreateFilter();

            if (PreConditions != null)
            {
                foreach (MoroccoRule rule in PreConditions)
                {
                    // Null entries in the stored list are skipped rather than passed to ToRule.
                    if (rule == null) continue;

                    filter.AddPrecondition(rule.ToRule(factory));
                }
            }

            if (Rules != null)
            {
                foreach (MoroccoRule rule in Rules)
                {
                    if (rule == null) continue;

                    filter.AddRule(rule.ToRule(factory, rules));
                }
            }

            if (StaticWorkstations != null)
            {
                // Adds the stored workstation ids in a single call.
                filter.AddWorkstations(StaticWorkstations);
            }

            return filter;
        }
    }
}
