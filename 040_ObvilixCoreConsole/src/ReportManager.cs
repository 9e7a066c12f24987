using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Ionic.Zip;
using System.Xml;

namespace Obvilix.Core.Console
{
    public sealed class ReportManager : IReportManager, IReportManagerEvents
    {
        private const String ERR_INVALID_REPORT_ID = "Invalid report id. Report Manager cannot find report for given report id.";
        private const String ERR_INVALID_REPORT_INFO = "Invalid ReportInfo object. This object is not avaiable in Report Manager's list.";
        private const String ERR_INVALID_REPORT_PATH = "Unable to find report in it's repository location";
        private const String ERR_FILE_NOT_FOUND = "File not found";
        private const String ERR_CANNOT_CHECKIN_SAME_REPORT = "The same report id can only ever be checked in once";
        private const String ERR_INVALID_OLD_REPORT_PATH = "Invalid report path. Make sure that Old report path is not null or empty and file also exists on the specified location.";
        private const String META_INFO_FILE_NAME = "Meta-Info.bin";
        private const String FILE_NAMES_MAP_FILE_NAME = "FileNamesMap.bin";
        private const String REPORTS_LIST_FILE_NAME = "ReportsList.dat";
        private const String REPORTS_LIST_RELATIVE_DIR = "Obvilix\\Obvilix Core 3\\Console\\Reports";
        private const String OLD_META_INFO_FILE_NAME = "MetaInfo.xml";

        private object m_ObjectLock = new object();

        #region Fields
        private Tracing m_Tracer = null;

        #endregion Fields

        #region Properties
        public Dictionary<ReportId, ReportInfo> Reports
        {
            get;
            private set;
        }

        #endregion Properties

        #region Constructors
        public ReportManager()
        {
            Reports = new Dictionary<ReportId, ReportInfo>();

            m_Tracer = new Tracing("CoreConsole", "ReportManager");

            ConsoleConfig.Initialize();

            LoadReportInfoList();
        }
        #endregion Constructors

        #region Utility methods
        /// <summary>
        /// Given Repository location, determine local path
        /// </summary>
        /// <param name="RepositoryLocation"></param>
        /// <returns></returns>
        private String GetLocalDirectoryFromRepositoryLocation(RepositoryLocation repoLocation)
        {
            string localDirectory = "";
            switch (repoLocation)
            {
                case RepositoryLocation.REPORTMANAGER:
                    localDirectory = ConsoleConfig.ReportsDir;

                    if (!Directory.Exists(localDirectory))
                    {
                        Directory.CreateDirectory(localDirectory);
                    }
                    break;
                default:
                    throw new ConsoleException("in GetDirectoryFromRepositoryLocation, invalid/unknown repoLocation");
            }

            return localDirectory;
        }

        /// <summary>
        /// Given report information, determines the LOCAL path of the physical location of the zip file storing the report.
        /// </summary>
        /// <param name="reportInfo"></param>
        /// <param name="reportPath"></param>
        /// <returns></returns>
        private Boolean GetReportPath(ReportInfo reportInfo, ref String reportPath)
        {
            reportPath = GetLocalDirectoryFromRepositoryLocation(reportInfo.RepositoryLocation);
            reportPath = Path.Combine(reportPath, (reportInfo.ReportId.ToString() + Obvilix.Console.Common.ConsoleConstants.ReportZipFileSuffix));
            return File.Exists(reportPath);
        }

        /// <summary>
        /// Given a report Id, determine the local path of the physical location of a report's zip file
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="reportPath"></param>
        /// <returns></returns>
        private Boolean GetReportPath(ReportId reportId, ref String reportPath)
        {
            return GetReportPath(Reports[reportId], ref reportPath);
        }

        private Boolean GetReportDir(ReportInfo reportInfo, ref String reportDir)
        {
            reportDir = GetLocalDirectoryFromRepositoryLocation(reportInfo.RepositoryLocation);
            return Directory.Exists(reportDir);
        }

        private Boolean GetReportDir(ReportId reportId, ref String reportDir)
        {
            return GetReportDir(Reports[reportId], ref reportDir);
        }

        /// <summary>
        /// Get the local path of the repository meta info list file
        /// </summary>
        /// <returns></returns>
        private String GetReportManagerMetaInfoPath()
        {
            string commonApplicationDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string parentDir = commonApplicationDataDir = Path.Combine(commonApplicationDataDir, REPORTS_LIST_RELATIVE_DIR);

            if (!Directory.Exists(parentDir))
            {
                Directory.CreateDirectory(parentDir);
            }
            commonApplicationDataDir = Path.Combine(parentDir, REPORTS_LIST_FILE_NAME);
            return commonApplicationDataDir;
        }

        private String TemporaryReportDirectory
        {
            get
            {
                string commonApplicationDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string parentDir = Path.Combine(commonApplicationDataDir, REPORTS_LIST_RELATIVE_DIR);
                return Path.Combine(parentDir, "temp");
            }
        }

        /// <summary>
        /// Get the temp path for the report.  This is the directory in which files can be placed just before finally checking it in
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        private String GetTempPathForReport(ReportId reportId)
        {
            return Path.Combine(this.TemporaryReportDirectory, reportId.ToString());
        }

        /// <summary>
        /// Get the local path of a report file
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public String GetReportPathForAttachment(ReportId reportId)
        {
            String reportPath = String.Empty;

            if (Reports.ContainsKey(reportId))
            {
                GetReportPath(Reports[reportId], ref reportPath);
            }
            return reportPath;
        }

