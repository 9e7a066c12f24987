/*
 * Keeps one configuration object per product in memory and saves each one as an XML file named
 * after the loadin's display name. Each XML file gets an "LK"-prefixed backup copy beside it, and
 * a binary map file records which runtime type each product's configuration has. Restore reads the
 * map, resolves the types and deserializes each product's XML into the Configurations cache, while
 * Retrieve fills the cache lazily on a miss. Commit writes one product or every cached product,
 * rewrites the map and, for a single product, raises OnConfigurationChanged. A FileSystemWatcher
 * on the directory reloads a product whose XML file is written from outside, and raises the same
 * event when the content differs.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

using Obvilix.Console.Common;
using Obvilix.Console.Common.Utilities;
using Obvilix.Console.SDK;

namespace Obvilix.Common.Loadins
{
    /// <summary>
    /// Only ServerLoadinConfiguration or ConsoleLoadinConfiguration as T gets a working repository;
    /// for any other T the constructor just logs an error.
    /// </summary>
    public class LoadinConfigurationRepository<T> : IDisposable where T : LoadinConfiguration
    {
        /// <summary>
        /// Receives the product and the configuration instance that has just been saved or
        /// reloaded, which is also the instance now held in the cache.
        /// </summary>
        public delegate void ConfigurationChangedHandler(ProductId product, T configuration);

        /// <summary>
        /// Backing delegate for OnConfigurationChanged; FireConfigurationChanged reads it without
        /// taking ConfigurationEventLock.
        /// </summary>
        private ConfigurationChangedHandler m_ConfigurationChanged;

        /// <summary>
        /// A generic type's static constructor runs once per closed type, so each T gets its own
        /// Tracer.
        /// </summary>
        static LoadinConfigurationRepository()
        {
            Tracer = new Tracing("CoreCommon", "LoadinConfigRepository");
        }

        private static Tracing Tracer { get; set; }
        private string MasterDataFile { get; set; }
        private string RepoLocation { get; set; }
        /// <summary>
        /// In-memory cache keyed by product; filled by Restore, Retrieve, each save and each
        /// watcher reload.
        /// </summary>
        private Dictionary<ProductId, T> Configurations { get; set;}
        /// <summary>
        /// Maps a configuration file path to its product; a path is added only when a non-empty
        /// file is deserialized, so the watcher ignores files never loaded, including the LK
        /// backups.
        /// </summary>
        private Dictionary<string, ProductId> ConfigurationFiles { get; set;}
        /// <summary>
        /// The Configurations dictionary itself is the lock object; Monitor locks are re-entrant,
        /// so the nested locks taken when a full save calls the map save and the per-product save
        /// do not deadlock.
        /// </summary>
        private object ConfigLock { get { return Configurations; } }
        private LoadinManagerBase LoadinManager { get; set; }
        private FileSystemWatcher FileWatcher { get; set; }
        private bool Disposed { get; set; }
        /// <summary>
        /// Created only in the constructor branch for the two accepted configuration types.
        /// </summary>
        private object ConfigurationEventLock { get; set;}
        public event ConfigurationChangedHandler OnConfigurationChanged
        {
            // Removing before adding means the same delegate is never registered twice, so one
            // unsubscribe always detaches it completely.
            add
            {
                lock (ConfigurationEventLock)
                {
                    m_ConfigurationChanged -= value;
                    m_ConfigurationChanged += value;
                }
            }
            remove
            {
                lock (ConfigurationEventLock)
                {
                    m_ConfigurationChanged -= value;
                }
            }
        }

        /// <summary>
        /// Deletes configuration file and also backup configuration file based on the parameters
        /// </summary>
        /// <param name="productId">Product identifier of the Loadin</param>
        /// <param name="deleteBackupConfigFile">If true then the backup configuration file is also removed</param>
        /// <returns>True if the configuration file (and, when requested, the backup file) was deleted.</returns>
        public bool RemoveProductConfigFile(ProductId productId, bool deleteBackupConfigFile = false)
        {
            bool result = false;
            // An unknown product returns false without touching any file.
            Loadin loadin = LoadinManager.FindLoadin(productId);
            if (loadin == null)
            {
                return false;
            }

            // File names drop every space from the display name, e.g. "Sales Loadin" becomes
            // "SalesLoadin.xml", with the backup at "LKSalesLoadin.xml".
            string loadinName = loadin.ProductInfo.DisplayName.Replace(" ", string.Empty) + ".xml";

            // Paths are built by plain concatenation, so RepoLocation must end with a directory
            // separator.
            string targetFile = RepoLocation + loadinName;
            result = TryToDeleteFile(targetFile);

            if (deleteBackupConfigFile)
            {
                string targetBackupFile = RepoLocation + "LK" + loadinName;
                // Using &= still attempts the backup deletion after a failed primary deletion; the
                // result is true only if every requested file existed and was deleted. The cache
                // entry and the map file are left unchanged.
                result &= TryToDeleteFile(targetBackupFile);
            }

            return result;
        }

        /// <summary>
        /// Returns false both for a missing file and for a failed delete; the exception is logged,
        /// not rethrown.
        /// </summary>
        private bool TryToDeleteFile(string filePath)
        {
            bool result = false;
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    result = true;
                    Tracer.Warning("Deleted configuration file. Now new configuration file will be created with default values. Path: " + filePath);
                }
            }
            catch (Exception e)
            {
                Tracer.Warning("ERROR: Failed to delete configuration file. " + filePath, e);
            }

            return result;
        }

        public LoadinConfigurationRepository(string directory, LoadinManagerBase loadinManager)
        {
            Disposed = false;
            Configurations = new Dictionary<ProductId, T>();
            ConfigurationFiles = new Dictionary<string, ProductId>();
            RepoLocation = directory;
            // A bare file name, joined to RepoLocation wherever the map is read or written.
            MasterDataFile = "loadinConfig.bin";
            LoadinManager = loadinManager;

            // Only the Server and Console have Configuration Objects which are M2M exposed
            // these are T==ServerLoadinConfiguration and T==ConsoleLoadinConfiguration respectively
            if (typeof(T).Equals(typeof(ServerLoadinConfiguration)) || typeof(T).Equals(typeof(ConsoleLoadinConfiguration)))
            {
                EnsureConfigPathExists();
                ConfigurationEventLock = new Object();

                // DirectoryInfo resolves a relative directory into the full path the watcher is
                // given.
                DirectoryInfo info = new DirectoryInfo(RepoLocation);
                FileWatcher = new FileSystemWatcher(info.FullName, "*.xml");
                // Only last-write changes are reported, so creating, renaming or deleting a file
                // does not reach the handler.
                FileWatcher.NotifyFilter = NotifyFilters.LastWrite;
                FileWatcher.Changed += OnFileChangedHandler;
                FileWatcher.EnableRaisingEvents = true;

                // The watcher is attached before the first restore.
                Restore();
            }
            else
            {
                Tracer.Error("LoadinConfigurationRepository: Invalid repository type " + typeof(T).Name);
            }
        }

        ~LoadinConfigurationRepository()
        {
            Dispose(false);
        }

        #region IDisposable Members

        /// <summary>
        /// The Disposed flag guards only this method; finalization is suppressed before cleanup so
        /// the finalizer does not repeat it.
        /// </summary>
        public void Dispose()
        {
            if (!Disposed)
            {
                GC.SuppressFinalize(this);
                Disposed = true;
                Dispose(true);
            }
        }

        /// <summary>
        /// Detaches the handler before disposing the watcher; isDisposing is not read, so Dispose
        /// and the finalizer run the same steps.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (FileWatcher != null)
            {
                FileWatcher.Changed -= OnFileChangedHandler;
                FileWatcher.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Saves the map and every cached configuration but raises no change event.
        /// </summary>
        public bool Commit()
        {
            return SaveLoadinConfiguration();
        }

        /// <summary>
        /// The cache is replaced only when the map file exists and can be read; otherwise it stays
        /// as it was.
        /// </summary>
        public void Restore()
        {
            LoadLoadinConfiguration();  // Loads all .xml files into this configuration repository
        }

        public bool Commit(ProductId key, T configuration)
        {
            T storedConfig;
            if (Configurations.TryGetValue(key, out storedConfig))
            {
                // When the caller passes the cached object itself, possibly changed in place,
                // comparing it with itself would always match, so the last saved copy is reloaded
                // from disk to compare against.
                if (ReferenceEquals(storedConfig, configuration))
                {
                    storedConfig = LoadLoadinConfiguration(key, storedConfig.GetType());
                }
                // An equal configuration needs no write: return true with no event. A null reload,
                // from a missing or empty file, falls through to a save.
                if (storedConfig != null && storedConfig.Equals(configuration))
                {
                    return true;
                }
            }

            bool result = SaveLoadinConfiguration(key, configuration);
            // The map is written even if the file save failed, and the event fires only when both
            // writes succeed.
            result = SaveConfigurationMap() && result;
            if (result) FireConfigurationChanged(key, configuration);
            return result;
        }

        public T Retrieve(ProductId key)
        {
            T config;
            if (!Configurations.TryGetValue(key, out config)) // Try-Read
            {
                // On a miss the configuration is read from disk; a null type, unknown loadin or
                // missing file gives null, which is not cached, so the next call tries the disk
                // again.
                config = LoadLoadinConfiguration(key, GetLoadinConfigType(key));
                if (config != null)
                {
                    Configurations[key] = config;
                }
            }

            return config;
        }

        /// <summary>
        /// A missing file counts as not empty, so callers check existence separately.
        /// </summary>
        private bool IsFileEmpty(string filePath)
        {
            bool bResult = false;

            if (File.Exists(filePath))
            {
                FileInfo finfo = new FileInfo(filePath);
                bResult = (finfo.Length == 0);
            }

            return bResult;
        }

        /// <summary>
        /// Reads the LK backup using the runtime type of the loadin's ServerConfiguration, whatever
        /// T is. The result is neither cached, mapped nor saved. It is null when the product is
        /// unknown, the backup is missing or empty, or reading fails, including a null
        /// ServerConfiguration, which throws inside the try.
        /// </summary>
        public ServerLoadinConfiguration RestoreConfigFromBackupFileIfPossible(ProductId productId)
        {
            Loadin loadin = LoadinManager.FindLoadin(productId);
            if (loadin == null)
            {
                return null;
            }
            ServerLoadinConfiguration restoredConfig = null;
            string loadinName = loadin.ProductInfo.DisplayName.Replace(" ", string.Empty) + ".xml";

            string targetFile = RepoLocation + "LK" + loadinName;
            Stream stream = null;
            Type configType = null;
            try
            {
                if (File.Exists(targetFile) && !IsFileEmpty(targetFile))
                {
                    configType = (loadin.ServerConfiguration).GetType();

                    if (configType != null)
                    {
                        using (stream = File.OpenRead(targetFile))
                        {
                            XmlSerializer serializer = new XmlSerializer(configType);
                            restoredConfig = (ServerLoadinConfiguration)serializer.Deserialize(stream);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Got exception while trying to load Loadin's Configuration from backup file : " + targetFile, e);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream = null;
                }
            }
            return restoredConfig;
        }

        /// <summary>
        /// Runs on the watcher's thread; only paths recorded by a previous load are reloaded.
        /// </summary>
        private void OnFileChangedHandler(object sender, FileSystemEventArgs args)
        {
            try
            {
                ProductId product;
                if (ConfigurationFiles.TryGetValue(args.FullPath, out product))
                {
                    T config = LoadLoadinConfiguration(product, GetLoadinConfigType(product));
                    // An unchanged file, such as one just written by Commit with the same content,
                    // raises no event; "unchanged" depends on T's Equals.
                    if (config != null && !config.Equals(Configurations[product]))
                    {
                        Configurations[product] = config;
                        FireConfigurationChanged(product, config);
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                Tracer.Trace("Loadin configuration reload thread is being aborted");
            }
        }

        protected void FireConfigurationChanged(ProductId product, T configuration)
        {
            // Taking one snapshot of the delegate means the null check and the call use the same
            // value even if handlers are removed meanwhile; handlers run synchronously on the
            // calling thread.
            ConfigurationChangedHandler handler = m_ConfigurationChanged;
            if (handler != null)
            {
                handler(product, configuration);
            }
        }

        /// <summary>
        /// A cached instance's runtime type wins; otherwise, e.g. for T ServerLoadinConfiguration,
        /// the type of the loadin's ServerConfiguration is used. It returns null when neither is
        /// available, and callers then yield null.
        /// </summary>
        private Type GetLoadinConfigType(ProductId product)
        {
            T config;
            if (Configurations.TryGetValue(product, out config))
            {
                return config.GetType();
            }

            // A configuration not loaded yet takes the type of the loadin's own configuration.
            Loadin loadin = LoadinManager.FindLoadin(product);
            LoadinConfiguration current = loadin == null ? null : typeof(T).Equals(typeof(ServerLoadinConfiguration)) ? (LoadinConfiguration)loadin.ServerConfiguration : loadin.ConsoleConfiguration;
            if (current != null)
            {
                return current.GetType();
            }

            Tracer.Trace("No configuration type for product: " + product);
            return null;
        }

        private void EnsureConfigPathExists()
        {
            DirectoryInfo info = new DirectoryInfo(RepoLocation);
            if (!info.Exists)
            {
                info.Create();
            }
        }

        /// <summary>
        /// Saves the loadin configuration for the given product.  This method must
        /// coordinate with this.ConfigurationFiles and this.Configurations, so the
        /// file write is thread locked by this.ConfigLock.
        /// </summary>
        /// <param name="product">the product's identifier</param>
        /// <param name="configuration">the configuration</param>
        private bool SaveLoadinConfiguration(ProductId product, T configuration)
        {
            LoadinInfo loadin = LoadinManager.FindLoadinInfo(product);
            if (loadin == null)
            {
                Tracer.Error("Cannot save configuration for loadin with product id: " + product);
                return false;
            }
            string loadinName = loadin.DisplayName.Replace(" ", string.Empty) + ".xml";

            try
            {
                lock (ConfigLock)
                {
                    // File.Create truncates any existing file before the new XML is written.
                    using (Stream stream = File.Create(RepoLocation + loadinName))
                    {
                        // The runtime type, not T, drives serialization, so derived members are
                        // written; the map later records the same type for restoring.
                        XmlSerializer serializer = new XmlSerializer(configuration.GetType());
                        serializer.Serialize(stream, configuration);
                        // The cache is updated only after serialization succeeded.
                        Configurations[product] = configuration;
                    }
                    // The backup is taken after the stream is closed so it copies the complete
                    // file; a failed backup does not change the result.
                    BackupLoadinConfiguration(loadinName);
                }
                return true;
            }
            catch (Exception e)
            {
                Tracer.Error("Error saving configuration for " + loadin.DisplayName, e);
                return false;
            }
        }

        private bool SaveLoadinConfiguration()
        {
            bool result = true;
            lock (ConfigLock)
            {
                result = SaveConfigurationMap();
                // A copy is enumerated because each save writes back into Configurations, and
                // changing a Dictionary during enumeration can invalidate its enumerator.
                foreach (KeyValuePair<ProductId, T> pair in new Dictionary<ProductId, T>(Configurations))
                {
                    // The save comes before && so every entry is attempted even after a failure.
                    result = SaveLoadinConfiguration(pair.Key, pair.Value) && result;
                }
                return result;
            }
        }

        private bool SaveConfigurationMap()
        {
            try
            {
                lock (ConfigLock)
                {
                    Dictionary<ProductId, string> map = new Dictionary<ProductId, string>();
                    foreach (KeyValuePair<ProductId, T> pair in Configurations)
                    {
                        // The assembly-qualified name lets Type.GetType find the type in its own
                        // assembly when the map is restored.
                        map[pair.Key] = pair.Value.GetType().AssemblyQualifiedName;
                    }

                    using (Stream stream = File.Create(RepoLocation + MasterDataFile))
                    {
                        BinaryFormatter serializer = new BinaryFormatter();
                        serializer.Serialize(stream, map);
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Tracer.Error("Error saving loadin configuration map", e);
                return false;
            }
        }

        private void BackupLoadinConfiguration(string loadinConfigFileName)
        {
            try
            {
                string originalFile = RepoLocation + loadinConfigFileName;
                // An empty original, for instance after a failed write, is not copied, so it
                // cannot replace the last good backup.
                if (IsFileEmpty(originalFile))
                {
                    Tracer.Trace("Skipped backup of empty loadin config. Original file path: " + originalFile);

                    return;
                }
                if (File.Exists(originalFile))
                {
                    string backupFile = RepoLocation + "LK" + loadinConfigFileName;
                    // Overwrite is true, so each save replaces the previous backup.
                    File.Copy(originalFile, backupFile, true);
                }
            }
            catch (Exception e)
            {
                Tracer.Trace("Got exception while taking backup of loadin config. FileName: " + loadinConfigFileName, e);
            }
        }

        private void LoadLoadinConfiguration()
        {
            Dictionary<ProductId, Type> map;
            try
            {
                lock (ConfigLock)
                {
                    // A missing map file leaves the cache untouched.
                    if (!File.Exists(RepoLocation + MasterDataFile))
                    {
                        Tracer.Trace("Ignoring configuration restore because the file doesn't exist");
                        return;
                    }

                    using (Stream stream = File.OpenRead(RepoLocation + MasterDataFile))
                    {
                        BinaryFormatter serializer = new BinaryFormatter();

                        var tempMap = (Dictionary<ProductId, string>)serializer.Deserialize(stream);
                        map = RestoreTypes(tempMap);
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Error(ConsoleResourceMgr.GetString("tag_cs_error_restoring_loadinconfigmap"), e);
                return;
            }

            // The cache is cleared only after the map was read; products whose type or file fails
            // to load drop out of it.
            Configurations.Clear();
            foreach (KeyValuePair<ProductId, Type> pair in map)
            {
                T config = LoadLoadinConfiguration(pair.Key, map[pair.Key]);
                if (config != null)
                {
                    config.Product = pair.Key;
                    Configurations[pair.Key] = config;
                }
            }
        }

        private T LoadLoadinConfiguration(ProductId product, Type configType)
        {
            if (configType == null)
            {
                return default(T);
            }

            T result = default(T);
            // An unknown loadin yields default(T) without a log entry.
            LoadinInfo loadin = LoadinManager.FindLoadinInfo(product);
            if (loadin != null)
            {
                string loadinName = loadin.DisplayName.Replace(" ", string.Empty) + ".xml";

                if (!File.Exists(RepoLocation + loadinName))
                {
                    Tracer.Trace("Cannot restore configuration for " + loadin.DisplayName + " because no configuration file exists");
                    return result;
                }

                // Exceptions stop here, so callers of this overload get null rather than an
                // exception.
                try
                {
                    result = LoadConfigurationFromFile(product, configType, RepoLocation + loadinName);
                }
                catch (Exception e)
                {
                    Tracer.Error("Error restoring configuration for " + loadin.DisplayName, e);
                    result = default(T);
                }
            }
            return result;
        }

        private T LoadConfigurationFromFile(ProductId product, Type configType, string filePath)
        {
            T result = default(T);
            try
            {
                lock (ConfigLock)
                {
                    // An empty file yields default(T) and its path is not recorded for the
                    // watcher.
                    if (IsFileEmpty(filePath))
                    {
                        return default(T);
                    }

                    using (Stream stream = File.OpenRead(filePath))
                    {
                        XmlSerializer serializer = new XmlSerializer(configType);
                        result = (T)serializer.Deserialize(stream);
                        result.Product = product;
                    }
                    // Recording the path lets the watcher map later writes to this file back to
                    // the product.
                    ConfigurationFiles[filePath] = product;
                }
            }
            catch (Exception e)
            {
                Tracer.Error("Error reading configuration file " + filePath, e);
                // Logged here and rethrown for the caller's own handling.
                throw;
            }

            return result;
        }

        private Dictionary<ProductId, Type> RestoreTypes(Dictionary<ProductId, string> typeMap)
        {
            var resultMap = new Dictionary<ProductId, Type>();
            foreach (KeyValuePair<ProductId, string> pair in typeMap)
            {
                try
                {
                    string typeName = pair.Value;
                    // With throwOnError true an unresolvable name throws; the exceptions caught
                    // below skip only that entry, while any other exception propagates and aborts
                    // the whole restore.
                    resultMap[pair.Key] = System.Type.GetType(typeName, true);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    Tracer.Warning("Exception while restoring loadin configuration for " + pair.Key + ". This may be due to loadin uninstall.", e);
                }
                catch (System.TypeLoadException e)
                {
                    Tracer.Warning("Exception while restoring loadin configuration type " + pair.Value + ". This may be due to loadin uninstall.", e);
                }
                catch (System.IO.FileNotFoundException e)
                {
                    Tracer.Warning("Exception while loading loadin configuration " + pair.Value + ". This may be due to loadin uninstall.", e);
                }
                catch (System.IO.FileLoadException e)
                {
                    Tracer.Warning("Exception while loading loadin configuration " + pair.Value + ". This may be due to loadin uninstall.", e);
                }
                catch (System.BadImageFormatException e)
                {
                    Tracer.Warning("Exception while loading loadin configuration " + pair.Value + ". This may be due to loadin uninstall.", e);
                }
            }
            return resultMap;
        }
    }
}
