using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Server.Common;

namespace Obvilix.Server.TaskProcessor
{
    /// <summary>
    /// Keeps the task processor's tasks in its task data file between runs. Tasks owned by a
    /// loadin are listed apart, since the owner is given back from the installed loadin on
    /// restore.
    /// </summary>
    internal class PersistentStore
    {
        private static readonly Tracing Tracer = new Tracing("CoreServer", "TaskPersistentStore");

        [Serializable]
        private class StoredTasks
        {
            public Dictionary<TaskId, Task> Tasks;
            public List<TaskId> LoadinOwnedTasks;
        }

        public PersistentStore()
        {
            LoadinOwnedTasks = new List<TaskId>();
        }

        /// <summary>
        /// The loadin-owned tasks among those last loaded.
        /// </summary>
        public List<TaskId> LoadinOwnedTasks { get; private set; }

        private static string TaskDataFile
        {
            get { return ServerConfig.Instance.TaskProcessor.TaskDataFile; }
        }

        /// <summary>
        /// Writes the tasks; false when the file could not be written.
        /// </summary>
        public bool SaveTasksToDisk(IEnumerable<Loadin> loadins, Dictionary<TaskId, Task> tasks)
        {
            var stored = new StoredTasks
            {
                Tasks = tasks,
                LoadinOwnedTasks = tasks.Where(t => t.Value.Owner is LoadinUser).Select(t => t.Key).ToList()
            };
            try
            {
                using (FileStream stream = File.Create(TaskDataFile))
                {
                    new BinaryFormatter().Serialize(stream, stored);
                }
                return true;
            }
            catch (Exception e)
            {
                Tracer.Error("Failed to save the tasks to " + TaskDataFile, e);
                return false;
            }
        }

        /// <summary>
        /// The stored tasks; none when there is no task data file or it cannot be read.
        /// </summary>
        public Dictionary<TaskId, Task> LoadTasksFromDisk()
        {
            var result = new Dictionary<TaskId, Task>();
            LoadinOwnedTasks = new List<TaskId>();
            try
            {
                if (File.Exists(TaskDataFile))
                {
                    using (FileStream stream = File.OpenRead(TaskDataFile))
                    {
                        var stored = (StoredTasks)new BinaryFormatter().Deserialize(stream);
                        result = stored.Tasks ?? result;
                        LoadinOwnedTasks = stored.LoadinOwnedTasks ?? LoadinOwnedTasks;
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.Error("Failed to read the tasks from " + TaskDataFile, e);
            }
            return result;
        }
    }
}
