namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class AEKBMWarningDlg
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AEKBMWarningDlg));
            this.btnContinue = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblWarningMsg2 = new System.Windows.Forms.Label();
            this.lblWarningMsg1 = new System.Windows.Forms.Label();
            this.Mgrpbox = new System.Windows.Forms.GroupBox();
            this.Mgrpbox.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnContinue
            // 
            this.btnContinue.Location = new System.Drawing.Point(97, 124);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(75, 23);
            this.btnContinue.TabIndex = 1;
            this.btnContinue.Text = "Con&tinue";
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(207, 124);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cance&l";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblWarningMsg2
            // 
            this.lblWarningMsg2.Location = new System.Drawing.Point(13, 64);
            this.lblWarningMsg2.Name = "lblWarningMsg2";
            this.lblWarningMsg2.Size = new System.Drawing.Size(362, 45);
            this.lblWarningMsg2.TabIndex = 2;
            this.lblWarningMsg2.Text = "If you turn the protection Off,the executable files added or updated while in Maintenance Mode will not be included in the Execution Control List. ";
            // 
            // lblWarningMsg1
            // 
            this.lblWarningMsg1.Location = new System.Drawing.Point(14, 25);
            this.lblWarningMsg1.Name = "lblWarningMsg1";
            this.lblWarningMsg1.Size = new System.Drawing.Size(262, 23);
            this.lblWarningMsg1.TabIndex = 3;
            this.lblWarningMsg1.Text = "Anti-Executable is in Maintenance Mode";
            // 
            // Mgrpbox
            // 
            this.Mgrpbox.Controls.Add(this.btnContinue);
            this.Mgrpbox.Controls.Add(this.lblWarningMsg2);
            this.Mgrpbox.Controls.Add(this.lblWarningMsg1);
            this.Mgrpbox.Controls.Add(this.btnCancel);
            this.Mgrpbox.Location = new System.Drawing.Point(10, 3);
            this.Mgrpbox.Name = "Mgrpbox";
            this.Mgrpbox.Size = new System.Drawing.Size(385, 160);
            this.Mgrpbox.TabIndex = 0;
            this.Mgrpbox.TabStop = false;
            // 
            // AEKBMWarningDlg
            // 
            this.AcceptButton = this.btnContinue;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(404, 175);
            this.Controls.Add(this.Mgrpbox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AEKBMWarningDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Warning";
            this.TopMost = true;
            this.Mgrpbox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblWarningMsg2;
        private System.Windows.Forms.Label lblWarningMsg1;
        private System.Windows.Forms.GroupBox Mgrpbox;
    }
}
