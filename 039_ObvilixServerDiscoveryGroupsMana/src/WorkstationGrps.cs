/*
 * Stores and restores one object of a serializable type T in a file, picked by group category from
 * the server configuration. The constructor rejects a T that is not serializable, then resolves
 * the file name and its format. SaveGroup serializes into memory and then overwrites the target
 * file. LoadGroup restores that file and, if a legacy LDAP groups file exists in the upgrade
 * folder, merges its groups in, saves the result and deletes the legacy file once the save
 * succeeds. Every read and write of the same T takes one static lock, and the caught I/O and
 * serialization errors are traced and swallowed rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Server.Common;
using Obvilix.Console.Common;

namespace Obvilix.Server.DiscoveryGroupsManager
{
	/// <summary>
	/// UserGroups is 1, LDAP is 2 and Neighbourhood is 3. Only LDAP and Neighbourhood map to a file
	/// in GetGroupFileData; None and UserGroups make the constructor throw.
	/// </summary>
	public enum GroupCategory : int
	{
		None = 0,
	    UserGroups = 1,
		LDAP,
		Neighbourhood
	}
	/// <summary>
	/// Derived from the file extension: ".xml" gives XML (1), ".bin" gives binary (2), and anything
	/// else stays invalid (0). Saving and restoring both use BinaryFormatter whatever this value
	/// is.
	/// </summary>
	public enum SerializationFormat : int
	{
		invalid = 0,
		XML,
		binary
	}
	/// <summary>
	/// T must be serializable. The merge in LoadGroup additionally treats T as
	/// LdapSerializedGroupData.
	/// </summary>
	public class WorkstationGroups<T>
	{
		private Tracing m_tracer;
		private bool isSerializable;
		GroupCategory grpCat;
		string m_persistFileName;
		SerializationFormat m_persistFileFormat;
		/// <summary>
		/// Written by each SaveGroup call and read by LoadGroup, which uses it to decide whether
		/// the legacy file can be deleted.
		/// </summary>
		private bool lastSaveSucceeded;
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so this lock is shared by
        /// every instance with the same T, not by all instances.
        /// </summary>
        private static readonly object fileAccessLock = new object();

		/// <summary>
		/// The default constructor has been explicitly identified as private, so 
		/// it isn't publically accessible.
		/// </summary>
		private WorkstationGroups(){}

		public SerializationFormat SerializationFormat
		{
			get
			{
				return m_persistFileFormat;
			}
		}
		public string SerializationFileName
		{
			get
			{
				return m_persistFileName;
			}
		}

		/// <summary>
		/// The serializability check runs first, so a bad T throws before the file name is
		/// resolved. After it, an unmapped category throws from GetGroupFileData.
		/// </summary>
		public WorkstationGroups(GroupCategory grpCat)
		{
            m_tracer = new Tracing("CoreConsole", "DataStoreAccess");
			// Type.IsSerializable reflects the Serializable attribute on T, not whether every
			// field of T can actually be serialized.
			isSerializable = typeof(T).IsSerializable;
			if ( ! isSerializable )
			{
				m_tracer.Error("The group isn't serializable and can't be stored in the database.");
				throw new Exception("The group isn't serializable and can't be stored in the database.");
			}
			this.grpCat = grpCat;
			m_persistFileName = GetGroupFileData(grpCat, out m_persistFileFormat);
		}

        /// <summary>
        /// Writes to the file resolved in the constructor.
        /// </summary>
        public void SaveGroup(T grp)
        {
            SaveGroup(grp, m_persistFileName);
        }
        
        /// <summary>
        /// Saves the group into the given file, replacing its previous content.
        /// </summary>
        /// <param name="grp"></param>
        /// <param name="serializedGroupsFilepath"></param>
        public void SaveGroup(T grp, string serializedGroupsFilepath)
        {
            // Reset first, so a true left over from an earlier save is never read after this call
            // returns early or fails.
            lastSaveSucceeded = false;
            // For a value type T this comparison is never true.
            if (grp == null)
            {
                m_tracer.Error("The call to save a group on non existing instance of a group is not valid. The group will not be saved.");
                return;
            }

            System.IO.Stream stream = null;
            try
            {
                lock (fileAccessLock)
                {
                    // The group is serialized into memory first, so a serialization failure leaves
                    // the existing file untouched before FileMode.Create truncates it.
                    IFormatter formatter = new BinaryFormatter();
                    MemoryStream buffer = new MemoryStream();
                    // Only once serialization has succeeded in memory is the file opened with
                    // FileMode.Create, which truncates it.
                    formatter.Serialize(buffer, grp);
                    // FileShare.None keeps other handles from opening the file while the buffer is
                    // written.
                    stream = new FileStream(serializedGroupsFilepath, FileMode.Create, FileAccess.Write, FileShare.None);
                    buffer.WriteTo(stream);
                    stream.Close();
                    // Cleared so that finally does not close the stream a second time.
                    stream = null;
                    lastSaveSucceeded = true;
                }
            }
            catch (System.Runtime.Serialization.SerializationException se)
            {
                // Only the five exception types caught here are swallowed; any other exception
                // propagates to the caller with lastSaveSucceeded still false.
                m_tracer.Error("Error while saving a group file", se);
                if (stream != null)
                    stream.Close();
            }
            catch (System.UnauthorizedAccessException uae)
            {
                m_tracer.Error("Error while saving a group file", uae);
                if (stream != null)
                    stream.Close();
            }
            catch (System.ArgumentException ae)
            {
                m_tracer.Error("Error while saving a group file", ae);
                if (stream != null)
                    stream.Close();
            }
            catch (System.Security.SecurityException se)
            {
                m_tracer.Error("Error while saving a group file", se);
                if (stream != null)
                    stream.Close();
            }
            catch (System.IO.IOException ioe)
            {
                m_tracer.Error("Error while saving a group file", ioe);
                if (stream != null)
                    stream.Close();
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// LoadGroup loads the groups from the given file. Groups left by a legacy installation
        /// are merged into them, saved to that file and the legacy file is removed.
        /// </summary>
        /// <returns>the loaded computer group</returns>
        public T LoadGroup(string sFileName)
        {
            //Restore data saved by the Data store version
            T group = RestoreLdapGroupFromDisk(sFileName);

            //Restore data from legacy and update datastore
            string sProgramData = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // The upgrade folder sits under the common application data folder. The legacy file
            // inside it is always LDAPGroups.bin, whatever category this instance has.
            string backupFolder = sProgramData + "\\Obvilix\\Obvilix Core 3\\Server\\Upgrade";
            string legacyDataFile = System.IO.Path.Combine(backupFolder, "LDAPGroups.bin");

            if (System.IO.File.Exists(legacyDataFile))
            {
                T legacyGroups = RestoreLdapGroupFromDisk(legacyDataFile);
                // The as cast yields LdapSerializedGroupData or null, depending on the runtime
                // type of the restored object.
                LdapSerializedGroupData newLegacyGroups = legacyGroups as LdapSerializedGroupData;
                if (group != null)
                {
                    LdapSerializedGroupData newGroup = group as LdapSerializedGroupData;
                    // AddRange appends without removing duplicates. For example, 3 groups already
                    // stored plus 2 legacy groups gives 5 groups in the saved list.
                    newGroup.Groups.AddRange(newLegacyGroups.Groups);
                }
                else
                {
                    // When the main file was empty or could not be read, the legacy groups become
                    // the result on their own.
                    group = legacyGroups;
                }
                // A null file name falls back to the configured file, which is the same fallback
                // RestoreLdapGroupFromDisk uses, so the merged data goes back to the file it was
                // read from.
                this.SaveGroup(group, (sFileName == null) ? m_persistFileName : sFileName);
                // The legacy file is deleted right after the merged result is saved, so the merge
                // runs at most once; after a failed save the legacy file is kept.
                if (lastSaveSucceeded)
                    System.IO.File.Delete(legacyDataFile);
            }
            // Returns default(T) when neither file yielded data.
            return group;

        }

        /// <summary>
        /// Restores the groups from the given file, or from the configured file when none is given.
        /// </summary>
        /// <param name="sFileName"></param>
        /// <returns></returns>
        private T RestoreLdapGroupFromDisk(string sFileName)
        {
            // Stays default(T) on an empty file and on any of the caught errors, so callers cannot
            // tell those cases apart.
            T group = default(T);
            FileStream stream = null;
            try
            {
                lock (fileAccessLock)
                {
                    // OpenOrCreate creates a missing file as empty, which then takes the
                    // zero-length branch and returns default(T).
                    stream = new FileStream((sFileName == null) ? m_persistFileName : sFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
                    if (stream.Length != 0)
                    {
                        //We need to deserialize this stream using the serialization binder.
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        // The binder is set before Deserialize so that it controls which types the
                        // stored type names resolve to.
                        binaryFormatter.Binder = new LdapSerializationBinder();
                        object o = binaryFormatter.Deserialize(stream);
                        // A stored object that is not a T raises InvalidCastException, which none
                        // of the catch blocks below handle.
                        group = (T) o;
                    }
                }
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }

            }
            catch(System.Runtime.Serialization.SerializationException se)
            {
                m_tracer.Error("SerializationException while loading a group file", se);
                if (stream != null)
                    stream.Close();
            }
            catch(System.UnauthorizedAccessException uae)
            {
                m_tracer.Error("UnauthorizedAccessException while loading a group file", uae);
                if (stream != null)
                    stream.Close();
            }
            catch(System.ArgumentException ae)
            {
                m_tracer.Error("ArgumentException while loading a group file", ae);
                if (stream != null)
                    stream.Close();
            }
            catch(System.Security.SecurityException se)
            {
                m_tracer.Error("SecurityException while loading a group file", se);
                if (stream != null)
                    stream.Close();
            }
            catch(System.IO.IOException ioe)
            {
                m_tracer.Error("IOException while loading a group file", ioe);
                if (stream != null)
                    stream.Close();
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            return group;
        }

        /// <summary>
        /// Determines the filename containing the serialied groups
        /// </summary>
        /// <param name="grpCat"></param>
        /// <param name="fileFormat"></param>
        /// <returns></returns>
        protected string GetGroupFileData(GroupCategory grpCat, out SerializationFormat fileFormat)
        {
            // Assigned up front because an out parameter must be set on every path, including the
            // throwing default case.
            fileFormat = SerializationFormat.invalid;
            string serializedGroupsFile = null;

            switch (grpCat)
            {
                case GroupCategory.LDAP:
                    // File names come from the ServerConfig singleton, so they are read once per
                    // constructor call.
                    serializedGroupsFile = ServerConfig.Instance.DiscoveryGroupsConfig.LDAPGroupsFile;
                    break;
                case GroupCategory.Neighbourhood:
                    serializedGroupsFile = ServerConfig.Instance.DiscoveryGroupsConfig.NeighbourhoodGroupsFile;
                    break;
                default:
                    throw new Exception ("No group category has been defined.");
            }

            // The comparison is case-insensitive; "Groups.BIN", for example, yields binary.
            string ext = Path.GetExtension(serializedGroupsFile).ToLower();
            if (ext == ".xml")
            {
                fileFormat = SerializationFormat.XML;
            }
            else if (ext == ".bin")
            {
                fileFormat = SerializationFormat.binary;
            }
            
            return serializedGroupsFile;
        }
    }
}
