/*
 * Migrates a stored group file. The constructor deserializes a GroupData tree through
 * DeserializationBinder, converts its master rule list into PublicRules, and drops any migrated
 * rules that duplicate ones already present. It then converts every reachable group depth-first,
 * parents before children. A rule or group that fails to convert is traced, skipped and clears
 * DidRestoreAll, and a failed group also skips its whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK.Groups;
using System.IO;

namespace Obvilix.Common.Groups.Upgrade
{
    class UserGroupsUpgrade
    {
        public List<Group> Groups { get; private set; }

        public List<PublicRule> Rules { get; private set; }

        public bool DidRestoreAll { get; private set; }

        protected Tracing Tracer { get; private set; }

        public UserGroupsUpgrade(Stream groupFileStream, GroupManagerFactoryBase factory, ICollection<PublicRule> existingRules)
        {
            Tracer = new Tracing("CoreServer", "WksGrpManServer");
            this.Groups = new List<Group>();
            this.Rules = new List<PublicRule>();
            this.DidRestoreAll = true;
            RestoreGroupsAndRules(groupFileStream, factory, existingRules);
        }

        private void RestoreGroupsAndRules(Stream fileStream, GroupManagerFactoryBase factory, ICollection<PublicRule> existingRules)
        {
            BinaryFormatter formatter = new BinaryFormatter();

            // In Morocco we will have a special deserialization binder to make it able to deserialize Pinnacle data classes 
            formatter.Binder = new DeserializationBinder();

            // Deserialization and cast failures are not caught here, so they propagate out of the
            // constructor.
            GroupData rootGroup = (GroupData)formatter.Deserialize(fileStream);
            foreach (MoroccoRule rule in rootGroup.MasterRulesList)
            {
                if (rule != null)
                {
                    try
                    {
                        // Passing null skips FindRule, so every migrated rule is a new object.
                        PublicRule r = (PublicRule)rule.ToRule(factory, null);
                        Rules.Add(r);
                    }
                    catch
                    {
                        Tracer.Warning("Could not migrate rule \"" + rule.Name + "\", skipping");
                        DidRestoreAll = false;
                    }
                }
            }

            foreach (PublicRule rule in existingRules)
            {
                PublicRule match = MoroccoRule.FindRule(this.Rules, rule);

                // FindRule returns the existing rule itself when no migrated rule has the same
                // clauses; any other result is a migrated duplicate, which is dropped from Rules.
                // The groups below are converted against this reduced list.
                if (!Object.ReferenceEquals(match, rule))
                {
                    this.Rules.Remove(match);
                }
            }

            foreach (GroupData data in rootGroup.Children)
            {
                if (data != null)
                {
                    // Top-level groups get a null parent, which selects the ToGroup overload
                    // without a parent id.
                    AddAllGroups(null, data, Rules, factory);
                }
            }
        }

        private void AddAllGroups(GroupData parent, GroupData data, List<PublicRule> rules, GroupManagerFactoryBase factory)
        {
            try
            {
                Group newGroup;
                if (parent == null)
                {
                    newGroup = data.ToGroup(factory, rules);
                    this.Groups.Add(newGroup);
                }
                else
                {
                    newGroup = data.ToGroup(parent.GroupId, factory, rules);
                    this.Groups.Add(newGroup);
                }
            }
            catch
            {
                Tracer.Warning("Could not migrate group \"" + data.GroupName + "\", skipping (and any children)");
                DidRestoreAll = false;
                // Returning before the loop below skips all of this group's descendants.
                return;
            }

            foreach (GroupData child in data.Children)
            {
                if (child != null)
                {
                    // ...and all its children
                    AddAllGroups(data, child, rules, factory);
                }
            }
        }
    }
}
