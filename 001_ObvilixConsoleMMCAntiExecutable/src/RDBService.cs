/*
 * Exposes the reporting database to remote callers through a service contract. Every operation
 * except the host-name query forwards to one ReportingDatabaseHandler, built from the core
 * server's connection string, and runs inside a lock on one shared object. Because the service is
 * hosted as a single instance, all clients share that handler, and the lock makes their calls
 * reach it one at a time. Query methods store the handler's result in a local inside the lock and
 * return it after the lock is released. Write methods pass their arguments straight through.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

#endregion

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// One instance handles every call, so the handler and lock fields below are shared by all
    /// clients rather than created per request.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class RDBService : IRDBServiceContract
    {
        /// <summary>
        /// Created once in the constructor and used by every database operation; each use in this
        /// class is inside a lock on _RDBLock.
        /// </summary>
        ReportingDatabaseHandler _RDBHandler;
        public ICoreServer CoreServer { get; set; }
        /// <summary>
        /// Private monitor object used only to guard handler calls, so one guarded call finishes
        /// before another begins.
        /// </summary>
        object _RDBLock;

        /// <summary>
        /// Reads CoreServer.RDBConnectionString immediately to build the handler, so server must be
        /// non-null and its connection string ready at construction time.
        /// </summary>
        public RDBService(ICoreServer server)
        {
            CoreServer = server;
            _RDBHandler = new ReportingDatabaseHandler(CoreServer.RDBConnectionString);
            _RDBLock = new object();
        }

        /// <summary>
        /// Answered from the DNS host name of the machine running the service, without the
        /// database, which is why it takes no lock.
        /// </summary>
        public string GetHostName()
        {
            return System.Net.Dns.GetHostName();
        }

        /// <summary>
        /// Both arguments go to the handler unchanged; if the handler throws, the lock statement
        /// releases the lock and the exception reaches the caller.
        /// </summary>
        public void InsertFiles(List<FileInformation> filesInfo, UpdatePolicyInfo updatePolicyInfo)
        {
            lock (_RDBLock)
            {
                _RDBHandler.InsertFiles(filesInfo, updatePolicyInfo);
            }
        }

        public void RemoveFileInfo(List<int> removedFileId)
        {
            lock (_RDBLock)
            {
                _RDBHandler.RemoveFiles(removedFileId);
            }
        }

        public void UpdateFileInfo(Dictionary<string, string> ModifiedFileInfo)
        {
            lock (_RDBLock)
            {
                _RDBHandler.UpdateFileInfo(ModifiedFileInfo);
            }
        }

        /// <summary>
        /// The result is assigned inside the lock and returned outside it, so the lock covers only
        /// the database call; each query method below follows this pattern.
        /// </summary>
        public List<int> GetAllFileIds()
        {
            List<int> fileIds;

            lock (_RDBLock)
            {
                fileIds = _RDBHandler.GetAllFileIds();
            }

            return fileIds;
        }

        /// <summary>
        /// The date range is forwarded as given; this method does not check that startDate precedes
        /// endDate.
        /// </summary>
        public List<PublisherInformation> GetCCLPublisherHistory(DateTime startDate, DateTime endDate)
        {
            List<PublisherInformation> publishers;

            lock (_RDBLock)
            {
                publishers = _RDBHandler.GetCCLPublisherHistory(startDate, endDate);
            }

            return publishers;
        }

        public List<int> GetCCLFileHistory(DateTime startDate, DateTime endDate)
        {
            List<int> fileIds;

            lock (_RDBLock)
            {
                fileIds = _RDBHandler.GetCCLFileHistory(startDate, endDate);
            }

            return fileIds;
        }

        /// <summary>
        /// Holding the lock means no insert or removal from another client can run while the
        /// emptiness check executes.
        /// </summary>
        public bool IsCentralListEmpty()
        {
            bool isEmpty;

            lock (_RDBLock)
            {
                isEmpty = _RDBHandler.IsCentralListEmpty();
            }

            return isEmpty;
        }

        public Dictionary<string, PolicySettings> GetAllPolicySettings()
        {
            Dictionary<string, PolicySettings> policySettings;

            lock (_RDBLock)
            {
                policySettings = _RDBHandler.GetAllPolicySettings();
            }

            return policySettings;
        }

        public PolicySettings GetPolicySettings(int policyId)
        {
            PolicySettings policySettings;

            lock (_RDBLock)
            {
                policySettings = _RDBHandler.GetPolicySettings(policyId);
            }

            return policySettings;
        }

        /// <summary>
        /// Copy and rename identify policies by name, while delete, settings lookup and rule
        /// changes use the numeric policy id.
        /// </summary>
        public PolicySettings CopyPolicy(string sourcePolicyName, string destinationPolicyName)
        {
            PolicySettings policySettings;

            lock (_RDBLock)
            {
                policySettings = _RDBHandler.CopyPolicy(sourcePolicyName, destinationPolicyName);
            }

            return policySettings;
        }

        /// <summary>
        /// The contract's DeletePolicy maps to the handler's RemovePolicy.
        /// </summary>
        public void DeletePolicy(int policyId)
        {
            lock (_RDBLock)
            {
                _RDBHandler.RemovePolicy(policyId);
            }
        }

        public void RenamePolicy(string oldPolicyName, string newPolicyName)
        {
            lock (_RDBLock)
            {
                _RDBHandler.RenamePolicy(oldPolicyName, newPolicyName);
            }
        }

        public void UpdatePolicySettings(PolicySettings policySettings)
        {
            lock (_RDBLock)
            {
                _RDBHandler.UpdatePolicySettings(policySettings);
            }
        }

        /// <summary>
        /// Because rule updates and rule removals share one lock, two changes to the same policy's
        /// rules cannot interleave.
        /// </summary>
        public void UpdatePolicyRules(int policyId, List<PolicyRule> policyRules)
        {
            lock (_RDBLock)
            {
                _RDBHandler.UpdatePolicyRules(policyId, policyRules);
            }
        }

        public void RemovePolicyRules(int policyId, List<int> removedRuleIds)
        {
            lock (_RDBLock)
            {
                _RDBHandler.RemovePolicyRules(policyId, removedRuleIds);
            }
        }

        public List<string> GetAllPublisherNames()
        {
            List<string> publisherNames;

            lock (_RDBLock)
            {
                publisherNames = _RDBHandler.GetAllPublisherNames();
            }

            return publisherNames;
        }

        /// <summary>
        /// The publisher name list is handed to the handler as is; any matching or filtering
        /// happens there.
        /// </summary>
        public List<int> GetAllFileIdsSignedByPublishers(List<string> PublisherNames)
        {
            List<int> fileIds;

            lock (_RDBLock)
            {
                fileIds = _RDBHandler.GetAllFileIdsSignedByPublishers(PublisherNames);
            }

            return fileIds;
        }

        public void RemovePublisher(List<string> publisherNames)
        {
            lock (_RDBLock)
            {
                _RDBHandler.RemovePublisher(publisherNames);
            }
        }

        /// <summary>
        /// Returns the handler's selection of valid rules built from the given publisher rule
        /// descriptions.
        /// </summary>
        public List<PolicyRule> GetValidPublisherRules(List<PublisherRuleInfo> publisherRules)
        {
            List<PolicyRule> validRules;

            lock (_RDBLock)
            {
                validRules = _RDBHandler.GetValidPublisherRules(publisherRules);
            }

            return validRules;
        }

        /// <summary>
        /// Takes a list of file ids and returns a single InUseFileInfo describing them, as built by
        /// the handler.
        /// </summary>
        public InUseFileInfo GetInUseFileInfo(List<int> selectedFileIds)
        {
            InUseFileInfo fileInfo;

            lock (_RDBLock)
            {
                fileInfo = _RDBHandler.GetInUseFileInfo(selectedFileIds);
            }

            return fileInfo;
        }

        public List<string> GetPoliciesNameUsesPublisher(string publisherName)
        {
            List<string> policyNames;

            lock (_RDBLock)
            {
                policyNames = _RDBHandler.GetPoliciesNameUsesPublisher(publisherName);
            }

            return policyNames;
        }

        public List<FileInformation> GetFileInformation(List<int> fileIds)
        {
            List<FileInformation> filesInfo;

            lock (_RDBLock)
            {
                filesInfo = _RDBHandler.GetFileInformation(fileIds);
            }

            return filesInfo;
        }

        public List<PolicyRule> GetPolicyRules(List<int> ruleIds)
        {
            List<PolicyRule> policyRules;

            lock (_RDBLock)
            {
                policyRules = _RDBHandler.GetPolicyRules(ruleIds);
            }

            return policyRules;
        }

        public Dictionary<int, PublisherInformation> GetPublisherInfo(List<int> publishersIds)
        {
            Dictionary<int, PublisherInformation> publishersInfo;

            lock (_RDBLock)
            {
                publishersInfo = _RDBHandler.GetPublisherInfo(publishersIds);
            }

            return publishersInfo;
        }

        /// <summary>
        /// Returns the ids of publishers that the handler finds without any file.
        /// </summary>
        public List<int> GetPublisherIdsWithoutAnyFile()
        {
            List<int> publisherIds;

            lock (_RDBLock)
            {
                publisherIds = _RDBHandler.GetPublisherIdsWithoutAnyFile();
            }

            return publisherIds;
        }

        public Dictionary<string, List<PublisherInformation>> GetPublishersInformation(List<string> publisherNames)
        {
            Dictionary<string, List<PublisherInformation>> publishersInfo = new Dictionary<string, List<PublisherInformation>>();

            lock (_RDBLock)
            {
                publishersInfo = _RDBHandler.GetPublishersInformation(publisherNames);
            }

            return publishersInfo;
        }

        /// <summary>
        /// userName and computerName travel with the publisher map to the handler in the same
        /// locked call, so they apply to that whole update.
        /// </summary>
        public void UpdatePublishers(Dictionary<string, List<string>> publishersInfo, string userName, string computerName)
        {
            lock (_RDBLock)
            {
                _RDBHandler.UpdatePublishers(publishersInfo, userName, computerName);
            }
        }

        /// <summary>
        /// Looks up a server name by ServerId under the same lock as every other database query.
        /// </summary>
        public string GetServerName(ServerId selectedServerId)
        {
            string serverName = "";

            lock (_RDBLock)
            {
                serverName = _RDBHandler.GetServerName(selectedServerId);
            }

            return serverName;
        }

    }
}
