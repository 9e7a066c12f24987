namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class AEWksUserCredentialDlg
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AEWksUserCredentialDlg));
            this.lbl_AEWksUserCredentialDlgDesc = new System.Windows.Forms.Label();
            this.grBox_AEWksUserCredentialDlgDesc = new System.Windows.Forms.GroupBox();
            this.textBox_UserName = new System.Windows.Forms.TextBox();
            this.textBox_Domain = new System.Windows.Forms.TextBox();
            this.lbl_UserName = new System.Windows.Forms.Label();
            this.lbl_Domain = new System.Windows.Forms.Label();
            this.radBtn_DomainAcc = new System.Windows.Forms.RadioButton();
            this.radBtn_LocalWksAcc = new System.Windows.Forms.RadioButton();
            this.btn_OK = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.grBox_AEWksUserCredentialDlgDesc.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_AEWksUserCredentialDlgDesc
            // 
            this.lbl_AEWksUserCredentialDlgDesc.Location = new System.Drawing.Point(12, 12);
            this.lbl_AEWksUserCredentialDlgDesc.Name = "lbl_AEWksUserCredentialDlgDesc";
            this.lbl_AEWksUserCredentialDlgDesc.Size = new System.Drawing.Size(360, 65);
            this.lbl_AEWksUserCredentialDlgDesc.TabIndex = 0;
            this.lbl_AEWksUserCredentialDlgDesc.Text = resources.GetString("lbl_AEWksUserCredentialDlgDesc.Text");
            // 
            // grBox_AEWksUserCredentialDlgDesc
            // 
            this.grBox_AEWksUserCredentialDlgDesc.Controls.Add(this.textBox_UserName);
            this.grBox_AEWksUserCredentialDlgDesc.Controls.Add(this.textBox_Domain);
            this.grBox_AEWksUserCredentialDlgDesc.Controls.Add(this.lbl_UserName);
            this.grBox_AEWksUserCredentialDlgDesc.Controls.Add(this.lbl_Domain);
            this.grBox_AEWksUserCredentialDlgDesc.Controls.Add(this.radBtn_DomainAcc);
            this.grBox_AEWksUserCredentialDlgDesc.Controls.Add(this.radBtn_LocalWksAcc);
            this.grBox_AEWksUserCredentialDlgDesc.Location = new System.Drawing.Point(12, 82);
            this.grBox_AEWksUserCredentialDlgDesc.Name = "grBox_AEWksUserCredentialDlgDesc";
            this.grBox_AEWksUserCredentialDlgDesc.Size = new System.Drawing.Size(356, 156);
            this.grBox_AEWksUserCredentialDlgDesc.TabIndex = 1;
            this.grBox_AEWksUserCredentialDlgDesc.TabStop = false;
            this.grBox_AEWksUserCredentialDlgDesc.Text = "Workstation Account Credentials";
            // 
            // textBox_UserName
            // 
            this.textBox_UserName.Location = new System.Drawing.Point(114, 119);
            this.textBox_UserName.MaxLength = 20;
            this.textBox_UserName.Name = "textBox_UserName";
            this.textBox_UserName.Size = new System.Drawing.Size(236, 20);
            this.textBox_UserName.TabIndex = 5;
            // 
            // textBox_Domain
            // 
            this.textBox_Domain.Location = new System.Drawing.Point(114, 92);
            this.textBox_Domain.MaxLength = 255;
            this.textBox_Domain.Name = "textBox_Domain";
            this.textBox_Domain.Size = new System.Drawing.Size(236, 20);
            this.textBox_Domain.TabIndex = 3;
            // 
            // lbl_UserName
            // 
            this.lbl_UserName.Location = new System.Drawing.Point(17, 119);
            this.lbl_UserName.Name = "lbl_UserName";
            this.lbl_UserName.Size = new System.Drawing.Size(91, 23);
            this.lbl_UserName.TabIndex = 4;
            this.lbl_UserName.Text = "&User Name:";
            // 
            // lbl_Domain
            // 
            this.lbl_Domain.Location = new System.Drawing.Point(17, 92);
            this.lbl_Domain.Name = "lbl_Domain";
            this.lbl_Domain.Size = new System.Drawing.Size(91, 23);
            this.lbl_Domain.TabIndex = 2;
            this.lbl_Domain.Text = "Do&main:";
            // 
            // radBtn_DomainAcc
            // 
            this.radBtn_DomainAcc.Location = new System.Drawing.Point(17, 49);
            this.radBtn_DomainAcc.Name = "radBtn_DomainAcc";
            this.radBtn_DomainAcc.Size = new System.Drawing.Size(207, 24);
            this.radBtn_DomainAcc.TabIndex = 1;
            this.radBtn_DomainAcc.TabStop = true;
            this.radBtn_DomainAcc.Text = "&Domian Account";
            this.radBtn_DomainAcc.UseVisualStyleBackColor = true;
            this.radBtn_DomainAcc.CheckedChanged += new System.EventHandler(this.radBtn_DomainAcc_CheckedChanged);
            // 
            // radBtn_LocalWksAcc
            // 
            this.radBtn_LocalWksAcc.Location = new System.Drawing.Point(17, 25);
            this.radBtn_LocalWksAcc.Name = "radBtn_LocalWksAcc";
            this.radBtn_LocalWksAcc.Size = new System.Drawing.Size(230, 24);
            this.radBtn_LocalWksAcc.TabIndex = 0;
            this.radBtn_LocalWksAcc.TabStop = true;
            this.radBtn_LocalWksAcc.Text = "&Local Workstation Account";
            this.radBtn_LocalWksAcc.UseVisualStyleBackColor = true;
            this.radBtn_LocalWksAcc.CheckedChanged += new System.EventHandler(this.radBtn_LocalWksAcc_CheckedChanged);
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(212, 245);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 2;
            this.btn_OK.Text = "&OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(293, 245);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 3;
            this.btn_Cancel.Text = "&Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // AEWksUserCredentialDlg
            // 
            this.AcceptButton = this.btn_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(381, 278);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.grBox_AEWksUserCredentialDlgDesc);
            this.Controls.Add(this.lbl_AEWksUserCredentialDlgDesc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AEWksUserCredentialDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Anti-Executable";
            this.grBox_AEWksUserCredentialDlgDesc.ResumeLayout(false);
            this.grBox_AEWksUserCredentialDlgDesc.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label lbl_AEWksUserCredentialDlgDesc;
        private System.Windows.Forms.GroupBox grBox_AEWksUserCredentialDlgDesc;
        private System.Windows.Forms.TextBox textBox_UserName;
        private System.Windows.Forms.TextBox textBox_Domain;
        private System.Windows.Forms.Label lbl_UserName;
        private System.Windows.Forms.Label lbl_Domain;
        private System.Windows.Forms.RadioButton radBtn_DomainAcc;
        private System.Windows.Forms.RadioButton radBtn_LocalWksAcc;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Button btn_Cancel;
    }
}
