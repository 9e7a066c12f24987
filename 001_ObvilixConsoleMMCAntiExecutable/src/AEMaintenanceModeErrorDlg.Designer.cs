using System;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEMaintenanceModeErrorDlg : Form
    {
        #region Class Initialization / Destruction

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOk = new System.Windows.Forms.Button();
            this.lblMaintenanceModeErrorMessage = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = DialogResult.Cancel;
            this.btnOk.Location = new System.Drawing.Point(143, 60);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // lblMaintenanceModeErrorMessage
            // 
            this.lblMaintenanceModeErrorMessage.Location = new System.Drawing.Point(13, 15);
            this.lblMaintenanceModeErrorMessage.Name = "lblMaintenanceModeErrorMessage";
            this.lblMaintenanceModeErrorMessage.Size = new System.Drawing.Size(334, 40);
            this.lblMaintenanceModeErrorMessage.TabIndex = 1;
            this.lblMaintenanceModeErrorMessage.Text = "Please enter a duration between 1 and 59 Minutes or 1 and 24 hours.";
            this.lblMaintenanceModeErrorMessage.Click += new System.EventHandler(this.lblMaintenanceModeErrorMessage_Click);
            // 
            // AEMaintenanceModeErrorDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(360, 95);
            this.Controls.Add(this.lblMaintenanceModeErrorMessage);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AEMaintenanceModeErrorDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Error";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.AEMaintenanceModeErrorDlg_Load);
            this.ResumeLayout(false);
        }

        #endregion

        #region Private Control Definitions

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label lblMaintenanceModeErrorMessage;
        #endregion
    }
}
