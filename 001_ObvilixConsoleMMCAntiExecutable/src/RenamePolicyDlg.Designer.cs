namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class RenamePolicyDlg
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RenamePolicyDlg));
            this.lblExistPolicyName = new System.Windows.Forms.Label();
            this.lblNewPolicyName = new System.Windows.Forms.Label();
            this.lblPolicyName = new System.Windows.Forms.Label();
            this.txtbxNewPolicyName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblExistPolicyName
            // 
            this.lblExistPolicyName.Location = new System.Drawing.Point(6, 15);
            this.lblExistPolicyName.Name = "lblExistPolicyName";
            this.lblExistPolicyName.Size = new System.Drawing.Size(130, 30);
            this.lblExistPolicyName.TabIndex = 6;
            this.lblExistPolicyName.Text = "Existing policy name:";
            // 
            // lblNewPolicyName
            // 
            this.lblNewPolicyName.AutoSize = true;
            this.lblNewPolicyName.Location = new System.Drawing.Point(6, 43);
            this.lblNewPolicyName.Name = "lblNewPolicyName";
            this.lblNewPolicyName.Size = new System.Drawing.Size(91, 13);
            this.lblNewPolicyName.TabIndex = 7;
            this.lblNewPolicyName.Text = "New policy name:";
            // 
            // lblPolicyName
            // 
            this.lblPolicyName.Location = new System.Drawing.Point(152, 9);
            this.lblPolicyName.Name = "lblPolicyName";
            this.lblPolicyName.Size = new System.Drawing.Size(191, 27);
            this.lblPolicyName.TabIndex = 8;
            this.lblPolicyName.Text = "Policy Name";
            this.lblPolicyName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtbxNewPolicyName
            // 
            this.txtbxNewPolicyName.Location = new System.Drawing.Point(155, 40);
            this.txtbxNewPolicyName.MaxLength = 45;
            this.txtbxNewPolicyName.Name = "txtbxNewPolicyName";
            this.txtbxNewPolicyName.Size = new System.Drawing.Size(188, 20);
            this.txtbxNewPolicyName.TabIndex = 9;
            this.txtbxNewPolicyName.TextChanged += new System.EventHandler(this.txtbxNewPolicyName_TextChanged);
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.SystemColors.Control;
            this.label2.Location = new System.Drawing.Point(7, 62);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(342, 15);
            this.label2.TabIndex = 10;
            this.label2.Text = "____________________________________________________________________________________________________________________";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(272, 85);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(71, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(195, 85);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(70, 23);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // RenamePolicyDlg
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(353, 118);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtbxNewPolicyName);
            this.Controls.Add(this.lblPolicyName);
            this.Controls.Add(this.lblNewPolicyName);
            this.Controls.Add(this.lblExistPolicyName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RenamePolicyDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Rename Policy";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lblExistPolicyName;
        private System.Windows.Forms.Label lblNewPolicyName;
        private System.Windows.Forms.Label lblPolicyName;
        private System.Windows.Forms.TextBox txtbxNewPolicyName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private string m_SelectedPolicyName = "";
        private System.Collections.Generic.List<string> m_PolicyNames;
    }
}
