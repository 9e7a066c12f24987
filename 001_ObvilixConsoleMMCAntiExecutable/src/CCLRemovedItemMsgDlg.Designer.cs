namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class CCLRemovedItemMsgDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CCLRemovedItemMsgDlg));
            this.btnOk = new System.Windows.Forms.Button();
            this.picBoxItemExistMsg = new System.Windows.Forms.PictureBox();
            this.listBoxPolicyName = new System.Windows.Forms.ListBox();
            this.lblDescription = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxItemExistMsg)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(324, 209);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // picBoxItemExistMsg
            // 
            this.picBoxItemExistMsg.BackColor = System.Drawing.SystemColors.Window;
            this.picBoxItemExistMsg.Location = new System.Drawing.Point(-1, 0);
            this.picBoxItemExistMsg.Name = "picBoxItemExistMsg";
            this.picBoxItemExistMsg.Size = new System.Drawing.Size(413, 199);
            this.picBoxItemExistMsg.TabIndex = 3;
            this.picBoxItemExistMsg.TabStop = false;
            // 
            // listBoxPolicyName
            // 
            this.listBoxPolicyName.BackColor = System.Drawing.SystemColors.Window;
            this.listBoxPolicyName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listBoxPolicyName.FormattingEnabled = true;
            this.listBoxPolicyName.Location = new System.Drawing.Point(23, 57);
            this.listBoxPolicyName.Name = "listBoxPolicyName";
            this.listBoxPolicyName.Size = new System.Drawing.Size(354, 130);
            this.listBoxPolicyName.TabIndex = 5;
            // 
            // lblDescription
            // 
            this.lblDescription.BackColor = System.Drawing.SystemColors.Window;
            this.lblDescription.Location = new System.Drawing.Point(23, 16);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(357, 38);
            this.lblDescription.TabIndex = 4;
            this.lblDescription.Text = "Selected item(s) cannot be removed, as they are used in following policies.";
            // 
            // CCLRemovedItemMsgDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(411, 249);
            this.Controls.Add(this.listBoxPolicyName);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.picBoxItemExistMsg);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CCLRemovedItemMsgDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Obvilix Anti-Executable";
            this.Load += new System.EventHandler(this.CCLRemovedItemMsgDlg_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxItemExistMsg)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.PictureBox picBoxItemExistMsg;
        private System.Windows.Forms.ListBox listBoxPolicyName;
        private System.Windows.Forms.Label lblDescription;
        private System.Collections.Generic.List<string> _PolicyName;
    }
}