        /// <summary>
        /// load the meta-info object from the meta info list file
        ///		The file that contains the repository's meta info list, is a serialized Dictionary object
        /// </summary>
        private void LoadReportInfoList()
        {
            string reportManagerMetaInfoFilename = GetReportManagerMetaInfoPath();

            // if the stored information does not exist, then exit.. nothing to load
            if (!File.Exists(reportManagerMetaInfoFilename))
            {
                m_Tracer.Trace("ReportManager is not able to find meta-info list");
                return;
            }

            // otherwise read the list from the binary file
            Stream s = new FileStream(reportManagerMetaInfoFilename, FileMode.Open);
            BinaryFormatter l_BinaryFormatter = new BinaryFormatter();
            
            Reports = l_BinaryFormatter.Deserialize(s) as Dictionary<ReportId, ReportInfo>;

            s.Close();
            ValidateReportsList();
        }

        /// <summary>
        /// Validate the report list against the contents of the local repository. (report may have been deleted off the disk)
        /// </summary>
        private void ValidateReportsList()
        {
            // first determine if any reports have been deleted.  in which case, this file will be out of date.
            ArrayList reportIdstoRemove = new ArrayList();
            String reportPath = String.Empty;

            foreach (ReportInfo reportInfo in Reports.Values)
            {

                if (!GetReportPath(reportInfo, ref reportPath))
                    reportIdstoRemove.Add(reportInfo.ReportId);
            }


            // now remove them from the arraylist
            foreach (ReportId reportId in reportIdstoRemove)
            {
                Reports.Remove(reportId);
            }
        }

        /// <summary>
        /// Saves the meta information on the repository's contents to a special file in the Config directory.  
        ///		This file is to allow us to search for files faster when we need to search keywords, etc.
        ///		Method: Serializes the boject to a file.
        /// </summary>
        private void SaveReportInfoList()
        {
            string reportManagerMetaInfoFilename = GetReportManagerMetaInfoPath();
            
            Stream st = new FileStream(reportManagerMetaInfoFilename, FileMode.Create);
            BinaryFormatter l_BinaryFormatter = new BinaryFormatter();
            l_BinaryFormatter.Serialize(st, Reports);
            st.Close();
        }

        private ReportInfo LoadReportInfo(String reportDir)
        {
            string reportMetaInfoFilename = Path.Combine(reportDir, META_INFO_FILE_NAME);

            // read the report info from the binary file
            Stream s = new FileStream(reportMetaInfoFilename, FileMode.Open);
            BinaryFormatter l_BinaryFormatter = new BinaryFormatter();
            ReportInfo metaInfo = l_BinaryFormatter.Deserialize(s) as ReportInfo;
            s.Close();
            metaInfo.TempDir = reportDir;

            return metaInfo;
        }

        /// <summary>
        /// save the report's meta-info object to the meta info file in the given directory
        /// </summary>
        private bool SaveReportInfo(ReportInfo reportInfo, String reportDir)
        {
            string reportMetaInfoFilename = Path.Combine(reportDir, META_INFO_FILE_NAME);

            // write the report info to the binary file
            Stream s = new FileStream(reportMetaInfoFilename, FileMode.Create);
            BinaryFormatter l_BinaryFormatter = new BinaryFormatter();
            l_BinaryFormatter.Serialize(s, reportInfo);
            s.Close();

            return true;
        }

        /// <summary>
        /// Binds only the types a file names map (a Dictionary of String to String) holds: the map comes
        /// from a report's archive, so any other type in it is refused before it is made.
        /// </summary>
        private sealed class FileNamesMapBinder : SerializationBinder
        {
            public override Type BindToType(String assemblyName, String typeName)
            {
                // Only mscorlib resolves, whichever version wrote the map; no other assembly is loaded.
                Type type = Type.GetType(typeName + ", " + assemblyName,
                    name => name.Name == "mscorlib" ? typeof(Object).Assembly : null,
                    (assembly, name, ignoreCase) => assembly == null ? null : assembly.GetType(name, false, ignoreCase), false);
                if (type == null || (type != typeof(Dictionary<String, String>) && type != typeof(KeyValuePair<String, String>)
                    && type != EqualityComparer<String>.Default.GetType()))
                {
                    throw new SerializationException("Unexpected type in file names map: " + typeName);
                }
                return type;
            }
        }

        private Boolean UpdateFileNamesMap(String fileNameHash, String fileName, ZipFile zip, String tempPath)
        {
            String fileNameHashMapPath = Path.Combine(tempPath, FILE_NAMES_MAP_FILE_NAME);
            try
            {
                Dictionary<String, String> fileNameHashMap = GetFileNamesMap(fileNameHashMapPath, zip);

                if (fileNameHashMap == null)
                    fileNameHashMap = new Dictionary<string, string>();

                fileNameHashMap.Add(fileNameHash, fileName);

                SaveFileNamesMap(fileNameHashMap, tempPath);

                if (zip.EntryFileNames.Contains(FILE_NAMES_MAP_FILE_NAME))
                {
                    zip.RemoveEntry(FILE_NAMES_MAP_FILE_NAME);
                }

                zip.UpdateFile(fileNameHashMapPath, ".");
            }
            catch (Exception e)
            {
                m_Tracer.Trace("Exception handled during ReportManager.UpdatefileNamesMap, returning false", e);
                return false;
            }
            return true;
        }

