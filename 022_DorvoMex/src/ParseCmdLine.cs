/*
 * Parses the command line, runs one migration action and leaves the message for the user in
 * m_sError. Export copies the 2.x custom groups and reports into an Upgrade staging folder and
 * zips it. It then embeds a binary-serialized ExportInfo.bin that holds the version and the names
 * of all entries. Import reads a zip and rejects it when that info file is missing, unreadable,
 * lists other entries or has another version, and also when an entry would land outside the 3.x
 * Upgrade folder. It then extracts the zip, writes an optional task-owner file and converts
 * reports. The combined export-import writes a temporary zip and sends it through both paths,
 * while transfer hands database credentials to the data store.
 */
using System;
using Obvilix.Core.Common;
using System.IO;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.DataStore;
using Obvilix.Core.Console;
using Ionic.Zip;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;



namespace DorvoMex
{
    class ParseCmdLine
    {
        #region Private members
        /// <summary>
        /// One tracer shared by the class, used for the constructor's argument count and for export
        /// exceptions.
        /// </summary>
        private static Tracing g_tracer = new Tracing("DorvoMex", @"DorvoMex");
        /// <summary>
        /// 2.x data folder. It ends in a backslash because "Reports" is appended to it by plain
        /// string concatenation in ExportReportsForVersion3.
        /// </summary>
        private string m_FCC2x_AppDataDir = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core\Console\";
        /// <summary>
        /// Must stay const because ImportFromFile also uses it as a switch case label. Every export
        /// writes it, and import requires an exact match.
        /// </summary>
        private const string m_sVersion3 = @"3.0.0.0";
        /// <summary>
        /// 3.x data folder. Imports are extracted under its Upgrade subfolder.
        /// </summary>
        private string m_FC3_AppDataDir = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Obvilix\Obvilix Core 3\Server\";
        /// <summary>
        /// Characters accepted as a switch prefix, so \e, /e and -e are the same switch.
        /// </summary>
        private string m_sLeadingChars = "\\/-";
        /// <summary>
        /// Letters IsCommand accepts in second position. Asking for a letter outside this set never
        /// matches.
        /// </summary>
        private string m_sOptionChars = "tmupvie";
        private string m_sUsername = "";
        /// <summary>
        /// Single result channel: usage text, version, or a success or failure message that Main
        /// prints after construction.
        /// </summary>
        public string m_sError = "";

        /// <summary>
        /// Name of the info entry inside the zip, and of the temp file used to write and read it.
        /// </summary>
        string m_sExportFileName = "ExportInfo.bin";
        string m_tagExportVersionError = "Cannot upgrade files exported from version {0}";
        string m_tagExportInfoNotFound = "ExportInfo file not found.";
        string m_tagFilesMismatch = "Current zip file doesn't have all files listed in Export Info.";
        string m_tagInvalidExportInfoFile = "Invalid ExportInfo file.";
        #endregion

