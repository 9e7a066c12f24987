/*
 * Declares a WCF service contract whose operations read and change a central store of file,
 * publisher and policy records. Each operation carries OperationContract so a client proxy can
 * call it. Files and rules are addressed by integer ids, and publishers and policies mostly by
 * name. Lookups take lists, so one call covers many items, and the history queries take a start
 * and end date. WCF does not allow two operations with the same name, so overloading a method here
 * needs a distinct operation Name.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [ServiceContract]
    internal interface IRDBServiceContract
    {
        [OperationContract]
        string GetHostName();

        [OperationContract]
        List<int> GetAllFileIds();

        [OperationContract]
        List<int> GetCCLFileHistory(DateTime startDate, DateTime endDate);

        [OperationContract]
        List<FileInformation> GetFileInformation(List<int> fileIds);

        [OperationContract]
        List<PublisherInformation> GetCCLPublisherHistory(DateTime startDate, DateTime endDate);

        [OperationContract]
        bool IsCentralListEmpty();

        [OperationContract]
        void InsertFiles(List<FileInformation> filesInfo, UpdatePolicyInfo updatePolicyInfo);

        [OperationContract]
        void RemoveFileInfo(List<int> removedFileId);

        [OperationContract]
        void UpdateFileInfo(Dictionary<string, string> ModifiedFileInfo);

        /// <summary>
        /// Keyed by string, while GetPolicySettings and DeletePolicy take an integer policy id.
        /// </summary>
        [OperationContract]
        Dictionary<string, PolicySettings> GetAllPolicySettings();

        [OperationContract]
        PolicySettings GetPolicySettings(int policyId);

        /// <summary>
        /// Works on policy names and returns the settings of the new copy.
        /// </summary>
        [OperationContract]
        PolicySettings CopyPolicy(string sourcePolicyName, string destinationPolicyName);

        [OperationContract]
        void DeletePolicy(int policyId);

        /// <summary>
        /// Renaming goes by name, unlike deletion, which goes by id.
        /// </summary>
        [OperationContract]
        void RenamePolicy(string oldPolicyName, string newPolicyName);

        [OperationContract]
        void UpdatePolicySettings(PolicySettings policySettings);

        [OperationContract]
        void UpdatePolicyRules(int policyId, List<PolicyRule> policyRules);

        [OperationContract]
        void RemovePolicyRules(int policyId, List<int> removedRuleIds);

        [OperationContract]
        List<string> GetAllPublisherNames();

        [OperationContract]
        List<int> GetAllFileIdsSignedByPublishers(List<string> PublisherNames);

        [OperationContract]
        void RemovePublisher(List<string> publisherNames);

        [OperationContract]
        List<PolicyRule> GetValidPublisherRules(List<PublisherRuleInfo> publisherRules);

        [OperationContract]
        InUseFileInfo GetInUseFileInfo(List<int> selectedFileIds);

        [OperationContract]
        List<string> GetPoliciesNameUsesPublisher(string publisherName);
        
        [OperationContract]
        List<PolicyRule> GetPolicyRules(List<int> ruleIds);
        
        [OperationContract]
        Dictionary<int, PublisherInformation> GetPublisherInfo(List<int> publishersIds);

        [OperationContract]
        List<int> GetPublisherIdsWithoutAnyFile();

        [OperationContract]
        Dictionary<string, List<PublisherInformation>> GetPublishersInformation(List<string> publisherNames);

        /// <summary>
        /// Each publisher update carries the acting user name and computer name.
        /// </summary>
        [OperationContract]
        void UpdatePublishers(Dictionary<string, List<string>> publishersInfo, string userName, string computerName);

        [OperationContract]
        string GetServerName(Obvilix.Console.Common.ServerId selectedServerId);

    }
}
