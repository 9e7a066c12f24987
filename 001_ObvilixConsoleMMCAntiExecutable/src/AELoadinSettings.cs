/*
 * Prepares the Anti-Executable data folder under the shared application data directory, writing
 * out files taken from AEResourceManager. The constructor first sets the path fields in
 * InitMembers, then writes the config XML, report images and XSLT, then each of three SQL scripts.
 * The config and SQL files are written only when absent. The images are saved on every
 * construction, and the XSLT is rewritten when it is absent or its length differs from the value
 * set in InitMembers. Every resource is read through AEResourceManager, so its Initialize must run
 * before this class is constructed.
 */
using System;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Drawing;
using System.Text;
using System.Xml;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class AELoadinSettings
    {
        #region Members

        string m_AEDataDir = null;
        string m_AEConsoleDir = null;
        string m_AeXsltFileFullPath=null;
        string m_AeXsltDirPath=null;
        Tracing m_Tracer;
        /// <summary>
        /// Expected byte length of the XSLT file, set in InitMembers and compared with the length
        /// on disk to decide whether to rewrite it.
        /// </summary>
        long m_AeCurrentXsltFileSize;

        #endregion

        #region Constructor
        public AELoadinSettings()
        {
            this.m_Tracer = new Tracing("AntiExecutableLoadin", "AELoadinSettings");

            // Must come before the Ensure calls, which build their paths from these fields; with
            // null fields, a concatenation like m_AEDataDir + "AEConfig.xml" would yield just the
            // file name.
            InitMembers();

            EnsureAEConfigFilesExist();
            // Each script path is handled on its own, so one missing script is restored without
            // touching the others.
            EnsureAESqlFilesExist(AELoadinConstants.SQLCreateFilePath );
            EnsureAESqlFilesExist(AELoadinConstants.SQLUpgradeFilePath );
            EnsureAESqlFilesExist(AELoadinConstants.SQLStoredProcFilePath );
        }

        /// <summary>
        /// The resource key is the file name without its extension, so a path ending in Setup.sql
        /// looks up the resource Setup. An existing file is never replaced, and a missing,
        /// non-string or empty resource writes nothing.
        /// </summary>
        private void EnsureAESqlFilesExist(string strFilePath)
        {
            if (!File.Exists(strFilePath))
            {
                string strDir = Path.GetDirectoryName(strFilePath);
                if (!Directory.Exists(strDir))
                {
                    Directory.CreateDirectory(strDir);
                }
            }


            // Checked again here, after the parent folder has been ensured.
            if (!File.Exists(strFilePath))
            {
                string strResource = Path.GetFileNameWithoutExtension(strFilePath);
                object oFiles = AEResourceManager.GetObject(strResource);

                if (oFiles != null)
                {
                    if (oFiles.GetType() == typeof(string))
                    {
                        string strContent = (string)oFiles;
                        if (strContent.Length > 0)
                        {
                            // Encoding.Unicode writes the script as UTF-16 with a byte order mark,
                            // and append=false replaces any file of that name.
                            StreamWriter sqlFile = new StreamWriter(strFilePath, false, Encoding.Unicode);
                            sqlFile.Write(strContent);
                            sqlFile.Close();
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Public, so calling it again resets every path field and the expected XSLT length. All
        /// paths are rooted at CommonApplicationData.
        /// </summary>
        public void InitMembers()
        { 
            m_Tracer.Trace("InitMembers");
            m_AEDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + 
  
                "\\Obvilix\\Obvilix Core 3\\Loadins\\Anti-Executable\\";

            // The XSLT folder sits inside the data folder, and the report format file sits inside
            // it.
            m_AeXsltDirPath = m_AEDataDir + "Xslt\\\\";
            m_AeXsltFileFullPath = m_AeXsltDirPath + "AeConsoleReportFormat.xslt";
            // The console folder is a sibling of the Loadins tree; in the code shown it is read
            // only through AEConsoleDir.
            m_AEConsoleDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Obvilix\\Obvilix Core 3\\Console\\";

            m_AeCurrentXsltFileSize = 104930;
            
        }
        #endregion
        #region Properties

        public string AEDataDir
        {
            get { return m_AEDataDir; }
        }

        public string AEConsoleDir
        {
            get { return m_AEConsoleDir; }
        }


        public string AEXsltFileFullPath
        {
            get
            {
                return m_AeXsltFileFullPath;
            }
        }


      

        #endregion

        #region Init Settings Files

        /// <summary>
        /// Handles three kinds of file by different rules: AEConfig.xml only when missing, the
        /// images on every call, and the XSLT when it is missing or has an unexpected length.
        /// </summary>
        private void EnsureAEConfigFilesExist()
        {
            m_Tracer.Trace("AELoadinSettings::EnsureAEConfigFilesExist");

            string AEConfigFile = this.m_AEDataDir +
                "AEConfig.xml";
            
            if (!File.Exists(AEConfigFile))
            {
                string strDir = Path.GetDirectoryName(AEConfigFile);
                if (!Directory.Exists(strDir))
                {
                    Directory.CreateDirectory(strDir);
                }
            }

            if (!File.Exists(AEConfigFile))
            {
                // The resource must be a non-empty string for anything to be written.
                object xmlFiles = AEResourceManager.GetObject("AEConfig");
                if (xmlFiles.GetType() == typeof(string))
                {
                    string xmlContent = (string)xmlFiles;
                    if (xmlContent.Length > 0)
                    {
                        // WriteRaw copies the resource text unchanged, so the file holds exactly
                        // the embedded XML, encoded as UTF-16.
                        XmlTextWriter xmlFile = new XmlTextWriter(AEConfigFile, Encoding.Unicode);
                        xmlFile.WriteRaw(xmlContent);
                        xmlFile.Close();
                    }
                }
            }

            //images directory and bitmaps
            string strImagesDir = this.m_AEDataDir +
            @"Images\";

            string strLogoFile = strImagesDir + "Anti-ExecutableLogo.jpg";
            // The images folder is ensured separately because it is a subfolder that may be
            // missing even when AEConfig.xml exists.
            if (!Directory.Exists(strImagesDir))
            {
                Directory.CreateDirectory(strImagesDir);
            }
            // Images are saved without checking for existing files, so earlier copies are
            // overwritten and the folder follows the current resources on every construction.
            Bitmap defaultLogoBitmap = (Bitmap)AEResourceManager.GetObject("AEEConsole_Logo");
            defaultLogoBitmap.Save(strLogoFile);

            Bitmap bottom = (Bitmap)AEResourceManager.GetObject("Bottom");
            bottom.Save(strImagesDir + "Bottom.gif");
            Bitmap bottomLeft = (Bitmap)AEResourceManager.GetObject("BottomLeft");
            bottomLeft.Save(strImagesDir + "BottomLeft.gif");
            Bitmap bottomRight = (Bitmap)AEResourceManager.GetObject("BottomRight");
            bottomRight.Save(strImagesDir + "BottomRight.gif");
            Bitmap leftSide = (Bitmap)AEResourceManager.GetObject("LeftSide");
            leftSide.Save(strImagesDir + "LeftSide.gif");
            Bitmap rightSide = (Bitmap)AEResourceManager.GetObject("RightSide");
            rightSide.Save(strImagesDir + "RightSide.gif");
            Bitmap spacer = (Bitmap)AEResourceManager.GetObject("spacer");
            spacer.Save(strImagesDir + "spacer.gif");
            Bitmap top = (Bitmap)AEResourceManager.GetObject("Top");
            top.Save(strImagesDir + "Top.gif");
            Bitmap topLeft = (Bitmap)AEResourceManager.GetObject("TopLeft");
            topLeft.Save(strImagesDir + "TopLeft.gif");
            Bitmap topRight = (Bitmap)AEResourceManager.GetObject("TopRight");
            topRight.Save(strImagesDir + "TopRight.gif");
            Bitmap print = (Bitmap)AEResourceManager.GetObject("print");
            print.Save(strImagesDir + "print.gif");

            Bitmap ObvilixAntiExecutable = (Bitmap)AEResourceManager.GetObject("ObvilixAnti_Executable");
            ObvilixAntiExecutable.Save(strImagesDir + "ObvilixAnti-Executable.jpg");


            //xslt directory
            if (!Directory.Exists(m_AeXsltDirPath))
            {
                Directory.CreateDirectory(m_AeXsltDirPath);
            }

            
            // For example, a file on disk of exactly 104930 bytes is kept, while any other length,
            // or a missing file, sets the flag and the file is written again from the resource.
            bool bCreateXsltFile = false;
            if (File.Exists(m_AeXsltFileFullPath))
            {
                FileInfo fi = new FileInfo(m_AeXsltFileFullPath);
                long size = fi.Length;
                if (size != m_AeCurrentXsltFileSize)
                {
                    bCreateXsltFile = true;
                }
            }
            else
            {
                bCreateXsltFile = true;
            }
            if (bCreateXsltFile)
            {
                object xmlFilesAEConsoleReportFormat = AEResourceManager.GetObject("AeConsoleReportFormat");
                if (xmlFilesAEConsoleReportFormat.GetType() == typeof(string))
                {
                    string xmlContent = (string)xmlFilesAEConsoleReportFormat;
                    if (xmlContent.Length > 0)
                    {
                        // XmlTextWriter replaces any existing file at this path with the resource
                        // text.
                        XmlTextWriter xmlFile = new XmlTextWriter(m_AeXsltFileFullPath, Encoding.Unicode);
                        xmlFile.WriteRaw(xmlContent);
                        xmlFile.Close();
                    }
                }
            }
        }
        #endregion

    }


}
