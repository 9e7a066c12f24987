using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// The core's file store, the base of FileManagerServer. Each file lives in a folder of its
    /// own, named after its FileId, under the folder of its location in the data folder, so two
    /// files of the same name never meet. The list of files (id, name, location) is kept in the
    /// persistent store file, written after every change.
    /// </summary>
    public class FileManager : IFileManager
    {
        [Serializable]
        private class FileEntry
        {
            public string Name;
            public EFileManagerLocation Location;
        }

        private readonly object m_Sync = new object();
        private readonly string m_PersistentStore;
        private readonly string m_DataPath;
        private Dictionary<FileId, FileEntry> m_Files;
        private Tracing m_Tracer;

        public FileManager(string persistentStore, string dataPath)
        {
            m_Tracer = new Tracing("CoreServer", "FileManager");
            m_PersistentStore = persistentStore;
            m_DataPath = dataPath;
            m_Files = Load();
        }

        /// <summary>
        /// Copies the stream into a new file of the temp location and returns its id.
        /// </summary>
        public FileId AddFile(Stream fileContents)
        {
            return UploadFile("tempFile", EFileManagerLocation.Temp, fileContents);
        }

        public FileId UploadFile(string fileName, EFileManagerLocation location, Stream fileContents)
        {
            var id = new FileId();
            var entry = new FileEntry { Name = fileName, Location = location };
            string dir = GetDirectory(id, entry);
            Directory.CreateDirectory(dir);
            using (var file = File.Create(Path.Combine(dir, fileName)))
            {
                fileContents.CopyTo(file);
            }
            lock (m_Sync)
            {
                m_Files[id] = entry;
                Save();
            }
            return id;
        }

        public bool Rename(FileId id, string newName)
        {
            lock (m_Sync)
            {
                FileEntry entry = Find(id);
                if (entry == null || string.IsNullOrEmpty(newName))
                {
                    return false;
                }
                string dir = GetDirectory(id, entry);
                if (entry.Name != newName)
                {
                    File.Move(Path.Combine(dir, entry.Name), Path.Combine(dir, newName));
                    entry.Name = newName;
                    Save();
                }
                return true;
            }
        }

        public bool Move(FileId id, EFileManagerLocation newLocation)
        {
            lock (m_Sync)
            {
                FileEntry entry = Find(id);
                if (entry == null)
                {
                    return false;
                }
                if (entry.Location != newLocation)
                {
                    string oldDir = GetDirectory(id, entry);
                    var moved = new FileEntry { Name = entry.Name, Location = newLocation };
                    string newDir = GetDirectory(id, moved);
                    Directory.CreateDirectory(Path.GetDirectoryName(newDir));
                    Directory.Move(oldDir, newDir);
                    entry.Location = newLocation;
                    Save();
                }
                return true;
            }
        }

        public List<FileId> GetFiles()
        {
            lock (m_Sync)
            {
                return m_Files.Keys.ToList();
            }
        }

        public Stream DownloadFile(FileId file)
        {
            string path = GetFilePath(file);
            return string.IsNullOrEmpty(path) ? null : File.OpenRead(path);
        }

        public long GetFileSize(FileId file)
        {
            string path = GetFilePath(file);
            return FileExists(file) ? new FileInfo(path).Length : 0;
        }

        public string GetFileName(FileId file)
        {
            lock (m_Sync)
            {
                FileEntry entry = Find(file);
                return entry == null ? string.Empty : entry.Name;
            }
        }

        public string GetFilePath(FileId file)
        {
            lock (m_Sync)
            {
                FileEntry entry = Find(file);
                return entry == null ? string.Empty : Path.Combine(GetDirectory(file, entry), entry.Name);
            }
        }

        public string GetFileDirectoryPath(FileId file)
        {
            lock (m_Sync)
            {
                FileEntry entry = Find(file);
                return entry == null ? string.Empty : GetDirectory(file, entry);
            }
        }

        public bool FileExists(FileId file)
        {
            string path = GetFilePath(file);
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Drops the file from the list and deletes its folder; false when the id is unknown.
        /// </summary>
        public bool RemoveFile(FileId file)
        {
            return RemoveFile(file, true);
        }

        /// <summary>
        /// Drops the file from the list, and deletes its folder only when actuallyDeleteFile is
        /// set; false when the id is unknown.
        /// </summary>
        public bool RemoveFile(FileId file, bool actuallyDeleteFile)
        {
            lock (m_Sync)
            {
                FileEntry entry = Find(file);
                if (entry == null)
                {
                    return false;
                }
                m_Files.Remove(file);
                Save();
                string dir = GetDirectory(file, entry);
                if (actuallyDeleteFile && Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
                return true;
            }
        }

        public void Shutdown()
        {
            lock (m_Sync)
            {
                Save();
            }
        }

        private FileEntry Find(FileId id)
        {
            FileEntry entry;
            return id != null && m_Files.TryGetValue(id, out entry) ? entry : null;
        }

        private string GetDirectory(FileId id, FileEntry entry)
        {
            return Path.Combine(Path.Combine(m_DataPath, entry.Location.ToString()), id.ToString());
        }

        private Dictionary<FileId, FileEntry> Load()
        {
            try
            {
                if (File.Exists(m_PersistentStore))
                {
                    using (var stream = File.OpenRead(m_PersistentStore))
                    {
                        return (Dictionary<FileId, FileEntry>)new BinaryFormatter().Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Cannot read the file list " + m_PersistentStore, ex);
            }
            return new Dictionary<FileId, FileEntry>();
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_PersistentStore));
                using (var stream = File.Create(m_PersistentStore))
                {
                    new BinaryFormatter().Serialize(stream, m_Files);
                }
            }
            catch (Exception ex)
            {
                m_Tracer.Error("Cannot write the file list " + m_PersistentStore, ex);
            }
        }
    }
}
