/*
 * Wraps a remote service contract, opened by name through a new ClientFactory in every method, so
 * the rest of the console can read and change a central list of files and publishers. Each method
 * hands a callback to UseService, makes one or more service calls inside it, and returns whatever
 * the callback stored in a captured local. Most methods catch exceptions, log them through
 * m_Tracer and fall back to a default value (false, an empty collection, null or an empty string).
 * Bulk work is split into chunks, and id-based reads fetch ids first and then resolve their
 * details chunk by chunk. No state is shared between calls beyond the console and product info
 * given to the constructor.
 */
using Obvilix.Console.SDK;
using Obvilix.Core.Extensions;
using Obvilix.Console.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public class CentralListFileManager
    {
        /// <summary>
        /// Shared by every catch block below to log the failure and its exception before the method
        /// returns its default.
        /// </summary>
        Common.Tracing m_Tracer = new Common.Tracing("AntiExecutable", "CentralListFileManager");
        /// <summary>
        /// Set once by the constructor together with _ProductInfo; both are passed to each new
        /// ClientFactory.
        /// </summary>
        private ICoreConsole _OwnerConsole;
        private ProductInfo _ProductInfo;
        /// <summary>
        /// Upper bound on items per insert or per id-to-details lookup, e.g. 2300 ids become
        /// requests of 1000, 1000 and 300.
        /// </summary>
        private const int ChunkSize = 1000;
        /// <summary>
        /// Upper bound on ids per removal request, e.g. 12000 ids become requests of 5000, 5000 and
        /// 2000.
        /// </summary>
        private const int RemoveFileChunkSize = 5000;

        public CentralListFileManager(ICoreConsole ownerConsole, ProductInfo productInfo)
        {
            _OwnerConsole = ownerConsole;
            _ProductInfo = productInfo;
        }

        /// <summary>
        /// Returns false both when the service says the list has entries and when the call throws,
        /// so false alone does not confirm that entries exist.
        /// </summary>
        public bool IsCentralListEmpty()
        {
            bool bIsCentralListEmpty = false;
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    // The captured local is only changed if the callback runs and the call
                    // succeeds; otherwise the initial false is returned.
                    bIsCentralListEmpty = service.IsCentralListEmpty();
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::IsCentralListEmpty got an exception.", ex);
                }
            });
            return bIsCentralListEmpty;
        }
        /// <summary>
        /// Empties the caller's filesInfo as it goes, so callers must not expect the list to
        /// survive the call.
        /// </summary>
        public void AddFilesInfo(List<FileInformation> filesInfo, UpdatePolicyInfo updatePolicyInfo)
        {
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    // The body always runs at least once, so an empty filesInfo still sends one
                    // InsertFiles request with zero items.
                    do
                    {
                        // The chunk size is the smaller of the remaining count and ChunkSize, e.g.
                        // 2300 items give chunks of 1000, 1000 and 300.
                        List<FileInformation> fileInformation = filesInfo.GetRange(0, ((filesInfo.Count > ChunkSize) ? ChunkSize : filesInfo.Count));
                        service.InsertFiles(fileInformation, updatePolicyInfo);
                        // Items are removed only after their insert succeeds; if InsertFiles
                        // throws, the failed chunk and all later items stay in filesInfo while
                        // earlier chunks are already stored.
                        filesInfo.RemoveRange(0, fileInformation.Count);
                    }
                    while (filesInfo.Count > 0);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::IsCentralListEmpty got an exception.", ex);
                }
            });
        }

        /// <summary>
        /// Like AddFilesInfo, this consumes the caller's list, but in chunks of
        /// RemoveFileChunkSize.
        /// </summary>
        public void RemoveFileInfo(List<int> removedFileId)
        {
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    while (removedFileId.Any())
                    {
                        List<int> removeFileId = removedFileId.Take(RemoveFileChunkSize).ToList();
                        // Ids are removed from the caller's list before the service call, so if
                        // RemoveFileInfo throws, the failed chunk is already gone from
                        // removedFileId and only the ids after it remain.
                        removedFileId.RemoveRange(0, removeFileId.Count);
                        service.RemoveFileInfo(removeFileId);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::RemoveFileInfo got an exception.", ex);
                }
            });
        }

        /// <summary>
        /// Reads all ids first, then resolves details in ChunkSize batches; if a later batch
        /// throws, the batches gathered so far are still returned, so the result can be partial
        /// rather than empty.
        /// </summary>
        public List<FileInformation> GetAllFileInformation()
        {
            List<FileInformation> allFilesInfo = new List<FileInformation>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    List<int> fileIds = service.GetAllFileIds();
                    while (fileIds.Any())
                    {
                        List<int> chunkIds = fileIds.Take(ChunkSize).ToList();
                        // Dropping the taken ids from the front of the list moves the loop
                        // forward; the loop ends once the list is empty.
                        fileIds.RemoveRange(0, chunkIds.Count);
                        List<FileInformation> fileInfo = service.GetFileInformation(chunkIds);
                        allFilesInfo.AddRange(fileInfo);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetAllFileInformation got an exception.", ex);
                }
            });
            return allFilesInfo;
        }
        /// <summary>
        /// Passes the dictionary to the service unchanged and logs any failure, giving the caller
        /// no sign of success.
        /// </summary>
        public void UpdateFileInfo(Dictionary<string, string> ModifiedFileInfo)
        {
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    service.UpdateFileInfo(ModifiedFileInfo);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::UpdateFileInfo got an exception.", ex);

                }
            });
        }
        /// <summary>
        /// The empty list is replaced by the service result; it stays empty only if the call
        /// throws.
        /// </summary>
        internal List<string> GetAllPublisherNames()
        {
            List<string> allPublisherNames = new List<string>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    allPublisherNames = service.GetAllPublisherNames();
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetAllPublisherNames got an exception.", ex);
                }
            });
            return allPublisherNames;
        }

        /// <summary>
        /// Groups the files signed by the given publishers under each file's PublisherInfo.Name,
        /// merging files from different chunks into the same list for that name.
        /// </summary>
        internal Dictionary<string, List<FileInformation>> GetAllFilesSignedByPublishers(List<string> PublisherNames)
        {
            Dictionary<string, List<FileInformation>> allFilesSignedPublishers = new Dictionary<string, List<FileInformation>>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    List<int> fileIds = service.GetAllFileIdsSignedByPublishers(PublisherNames);
                    while (fileIds.Any())
                    {
                        List<int> chunkIds = fileIds.Take(ChunkSize).ToList();
                        fileIds.RemoveRange(0, chunkIds.Count);
                        List<FileInformation> fileInfo = service.GetFileInformation(chunkIds);
                        foreach (FileInformation item in fileInfo)
                        {
                            // The first file seen for a name creates that name's list; later files
                            // with the same name are added to it.
                            if (allFilesSignedPublishers.ContainsKey(item.PublisherInfo.Name))
                            {
                                allFilesSignedPublishers[item.PublisherInfo.Name].Add(item);
                            }
                            else
                            {
                                allFilesSignedPublishers.Add(item.PublisherInfo.Name, new List<FileInformation> { item });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // As with the other chunked reads, a failure partway returns the groups built
                    // so far.
                    m_Tracer.Error("CentralListFileManager::GetAllFileIdsSignedByPublishers got an exception.", ex);
                }
            });
            return allFilesSignedPublishers;
        }

        /// <summary>
        /// Forwards all names in one request, without chunking.
        /// </summary>
        internal void RemovePublisher(List<string> publisherNames)
        {
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    service.RemovePublisher(publisherNames);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::RemovePublisher got an exception.", ex);
                }
            });
        }
        /// <summary>
        /// Returns an empty list if the call throws; otherwise the list the service gives back.
        /// </summary>
        internal List<PolicyRule> GetValidPublisherRules(List<PublisherRuleInfo> publisherRules)
        {
            List<PolicyRule> validPublisherRules = new List<PolicyRule>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    validPublisherRules = service.GetValidPublisherRules(publisherRules);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetValidPublisherRules got an exception.", ex);
                }
            });
            return validPublisherRules;
        }

        /// <summary>
        /// There is no try block here, so exceptions from the service are not caught or logged by
        /// this method.
        /// </summary>
        internal List<FileInformation> GetCCLFileHistory(DateTime startDate, DateTime endDate)
        {
            List<FileInformation> fileInfo = new List<FileInformation>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                // Same two-stage read as GetAllFileInformation: ids for the date range first, then
                // details in ChunkSize batches.
                List<int> fileIds = service.GetCCLFileHistory(startDate, endDate);
                while (fileIds.Any())
                {
                    List<int> chunkIds = fileIds.Take(ChunkSize).ToList();
                    fileIds.RemoveRange(0, chunkIds.Count);
                    List<FileInformation> fileInformation = service.GetFileInformation(chunkIds);
                    fileInfo.AddRange(fileInformation);
                }
            });
            return fileInfo;
        }
        /// <summary>
        /// Starts from null and has no try block, so the caller gets null unless the callback runs
        /// and assigns the service result.
        /// </summary>
        internal List<PublisherInformation> GetCCLPublisherHistory(DateTime startDate, DateTime endDate)
        {
            List<PublisherInformation> publisherInfo = null;
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                publisherInfo = service.GetCCLPublisherHistory(startDate, endDate);
            });
            return publisherInfo;
        }

        /// <summary>
        /// Unlike most list getters here, the fallback is null rather than an empty list, so
        /// callers must check for null.
        /// </summary>
        internal List<string> GetPoliciesNameUsesPublisher(string publisherName)
        {
            List<string> allPolicyName = null;
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    allPolicyName = service.GetPoliciesNameUsesPublisher(publisherName);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetPoliciesNameUsesPublisher got an exception.", ex);
                }
            });
            return allPolicyName;
        }

        /// <summary>
        /// Publisher ids are resolved in ChunkSize batches through GetPublisherInfo.
        /// </summary>
        internal List<PublisherInformation> GetPublisherWithoutAnyFile()
        {
            List<PublisherInformation> publishersInfo = new List<PublisherInformation>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    List<int> publisherIds = service.GetPublisherIdsWithoutAnyFile();
                    while (publisherIds.Any())
                    {
                        List<int> chunkIds = publisherIds.Take(ChunkSize).ToList();
                        publisherIds.RemoveRange(0, chunkIds.Count);
                        Dictionary<int, PublisherInformation> publishersInformation = service.GetPublisherInfo(chunkIds);
                        // Only the dictionary values are kept, so the ids used as keys are
                        // dropped, and order within a batch follows the dictionary's enumeration.
                        publishersInfo.AddRange(publishersInformation.Values);
                    }
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetPublisherWithoutAnyFile got an exception.", ex);
                }
            });
            return publishersInfo;
        }

        /// <summary>
        /// The starting empty dictionary is replaced wholesale by the service result and stays
        /// empty only when the call throws.
        /// </summary>
        internal Dictionary<string, List<PublisherInformation>> GetPublishersInformation(List<string> publisherNames)
        {
            Dictionary<string, List<PublisherInformation>> publishersInformation = new Dictionary<string, List<PublisherInformation>>();
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    publishersInformation = service.GetPublishersInformation(publisherNames);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetPublishersInformation got an exception.", ex);
                }
            });
            return publishersInformation;
        }

        /// <summary>
        /// Sends the user name and computer name with the changes in a single call; failures are
        /// only logged.
        /// </summary>
        internal void UpdatePublishers(Dictionary<string, List<string>> publishersInfo, string userName, string computerName)
        {
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    service.UpdatePublishers(publishersInfo, userName, computerName);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::UpdatePublishers got an exception.", ex);
                }
            });
        }

        /// <summary>
        /// Returns an empty string if the lookup throws.
        /// </summary>
        public string GetServerName(ServerId selectedServerId)
        {
            string serverName = "";
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    serverName = service.GetServerName(selectedServerId);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetServerIdToName got an exception.", ex);
                }
            });
            return serverName;
        }

        /// <summary>
        /// Returns null if the call throws, so callers must handle a missing result.
        /// </summary>
        internal InUseFileInfo GetInUseFileInfo(List<int> selectedFileIds)
        {
            InUseFileInfo usedFileInfo = null;
            ClientFactory factory = new ClientFactory(_OwnerConsole, _ProductInfo);
            factory.UseService<IRDBServiceContract>(AELoadinConstants.RDBServiceName, service =>
            {
                try
                {
                    usedFileInfo = service.GetInUseFileInfo(selectedFileIds);
                }
                catch (Exception ex)
                {
                    m_Tracer.Error("CentralListFileManager::GetInUseFileInfo got an exception.", ex);
                }
            });
            return usedFileInfo;
        }
    }
}
