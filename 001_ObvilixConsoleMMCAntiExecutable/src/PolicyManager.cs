/*
 * Reads and changes policies and their rules through the IRDBServiceContract service. Every method
 * builds a fresh ClientFactory from the console and product info given to the constructor and runs
 * its service calls inside UseService. Any exception thrown inside that callback is caught and
 * traced, and the method returns its default result: null, false or nothing. Rule lists are
 * fetched or sent in chunks of ChunkSize, so no single call carries more than 500 rule ids or
 * rules. UpdatePolicy expects a Policy whose Settings.Id is set, such as one built by GetPolicy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Core.Extensions;

namespace Obvilix.Console.MMC.AntiExecutable
{
    class PolicyManager
    {
        public PolicyManager(ICoreConsole ownerConsole, ProductInfo productInfo)
        {
            _OwnerConsole = ownerConsole;
            _ProductInfo = productInfo;
        }

        /// <summary>
        /// Builds a Policy from the given settings and the rules named by its RuleIds. If a fetch
        /// throws after the Policy is created, the partly filled Policy is still returned, not
        /// null.
        /// </summary>
        internal Policy GetPolicy(PolicySettings policySettings)
        {
            Policy policy = null;
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            // The lambda assigns the outer local, so the value returned below is whatever the
            // lambda set, or null if it did not get that far.
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    policy = new Policy();
                    policy.Settings = policySettings;

                    // Copies the ids so that removing consumed chunks leaves
                    // policySettings.RuleIds untouched. With 1200 ids, the loop fetches 500, then
                    // 500, then 200 rules in three calls.
                    var ruleIds = new List<int>(policySettings.RuleIds);
                    while (ruleIds.Any())
                    {
                        // ToList fixes the chunk before RemoveRange shortens the list. Removing
                        // chunk.Count rather than ChunkSize keeps a final short chunk from
                        // overrunning the list.
                        var chunk = ruleIds.Take(ChunkSize).ToList();
                        ruleIds.RemoveRange(0, chunk.Count);

                        var rules = service.GetPolicyRules(chunk);
                        policy.AddRangeRule(rules);
                    }
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::GetPolicy got an exception.", e);
                }
            });

            return policy;
        }

        /// <summary>
        /// Returns the service's map from policy name to settings, or null if the call throws.
        /// </summary>
        internal Dictionary<string, PolicySettings> GetAllPolicySettings()
        {
            Dictionary<string, PolicySettings> policyNameToSettings = null;
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    policyNameToSettings = service.GetAllPolicySettings();
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::GetAllPolicySettings got an exception.", e);
                }
            });

            return policyNameToSettings;
        }

        internal PolicySettings GetPolicySettings(Int32 policyId)
        {
            PolicySettings policySettings = null;
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    policySettings = service.GetPolicySettings(policyId);
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::GetPolicySettings(int policyId) got an exception.", e);
                }
            });

            return policySettings;
        }

        /// <summary>
        /// A new policy is a copy of the policy named AELoadinConstants.defaultPolicyName, stored
        /// under the new name; null is returned if the copy throws.
        /// </summary>
        internal PolicySettings CreateNewPolicy(string newPolicyName)
        {
            PolicySettings policySettings = null;
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    policySettings = service.CopyPolicy(AELoadinConstants.defaultPolicyName, newPolicyName);
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::CreateNewPolicy got an exception.", e);
                }
            });

            return policySettings;
        }

        internal PolicySettings CopyPolicy(string sourcePolicyName, string destinationPolicyName)
        {
            PolicySettings policySettings = null;
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    policySettings = service.CopyPolicy(sourcePolicyName, destinationPolicyName);
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::CopyPolicy got an exception.", e);
                }
            });

            return policySettings;
        }

        /// <summary>
        /// Failures here are only traced, so DeletePolicy and RenamePolicy give the caller no sign
        /// of success or failure.
        /// </summary>
        internal void DeletePolicy(Int32 policyId)
        {
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    service.DeletePolicy(policyId);
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::DeletePolicy got an exception.", e);
                }
            });
        }

        internal void RenamePolicy(string oldPolicyName, string newPolicyName)
        {
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    service.RenamePolicy(oldPolicyName, newPolicyName);
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::RenamePolicy got an exception.", e);
                }
            });
        }

        /// <summary>
        /// Returns true only when the settings update, any removals and every rule chunk all
        /// complete without an exception.
        /// </summary>
        internal bool UpdatePolicy(Policy policy)
        {
            bool updated = false;
            var factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    service.UpdatePolicySettings(policy.Settings);

                    var rules = new List<PolicyRule>();
                    // Only new rules, marked by RuleId 0, and rules flagged as modified are sent;
                    // unchanged rules are skipped.
                    var policyRules = policy.GetPolicyRules();
                    foreach (var rule in policyRules)
                    {
                        if ((rule.RuleId == 0) || rule.IsRuleModified)
                        {
                            rules.Add(rule);
                        }
                    }

                    // Settings are written first, then removals, then changed rules. Each is a
                    // separate call, so if one throws, the earlier calls stay applied and the rest
                    // are skipped. The error is traced and false is returned to the caller.
                    if (policy.RemovedRuleIds.Any())
                    {
                        service.RemovePolicyRules(policy.Settings.Id, policy.RemovedRuleIds);
                    }

                    // Uses the same chunking as GetPolicy: 1100 changed rules go out as 500, 500
                    // and 100 in three UpdatePolicyRules calls.
                    while (rules.Any())
                    {
                        var chunk = rules.Take(ChunkSize).ToList();
                        rules.RemoveRange(0, chunk.Count);

                        service.UpdatePolicyRules(policy.Settings.Id, chunk);
                    }
                    updated = true;
                }
                catch (Exception e)
                {
                    m_Tracer.Error("PolicyManager::UpdatePolicy got an exception.", e);
                }
            });

            return updated;
        }

        #region member variables
        /// <summary>
        /// Largest number of rule ids or rules sent in one service call by GetPolicy and
        /// UpdatePolicy.
        /// </summary>
        private const int ChunkSize = 500;

        private ICoreConsole _OwnerConsole;
        private ProductInfo _ProductInfo;
        /// <summary>
        /// Shared by all methods for the error traces written in their catch blocks.
        /// </summary>
        private Tracing m_Tracer = new Tracing("AntiExecutable", "PolicyManager");
        #endregion
    }
    
}
