/*
 * Modal dialog that collects a name and a from/to date range for a new report. The report-type
 * constructor records the names of existing reports, picks a title by report type, and proposes a
 * free name built from today's month, day and year plus that title. On Load, the captions and
 * title are replaced with resource strings and every date picker is reset to now. OK validates the
 * name and range in a fixed order, widens the range to whole days, and only then sets
 * DialogResult.OK. Callers read ReportName, FromDateTime and ToDateTime afterwards.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class NewReportDialog : CoreForm
    {
        /// <summary>
        /// Display names of existing reports. It stays null when the parameterless constructor is
        /// used, which is why the OK handler checks for null before the duplicate test.
        /// </summary>
        private List<string> m_reportsNameList;
        /// <summary>
        /// Only stored and returned through OnlineDBAccess; nothing in this class reads it.
        /// </summary>
        private bool m_bOnlineDBAccess;

        #region UI Controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.DateTimePicker dtPic_ReportFrom;
        private System.Windows.Forms.Label lbl_ReportDate;
        private System.Windows.Forms.Label lbl_ReportName;
        private System.Windows.Forms.TextBox txtBox_ReportName;
        private System.Windows.Forms.DateTimePicker dtPic_ReportDate;
        private System.Windows.Forms.Label lbl_ReportFrom;
        private System.Windows.Forms.Label lbl_ReportTo;
        private System.Windows.Forms.DateTimePicker dtPic_ReportTo;
        #endregion UI Controls

        #region Init UI and Destroy Resources
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The date values set here are overwritten by InitUI on Load. The Report
        /// To picker is added to the form itself and placed over groupBox3 rather than inside it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NewReportDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbl_ReportDate = new System.Windows.Forms.Label();
            this.lbl_ReportName = new System.Windows.Forms.Label();
            this.txtBox_ReportName = new System.Windows.Forms.TextBox();
            this.dtPic_ReportDate = new System.Windows.Forms.DateTimePicker();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lbl_ReportFrom = new System.Windows.Forms.Label();
            this.dtPic_ReportFrom = new System.Windows.Forms.DateTimePicker();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lbl_ReportTo = new System.Windows.Forms.Label();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.dtPic_ReportTo = new System.Windows.Forms.DateTimePicker();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbl_ReportDate);
            this.groupBox1.Controls.Add(this.lbl_ReportName);
            this.groupBox1.Controls.Add(this.txtBox_ReportName);
            this.groupBox1.Controls.Add(this.dtPic_ReportDate);
            this.groupBox1.Location = new System.Drawing.Point(12, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(265, 75);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // lbl_ReportDate
            // 
            this.lbl_ReportDate.AutoSize = true;
            this.lbl_ReportDate.Location = new System.Drawing.Point(6, 50);
            this.lbl_ReportDate.Name = "lbl_ReportDate";
            this.lbl_ReportDate.Size = new System.Drawing.Size(68, 13);
            this.lbl_ReportDate.TabIndex = 2;
            this.lbl_ReportDate.Text = "Report Date:";
            // 
            // lbl_ReportName
            // 
            this.lbl_ReportName.AutoSize = true;
            this.lbl_ReportName.Location = new System.Drawing.Point(6, 21);
            this.lbl_ReportName.Name = "lbl_ReportName";
            this.lbl_ReportName.Size = new System.Drawing.Size(73, 13);
            this.lbl_ReportName.TabIndex = 2;
            this.lbl_ReportName.Text = "Report Name:";
            // 
            // txtBox_ReportName
            // 
            this.txtBox_ReportName.Location = new System.Drawing.Point(115, 17);
            this.txtBox_ReportName.MaxLength = 149;
            this.txtBox_ReportName.Name = "txtBox_ReportName";
            this.txtBox_ReportName.Size = new System.Drawing.Size(138, 20);
            this.txtBox_ReportName.TabIndex = 1;
            this.txtBox_ReportName.TextChanged += new System.EventHandler(this.txtBox_ReportName_TextChanged);
            // 
            // dtPic_ReportDate
            // 
            this.dtPic_ReportDate.CustomFormat = "MM/dd/yyyy";
            this.dtPic_ReportDate.Enabled = false;
            this.dtPic_ReportDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtPic_ReportDate.Location = new System.Drawing.Point(115, 46);
            this.dtPic_ReportDate.Name = "dtPic_ReportDate";
            this.dtPic_ReportDate.Size = new System.Drawing.Size(138, 20);
            this.dtPic_ReportDate.TabIndex = 0;
            this.dtPic_ReportDate.Value = new System.DateTime(2007, 11, 12, 19, 4, 9, 133);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lbl_ReportFrom);
            this.groupBox2.Controls.Add(this.dtPic_ReportFrom);
            this.groupBox2.Location = new System.Drawing.Point(11, 90);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(265, 72);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            // 
            // lbl_ReportFrom
            // 
            this.lbl_ReportFrom.AutoSize = true;
            this.lbl_ReportFrom.Location = new System.Drawing.Point(7, 22);
            this.lbl_ReportFrom.Name = "lbl_ReportFrom";
            this.lbl_ReportFrom.Size = new System.Drawing.Size(68, 13);
            this.lbl_ReportFrom.TabIndex = 2;
            this.lbl_ReportFrom.Text = "Report From:";
            // 
            // dtPic_ReportFrom
            // 
            this.dtPic_ReportFrom.CustomFormat = "MM/dd/yyyy";
            this.dtPic_ReportFrom.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtPic_ReportFrom.Location = new System.Drawing.Point(116, 18);
            this.dtPic_ReportFrom.Name = "dtPic_ReportFrom";
            this.dtPic_ReportFrom.Size = new System.Drawing.Size(138, 20);
            this.dtPic_ReportFrom.TabIndex = 0;
            this.dtPic_ReportFrom.Value = new System.DateTime(2007, 11, 12, 19, 4, 9, 148);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lbl_ReportTo);
            this.groupBox3.Location = new System.Drawing.Point(12, 168);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(265, 71);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            // 
            // lbl_ReportTo
            // 
            this.lbl_ReportTo.AutoSize = true;
            this.lbl_ReportTo.Location = new System.Drawing.Point(6, 23);
            this.lbl_ReportTo.Name = "lbl_ReportTo";
            this.lbl_ReportTo.Size = new System.Drawing.Size(58, 13);
            this.lbl_ReportTo.TabIndex = 2;
            this.lbl_ReportTo.Text = "Report To:";
            // 
            // btn_Ok
            // 
            this.btn_Ok.Location = new System.Drawing.Point(106, 252);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(75, 23);
            this.btn_Ok.TabIndex = 3;
            this.btn_Ok.Text = "Ok";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(202, 252);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 3;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // dtPic_ReportTo
            // 
            this.dtPic_ReportTo.CustomFormat = "MM/dd/yyyy";
            this.dtPic_ReportTo.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtPic_ReportTo.Location = new System.Drawing.Point(127, 187);
            this.dtPic_ReportTo.Name = "dtPic_ReportTo";
            this.dtPic_ReportTo.Size = new System.Drawing.Size(138, 20);
            this.dtPic_ReportTo.TabIndex = 0;
            this.dtPic_ReportTo.Value = new System.DateTime(2007, 11, 12, 19, 4, 9, 195);
            // 
            // NewReportDialog
            // 
            this.AcceptButton = this.btn_Ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(287, 282);
            this.Controls.Add(this.dtPic_ReportTo);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewReportDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "New Report";
            this.Load += new System.EventHandler(this.NewReportDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// Leaves m_reportsNameList null and the name box empty, so no duplicate check or default
        /// name applies.
        /// </summary>
        public NewReportDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs from Load, after either constructor, so its resource title replaces any report-type
        /// title the constructor set. The default name already built from that earlier title is
        /// left unchanged. The disabled Report Date picker only shows the current date.
        /// </summary>
        private void InitUI()
        {
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            dtPic_ReportDate.Value = DateTime.Now;
            dtPic_ReportFrom.Value = DateTime.Now;
            dtPic_ReportTo.Value = DateTime.Now;

            btn_Ok.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_btnOk");
            btn_Cancel.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_btnCancel");
            
            lbl_ReportName.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_lblRepName");
            lbl_ReportDate.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_lblRepDate");
            lbl_ReportFrom.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_lblRepFrom");
            lbl_ReportTo.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_lblRepTo");
            
            this.Text = AEResourceManager.GetString("tag_aeui_NewRptDlg_Title");
            
            this.txtBox_ReportName.Focus();
            return;
        }

        public NewReportDialog(IEnumerable<ReportInfo> currentConsoleReports, ActionId reportType)
        {
            InitializeComponent();

            this.txtBox_ReportName.Focus();

            this.m_reportsNameList = new List<string>();
            
            foreach (ReportInfo reportInfo in currentConsoleReports)
            {
                m_reportsNameList.Add(reportInfo.DisplayName);
            }

            // Chooses the title by report action id. An id matching none of these leaves the
            // designer title "New Report", which then becomes part of the default name.
            if (reportType.Equals(AELoadinConstants.TEMReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_TEMode");
            }
            else if (reportType.Equals(AELoadinConstants.AEReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_WksReport_SubTitle");
            }
            else if (reportType.Equals(AELoadinConstants.LocalControlListReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_LCLReport_SubTitle");
            }
            else if (reportType.Equals(AELoadinConstants.CCLFileReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_CCLFileReport_SubTitle");
            }
            else if (reportType.Equals(AELoadinConstants.CCLPublisherReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_CCLPublisherReport_SubTitle");
            }
            else if (reportType.Equals(AELoadinConstants.MostViolatedProgReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_MVPReportName");
            }
            else if (reportType.Equals(AELoadinConstants.MostViolatedMachineReportActionId))
            {
                this.Text = AEResourceManager.GetString("tag_wlv_MVMReportName");
            }

            // Must come after the title selection, because the generated name ends with this.Text.
            this.txtBox_ReportName.Text = this.GetUniqueReportName();
        }
        
        private string GetUniqueReportName()
        {
            string strReportName;
            int Id = 1;
            DateTime currentDate = DateTime.Now;

            // The numbers are unpadded and in month-day-year order, each followed by a dash. For
            // example, month 3 and day 7 give "3-7-", then the four-digit year, a dash, and the
            // title.
            strReportName = string.Format("{0}-{1}-{2}-", currentDate.Month, currentDate.Day, currentDate.Year);
            strReportName += this.Text;
            
            string strTmpReportName;
            strTmpReportName = strReportName;
            // Tries the base name, then "base (1)", "base (2)" and so on. If base and "base (1)"
            // are both taken, the first pass sets "base (1)" and Id 2, the second sets "base (2)"
            // and Id 3, and the third finds that name free and returns it.
            while (true)
            {
                // Check if the report is present in the Console
                bool isReportNamePresentInReportsList = false;

                // List.Contains uses default case-sensitive string equality, unlike the
                // case-insensitive comparison in IsReportNameExists.
                if (m_reportsNameList.Contains(strTmpReportName))
                {
                    isReportNamePresentInReportsList = true;
                }

                // If it is not found than Id is Available
                if (!isReportNamePresentInReportsList)
                    break;

                // Otherwise increment Report Id.
                strTmpReportName = strReportName + " (" + Id.ToString() + ")";
                ++Id;
            }
            return strTmpReportName;
        }
        #endregion Init UI and Destroy Resources

        #region Public Properties
        public string ReportName
        {
            get
            {
                return this.txtBox_ReportName.Text;
            }
        }

        /// <summary>
        /// After a successful OK, this is midnight of the chosen day.
        /// </summary>
        public DateTime FromDateTime
        {
            get
            {
                return dtPic_ReportFrom.Value;
            }
        }

        /// <summary>
        /// After a successful OK, this is the current time when the chosen day is today, otherwise
        /// 23:59:59 of that day.
        /// </summary>
        public DateTime ToDateTime
        {
            get
            {
                return dtPic_ReportTo.Value;
            }
        }

        public bool OnlineDBAccess
        {
            get
            {
                return m_bOnlineDBAccess; 
            }
            set
            {
                m_bOnlineDBAccess = value; 
            }
        }
        #endregion Public Properties

        #region Events
        /// <summary>
        /// btn_Cancel also carries DialogResult.Cancel and is the form's CancelButton, so the
        /// dialog returns Cancel, and Escape triggers the same path.
        /// </summary>
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
            return;
        }

        /// <summary>
        /// Rejects characters not allowed in file names as soon as they are typed or pasted, so the
        /// box never keeps them.
        /// </summary>
        private void txtBox_ReportName_TextChanged(object sender, EventArgs e)
        {
            char[] badFileNameChars = Path.GetInvalidFileNameChars();
            
            if (txtBox_ReportName.Text.IndexOfAny(badFileNameChars) != -1)
            {
                string strMsg = AEResourceManager.GetString("tag_ReportNameHasBadChar");
                MessageBox.Show(this, strMsg, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                //Recover Previous State
                int iBadIndex = txtBox_ReportName.Text.IndexOfAny(badFileNameChars);
                // Splitting on every bad character and rejoining removes all of them. For example,
                // "ab/c" has its first bad index at 2 and becomes "abc". Assigning Text raises
                // this handler again, but the text is then clean, so it goes no further.
                txtBox_ReportName.Text = string.Join("", txtBox_ReportName.Text.Split(badFileNameChars));
                // Puts the caret back where the first bad character was after the text was replaced.
                txtBox_ReportName.Select(iBadIndex, 0); //caret location
                txtBox_ReportName.Focus();
            }
        }

        /// <summary>
        /// Linear search using a current-culture, case-insensitive comparison, so "Report" matches
        /// an existing "report".
        /// </summary>
        private bool IsReportNameExists(string i_strReportName)
        {
            bool isReportNameExists = false;

            foreach (string strReportName in this.m_reportsNameList)
            {
                if (strReportName.Equals(i_strReportName, StringComparison.CurrentCultureIgnoreCase))
                {
                    isReportNameExists = true;
                    break;
                }
            }
            return isReportNameExists;
        }

        /// <summary>
        /// Checks run in a fixed order. Each failure shows a message, moves focus and returns
        /// without closing, leaving DialogResult unset.
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            string strTmp = "";
            // The trimmed text is written back so the box and ReportName hold the same value that
            // was validated.
            string strReportName = this.txtBox_ReportName.Text.Trim();
            this.txtBox_ReportName.Text = strReportName;

            if (string.IsNullOrEmpty(strReportName))
            {
                strTmp = AEResourceManager.GetString("tag_EnterReportName");
                MessageBox.Show(this, strTmp, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.txtBox_ReportName.Focus();
                return;
            }

            // If Report Names list exists
            if (this.m_reportsNameList != null && this.m_reportsNameList.Count > 0 && IsReportNameExists(strReportName))
            {
                strTmp = string.Format(AEResourceManager.GetString("tag_ReportNameExistsAlready"), strReportName);
                MessageBox.Show(this, strTmp, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.txtBox_ReportName.Focus();
                this.txtBox_ReportName.SelectAll();
                return;
            }

            // Validation for Report name exceeding Windows max length.
            if (strReportName.Length >= 150)
            {
                // MaxLength of 149 only limits typing. Text set from code, such as the generated
                // default name, can be longer, so 150 or more characters is rejected here.
                strTmp = AEResourceManager.GetString("tag_RepNoti_PathOrNameTooLong");
                MessageBox.Show(this, strTmp, AEResourceManager.GetString("tag_RepNoti_DlgCaption"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.txtBox_ReportName.Focus();
                this.txtBox_ReportName.SelectAll();
                return;
            }

            // Compares dates only, so a From and To on the same day always pass, whatever their
            // times.
            if (dtPic_ReportTo.Value.Date < dtPic_ReportFrom.Value.Date)
            {
                strTmp = AEResourceManager.GetString("tag_EndBeforeStartError");
                MessageBox.Show(this, strTmp, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.dtPic_ReportTo.Focus();
                this.dtPic_ReportTo.Select();
                return;
            }

            // From becomes midnight before the future-date test below, so it stays at midnight
            // even if that test rejects the click.
            dtPic_ReportFrom.Value = new DateTime(dtPic_ReportFrom.Value.Year, dtPic_ReportFrom.Value.Month, dtPic_ReportFrom.Value.Day, 0, 0, 0);
            DateTime currentDate = DateTime.Now;
            // If the end day is today, it keeps the current time. A past day is stretched to
            // 23:59:59, and a day after today is refused.
            if (currentDate.Date == dtPic_ReportTo.Value.Date)
            {
                dtPic_ReportTo.Value = new DateTime(dtPic_ReportTo.Value.Year, dtPic_ReportTo.Value.Month, dtPic_ReportTo.Value.Day, currentDate.Hour, currentDate.Minute, currentDate.Second);
            }
            else if (currentDate.Date > dtPic_ReportTo.Value.Date)
            {
                dtPic_ReportTo.Value = new DateTime(dtPic_ReportTo.Value.Year, dtPic_ReportTo.Value.Month, dtPic_ReportTo.Value.Day, 23, 59, 59);
            }
            else
            {
                strTmp = AEResourceManager.GetString("tag_nrd_EndDateError");
                MessageBox.Show(this, strTmp, AEResourceManager.GetString("tag_ErrorMsgBoxTitle"),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.dtPic_ReportTo.Focus();
                this.dtPic_ReportTo.Select();

                return;
            }
            // Reached only when every check passes; this is the only place DialogResult.OK is set.
            this.DialogResult = DialogResult.OK;
            this.Close();
            return;
        }

        private void NewReportDialog_Load(object sender, EventArgs e)
        {
            this.InitUI();
            return;
        }
        #endregion Events
    }
}
