namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class AntiExecutableCentralList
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Obvilix.Console.MMC.AntiExecutable.AntiExecutableCentralList));
            this.tvPolicyDetails = new System.Windows.Forms.TreeView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.splitContPolicySettings = new System.Windows.Forms.SplitContainer();
            this.btnOK = new System.Windows.Forms.Button();
            this.splitContPolicySettings.Panel1.SuspendLayout();
            this.splitContPolicySettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvPolicyDetails
            // 
            this.tvPolicyDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tvPolicyDetails.Location = new System.Drawing.Point(0, 0);
            this.tvPolicyDetails.MinimumSize = new System.Drawing.Size(168, 424);
            this.tvPolicyDetails.Name = "tvPolicyDetails";
            this.tvPolicyDetails.Size = new System.Drawing.Size(168, 424);
            this.tvPolicyDetails.TabIndex = 0;
            this.tvPolicyDetails.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvPolicyDetails_AfterSelect);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(879, 445);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // splitContPolicySettings
            // 
            this.splitContPolicySettings.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContPolicySettings.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContPolicySettings.Location = new System.Drawing.Point(12, 12);
            this.splitContPolicySettings.Name = "splitContPolicySettings";
            // 
            // splitContPolicySettings.Panel1
            // 
            this.splitContPolicySettings.Panel1.Controls.Add(this.tvPolicyDetails);
            this.splitContPolicySettings.Size = new System.Drawing.Size(942, 426);
            this.splitContPolicySettings.SplitterDistance = 170;
            this.splitContPolicySettings.TabIndex = 6;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(796, 445);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "Ok";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // AntiExecutableCentralList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(966, 475);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.splitContPolicySettings);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(825, 400);
            this.Name = "AntiExecutableCentralList";
            this.Text = "ManageCentralList";
            this.Load += new System.EventHandler(this.AntiExecutableCentralList_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AntiExecutableCentralList_FormClosing);
            this.splitContPolicySettings.Panel1.ResumeLayout(false);
            this.splitContPolicySettings.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TreeView tvPolicyDetails;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.SplitContainer splitContPolicySettings;
        private System.Windows.Forms.Button btnOK;
    }
}