        #region Command line parser
        /// <summary>
        /// All work happens in the constructor: the argument count and switches pick one action,
        /// and its outcome is left in m_sError.
        /// </summary>
        public ParseCmdLine(string[] args)
        {
            g_tracer.Trace(@"In ParseCmdLine ctor, num args is: " + args.Length);
            int numArgs = args.Length;
            if (numArgs == 0)
            {
                ShowUsage();
                return;
            }

            // A lone \v shows the version. Any other lone argument except \t ends in usage.
            if (numArgs == 1 && IsCommand(args[0], 'v'))
            {
                ShowVersion();
                return;
            }

            if ((numArgs == 2 || (numArgs == 4 && IsCommand(args[2], 'u'))) && IsCommand(args[0], 'i'))
            {
                if (numArgs == 4)
                {
                    m_sUsername = args[3];
                }
                // A name without .zip leaves the extension error in m_sError and skips the import.
                if (IsFileNameValid(args[1]))
                {
                    if (!Program.IsCoreConsole3Installed && !Program.IsCoreServer3Installed)
                    {
                        m_sError = "Failed to import data. Reason: Obvilix Core Console or Server 3.X is not installed";
                        return;
                    }
                    ImportFromFile(args[1]);
                    return;
                }
                return;
            }

            // This branch must be tested before the plain export branch. \e \i also has two
            // arguments with \e first, and would otherwise be read as exporting to a file named
            // \i.
            if(((numArgs == 4 && IsCommand(args[2], 'u')) || (numArgs == 2)) && (IsCommand(args[0], 'e') && (IsCommand(args[1], 'i'))))
            {
                if (numArgs == 4)
                {
                    m_sUsername = args[3];
                }
                // Needs the 2.x console as the source and a 3.x console or server as the target.
                if (!Program.IsFCC2xInstalled || (!Program.IsCoreConsole3Installed && !Program.IsCoreServer3Installed))
                {
                    m_sError = "Failed to migrate data. Obvilix Core Console 2.X and 3.X (at least Console or Server) both must have to be installed on this machine";
                    return;
                }
                // Fixed temp zip name. A leftover from an earlier run is removed first.
                string filePath = Path.Combine(Path.GetTempPath(), "tempUpgradeZip.zip");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                ExportToFile(filePath);
                ImportFromFile(filePath);
                File.Delete(filePath);
                return;
            }

            if (numArgs == 2 && IsCommand(args[0], 'e'))
            {
                if (!Program.IsFCC2xInstalled)
                {
                    m_sError = "Failed to export data. Reason: Obvilix Core Console 2.X is not installed";
                    return;
                }
                if (IsFileNameValid(args[1]))
                {
                    ExportToFile(args[1]);
                    return;
                }
            }
            else if (numArgs > 0 && IsCommand(args[0], 't'))
            {
                // \t alone, or with one more argument, transfers with empty credentials. The
                // second argument turns on managed-only mode only if it is \m; any other value is
                // ignored.
                if (numArgs == 1 || (numArgs == 2))
                {
                    TransferLogEvents((numArgs > 1) && IsCommand(args[1], 'm'), String.Empty, string.Empty, String.Empty);
                    return;
                }
                if ((numArgs == 7) && IsCommand(args[1], 'm') && IsCommand(args[2], 'u') && IsCommand(args[4], 'p'))
                {
                    TransferLogEvents(true, args[3], args[5], args[6]);
                    return;
                }
                // Six arguments: the same form without \m, so every position shifts down by one.
                if ((numArgs == 6) && IsCommand(args[1], 'u') && IsCommand(args[3], 'p'))
                {
                    TransferLogEvents(false, args[2], args[4], args[5]);
                    return;
                }
                ShowUsage();
                return;
            }
            else
            {
                ShowUsage();
            }
        }

        /// <summary>
        /// A switch matches only when it has at least two characters, starts with a prefix from
        /// m_sLeadingChars, and its index-1 character is both in m_sOptionChars and equal to cChar.
        /// Example: "-E" lowers to "-e" and matches 'e'. "/export" also matches 'e', because only
        /// index 1 is read. "e" fails the length test. cChar must be passed in lowercase.
        /// </summary>
        private bool IsCommand(String sCmd, Char cChar)
        {
            // first character is stdc
            String sTest = sCmd.ToLower();
            return (sCmd.Length > 1) && (sTest.IndexOfAny(m_sLeadingChars.ToCharArray()) == 0) && (1 == sTest.IndexOfAny(m_sOptionChars.ToCharArray())) && (cChar == sTest[1]);
        }

        /// <summary>
        /// Returns the lowercased second character without validation, so an argument shorter than
        /// two characters throws.
        /// </summary>
        private Char GetCommand(String sCmd)
        {
            String sTest = sCmd.ToLower();
            return sTest[1];
        }

