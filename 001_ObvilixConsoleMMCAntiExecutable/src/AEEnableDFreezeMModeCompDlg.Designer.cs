using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class AEEnableDFreezeMModeCompDlg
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbl_DFWarningMsg1 = new System.Windows.Forms.Label();
            this.btn_OK = new System.Windows.Forms.Button();
            this.lbl_DFWarningMsg2 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbl_DFWarningMsg1);
            this.groupBox1.Controls.Add(this.btn_OK);
            this.groupBox1.Controls.Add(this.lbl_DFWarningMsg2);
            this.groupBox1.Location = new System.Drawing.Point(10, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(385, 160);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // lbl_DFWarningMsg1
            // 
            this.lbl_DFWarningMsg1.Location = new System.Drawing.Point(29, 25);
            this.lbl_DFWarningMsg1.Name = "lbl_DFWarningMsg1";
            this.lbl_DFWarningMsg1.Size = new System.Drawing.Size(298, 23);
            this.lbl_DFWarningMsg1.TabIndex = 2;
            this.lbl_DFWarningMsg1.Text = "Deep Freeze is in Frozen State";
            // 
            // btn_OK
            // 
            this.btn_OK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_OK.Location = new System.Drawing.Point(155, 124);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 1;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new System.EventHandler(this.btn_OK_Click);
            // 
            // lbl_DFWarningMsg2
            // 
            this.lbl_DFWarningMsg2.Location = new System.Drawing.Point(29, 64);
            this.lbl_DFWarningMsg2.Name = "lbl_DFWarningMsg2";
            this.lbl_DFWarningMsg2.Size = new System.Drawing.Size(326, 60);
            this.lbl_DFWarningMsg2.TabIndex = 0;
            this.lbl_DFWarningMsg2.Text = "Obvilix Anti-Executable cannot be set to Maintenance Mode because Deep Freeze Ma" +
    "intenance Mode Compatibility is enabled and the computer is Frozen.";
            // 
            // AEEnableDFreezeMModeCompDlg
            // 
            this.AcceptButton = this.btn_OK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_OK;
            this.ClientSize = new System.Drawing.Size(404, 175);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AEEnableDFreezeMModeCompDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Warning";
            this.TopMost = true;
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btn_OK;
        private System.Windows.Forms.Label lbl_DFWarningMsg2;
        private System.Windows.Forms.Label lbl_DFWarningMsg1;
    }
}
