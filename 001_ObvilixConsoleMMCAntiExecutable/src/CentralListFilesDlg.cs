using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// The Files page of the central list editor: one row per file. Adding scans the chosen files
    /// (AEScanner's ScanEcl, as the Publishers page scans folders), removing refuses files that a
    /// policy still uses, and editing a comment records it by signature. Changes are kept until
    /// AntiExecutableCentralList saves them (RemovedFileId, NewlyAddedFilesInfoFromFiles,
    /// ModifiedFileInfo).
    /// </summary>
    public class CentralListFilesDlg : Form
    {
        private const string ColFileName = "FileName";
        private const string ColFileVersion = "FileVersion";
        private const string ColDate = "Date";
        private const string ColPublishers = "Publishers";
        private const string ColProductName = "ProductName";
        private const string ColHash = "Hash";
        private const string ColComment = "Comment";

        private Tracing m_Tracer = new Tracing("Anti-Executable", "CentralListFilesDlg");
        private readonly Dictionary<string, ColumnInfo> _ColumnInfo;
        private readonly ICoreConsole OwnerConsole;
        private readonly ProductInfo ProductInfo;
        private readonly AntiExecutableCentralList _AECentralList;

        private Dictionary<string, FileInformation> _LastAddedFileInfo = new Dictionary<string, FileInformation>();
        private readonly List<NewlyAddedFilesInfo> _NewlyAddedFilesInfo = new List<NewlyAddedFilesInfo>();
        private readonly List<string> _RemovedFileInfo = new List<string>();
        private readonly List<int> _RemovedFileId = new List<int>();
        private readonly Dictionary<string, string> _ModifiedFileInfo = new Dictionary<string, string>();

        private DataGridView dgvFiles;
        private Button btnAdd;
        private Button btnRemove;

        public event FilesAddedEventHandler FilesAdded;
        public event FilesRemovedEventHandler FilesRemoved;
        public event FilesModifiedEventHandler FilesModified;

        public CentralListFilesDlg(Dictionary<string, ColumnInfo> columnInfo, ICoreConsole ownerConsole, ProductInfo productInfo, AntiExecutableCentralList aeCentralList)
        {
            _ColumnInfo = columnInfo ?? new Dictionary<string, ColumnInfo>();
            OwnerConsole = ownerConsole;
            ProductInfo = productInfo;
            _AECentralList = aeCentralList;
            InitializeComponent();
        }

        private void AddColumn(string name, string headerTag, bool readOnly)
        {
            DataGridViewTextBoxColumn column = new DataGridViewTextBoxColumn();
            column.Name = name;
            column.HeaderText = AEResourceManager.GetString(headerTag);
            column.ReadOnly = readOnly;
            ColumnInfo info;
            if (_ColumnInfo.TryGetValue(name, out info))
            {
                column.Width = info.Width;
                column.Visible = info.Visible;
            }
            this.dgvFiles.Columns.Add(column);
        }

        private void InitializeComponent()
        {
            this.dgvFiles = new DataGridView();
            this.btnAdd = new Button();
            this.btnRemove = new Button();
            this.SuspendLayout();
            this.dgvFiles.AllowUserToAddRows = false;
            this.dgvFiles.AllowUserToDeleteRows = false;
            this.dgvFiles.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.dgvFiles.Location = new Point(8, 8);
            this.dgvFiles.Size = new Size(560, 330);
            AddColumn(ColFileName, "tag_Report_FileName", true);
            AddColumn(ColFileVersion, "tag_column_FileVersion", true);
            AddColumn(ColDate, "tag_Report_TimeStamp", true);
            AddColumn(ColPublishers, "tag_column_Publisher", true);
            AddColumn(ColProductName, "tag_column_ProductName", true);
            AddColumn(ColHash, "tag_Report_Hash", true);
            AddColumn(ColComment, "tag_Report_Desc", false);
            this.dgvFiles.CellValueChanged += new DataGridViewCellEventHandler(this.dgvFiles_CellValueChanged);
            this.dgvFiles.SelectionChanged += delegate { this.btnRemove.Enabled = this.dgvFiles.SelectedRows.Count > 0; };
            this.btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnAdd.Location = new Point(412, 346);
            this.btnAdd.Size = new Size(75, 23);
            this.btnAdd.Text = AEResourceManager.GetString("tag_common_btnAdd");
            this.btnAdd.Click += new EventHandler(this.btnAdd_Click);
            this.btnRemove.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnRemove.Location = new Point(493, 346);
            this.btnRemove.Size = new Size(75, 23);
            this.btnRemove.Text = AEResourceManager.GetString("tag_common_btnRemove");
            this.btnRemove.Enabled = false;
            this.btnRemove.Click += new EventHandler(this.btnRemove_Click);
            this.ClientSize = new Size(576, 377);
            this.Controls.AddRange(new Control[] { this.dgvFiles, this.btnAdd, this.btnRemove });
            this.FormBorderStyle = FormBorderStyle.None;
            this.Text = AEResourceManager.GetString("tag_common_AddFiles");
            this.ResumeLayout(false);
        }

        #region Properties

        public Dictionary<string, FileInformation> LastAddedFileInfo
        {
            get { return _LastAddedFileInfo; }
        }

        public List<NewlyAddedFilesInfo> NewlyAddedFilesInfoFromFiles
        {
            get { return _NewlyAddedFilesInfo; }
        }

        /// <summary>
        /// Signatures of the rows removed since the last save.
        /// </summary>
        public List<string> RemovedFileInfo
        {
            get { return _RemovedFileInfo; }
        }

        /// <summary>
        /// Ids of the stored files removed since the last save.
        /// </summary>
        public List<int> RemovedFileId
        {
            get { return _RemovedFileId; }
        }

        /// <summary>
        /// Comments changed since the last save, keyed by signature.
        /// </summary>
        public Dictionary<string, string> ModifiedFileInfo
        {
            get { return _ModifiedFileInfo; }
        }

        #endregion

        #region Methods

        private bool ContainsSignature(string signature)
        {
            return this.dgvFiles.Rows.Cast<DataGridViewRow>().Any(r => string.Equals(((FileInformation)r.Tag).Signature, signature, StringComparison.OrdinalIgnoreCase));
        }

        internal void AddCentralListFileInfo(List<FileInformation> lstFileInfo)
        {
            foreach (FileInformation fileInfo in lstFileInfo)
            {
                if (fileInfo == null || ContainsSignature(fileInfo.Signature))
                {
                    continue;
                }
                int index = this.dgvFiles.Rows.Add(fileInfo.FileName, fileInfo.Version, fileInfo.EntryAddedTime,
                                                   fileInfo.PublisherInfo != null ? fileInfo.PublisherInfo.Name : string.Empty,
                                                   fileInfo.ProductName, fileInfo.Signature, fileInfo.Comment);
                this.dgvFiles.Rows[index].Tag = fileInfo;
            }
        }

        internal void AddCentralListFileInfo(Dictionary<string, FileInformation> dictFileInfo)
        {
            AddCentralListFileInfo(new List<FileInformation>(dictFileInfo.Values));
        }

        /// <summary>
        /// Drops the rows of files signed by the removed publishers (their removal is stored with
        /// the publisher's).
        /// </summary>
        internal void RemovePublisherFiles(List<string> removedPublishers)
        {
            if (removedPublishers == null)
            {
                return;
            }
            foreach (DataGridViewRow row in this.dgvFiles.Rows.Cast<DataGridViewRow>().ToList())
            {
                FileInformation fileInfo = (FileInformation)row.Tag;
                if (fileInfo.PublisherInfo != null && removedPublishers.Contains(fileInfo.PublisherInfo.Name))
                {
                    _RemovedFileInfo.Add(fileInfo.Signature);
                    this.dgvFiles.Rows.Remove(row);
                }
            }
        }

        /// <summary>
        /// Writes the grid's column widths and visibility back into the console configuration.
        /// </summary>
        internal void UpdatedColumnInfo()
        {
            foreach (DataGridViewColumn column in this.dgvFiles.Columns)
            {
                ColumnInfo info;
                if (!_ColumnInfo.TryGetValue(column.Name, out info))
                {
                    info = new ColumnInfo();
                    info.Name = column.Name;
                    _ColumnInfo.Add(column.Name, info);
                }
                info.Width = column.Width;
                info.Visible = column.Visible;
            }
        }

        #endregion

        #region Event Handlers

        private void btnAdd_Click(object sender, EventArgs e)
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Multiselect = true;
            if (openDlg.ShowDialog(ForegroundWindow.Instance) != DialogResult.OK || openDlg.FileNames.Length == 0)
            {
                return;
            }

            UpdatePolicyInfo updatePolicyInfo = null;
            if (_AECentralList.PolicyNameToId != null)
            {
                UpdatePolicy updatePolicyDlg = new UpdatePolicy(false, _AECentralList.PolicyNameToId);
                if (OwnerConsole.ShowDialog(updatePolicyDlg) == DialogResult.OK)
                {
                    updatePolicyInfo = updatePolicyDlg.UpdatePolicyInfo;
                }
            }

            string comment = String.Format(AEResourceManager.GetString("tag_column_Comment"), _AECentralList.UserName, DateTime.Now.ToShortDateString());
            _LastAddedFileInfo = new Dictionary<string, FileInformation>();
            PleaseWaitHandler.ShowPleaseWaitDialog();
            try
            {
                foreach (string path in openDlg.FileNames)
                {
                    IntPtr outputECL = IntPtr.Zero;
                    AELoadinConstants.ScanEcl(path, true, false, true, 1, comment, ref outputECL);
                    string ecl = string.Empty;
                    if (outputECL != IntPtr.Zero)
                    {
                        ecl = Marshal.PtrToStringBSTR(outputECL);
                        AELoadinConstants.SysFreeString(outputECL);
                    }
                    foreach (ECLItem eclItem in CentralListPublishersDlg.GetECLItemsFromXML(ecl))
                    {
                        if (string.IsNullOrEmpty(eclItem.Signature) || ContainsSignature(eclItem.Signature) || _LastAddedFileInfo.ContainsKey(eclItem.Signature))
                        {
                            continue;
                        }
                        FileInformation fileInfo = new FileInformation();
                        fileInfo.Signature = eclItem.Signature;
                        fileInfo.FileName = eclItem.FileName;
                        fileInfo.PathName = eclItem.PathName;
                        if (!string.IsNullOrEmpty(eclItem.Publisher))
                        {
                            fileInfo.PublisherInfo = new PublisherInformation() { Name = eclItem.Publisher, SerialNumber = eclItem.SerialNumber };
                        }
                        fileInfo.ProductName = eclItem.ProductName;
                        fileInfo.Version = (eclItem.FileVersion != null && eclItem.FileVersion.Length > 50) ? eclItem.FileVersion.Substring(0, 50) : eclItem.FileVersion;
                        fileInfo.EntryAddedTime = eclItem.DateAdded;
                        fileInfo.Trusted = eclItem.Trusted;
                        fileInfo.Type = eclItem.Type;
                        fileInfo.Comment = eclItem.Comment;
                        fileInfo.UserName = _AECentralList.UserName;
                        fileInfo.ComputerName = Environment.MachineName;
                        _LastAddedFileInfo.Add(fileInfo.Signature, fileInfo);
                    }
                }

                if (_LastAddedFileInfo.Count > 0)
                {
                    AddCentralListFileInfo(_LastAddedFileInfo);
                    NewlyAddedFilesInfo newFilesInfo = new NewlyAddedFilesInfo();
                    newFilesInfo.NewlyAddedFiles = _LastAddedFileInfo;
                    newFilesInfo.UpdatePolicyInfo = updatePolicyInfo;
                    _NewlyAddedFilesInfo.Add(newFilesInfo);
                    _AECentralList.ApplyEnabled = true;
                    if (FilesAdded != null)
                    {
                        FilesAdded(sender, e);
                    }
                }
                else
                {
                    OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_ItemAlreadyExist_Message"),
                                                AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            finally
            {
                PleaseWaitHandler.ClosePleaseWaitDialog();
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            List<DataGridViewRow> rows = this.dgvFiles.SelectedRows.Cast<DataGridViewRow>().ToList();
            if (rows.Count == 0)
            {
                return;
            }
            if (DialogResult.Yes != OwnerConsole.ShowMessageBox(AEResourceManager.GetString("tag_CentralList_FileRemoveConfirmation"),
                                                                 AEResourceManager.GetString("tag_CentralList_DeleteTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                return;
            }

            // Stored files that a policy still uses stay.
            List<int> storedIds = rows.Select(r => ((FileInformation)r.Tag).FileId).Where(id => id != 0).ToList();
            if (storedIds.Count > 0)
            {
                InUseFileInfo inUse = new CentralListFileManager(OwnerConsole, ProductInfo).GetInUseFileInfo(storedIds);
                if (inUse != null && inUse.PolicyNames != null && inUse.PolicyNames.Count > 0)
                {
                    CCLRemovedItemMsgDlg removedItemMsgDlg = new CCLRemovedItemMsgDlg(inUse.PolicyNames.Select(p => "\n- " + p).ToList());
                    OwnerConsole.ShowDialog(removedItemMsgDlg);
                    return;
                }
            }

            foreach (DataGridViewRow row in rows)
            {
                FileInformation fileInfo = (FileInformation)row.Tag;
                if (fileInfo.FileId != 0)
                {
                    _RemovedFileId.Add(fileInfo.FileId);
                }
                _RemovedFileInfo.Add(fileInfo.Signature);
                _ModifiedFileInfo.Remove(fileInfo.Signature);
                this.dgvFiles.Rows.Remove(row);
            }
            _AECentralList.ApplyEnabled = true;
            if (FilesRemoved != null)
            {
                FilesRemoved();
            }
        }

        private void dgvFiles_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || this.dgvFiles.Columns[e.ColumnIndex].Name != ColComment)
            {
                return;
            }
            DataGridViewRow row = this.dgvFiles.Rows[e.RowIndex];
            FileInformation fileInfo = row.Tag as FileInformation;
            if (fileInfo == null)
            {
                return;
            }
            fileInfo.Comment = Convert.ToString(row.Cells[e.ColumnIndex].Value);
            if (fileInfo.FileId != 0)
            {
                _ModifiedFileInfo[fileInfo.Signature] = fileInfo.Comment;
                _AECentralList.ApplyEnabled = true;
                if (FilesModified != null)
                {
                    FilesModified(sender, e);
                }
            }
        }

        #endregion
    }
}
