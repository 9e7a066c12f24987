/*
 * Moves scheduled tasks from an older binary task file in the Upgrade folder into this product's
 * task file in the server folder. RestoreFCC24Tasks checks for the old file and an owner file,
 * then ImportOldTasksToVersion3 loads both task sets with BinaryFormatter, merges the old tasks
 * that have a schedule and are not already present, writes the result, and deletes the old file.
 * DeserializationBinder renames some saved assembly and namespace names before type lookup and
 * refuses any type outside a fixed set, so unexpected content ends as a SerializationException and
 * the loader deletes that file. An AssemblyResolve handler lets lookups match assemblies already
 * loaded in the domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Extensions.Client;
using Obvilix.Console.Common.ServiceInterface;
using Obvilix.Console.HelperLibrary;
using Obvilix.Console.SDK.LowLevelServices;
using Obvilix.Console.SDK.Caches;
using System.Threading;
using System.Reflection;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// Serialization binder used by the loader; each type named in the stream passes through
    /// BindToType before the formatter creates it.
    /// </summary>
    internal class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // At most one of these renames applies. Each rewrites both the assembly name and the
            // namespace prefix of the type name, and the lookup below then uses the rewritten
            // pair.
            if (assemblyName.Contains("ObvilixConsoleSnapin"))
            {
                assemblyName = assemblyName.Replace("ObvilixConsoleSnapin", "TaskProcessor");
                typeName = typeName.Replace("Obvilix.Console.MMC", "Obvilix.Server.TaskProcessor");
            }
            else if (typeName.Contains("Obvilix.Console.Common.GroupId"))
            {
                assemblyName = assemblyName.Replace("CommonTypes", "ConsoleSDK");
                typeName = typeName.Replace("Obvilix.Console.Common", "Obvilix.Console.SDK.Groups");
            }
            else if (typeName.Contains("Obvilix.Core.Server.TaskManagerActionResult"))
            {
                assemblyName = assemblyName.Replace("TaskProcessor", "ConsoleCommon");
                typeName = typeName.Replace("Obvilix.Core.Server", "Obvilix.Console.Common");
            }
            // Builds an assembly-qualified name, e.g. "Ns.Type, Asm", so Type.GetType can load the
            // assembly; it returns null rather than throwing when the type is not found.
            Type t = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            // A task file holds only tasks: the product's own types and the system types their
            // fields use. Any other type is refused, so the file is taken as corrupt.
            if (t == null || !IsTaskFileType(t))
                throw new SerializationException(String.Format("Type {0} is not part of a task file.", typeName));
            return t;
        }

        /// <summary>
        /// Recurses through arrays and generic arguments, so every type nested in a saved type must
        /// pass; e.g. List&lt;int[]&gt; passes because int is primitive and List&lt;&gt; is listed.
        /// </summary>
        private static bool IsTaskFileType(Type t)
        {
            if (t.IsArray)
                return IsTaskFileType(t.GetElementType());
            if (t.IsGenericType)
            {
                // One refused argument refuses the whole type, e.g. Dictionary<string, Uri> fails
                // on Uri.
                if (!t.GetGenericArguments().All(IsTaskFileType))
                    return false;
                // A generic definition that is not one of the listed collections still passes if
                // its assembly matches below.
                t = t.GetGenericTypeDefinition();
                // The collections the tasks hold, with the pairs and key comparers a Dictionary saves.
                if (t == typeof(List<>) || t == typeof(Dictionary<,>) || t == typeof(KeyValuePair<,>) ||
                    (t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>)))
                    return true;
            }
            // Non-generic types pass only if they come from the assembly defining Task or this
            // binder's assembly, or are primitives or one of the listed system value and reference
            // types.
            return t.Assembly == typeof(Task).Assembly || t.Assembly == typeof(DeserializationBinder).Assembly ||
                   t.IsPrimitive || t == typeof(object) || t == typeof(string) || t == typeof(decimal) ||
                   t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid);
        }
    }

    public class MigrationHelper
    {
        private const string UpgradeDirName = "Upgrade";
        public string UpgradeDir { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\Upgrade"; } }
        public string ServerDir { get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server"; } }

        /// <summary>
        /// Current task file path: the server folder, then the product id text followed by ".dat".
        /// </summary>
        private string PersistenceFile { get { return ServerDir + @"\" + m_ProductId + TaskFileExtension; } }

        private const String TaskSchedulesFileName = "TaskSchedules.bin";
        private const string TaskOwnerFileName = "TasksOwner.txt";

        private Obvilix.Console.Common.Tracing m_tracer = new Obvilix.Console.Common.Tracing("AntiExecutable", "MigrationHelper");

        private const String TaskFileExtension = ".dat";

        private ProductId m_ProductId;
        private string m_ProductName = string.Empty;

        public MigrationHelper(Obvilix.Console.SDK.ProductInfo productInfo)
        {
            m_ProductId = productInfo.ProductId;
            m_ProductName = productInfo.DisplayName;
        }

        public void RestoreFCC24Tasks()
        {
            if (!Directory.Exists(UpgradeDir))
                return;

            String taskfile = m_ProductId.ToString() + TaskFileExtension;
            String upgradeTaskFullPath = Path.Combine(UpgradeDir, taskfile);
            if (!File.Exists(upgradeTaskFullPath))
                return;

            // Stays empty only until the owner file is read; without that file the method returns
            // before a user is built.
            String taskOwner = String.Empty;

            string taskOwnerPath = Path.Combine(UpgradeDir, TaskOwnerFileName);
            TextReader tr;
            if (File.Exists(taskOwnerPath))
            {
                // Only the first line is used as the owner; an empty file makes ReadLine return
                // null.
                tr = new StreamReader(taskOwnerPath);
                if (tr != null)
                {
                    taskOwner = tr.ReadLine();
                    tr.Close();
                    tr = null;
                }
            }
            else
            {
                m_tracer.Error(String.Format(
                    "Migration of tasks for {0} (FCC 2.X compatible) is not possible. Unable to find task owner file.",
                    m_ProductName));
                return;
            }
            User sessionUser = new User(taskOwner);

            // Every migrated task gets this user as owner.
            ImportOldTasksToVersion3(UpgradeDir, upgradeTaskFullPath, sessionUser);
        }

        private void ImportOldTasksToVersion3(string upgradeDir, String loadinTasksFilePath, User user)
        {
            try
            {
                if (string.IsNullOrEmpty(loadinTasksFilePath) || !File.Exists(loadinTasksFilePath))
                    return;

                // Schedules are read from the same Upgrade folder passed in, not from the server
                // folder.
                string TaskSchedulesFilePath = Path.Combine(upgradeDir, TaskSchedulesFileName);

                Dictionary<TaskId, Task> loadinTasks = RestoreSerializedTasksFromDisk(loadinTasksFilePath);

                // A null path selects the current task file; null comes back only when that file
                // does not exist.
                Dictionary<TaskId, Task> server3Tasks = RestoreSerializedTasksFromDisk(null);

                if (server3Tasks == null)
                    server3Tasks = new Dictionary<TaskId, Task>();

                Dictionary<TaskId, TaskSchedule> taskSchedules = TaskSchedule.DeserializeFromFile(TaskSchedulesFilePath);

                // A task is migrated only if it has a non-null schedule and its id is not already
                // in the current set, so existing tasks win on duplicate ids.
                foreach (var loadinTask in loadinTasks)
                {
                    if (taskSchedules.ContainsKey(loadinTask.Key) &&
                        !server3Tasks.ContainsKey(loadinTask.Key))
                    {
                        TaskSchedule schedule = taskSchedules[loadinTask.Key];

                        if (schedule != null)
                        {
                            String taskName = loadinTask.Value.Name;
                            // A task named "Backup" is stored as "Backup(Migrated)".
                            loadinTask.Value.Configuration.TaskName = String.Format("{0}({1})", taskName, "Migrated");
                            loadinTask.Value.Schedule = schedule;
                            loadinTask.Value.Owner = user;
                            server3Tasks.Add(loadinTask.Key, loadinTask.Value);
                        }
                    }
                }
                SerializeTasksToDisk(server3Tasks);

                // Reached only after the write succeeds, so any exception above leaves the old
                // file for a later attempt.
                File.Delete(loadinTasksFilePath);
            }
            catch (Exception e)
            {
                m_tracer.Error("Exception in ImportOldTasksToVersion3",e);
                // Logs and passes the exception to the caller of RestoreFCC24Tasks.
                throw e;
            }
        }

        private Dictionary<TaskId, Task> RestoreSerializedTasksFromDisk(String sFileName)
        {
            // The handler added here answers assembly requests the binder's Type.GetType cannot
            // resolve on its own.
            AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
            Dictionary<TaskId, Task> _tasks = new Dictionary<TaskId, Task>();

            if (string.IsNullOrEmpty(sFileName))
                sFileName = PersistenceFile;
            // A missing file gives null, while a read or format failure below gives an empty or
            // partly filled dictionary.
            if (!File.Exists(sFileName))
                return null;
            BinaryFormatter bf = new BinaryFormatter();
            // Without the binder the formatter would bind saved type names directly, skipping the
            // renames and the type check.
            bf.Binder = new DeserializationBinder();
            try
            {
                using (Stream stream = File.Open(sFileName, FileMode.Open))
                {
                    // The root object must be a Dictionary<TaskId, Task>; any other root type
                    // makes this cast throw InvalidCastException, which none of the catches below
                    // handle.
                    Dictionary<TaskId, Task> restoredTaskDictionary = (Dictionary<TaskId, Task>)bf.Deserialize(stream);
                    foreach (KeyValuePair<TaskId, Task> kvp in restoredTaskDictionary)
                    {
                        _tasks.Add(kvp.Key, kvp.Value);
                    }
                    stream.Close();
                }
            }
            catch (FileNotFoundException ex)
            {
                m_tracer.Warning(String.Format(
                    "Error while loading data from the persistent storage. {0}", ex.Message));
            }
            catch (IOException ex)
            {
                m_tracer.Warning(String.Format(
                    "Error while loading data from the persistent storage. {0}", ex.Message));
            }
            catch (SerializationException ex)
            {
                // A file that cannot be deserialized, including one with a refused type, is
                // deleted; this applies to the old upgrade file and the current task file alike.
                m_tracer.Warning(String.Format(
                    "Deleting corrupted persistent state file: '{0}'. SerializationException message: {1}",
                    sFileName, ex.Message));
                File.Delete(sFileName);
            }
            m_tracer.Trace(String.Format("in RestoreSerializedTasksFromDisk, restored {0} tasks", _tasks.Count));
            return _tasks;
        }

        /// <summary>
        /// Returns the loaded assembly whose full name matches the request exactly, or null so the
        /// runtime's normal failure follows.
        /// </summary>
        private Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly asm = null;
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in asms)
            {
                if (args.Name == a.FullName)
                {
                    asm = a;
                    break;
                }
            }
            return asm;
        }

        private void SerializeTasksToDisk(Dictionary<TaskId, Task> tasks)
        {
            bool lockTaken = false;
            try
            {
                // Waits up to 3 seconds for the dictionary's lock; the write below runs whether or
                // not it was taken.
                lockTaken = Monitor.TryEnter(tasks, TimeSpan.FromSeconds(3));
                StreamAll(tasks);
            }
            catch(UnauthorizedAccessException ex)
            {
                m_tracer.Error("Failed to save state.", ex);
                throw;
            }
            catch (SerializationException ex)
            {
                m_tracer.Error("Failed to save state.", ex);
                throw;
            }
            catch (Exception ex)
            {
                // For any other failure the target file is deleted, since FileMode.Create may
                // already have truncated it; access and serialization failures leave it untouched.
                m_tracer.Error("Failed to save state.", ex);
                File.Delete(PersistenceFile);
                throw;
            }
            finally
            {
                // Exit is called only after a successful enter, since exiting an unheld monitor
                // throws SynchronizationLockException.
                if (lockTaken)
                {
                    Monitor.Exit(tasks);
                }
            }
        }

        private BinaryFormatter StreamAll(Dictionary<TaskId, Task> tasksToStream)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream buffer = new MemoryStream();
            // Serializing into memory first means a serialization failure is thrown before the
            // target file is opened and truncated.
            bf.Serialize(buffer, tasksToStream);

            // FileMode.Create replaces any existing task file with the buffered bytes.
            using (Stream stream = File.Open(PersistenceFile, FileMode.Create))
            {
                try
                {
                    buffer.WriteTo(stream);
                    stream.Close();
                }
                catch (SerializationException ex)
                {
                    m_tracer.Warning(String.Format(
                        "Can't write to persistent state file: '{0}'. SerializationException message: {1}", PersistenceFile, ex.Message));
                }
                finally
                {
                    stream.Close();
                }
            }
            // The formatter is returned to the caller; SerializeTasksToDisk does not use it.
            return bf;
        }

    }
}