        #endregion
        #region Show Usage and Version
        /// <summary>
        /// Builds the help text into m_sError rather than printing it; Main writes it out.
        /// </summary>
        private void ShowUsage()
        {
            string sUsage = "\r\n";
            sUsage += "usage: migrationtool command [command arguments]" + "\n\r";
            sUsage += "\n\r";
            sUsage += "available commands:" + "\n\r";
            sUsage += "\n\r";
            sUsage += "\\v[ersion]                         Display current version" + "\n\r";
            sUsage += "\n\r";
            sUsage += "\\e[xport] <filename>               Export Obvilix Core Console v2.x tasks," + "\n\r";
            sUsage += "                                   reports and groups to a ZIP file." + "\n\r";
            sUsage += "\n\r";
            sUsage += "\\e[xport] \\i[mport] [\\u <UserId>]  Export FCC 2.4 data directly into FC 3.0" + "\n\r";
            sUsage += "                                   The optional \\u switch can be used to" + "\n\r";
            sUsage += "                                   specify the Obvilix Core 3 User who will";
            sUsage += "                                       become the owner of all imported tasks." + "\n\r";
            sUsage += "                                   Use this option when both versions" + "\n\r";
            sUsage += "                                   have been installed on the same machine" + "\n\r";
            sUsage += "\n\r";
            sUsage += "\\i[mport] <filename> [\\u <UserId>] Import tasks, reports, and" + "\n\r";
            sUsage += "                                   groups from a ZIP file." + "\n\r";
            sUsage += "                                   The optional \\u switch can be used to" + "\n\r";
            sUsage += "                                   specify the Obvilix Core 3 User who will";
            sUsage += "                                       become the owner of all imported tasks." + "\n\r";
            sUsage += "\n\r";
            sUsage += "\\t[ransfer] [\\m[anaged]] [\\u <sql user> \\p <sql user password> <path to database server>]" + "\n\r";
            sUsage += "                                   Transfer database data the Core Console v2.4";
            sUsage += "                                    database to the Obvilix Core 3.0 database" + "\n\r";
            sUsage += "                                   where both database exist within the same" + "\n\r";
            sUsage += "                                   SQL Server instance" + "\n\r";
            sUsage += "                                   The optional /m switch will only transfer" + "\n\r";
            sUsage += "                                   data for workstations that are managed in the" + "\n\r";
            sUsage += "                                   Obvilix Core 3 console." + "\n\r";
            sUsage += "                                   If optional username, password & database" + "\n\r";
            sUsage += "                                   server path are supplied then these will be" + "\n\r";
            sUsage += "                                   assumed to for a SQL Account and the tool" + "\n\r";
            sUsage += "                                   will attempt to connect to the database" + "\n\r";
            sUsage += "                                   server using mixed-mode authentication." + "\n\r";
            sUsage += "                                   If no username and password are supplied" + "\n\r";
            sUsage += "                                   then this command will attempt to connect to" + "\n\r";
            sUsage += "                                   the database server using Windows" + "\n\r";
            sUsage += "                                   Authentication.";
            m_sError = sUsage;
        }

        /// <summary>
        /// Like usage, this only sets m_sError, and Main prints it.
        /// </summary>
        private void ShowVersion()
        {
            m_sError = "Version 3.0";
        }
        #endregion

        #region Import & Export

        /// <summary>
        /// Only the extension is checked, ignoring case: "Data.ZIP" passes and "data.zip.bak"
        /// fails. Whether the file exists is not checked here.
        /// </summary>
        private bool IsFileNameValid(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (!".zip".Equals(extension, StringComparison.CurrentCultureIgnoreCase))
           {
               m_sError = "Import/export file name must have a '.zip' extension.";
               return false;
           }
           return true;
        }

        /// <summary>
        /// Moves the 2.4 log history through a special data store. bManaged limits the move to
        /// managed workstations, and empty strings are passed when no credentials were given.
        /// </summary>
        private bool TransferLogEvents(bool bManaged, string userId, string password, string databaseServerPath)
        {
            bool bSuccess = false;

            try
            {
                using (ConsoleDataStoreAccess dataStore = ConsoleDataStoreAccess.CreateSpecialDataStore())
                {
                    Console.Write("Started to transfer log events from version 2.4 to version 3.0.\n\nPlease wait...");
                    dataStore.Move24LogHistory(bManaged, userId, password, databaseServerPath);
                    bSuccess = true;
                }
            }
            catch (Exception x)
            {
                // Data store errors report their ORIGINALDESCRIPTION; any other exception reports
                // its Message.
                if (x is DataStoreException)
                {
                    DataStoreException dsException = (DataStoreException)x;
                    m_sError = dsException.ORIGINALDESCRIPTION;
                }
                else
                {
                    m_sError = x.Message;
                }
            }

            // On failure the caught text is placed after the failure prefix. On success it is
            // replaced.
            m_sError = bSuccess ? "Successfully transfered log events." : "\n\nFailed to transfer log events. Error: " + m_sError;
            return bSuccess;
        }