        private Dictionary<String, String> GetFileNamesMap(ZipFile zip)
        {
            String fileNameHashMapPath = Path.Combine(TemporaryReportDirectory, FILE_NAMES_MAP_FILE_NAME);
            Dictionary<String, String> fileNameHashMap = GetFileNamesMap(fileNameHashMapPath, zip);

            if (File.Exists(fileNameHashMapPath))
            {
                File.Delete(fileNameHashMapPath);
            }

            return fileNameHashMap;
        }

        private Dictionary<String, String> GetFileNamesMap(String fileNamesMapPath, ZipFile zip)
        {
            Dictionary<String, String> fileNamesMap = null;
            Stream fileNamesStream = null;

            try
            {
                if (zip.EntryFileNames.Contains(FILE_NAMES_MAP_FILE_NAME))
                {
                    BinaryFormatter l_BinaryFormatter = new BinaryFormatter() { Binder = new FileNamesMapBinder() };
                    fileNamesStream = new FileStream(fileNamesMapPath, FileMode.Create);

                    if (zip.ContainsEntry(FILE_NAMES_MAP_FILE_NAME))
                    {
                        zip[FILE_NAMES_MAP_FILE_NAME].Extract(fileNamesStream);
                        fileNamesStream.Seek(0, SeekOrigin.Begin);
                        fileNamesMap =
                            l_BinaryFormatter.Deserialize(fileNamesStream) as Dictionary<String, String>;
                        fileNamesStream.Close();
                        fileNamesStream = null;
                    }
                }
            }
            catch (Exception e)
            {
                m_Tracer.Warning("Exception during ReportManager.GetFileNamesMap()", e);
            }
            finally
            {
                if (fileNamesStream != null) fileNamesStream.Close();
            }
            return fileNamesMap;
        }

        private Boolean SaveFileNamesMap(Dictionary<String, String> fileNamesMap, String reportDir)
        {
            if (fileNamesMap == null || fileNamesMap.Count == 0)
            {
                return false;
            }

            String fileNamesMapPath = Path.Combine(reportDir, FILE_NAMES_MAP_FILE_NAME);
            Stream fileNamesMapStream = null,
                tempStream = null;
            Dictionary<String, String> fileNameMap = null;
            BinaryFormatter l_BinaryFormatter = new BinaryFormatter() { Binder = new FileNamesMapBinder() };

            try
            {
                // File might exist. 
                if (File.Exists(fileNamesMapPath))
                {
                    fileNamesMapStream = new FileStream(fileNamesMapPath, FileMode.Open);
                    // Deserialize
                    if ((fileNamesMapStream != null) && (fileNamesMapStream.Length > 0))
                        fileNameMap =
                            l_BinaryFormatter.Deserialize(fileNamesMapStream) as Dictionary<String, String>;

                    if (fileNamesMapStream != null) fileNamesMapStream.Close();
                    fileNamesMapStream = null;
                }
            }
            catch (Exception)
            {
                // Don't Care, go ahead and rewite the file.
                if (fileNamesMapStream != null) fileNamesMapStream.Close();
            }

            String iterKey = String.Empty;

            try
            {
                // Add only missing entries
                if (fileNameMap != null)
                {
                    // add only missing values
                    iterKey = String.Empty;
                    foreach (String key in fileNameMap.Keys)
                    {
                        iterKey = key.Clone() as String;
                        if (!fileNamesMap.ContainsKey(iterKey))
                        {
                            fileNamesMap.Add(iterKey, fileNameMap[key].Clone() as String);
                        }
                    }
                }

                fileNamesMapStream = new FileStream(fileNamesMapPath, FileMode.Create);
                l_BinaryFormatter.Serialize(fileNamesMapStream, fileNamesMap);
                fileNamesMapStream.Close();
                fileNamesMapStream = null;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (tempStream != null) tempStream.Close();
                if (fileNamesMapStream != null) fileNamesMapStream.Close();
            }
            return true;
        }

        private Dictionary<String, String> GetFileNamesMap(String reportDir)
        {
            String fileNamesMapPath = Path.Combine(reportDir, FILE_NAMES_MAP_FILE_NAME);
            Stream fileNamesMapStream = null;
            Dictionary<String, String> fileNameMap = null;

            try
            {
                if (File.Exists(fileNamesMapPath))
                {
                    BinaryFormatter l_BinaryFormatter = new BinaryFormatter() { Binder = new FileNamesMapBinder() };
                    fileNamesMapStream = new FileStream(fileNamesMapPath, FileMode.Open);
                    fileNameMap
                        = l_BinaryFormatter.Deserialize(fileNamesMapStream) as Dictionary<String, String>;
                    fileNamesMapStream.Close();
                    fileNamesMapStream = null;
                }
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (fileNamesMapStream != null) fileNamesMapStream.Close();
            }
            return fileNameMap;
        }

        /// <summary>
        /// Add item to Report collection
        /// </summary>
        /// <param name="reportInfo"></param>
        private void AddToReportsList(ReportInfo reportInfo)
        {
            Reports.Add(reportInfo.ReportId, reportInfo);
        }

        /// <summary>
        /// remove this item from the file
        /// </summary>
        /// <param name="reportId"></param>
        private void DeleteFromReportsList(ReportId reportId)
        {
            Reports.Remove(reportId);
            SaveReportInfoList();
        }

