/*
 * Keeps a static, file-backed list of cached loadin descriptions and reconciles the manager's
 * loadins against those of another manager. The static constructor loads the list from the cache
 * file once per process, and every instance shares it. Writers lock on the list. The public
 * constructor seeds LoadinInfo from that cache. UnionLoadinInfo adds the other manager's extra
 * loadins, then creates, initializes and caches them. It removes local loadins the other side
 * lacks, deleting their cached directories, and finally rewrites the cache file. PrepareLoadins,
 * used with the CoreServiceClient constructor, validates and downloads loadins through the
 * service, then checks cached versions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using Obvilix.Common.Loadins;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.CoreConsole.Core.GroupManager;
using Obvilix.Console.CoreConsole.Core.Loadin;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
    public class LoadinManager : LoadinManagerProxy
    {
        #region Class Implementation

        /// <summary>
        /// Set only by the internal constructor, and PrepareLoadins reads it, so PrepareLoadins
        /// needs an instance built through that constructor.
        /// </summary>
        private CoreServiceClient CoreClient
        {
            get;
            set;
        }

        /// <summary>
        /// One list for the whole process, created by the static constructor. The methods here that
        /// change or persist it lock on the list object itself.
        /// </summary>
        private static List<CachedLoadinInfo> CachedLoadinInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Runs once, before the first use of the type. If opening or deserializing the cache fails
        /// for any reason, the file is deleted and the list starts empty, so a corrupt cache is not
        /// read again on the next start.
        /// </summary>
        static LoadinManager()
        {
            FileInfo loadinCacheFile = new FileInfo(ConsoleConstants.LoadinCacheFile);
            if (loadinCacheFile.Exists)
            {
                try
                {
                    using (Stream file = loadinCacheFile.OpenRead())
                    {
                        var serializer = new DataContractSerializer(typeof (List<CachedLoadinInfo>));
                        CachedLoadinInfo = (List<CachedLoadinInfo>) serializer.ReadObject(file);
                    }
                }
                catch (Exception e)
                {
                    Tracer.Trace(string.Format("Error trying to restore cached loadins: {0}, removing loadin cache.", e));
                    File.Delete(loadinCacheFile.FullName);
                    CachedLoadinInfo = new List<CachedLoadinInfo>();
                }
            }
            else
            {
                CachedLoadinInfo = new List<CachedLoadinInfo>();
            }
        }

        /// <summary>
        /// Rewrites the whole cache file from the in-memory list. FileInfo.Create truncates any
        /// existing file, and the directory is created first if it is missing. Any failure is
        /// traced and swallowed, so callers continue, and the in-memory list stays as it was.
        /// </summary>
        private void UpdateLoadinCache()
        {
            var cacheInfo = new DirectoryInfo(ConsoleConstants.LoadinCacheDirectory);
            var cacheFile = new FileInfo(ConsoleConstants.LoadinCacheFile);
            try
            {
                if (!cacheInfo.Exists)
                {
                    cacheInfo.Create();
                }
                // Holding the lock during serialization keeps AddLoadinToCache and
                // RemoveLoadinFromCache from changing the list while it is written.
                lock (CachedLoadinInfo)
                {
                    using (Stream file = cacheFile.Create())
                    {
                        var serializer = new DataContractSerializer(CachedLoadinInfo.GetType());
                        serializer.WriteObject(file, CachedLoadinInfo);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Trace(string.Format("Error trying to cache loadins: {0}", e));
            }
        }

        /// <summary>
        /// Empties the shared list and deletes the cache file, so later instances start with no
        /// cached loadins. Errors are only traced.
        /// </summary>
        internal void ClearStaticLoadinCache()
        {
            try
            {
                if (CachedLoadinInfo != null)
                {
                    lock (CachedLoadinInfo)
                    {
                        CachedLoadinInfo.Clear();
                    }
                }
                File.Delete(ConsoleConstants.LoadinCacheFile);
            }
            catch (Exception e)
            {
                Tracer.Trace(string.Format("Error while trying to delete static list cached loadins: {0}", e));
            }
        }

        /// <summary>
        /// Replaces whatever LoadinInfo holds with the core loadin entry first, followed by one
        /// entry per cached loadin. Each cached entry gets its DLL path through ToLoadinInfo.
        /// </summary>
        public LoadinManager(SDK.ICoreConsole coreConsole) : base(coreConsole)
        {
            LoadinInfo.Clear();
            LoadinInfo.Add(GenerateCoreLoadinInfo());

            foreach (var cachedLoadin in CachedLoadinInfo)
            {
                LoadinInfo.Add(cachedLoadin.ToLoadinInfo(this));
            }
        }

        /// <summary>
        /// Unlike the public constructor, this one leaves LoadinInfo as the base constructor set
        /// it.
        /// </summary>
        internal LoadinManager(CoreServiceClient coreClient) : base(coreClient)
        {
            CoreClient = coreClient;
        }

        /// <summary>
        /// Loadins are matched by ProductId. For example, if this manager holds {A, B} and the
        /// other holds {B, C}, then C is created and added, A is removed, and B is left alone. Only
        /// additions that succeed are returned.
        /// </summary>
        public IList<SDK.Loadin> UnionLoadinInfo(SDK.ICoreConsole console, LoadinManager manager)
        {
            Tracer.Trace("In UnionLoadinInfo");

            var addedLoadins = new List<SDK.Loadin>();
            foreach (var l in manager.Loadins)
            {
                if (!ContainsLoadin(l))
                {
                    addedLoadins.Add(l);
                }
            }

            var removeList = new List<SDK.Loadin>();
            foreach (var loadin in Loadins)
            {
                bool serverHasLoadin = DoServerHaveLoadin(loadin, manager.Loadins);
                if (serverHasLoadin == false)
                {
                    Tracer.Trace("Server side won't have this loadin " + loadin.ProductInfo.DisplayName);
                    removeList.Add(loadin);
                }
                else
                {
                    Tracer.Trace("Server side have this loadin " + loadin.ProductInfo.DisplayName);                    
                }
            }

            // The loop runs over a copy because the catch block removes items from addedLoadins,
            // which would break enumeration of the list itself.
            foreach (var loadin in addedLoadins.ToArray())
            {
                // The description is taken from the other manager, because the loadin is new to
                // this one.
                var info = manager.FindLoadinInfo(loadin.ProductInfo.ProductId);

                // The cache entry is added only once creation and initialization succeed. If they
                // fail, LoadinInfo is rolled back and the loadin is not returned as newly added.
                LoadinInfo.Add(info);
                
                try
                {
                    var l = CreateAndAddLoadin(info, ConsoleResourceMgr.CurrCulture, true);
                    InitializeLoadin(l, console);
                    AddLoadinToCache(info);
                }
                catch (Exception e)
                {
                    Tracer.Error("Failed to loadin instance of " + loadin.ProductInfo.DisplayName, e);
                    LoadinInfo.Remove(info);
                    addedLoadins.Remove(loadin);
                }
            }


            // Each removal clears the cache entry and its DLL directory before dropping the loadin
            // from Loadins. A failure is traced and the loop moves on to the next loadin.
            foreach (var loadin in removeList)
            {
                try
                {
                    Tracer.Trace("Going to remove loadin " + loadin.ProductInfo.DisplayName + " from Console side.");                    
                    RemoveLoadinFromCache(loadin);
                    Loadins.Remove(loadin);                    
                }
                catch (Exception e)
                {
                    Tracer.Trace("Failed to remove loadin " + loadin.ProductInfo.DisplayName + " from Console side.", e);
                }
            }

            // The cache is persisted once, after both the additions and the removals, so the file
            // reflects both.
            UpdateLoadinCache();

            return addedLoadins;
        }

        /// <summary>
        /// Scans the whole server list without stopping early and returns true if any ProductId
        /// matches.
        /// </summary>
        private bool DoServerHaveLoadin(SDK.Loadin loadin, List<SDK.Loadin> serverSideLoadins)
        {
            bool loadinPresent = false;
            foreach (var serverLoadin in serverSideLoadins)
            {
                if (loadin.ProductInfo.ProductId.Equals(serverLoadin.ProductInfo.ProductId))
                {
                    loadinPresent = true;
                }
            }

            return loadinPresent;
        }

        public void InitializeLoadins(SDK.ICoreConsole console)
        {
            foreach (var loadin in Loadins)
            {
                InitializeLoadin(loadin, console);
            }
        }


        /// <summary>
        /// A configuration supplied by the console replaces the loadin's own. If the console has
        /// none but the loadin already carries one, that configuration's Product is set to the
        /// loadin's ProductId. If neither exists, the case is only traced.
        /// </summary>
        private void InitializeLoadin(Loadin loadin, ICoreConsole console)
        {
            ConsoleLoadinConfiguration config;
            config = console.GetConsoleLoadinConfiguration(loadin.ProductInfo.ProductId);
            if (config != null)
            {
                loadin.ConsoleConfiguration = config;
            }
            else if (loadin.ConsoleConfiguration == null)
            {
                Tracer.Trace("Loadin has no console side configuration: " + loadin.ProductInfo.ProductId);
            }
            else
            {
                loadin.ConsoleConfiguration.Product = loadin.ProductInfo.ProductId;
            }

            // The cast makes the multi-server console reach the ICoreConsoleMultiServer overload
            // of Initialize instead of the general one.
            if (console is ICoreConsoleMultiServer)
            {
                Tracer.Trace(string.Format("Initializing Console owned Loadin: {0}", loadin.ProductInfo.DisplayName));
                loadin.Initialize((ICoreConsoleMultiServer) console);
            }
            else
            {
                Tracer.Trace(string.Format("Initializing Loadin: {0}", loadin.ProductInfo.DisplayName));
                loadin.Initialize(console);
            }
        }

        internal string GetLoadinPath(LoadinInfo info)
        {
            return GetLoadinDLLPath(info);
        }

        internal void UpdateLoadinInfo(LoadinInfo info, string path)
        {
            UpdateLoadinDLLPath(info, path);
        }

        /// <summary>
        /// The status message is swapped for a validation text while the service is queried, then
        /// the previous message is put back. The order is fixed: check loadins, download the new
        /// ones, then compare cached versions unless named-pipe binding is enabled.
        /// </summary>
        internal void PrepareLoadins(bool isEnableNamedPipeBinding = false)
        {
            var client = new Obvilix.Common.ServiceInfrastructure.WcfClient<ILoadinManagerContract>(CoreClient, "LoadinManager.svc");
            var previousMessage = CoreClient.ConnectStatus.Message;
            CoreClient.ConnectStatus.Message = ConsoleResourceMgr.GetString("tag_coreServiceClient_validateLoadins");
            var newLoadins = PrepareLoadins(client, CoreClient.ConnectStatus.LoadinStatus);
            DownloadLoadins(newLoadins, client, CoreClient.ConnectStatus.LoadinStatus);
            if (!isEnableNamedPipeBinding)
            {
                ValidateCachedLoadins();
            }

            CoreClient.ConnectStatus.Message = previousMessage;
            if (client != null)
            {
                client.Dispose();
            }
        }

        private bool ContainsLoadin(SDK.Loadin l)
        {
            foreach (var li in Loadins)
            {
                if (li.ProductInfo.ProductId.Equals(l.ProductInfo.ProductId))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects every version mismatch into one exception and throws it after the lock is
        /// released. A cached entry whose ProductId has no current LoadinInfo is skipped. For
        /// example, cached version 1.0 against current 1.1 is recorded.
        /// </summary>
        private void ValidateCachedLoadins()
        {
            var exception = new LoadinVersionMismatchException();
            lock (CachedLoadinInfo)
            {
                foreach (var loadin in CachedLoadinInfo)
                {
                    var otherLoadinInfo = FindLoadinInfo(loadin.ProductId);
                    if (otherLoadinInfo != null)
                    {
                        if (!loadin.Version.Equals(otherLoadinInfo.Version))
                        {
                            exception.Add(otherLoadinInfo, loadin.Version, otherLoadinInfo.Version);
                        }
                    }
                }
            }
            if (exception.ShouldThrow)
            {
                throw exception;
            }
        }


        /// <summary>
        /// Entries are unique by ProductId. When the list already has entries, a core loadin is
        /// skipped as well. The stored path is whatever GetLoadinDLLPath returns at the moment of
        /// adding.
        /// </summary>
        private void AddLoadinToCache(LoadinInfo loadin)
        {
            lock (CachedLoadinInfo)
            {
                bool shouldAdd = true;
                foreach (CachedLoadinInfo info in CachedLoadinInfo)
                {
                    if ((info.ProductId == loadin.ProductId) || (loadin.IsCoreLoadin))
                    {
                        shouldAdd = false;
                        break;
                    }
                }

                if (shouldAdd)
                {
                    CachedLoadinInfo.Add(new CachedLoadinInfo(loadin, GetLoadinDLLPath(loadin)));
                }
            }
        }

        /// <summary>
        /// Removes the first entry with the same ProductId and recursively deletes the whole
        /// directory that contains its DLL. If the deletion fails, it is traced, and the entry is
        /// removed anyway.
        /// </summary>
        private void RemoveLoadinFromCache(SDK.Loadin loadin)
        {
            lock (CachedLoadinInfo)
            {
                CachedLoadinInfo cachedLoadin = null;
                foreach (var info in CachedLoadinInfo)
                {
                    if (info.ProductId == loadin.ProductInfo.ProductId)
                    {
                        cachedLoadin = info;
                        break;
                    }
                }

                if (cachedLoadin != null)
                {
                    string loadinDllpath = cachedLoadin.LoadinDllPath;
                    string directoryName = Path.GetDirectoryName(loadinDllpath);
                    try
                    {
                        if (Directory.Exists(directoryName))
                        {
                            Directory.Delete(directoryName, true);
                        }
                    }
                    catch (Exception exc)
                    {
                        Tracer.Trace("RemoveLoadinFromCache(). Failed to delete loadin directory: " + directoryName,
                                     exc);
                    }

                    CachedLoadinInfo.Remove(cachedLoadin);
                }
            }
        }

        #endregion
    }


    /// <summary>
    /// Serializable snapshot of a loadin description plus the path of its DLL, used as the element
    /// type of the cache file.
    /// </summary>
    [DataContract]
    internal class CachedLoadinInfo : LoadinDescription
    {
        /// <summary>
        /// A cached entry counts as the core loadin exactly when its ProductId equals the core
        /// product constant.
        /// </summary>
        public override bool IsCoreLoadin
        {
            get { return ObvilixCoreConstants.CoreLoadinProductId.Equals(ProductId); }
        }

        [DataMember]
        public String LoadinDllPath { get; set; }

        public CachedLoadinInfo() : base()
        {
        }

        public CachedLoadinInfo(LoadinInfo info, String path)
            : base()
        {
            Restore(info, path);
        }

        /// <summary>
        /// Copies identity, version and console-version bounds from the live description, and
        /// records the DLL path supplied by the caller.
        /// </summary>
        public void Restore(LoadinInfo info, String path)
        {
            ProductId = info.ProductId;
            DisplayName = info.DisplayName;
            Version = info.Version;
            MinimumConsoleVersion = info.MinimumConsoleVersion;
            MaximumConsoleVersion = info.MaximumConsoleVersion;
            LoadinDllPath = path;
        }

        /// <summary>
        /// Rebuilds a live description from this snapshot and points it at the cached DLL path
        /// through the manager.
        /// </summary>
        public LoadinInfo ToLoadinInfo(LoadinManager manager)
        {
            var i = new LoadinInfo(this);
            manager.UpdateLoadinInfo(i, LoadinDllPath);

            return i;
        }
    }
}