        /// <summary>
        /// Adds ExportInfo.bin to a zip that has already been saved, then saves again. Any
        /// exception yields false instead of propagating.
        /// </summary>
        private bool AddExportInfoToZipFile3(ZipFile zip)
        {
            try
            {
                //update or add an empty ExportInfo.tag file for export
                String filePath = Path.Combine(Path.GetTempPath(), m_sExportFileName);
                // The entry is registered before the name list is taken, so the list includes the
                // info file itself. This keeps the counts equal when CompareFileList runs on
                // import.
                if (!zip.EntryFileNames.Contains(m_sExportFileName))
                {
                    zip.AddFile(filePath, ".");
                }

                //Create ExportInfo 3.x and Serialize to the empty file
                ExportInfo3 exportInfo = new ExportInfo3();
                exportInfo.Version = m_sVersion3;
                // Snapshot of the entry names at this point, for example the groups file, each
                // report and ExportInfo.bin.
                exportInfo.FilesList = new ReadOnlyCollection<string>(new List<string>(zip.EntryFileNames));
                Stream fs = new FileStream(filePath, FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, exportInfo);
                fs.Close();

                //Replace the empty Export.tag file with the one containing the ExportInfo
                zip.UpdateFile(filePath, ".");
                // Writes the archive again so the updated info entry is stored.
                zip.Save();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a fresh export zip in this order: remove any old zip and staging folder, stage
        /// groups and reports, zip the folder, add the info entry. Success is decided only by the
        /// info step. Copy failures in the helpers are appended to m_sError but do not change
        /// bSuccess.
        /// </summary>
        private bool ExportToFile(string exportZipfile)
        {
            bool bSuccess = false;
            try
            {
                // Export all files
                if (Directory.Exists(m_FCC2x_AppDataDir))
                {
                    if (File.Exists(exportZipfile))
                    {
                        File.Delete(exportZipfile);
                    }
                    // Staging folder under the 2.x data folder. It is deleted recursively first so
                    // files from a previous run are not exported.
                    string tempExportDir = Path.Combine(m_FCC2x_AppDataDir, "Upgrade");
                    if (Directory.Exists(tempExportDir))
                    {
                        Directory.Delete(tempExportDir,true);
                    }
                    Directory.CreateDirectory(tempExportDir);
                    CustomGroupsConvertToVersion3(tempExportDir);
                    ExportReportsForVersion3(tempExportDir);
                    using (ZipFile zip = new ZipFile(exportZipfile))
                    {
						zip.AddDirectory(tempExportDir);
                        // Saved before AddExportInfoToZipFile3, because that step reads the entry
                        // names and then saves once more.
                        zip.Save();
                        bSuccess = AddExportInfoToZipFile3(zip);
                    }
                    // A cleanup failure is ignored so it cannot turn a finished export into a
                    // failure.
                    try
                    {
                        Directory.Delete(tempExportDir, true);
                    }
                    catch
                    {
                    }                 
                }
                else
                {
                    // Without the 2.x data folder nothing is written and the export fails.
                    m_sError = "Unable to find FCC 2.x application data directory: " + m_FCC2x_AppDataDir;
                    bSuccess = false;
                }
            }
            catch (Exception ex)
            {
                g_tracer.Error("Exception in Migration Tool", ex);
                m_sError += ex.Message;
            }
            m_sError = bSuccess ? "Successfully exported to zip file." : "\n\nFailed to export to zip file. Error: " + m_sError;
            return bSuccess;
        }

        /// <summary>
        /// True only when both lists are non-null, have the same count, and every name in the first
        /// appears in the second. Order does not matter and duplicates are not counted, so {a, a}
        /// against {a, b} matches. Any exception gives false.
        /// </summary>
        private bool CompareFileList(ICollection<string> filesList1, ICollection<string> filesList2)
        {
            bool bMatch = false;
            try
            {

                if (filesList1 != null && filesList2 != null && filesList1.Count == filesList2.Count)
                {
                    foreach (string file in filesList1)
                    {
                        if (!filesList2.Contains(file))
                        {
                            return false;
                        }
                    }
                    bMatch = true;
                }
            }
            catch (Exception)
            {
            }
            return bMatch;
        }

        /// <summary>
        /// Extract ExportInfo file info and compare with the current file list
        /// </summary>
        private bool ValidateZipFile(ZipFile zip, ref string sError, ref ExportInfoBase exportInfo)
        {
            try
            {
                // The info entry is copied out to a temp file and then read back from that file.
                string tagFile = Path.Combine(Path.GetTempPath(), m_sExportFileName);
                Stream fs = new FileStream(tagFile, FileMode.Create);
                if (zip.EntryFileNames.Contains(m_sExportFileName))
                {
                    zip[m_sExportFileName].Extract(fs);
                }
                else
                {
                    sError = m_tagExportInfoNotFound;
                    fs.Close();
                    return false;
                }
                fs.Close();
                fs = new FileStream(tagFile, FileMode.Open);
                BinaryFormatter formatter = new BinaryFormatter();
                // The binder limits deserialization to the info types and string lists. Anything
                // else throws and lands in the catch below.
                formatter.Binder = new ExportInfoBinder();
                exportInfo = formatter.Deserialize(fs) as ExportInfoBase;
                fs.Close();

                if (exportInfo != null)
                {
                    // The stored list must equal the current entries, so a zip with a file added
                    // or removed is rejected before the version is checked.
                    if (!CompareFileList(exportInfo.FilesList, zip.EntryFileNames))
                    {
                        sError = m_tagFilesMismatch;
                    }
                    else if (!m_sVersion3.Equals(exportInfo.Version))
                    {
                        sError = sError + String.Format(m_tagExportVersionError, (exportInfo.Version != null ? exportInfo.Version : ""));
                    }
                }
            }
            catch (Exception)
            {
                // A corrupt stream, a rejected type and any other failure while reading all end
                // here with one message.
                sError = m_tagInvalidExportInfoFile;
            }

            // Success is judged only by sError staying empty, so callers must pass it in empty.
            if (sError == String.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Imports a zip into the 3.x Upgrade folder. error stays empty on success and is the only
        /// test for the final message.
        /// </summary>
        private bool ImportFromFile(string sFileName)
        {
            string error = ""; 
            try
            {
                if (File.Exists(sFileName))
                {
                    using (ZipFile zip = ZipFile.Read(sFileName))
                    {
                        ExportInfoBase exportInfo = null;
                        if (ValidateZipFile(zip, ref error, ref exportInfo))
                        {
                            string tempDir = Path.Combine(m_FC3_AppDataDir, "Upgrade");
                            // Every entry is checked before anything is extracted, so one escaping
                            // entry blocks the whole import.
                            if (!AreEntriesInsideFolder(zip, tempDir))
                            {
                                error = "Zip file contains entries that point outside the Upgrade folder.";
                            }
                            else
                            {
                                //If directories already exist, in the zip file, they are overwritten
                                zip.ExtractAll(tempDir, ExtractExistingFileAction.OverwriteSilently);
                                CreateTaskOwnerFile(Path.Combine(m_FC3_AppDataDir, "Upgrade"));
                                String fileToDel = Path.Combine(tempDir, m_sExportFileName);
                                // The info file is needed only for validation and is removed from
                                // the extracted files.
                                File.Delete(fileToDel);
                                switch (exportInfo.Version)
                                {
                                    case m_sVersion3:
                                        if (Program.IsCoreConsole3Installed)
                                        {
                                            ReportsConvertToVersion3(tempDir);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    error = "No such file found.";
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            m_sError = (error == "") ? "Successfully imported from zip file." : "\n\nFailed to import from zip file. Error: " + error;
            return (error == "");
        }

        /// <summary>
        /// Resolves each entry name against the base folder and requires the result to stay below
        /// it. The appended separator makes C:\Data\UpgradeX\f fail the prefix test for
        /// C:\Data\Upgrade\. An entry such as ..\a.txt resolves outside and returns false. Case is
        /// ignored in the comparison.
        /// </summary>
        private static bool AreEntriesInsideFolder(ZipFile zip, string baseDir)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            foreach (ZipEntry entry in zip)
            {
                string target = Path.GetFullPath(Path.Combine(root, entry.FileName));
                if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates a file to the custom groups data and copies it to the temp Upgrade export directory
        /// </summary>
        /// <param name="tempExportDir"></param>
        private void CustomGroupsConvertToVersion3(string tempExportDir)
        {
            try
            {
                string oldCustomGroupsFile = Path.Combine(m_FCC2x_AppDataDir, "UserDefinedGroups.bin2");
                // A missing groups file is skipped without a message. Copy errors are appended to
                // m_sError by the catch.
                if (File.Exists(oldCustomGroupsFile))
                {
                    string copyToFile = Path.Combine(tempExportDir, "UserDefinedGroups.bin2");
                    File.Copy(oldCustomGroupsFile, copyToFile, true);
                }
            }
            catch (Exception ex)
            {
                m_sError = m_sError + "\n\nFailed to load old custom groups data. Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Copies the *.zFcc reports files to the temp export directory
        /// </summary>
        /// <param name="tempExportDir"></param>
        private void ExportReportsForVersion3(string tempExportDir)
        {
            try
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
                // Reports come from the Reports subfolder of the 2.x data folder, matched by the
                // report zip suffix. A missing folder throws, and the error is appended to
                // m_sError.
                string[] oldReportFileNames = Directory.GetFiles(m_FCC2x_AppDataDir + "Reports", "*" + ConsoleConstants.ReportZipFileSuffix);
                foreach (string oldReportFileName in oldReportFileNames)
                {
                    string newReportFileName = Path.Combine(tempExportDir, Path.GetFileName(oldReportFileName));
                    // No overwrite flag is needed because the staging folder was just recreated
                    // empty.
                    File.Copy(oldReportFileName, newReportFileName);
                }

            }
            catch (Exception ex)
            {
                m_sError = m_sError + "\n\nFailed to load old reports data. Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Upgrades each report file found in the extracted Upgrade folder and deletes each
        /// original whose upgrade succeeds. The first exception skips the remaining files and is
        /// appended to m_sError.
        /// </summary>
        private void ReportsConvertToVersion3(string oldReportsDir)
        {
            try
            {
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);
                string[] oldReportFileNames = Directory.GetFiles(oldReportsDir, "*" + ConsoleConstants.ReportZipFileSuffix);
                foreach (string oldReportFileName in oldReportFileNames)
                {
                    ReportInfo reportInfo = new ReportInfo();
                    // The upgrade's scratch folder lies under the 2.x data folder, even during an
                    // import.
                    reportInfo.TempDir = Path.Combine(m_FCC2x_AppDataDir , @"Reports\Tmp");
                    reportInfo.RepositoryLocation = Obvilix.Console.SDK.RepositoryLocation.Reports;
                    
                    Obvilix.Core.Console.ReportManager reportManager = new Obvilix.Core.Console.ReportManager();
                    if (reportManager.UpgradeOldReport(oldReportFileName, ref reportInfo))
                        File.Delete(oldReportFileName);
                }
            }
            catch (Exception ex)
            {
                m_sError = m_sError + "\n\nFailed to load old reports data. Error: " + ex.Message;
            }
        }

        private void CreateTaskOwnerFile(string tempUpgradeDir)
        {
            if (!String.IsNullOrEmpty(m_sUsername))
            {
                string sFileName = Path.Combine(tempUpgradeDir, "TasksOwner.txt");
                TextWriter tWriter = new StreamWriter(sFileName);
                if(tWriter != null)
                {
                    tWriter.WriteLine(m_sUsername);
                    tWriter.Flush();
                    tWriter.Close();
                    tWriter = null;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Limits BinaryFormatter to the four listed types, matched by full type name with the assembly
    /// name ignored. Any other type found in the stream throws SerializationException.
    /// </summary>
    sealed class ExportInfoBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type[] allowedTypes = { typeof(ExportInfoBase), typeof(ExportInfo3), typeof(ReadOnlyCollection<string>), typeof(List<string>) };
            foreach (Type allowedType in allowedTypes)
            {
                if (allowedType.FullName == typeName)
                {
                    return allowedType;
                }
            }
            throw new SerializationException("Unexpected type in ExportInfo file: " + typeName);
        }
    }
}