        /// <summary>
        /// update information in the report list.  specifically, the original load path
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="reportInfo"></param>
        private void UpdateReportsList(ReportInfo reportInfo)
        {
            Reports[reportInfo.ReportId] = reportInfo;
            SaveReportInfoList();
        }

        /// <summary>
        /// Trim any volume/drive letter AND swap all backward slashes to forward slashes
        /// </summary>
        /// <param name="pathName"></param>
        /// <returns></returns>
        private String TrimVolumeAndSwapSlashes(String pathName)
        {
            if (String.IsNullOrEmpty(pathName))
            {
                return pathName;
            }

            if (pathName.Length < 2)
            {
                return pathName.Replace('\\', '/');
            }
            string retVal = pathName;
            if ((pathName.Length > 2) && (pathName[1] == ':') && (pathName[2] == '\\'))
            {
                retVal = pathName.Substring(3);
            }

            // swap all backward slashes to forward
            retVal = retVal.Replace('\\', '/');
            return retVal;

        }

        #endregion Utility methods

        #region IReportManager Events

        private event System.EventHandler ReportNodeUpdatedEvent;
        event System.EventHandler IReportManagerEvents.ReportNodeUpdated
        {
            add { lock (m_ObjectLock) { ReportNodeUpdatedEvent += value; } }
            remove { lock (m_ObjectLock) { ReportNodeUpdatedEvent -= value; } }
        }

        private void RaiseReportNodeUpdatedEvent(ReportInfo reportInfo)
        {
            System.EventHandler handler = ReportNodeUpdatedEvent;
            if (handler != null)
            {
                ReportManagerEventArgs args = new ReportManagerEventArgs();
                if (reportInfo != null)
                {
                    args.ReportInfo = reportInfo.Clone();
                }
                else
                {
                    args.ReportInfo = null;
                }
                handler(this, args);
            }
        }

        private event System.EventHandler RepositoryUpdatedEvent;
        event System.EventHandler IReportManagerEvents.RepositoryUpdated
        {
            add { lock (m_ObjectLock) { RepositoryUpdatedEvent += value; } }
            remove { lock (m_ObjectLock) { RepositoryUpdatedEvent -= value; } }
        }

        private void RaiseRepositoryUpdatedEvent()
        {
            System.EventHandler handler = RepositoryUpdatedEvent;
            if (handler != null)
            {
                ReportManagerEventArgs args = new ReportManagerEventArgs();
                args.ReportInfo = null;
                handler(this, args);
            }
        }

        #endregion IReportManager Events

        #region IReportManager methods
        /// <summary>
        /// Create Report in the report manager's repository
        /// </summary>
        /// <param name="InitialReportInfo"></param>
        /// <returns> report id. Report manager returns Report ID on the create object and updates report id on the ReportInfo object provided as reference</returns>
        public void CreateReport(ref ReportInfo initialReportInfo)
        {
            CreateReport(ref initialReportInfo, null);
        }

        /// <summary>
        /// Create Report in the report manager's repository
        /// </summary>
        /// <param name="InitialReportInfo"></param>
        /// <returns> report id. Report manager returns Report ID on the create object and updates report id on the ReportInfo object provided as reference</returns>
        public void CreateReport(ref ReportInfo initialReportInfo, String tempDir)
        {
            m_Tracer.Assert(initialReportInfo != null, "CreateReport");

            if (String.IsNullOrEmpty(tempDir))
            {
                tempDir = GetTempPathForReport(initialReportInfo.ReportId);
            }

            initialReportInfo.TempDir = tempDir;
            if (!Directory.Exists(initialReportInfo.TempDir))
            {
                Directory.CreateDirectory(initialReportInfo.TempDir);
            }

            initialReportInfo.ReportState = EReportState.NOT_CHECKED_IN;
            AddToReportsList(initialReportInfo);
            RaiseReportNodeUpdatedEvent(initialReportInfo);
        }

        /// <summary>
        /// Mark Report as checked in in report manager repository.
        /// </summary>
        /// <param name="reportInfo"></param>
        /// <returns></returns>
        public void CheckinReport(ref ReportInfo reportInfo, Boolean deleteTempDir)
        {
            m_Tracer.Assert(reportInfo != null, "CheckinReport");
            if (!Reports.ContainsKey(reportInfo.ReportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_INFO);
            }
            Boolean checkingInAgain = (reportInfo.ReportState == EReportState.CHECKED_IN);

            if (checkingInAgain)
            {
                throw new ConsoleException(ERR_CANNOT_CHECKIN_SAME_REPORT);
            }
            else
            {
                reportInfo.ReportState = EReportState.CHECKED_IN;
            }

            // Update the ReportInfoList's information too
            Reports[reportInfo.ReportId].ReportState = reportInfo.ReportState;

            // save the report's metainformation to the directory
            SaveReportInfo(reportInfo, reportInfo.TempDir);

            // get the local path of the report zip file that should do the checking in for us
            String sReportPath = String.Empty;
            GetReportPath(reportInfo, ref sReportPath);

            // any files that we found in the temp directory, escape names of those files and copy the information into new zip
            String[] fileList = Directory.GetFiles(reportInfo.TempDir, "*.*", SearchOption.AllDirectories);
            Dictionary<String, String> fileNameHashMap = new Dictionary<string, string>();
            foreach (String fileName in fileList)
            {
                String escapedFileName = EscapeFileName(Path.GetFileName(fileName));
                String pathWithEscapedFileName = Path.Combine(Path.GetDirectoryName(fileName), escapedFileName);
                if (!pathWithEscapedFileName.Equals(fileName, StringComparison.CurrentCultureIgnoreCase))
                {
                    File.Copy(fileName, pathWithEscapedFileName, true);

                    fileNameHashMap.Add(escapedFileName, Path.GetFileName(fileName));
                    if (File.Exists(fileName))
                    {
                        File.Delete(fileName);
                    }
                }
            }

            // Save escaped file names map into the report directory.
            SaveFileNamesMap(fileNameHashMap, reportInfo.TempDir);

            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(reportInfo.TempDir);
                // And save the file
                zip.Save(sReportPath);
            }

            //serialize the update our own internal list so we know this file has its meta info is on the disk
            SaveReportInfoList();
            RaiseReportNodeUpdatedEvent(reportInfo);

            if (deleteTempDir)
            {
                Directory.Delete(reportInfo.TempDir, true);
            }
        }

        /// <summary>
        /// Get report information
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public ReportInfo GetReportInfo(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "GetReportInfo");
            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }
            return Reports[reportId];
        }

        /// <summary>
        /// Update report information
        /// </summary>
        /// <param name="reportInfo"></param>
        /// <returns></returns>
        public void UpdateReportInfo(ReportInfo reportInfo)
        {
            m_Tracer.Assert(reportInfo != null, "UpdateReportInfo");

            String reportPath = String.Empty;
            if (!Reports.ContainsKey(reportInfo.ReportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_INFO);
            }

            if (!GetReportPath(reportInfo.ReportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }


            String reportMetaInfoFilename = Path.Combine(this.TemporaryReportDirectory, META_INFO_FILE_NAME);
            Stream metaInfoStream = new FileStream(reportMetaInfoFilename, FileMode.Create);
            BinaryFormatter l_BinaryFormatter = new BinaryFormatter();
            l_BinaryFormatter.Serialize(metaInfoStream, reportInfo);
            metaInfoStream.Close();

            // put the ReportInfo object in the zipfile, overwriting any existing meta info it may have
            using (ZipFile zip = ZipFile.Read(reportPath))
            {
                zip.RemoveEntry(META_INFO_FILE_NAME);
                zip.UpdateFile(reportMetaInfoFilename, ".");
                zip.Save();
            }
            File.Delete(reportMetaInfoFilename);

            // update reports list
            UpdateReportsList(reportInfo);
            RaiseReportNodeUpdatedEvent(reportInfo);
        }

        /// <summary>
        /// Delete Report form report manager's repository
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public void DeleteReport(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "DeleteReport");

            ReportInfo reportInfo;
            if (!Reports.TryGetValue(reportId, out reportInfo))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // Delete backing file if it is still there.
            if (reportInfo.ReportState == EReportState.CHECKED_IN)
            {
                String reportPath = String.Empty;
                if (!GetReportPath(reportId, ref reportPath))
                {
                    throw new ConsoleException(ERR_INVALID_REPORT_PATH);
                }
                else
                {
                    bool bDelete = false;
                    int nTrial = 0;
                    // Windows not releasing file immediately after zip operation. So added five retries
                    do
                    {
                        try
                        {
                            File.Delete(reportPath);
                            bDelete = true;
                        }
                        catch (System.Exception ex)
                        {
                            m_Tracer.Trace("\r\n#####******Error deleting report file.#####******", ex);
                            Thread.Sleep(500);
                        }
                        nTrial++;
                    } while ((!bDelete) && (nTrial < 5));
                }
            }
            RaiseReportNodeUpdatedEvent(reportInfo);
            RaiseRepositoryUpdatedEvent();
            DeleteFromReportsList(reportId);
        }

        /// <summary>
        /// Extract report contents
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns>The ReportInfo object extracted from report manager. </returns>
        public ReportInfo ExtractReport(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "ExtractReport 1");
            return ExtractReport(reportId, GetTempPathForReport(reportId));
        }

        /// <summary>
        /// Extract report contents in to specified temp directory
        /// </summary>
        /// <param name="reportId">The ReportId whose contents are to be extracted</param>
        /// <param name="tempDir">The path to folder where the contents of report are to be extracted</param>
        /// <returns>The ReportInfo object extracted from report manager. </returns>
        public ReportInfo ExtractReport(ReportId reportId, String tempDir)
        {
            m_Tracer.Assert(reportId != null, "ExtractReport 2");
            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            if (String.IsNullOrEmpty(tempDir))
            {
                tempDir = GetTempPathForReport(reportId);
            }

            // clean out the temp directory first
            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }

            // recreate it again, and extract the file into it
            Directory.CreateDirectory(tempDir);

            // note which file/path the report is stored as
            ReportInfo extractedReportInfo = Reports[reportId];
            String sReportPath = String.Empty;
            if (!GetReportPath(extractedReportInfo, ref sReportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            // extract the zip file into the directory
            using (ZipFile zip = ZipFile.Read(sReportPath))
            {
                zip.ExtractAll(tempDir, ExtractExistingFileAction.OverwriteSilently);
            }

            // restore the file names that had been escaped.
            Dictionary<String, String> escapedToOrigFileNamesMap = GetFileNamesMap(tempDir);
            if (escapedToOrigFileNamesMap != null)
            {
                String[] fileList = Directory.GetFiles(tempDir, "*.*", SearchOption.AllDirectories);
                foreach (String fileName in fileList)
                {
                    String escapedName = Path.GetFileName(fileName);
                    if (escapedToOrigFileNamesMap.ContainsKey(escapedName))
                    {
                        String origPath = Path.Combine(Path.GetDirectoryName(fileName), escapedToOrigFileNamesMap[escapedName]);
                        File.Copy(fileName, origPath);
                        if (File.Exists(fileName) && !escapedName.Equals(extractedReportInfo.BaseHtmlFilename))
                        {
                            File.Delete(fileName);
                        }
                    }
                }
            }

            // finally, deserialize the 'metainfo' and return it
            extractedReportInfo = LoadReportInfo(tempDir);
            return extractedReportInfo;
        }

        public void MoveReportWithinRepository(ReportId reportId, RepositoryLocation newLocation)
        {
            m_Tracer.Assert(reportId != null, "MoveReportWithinRepository 1");
            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            // note which file/path the report is stored as
            ReportInfo extractedReportInfo = Reports[reportId];

            String sReportPath = String.Empty;
            if (!GetReportPath(reportId, ref sReportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            extractedReportInfo.RepositoryLocation = newLocation;
            String newReportPath = GetLocalDirectoryFromRepositoryLocation(newLocation);
            newReportPath = Path.Combine(newReportPath, Path.GetFileName(sReportPath));

            // move the zip file into the new directory
            File.Move(sReportPath, newReportPath);

            UpdateReportInfo(extractedReportInfo);
            RaiseRepositoryUpdatedEvent();
        }

        /// <summary>
        /// Get list of report files for a given report
        /// </summary>
        /// <param name="reportId"></param>
        /// <returns></returns>
        public IEnumerable<String> GetReportFiles(ReportId reportId)
        {
            m_Tracer.Assert(reportId != null, "GetReportFiles");
            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }
            List<String> listFiles = new List<string>();

            ReportInfo extractedReportInfo = Reports[reportId];
            String sReportPath = String.Empty;
            if (!GetReportPath(extractedReportInfo, ref sReportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            using (ZipFile zip = ZipFile.Read(sReportPath))
            {
                Dictionary<String, String> fileNamesMap = GetFileNamesMap(zip);
                String fileName;
                foreach (String entryFileName in zip.EntryFileNames)
                {
                    // SKIP
                    // 1. Names Map File
                    // 2. Directory entries
                    if (!entryFileName.Equals(FILE_NAMES_MAP_FILE_NAME) && !entryFileName.EndsWith("/"))
                    {
                        if (fileNamesMap != null)
                        {
                            fileName = Path.GetFileName(entryFileName);
                            if (fileNamesMap.ContainsKey(fileName))
                            {
                                fileName = Path.Combine(Path.GetDirectoryName(entryFileName), fileNamesMap[fileName]);
                                listFiles.Add(fileName);
                                continue;
                            }
                        }
                        listFiles.Add(entryFileName);
                    }
                }
            }
            return listFiles;
        }

        public void AddFileContents(ReportId reportId, String fileContents, String destFilepathInReport)
        {
            String tempTextFilesDir = Path.Combine(GetTempPathForReport(reportId), "t");
            Directory.CreateDirectory(tempTextFilesDir);
            String tempFileName = Path.GetFileName(destFilepathInReport);
            String tempTextFilesDirInReport = Path.GetDirectoryName(destFilepathInReport);
            String tempFilepath = Path.Combine(tempTextFilesDir, tempFileName);
            File.WriteAllText(tempFilepath, fileContents);

            AddFile(reportId, tempFilepath, tempTextFilesDirInReport);

            File.Delete(tempFilepath);
            Directory.Delete(tempTextFilesDir);
        }

        /// <summary>
        /// Add a temporary file to a report.
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="sourceFilePath"></param>
        /// <param name="destPathInReport"></param>
        public void AddFile(ReportId reportId, String sourceFilePath, String destPathInReport)
        {
            m_Tracer.Assert(reportId != null, "AddFile1");
            m_Tracer.Assert(!String.IsNullOrEmpty(sourceFilePath), "AddFile2");
            m_Tracer.Assert(destPathInReport != null, "AddFile3");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            String trimmedDestPath = TrimVolumeAndSwapSlashes(destPathInReport);
            if ( ! trimmedDestPath.EndsWith("/") )
            {
                throw new ConsoleException("You cannot specify file name in 'destFilePathInReport' parameter. Only support for directories is available.");
            }

            String reportPath = String.Empty;
            if (!GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            String escapedFileName = EscapeFileName(Path.GetFileName(sourceFilePath));
            String pathWithEscapedFileName = Path.Combine(Path.GetDirectoryName(sourceFilePath), escapedFileName);
            if (pathWithEscapedFileName.Equals(sourceFilePath, StringComparison.CurrentCultureIgnoreCase))
            {
                using (ZipFile zip = ZipFile.Read(reportPath))
                {
                    zip.AddFile(sourceFilePath, trimmedDestPath);
                    zip.Save();
                }
            }
            else
            {
                File.Copy(sourceFilePath, pathWithEscapedFileName, true);

                using (ZipFile zip = ZipFile.Read(reportPath))
                {
                    String fileNameHashMapPath = TemporaryReportDirectory + Guid.NewGuid().ToString("B");

                    if (Directory.Exists(fileNameHashMapPath))
                    {
                        Directory.Delete(fileNameHashMapPath, true);
                    }

                    Directory.CreateDirectory(fileNameHashMapPath);

                    UpdateFileNamesMap(escapedFileName, Path.GetFileName(sourceFilePath), zip, fileNameHashMapPath);
                    zip.AddFile(pathWithEscapedFileName, trimmedDestPath);
                    zip.Save();

                    if (Directory.Exists(fileNameHashMapPath))
                    {
                        // Delete the temp directory.
                        Directory.Delete(fileNameHashMapPath, true);
                    }
                }

                if (File.Exists(pathWithEscapedFileName))
                {
                    File.Delete(pathWithEscapedFileName);
                }
            }

            // ask the > VIEWER < to reload 
            RaiseReportNodeUpdatedEvent(Reports[reportId]);
            RaiseRepositoryUpdatedEvent();
        }

        static private String EscapeFileName(String unescapedName)
        {
            if (String.IsNullOrEmpty(unescapedName))
            {
                return unescapedName;
            }

            // escape to SHA1 Hash followed by extension, if we do not think, this will be URI Friendly.
            String escapedName = unescapedName.Replace(" ", "_");
            if (Uri.IsWellFormedUriString(escapedName, UriKind.RelativeOrAbsolute))
            {
                return unescapedName;
            }

            String newName = String.Empty;
            String fileExtension = Path.GetExtension(unescapedName);

            System.Text.UnicodeEncoding encoding = new System.Text.UnicodeEncoding();

            // Store the source in a byte array
            byte[] bytes = encoding.GetBytes(unescapedName);
            System.Security.Cryptography.SHA1CryptoServiceProvider md5 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            newName = System.BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", String.Empty);
            return newName + fileExtension;
        }

        /// <summary>
        /// Deletes a file from a report.
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="filePathInReport"></param>
        public void DeleteFile(ReportId reportId, String filePathInReport)
        {
            m_Tracer.Assert(reportId != null, "DeleteFile 1");
            m_Tracer.Assert(filePathInReport != null, "DeleteFile 2");
            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            String reportPath = String.Empty;
            if (!GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            using (ZipFile zip = ZipFile.Read(reportPath))
            {
                String fileName = Path.GetFileName(filePathInReport);
                String directoryNameInReport = Path.GetDirectoryName(filePathInReport);
                String escapedFilePathInReport =
                    TrimVolumeAndSwapSlashes(Path.Combine(directoryNameInReport, EscapeFileName(fileName)));
                if (!zip.EntryFileNames.Contains(escapedFilePathInReport))
                {
                    throw new ConsoleException(ERR_FILE_NOT_FOUND);
                }
                else
                {
                    zip.RemoveEntry(escapedFilePathInReport);
                    zip.Save();
                }
            }

            // ask the > VIEWER < to reload 
            RaiseReportNodeUpdatedEvent(Reports[reportId]);
            RaiseRepositoryUpdatedEvent();
        }

        /// <summary>
        /// Extracts a file from a report.  caller is expected to uniquely create the target directory first.
        /// </summary>
        /// <param name="reportId"></param>
        /// <param name="filePathInReport"></param>
        /// <param name="targetDirectory"></param>
        public void ExtractFile(ReportId reportId, String filePathInReport, String targetDirectory)
        {
            m_Tracer.Assert(reportId != null, "ExtractFile 1");
            m_Tracer.Assert(!String.IsNullOrEmpty(filePathInReport), "ExtractFile 2");
            m_Tracer.Assert(!String.IsNullOrEmpty(targetDirectory), "ExtractFile 3");

            if (!Reports.ContainsKey(reportId))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_ID);
            }

            if (!Directory.Exists(targetDirectory))
            {
                Directory.CreateDirectory(targetDirectory);
            }

            String reportPath = String.Empty;
            if (!GetReportPath(reportId, ref reportPath))
            {
                throw new ConsoleException(ERR_INVALID_REPORT_PATH);
            }

            // Extract the file...
            String newFilePath = Path.Combine(targetDirectory, Path.GetFileName(filePathInReport));
            Stream newFileStream = new FileStream(newFilePath, FileMode.Create);
            using (ZipFile zip = ZipFile.Read(reportPath))
            {
                if (!zip.EntryFileNames.Contains(filePathInReport))
                {
                    throw new ConsoleException(ERR_FILE_NOT_FOUND);
                }
                zip[filePathInReport].Extract(newFileStream);
            }

            newFileStream.Close();
        }

        public Boolean UpgradeOldReport(String oldReportZipPath, ref ReportInfo initialReportInfo)
        {
            m_Tracer.Assert(!String.IsNullOrEmpty(oldReportZipPath), "UpgradeOldReport1");
            m_Tracer.Assert(initialReportInfo != null, "UpgradeOldReport2");
            if (String.IsNullOrEmpty(oldReportZipPath) || !File.Exists(oldReportZipPath))
            {
                throw new ConsoleException(ERR_INVALID_OLD_REPORT_PATH + " Path: " + oldReportZipPath);
            }

            String oldReportZipName = Path.GetFileNameWithoutExtension(oldReportZipPath);

            // assume temp folder is set in while creating initialReportInfo object
            if (String.IsNullOrEmpty(initialReportInfo.TempDir))
            {
                initialReportInfo.TempDir = GetTempPathForReport(initialReportInfo.ReportId);
            }

            String tempDir = initialReportInfo.TempDir;

            if (Directory.Exists(tempDir))
            {
                Directory.Delete(tempDir, true);
            }

            Directory.CreateDirectory(tempDir);

            // extract all format files
            using (ZipFile zip = ZipFile.Read(oldReportZipPath))
            {
                zip.ExtractAll(tempDir, ExtractExistingFileAction.OverwriteSilently);
            }

            // report specific xml file. format must be: 'reportName'.MetaInfo.xml
            // read this file and set initialReportInfo properties
            String xmlFileName = oldReportZipName + "." + OLD_META_INFO_FILE_NAME;
            String oldMetaInfoFileName = Path.Combine(tempDir, xmlFileName);

            XmlDocument doc = new XmlDocument();

            doc.Load(oldMetaInfoFileName);

            XmlNode reportNameNode = doc.SelectSingleNode(NODE_REPORTNAME);
            XmlNode productIdNode = doc.SelectSingleNode(NODE_PRODUCTID);
            XmlNodeList listOfActionIdNode = doc.SelectNodes(NODE_ACTIONID);
            XmlNode xmlfileNameNode = doc.SelectSingleNode(NODE_XMLFILENAME);
            XmlNode htmlfileNameNode = doc.SelectSingleNode(NODE_HTMLFILENAME);
            XmlNode reportIdNode = doc.SelectSingleNode(NODE_REPORTID);

            initialReportInfo.DisplayName = (reportNameNode.Attributes["value"]).Value;
            initialReportInfo.Creator = new ProductId((productIdNode.Attributes["value"]).Value);

            ReportId reportId = new ReportId((reportIdNode.Attributes["value"]).Value);
            if (Reports.ContainsKey(reportId))
            {
                DeleteReport(reportId);
            }
            initialReportInfo.ReportId = reportId;

            if ((listOfActionIdNode != null) && (listOfActionIdNode.Count > 0))
            {
                ActionId actionId = null;
                String tempAction;
                String tempActionProductId;
                String tempActionId;
                foreach (XmlNode node in listOfActionIdNode)
                {
                    if (node.Attributes != null && node.Attributes.Count > 0)
                    {
                        tempAction = node.Attributes["value"].Value;
                        tempActionProductId = tempAction.Substring(0, tempAction.IndexOf(":"));
                        tempActionId = tempAction.Substring(tempAction.IndexOf(":") + 1);
                        actionId = new ActionId(new ProductId(tempActionProductId), tempActionId);
                        // add actionId to reportInfo
                        initialReportInfo.Actions.Add(actionId);
                    }
                }
            }

            initialReportInfo.Actions.Add(ObvilixCoreConstants.emailReportActionId);
            initialReportInfo.Actions.Add(ObvilixCoreConstants.printReportActionId);

            ActionId exportActionId = new ActionId(initialReportInfo.Creator, ObvilixCoreConstants.standardExportReportActionName);
            initialReportInfo.Actions.Add(exportActionId);

            // add RawDataFilename
            initialReportInfo.RawDataFilename = (xmlfileNameNode.Attributes["value"]).Value;
            // add HtmlFileName
            initialReportInfo.BaseHtmlFilename = (htmlfileNameNode.Attributes["value"]).Value;

            // mark as upgraded
            initialReportInfo.IsUpgraded = true;

            // save the report's metainformation to the directory
            SaveReportInfo(initialReportInfo, initialReportInfo.TempDir);
            File.Delete(oldMetaInfoFileName);

            String reportPath = String.Empty;

            initialReportInfo.ReportState = EReportState.CHECKED_IN;

            // update reports list
            AddToReportsList(initialReportInfo);

            GetReportPath(initialReportInfo, ref reportPath);

            using (ZipFile zip = new ZipFile())
            {
                zip.AddDirectory(initialReportInfo.TempDir);
                // And save the file
                zip.Save(reportPath);
            }

            //serialize the update our own internal list so we know this file has its meta info is on the disk
            SaveReportInfoList();
            RaiseReportNodeUpdatedEvent(initialReportInfo);

            Directory.Delete(initialReportInfo.TempDir, true);

            return true;
        }
        #endregion IReportManager methods

        #region IReportManager xml strings

        // OLD REPORT XML FILE FORMAT
        // ObvilixEnterpriseConsole_ReportMetaInformation
        // ReportName
        // Productid
        // ReportId
        // ActionId
        // XmlFilename
        // HtmlFilename
        private const String NODE_REPORTNAME = "ObvilixEnterpriseConsole_ReportMetaInformation/ReportName";
        private const String NODE_PRODUCTID = "ObvilixEnterpriseConsole_ReportMetaInformation/Productid";
        private const String NODE_REPORTID = "ObvilixEnterpriseConsole_ReportMetaInformation/ReportId";
        private const String NODE_ACTIONID = "ObvilixEnterpriseConsole_ReportMetaInformation/ActionId";
        private const String NODE_XMLFILENAME = "ObvilixEnterpriseConsole_ReportMetaInformation/XmlFilename";
        private const String NODE_HTMLFILENAME = "ObvilixEnterpriseConsole_ReportMetaInformation/HtmlFilename";
        #endregion IReportManager xml strings
    }
}
