using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    partial class TEModeToDoDlg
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
            this.btn_Enable = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.checkBox_DontShowDlg = new System.Windows.Forms.CheckBox();
            this.lbl_TEMToDoMsg = new System.Windows.Forms.Label();
            this.lbl_TEMToDoMsg1 = new System.Windows.Forms.Label();
            this.lbl_TEMToDoMsg2 = new System.Windows.Forms.Label();
            this.lbl_TEMToDoMsg3 = new System.Windows.Forms.Label();
            this.lbl_TEMToDoMsg4 = new System.Windows.Forms.Label();
            this.lbl_TEMToDoMsg5 = new System.Windows.Forms.Label();
            this.QuestionPicBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.QuestionPicBox)).BeginInit();
            this.SuspendLayout();
            // 
            // btn_Enable
            // 
            this.btn_Enable.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Enable.Location = new System.Drawing.Point(171, 202);
            this.btn_Enable.Name = "btn_Enable";
            this.btn_Enable.Size = new System.Drawing.Size(75, 23);
            this.btn_Enable.TabIndex = 8;
            this.btn_Enable.Text = "Enable";
            this.btn_Enable.UseVisualStyleBackColor = true;
            this.btn_Enable.Click += new System.EventHandler(this.btn_Enable_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(272, 202);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 0;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // checkBox_DontShowDlg
            // 
            this.checkBox_DontShowDlg.AutoSize = true;
            this.checkBox_DontShowDlg.Location = new System.Drawing.Point(21, 208);
            this.checkBox_DontShowDlg.Name = "checkBox_DontShowDlg";
            this.checkBox_DontShowDlg.Size = new System.Drawing.Size(115, 17);
            this.checkBox_DontShowDlg.TabIndex = 7;
            this.checkBox_DontShowDlg.Text = "Do not show again";
            this.checkBox_DontShowDlg.UseVisualStyleBackColor = true;
            // 
            // lbl_TEMToDoMsg
            // 
            this.lbl_TEMToDoMsg.Location = new System.Drawing.Point(101, 12);
            this.lbl_TEMToDoMsg.Name = "lbl_TEMToDoMsg";
            this.lbl_TEMToDoMsg.Size = new System.Drawing.Size(358, 23);
            this.lbl_TEMToDoMsg.TabIndex = 1;
            this.lbl_TEMToDoMsg.Text = "Temporary Execution Mode will:";
            // 
            // lbl_TEMToDoMsg1
            // 
            this.lbl_TEMToDoMsg1.Location = new System.Drawing.Point(110, 33);
            this.lbl_TEMToDoMsg1.Name = "lbl_TEMToDoMsg1";
            this.lbl_TEMToDoMsg1.Size = new System.Drawing.Size(352, 26);
            this.lbl_TEMToDoMsg1.TabIndex = 2;
            this.lbl_TEMToDoMsg1.Text = "- Temporarily allow any file to execute";
            // 
            // lbl_TEMToDoMsg2
            // 
            this.lbl_TEMToDoMsg2.Location = new System.Drawing.Point(110, 58);
            this.lbl_TEMToDoMsg2.Name = "lbl_TEMToDoMsg2";
            this.lbl_TEMToDoMsg2.Size = new System.Drawing.Size(352, 22);
            this.lbl_TEMToDoMsg2.TabIndex = 3;
            this.lbl_TEMToDoMsg2.Text = "- Disables Microsoft Automatic Windows Updates";
            // 
            // lbl_TEMToDoMsg3
            // 
            this.lbl_TEMToDoMsg3.Location = new System.Drawing.Point(110, 81);
            this.lbl_TEMToDoMsg3.Name = "lbl_TEMToDoMsg3";
            this.lbl_TEMToDoMsg3.Size = new System.Drawing.Size(352, 27);
            this.lbl_TEMToDoMsg3.TabIndex = 4;
            this.lbl_TEMToDoMsg3.Text = "- Will continue to block any files that are specificaly blocked in the Execution " +
    "Control List";
            // 
            // lbl_TEMToDoMsg4
            // 
            this.lbl_TEMToDoMsg4.Location = new System.Drawing.Point(101, 117);
            this.lbl_TEMToDoMsg4.Name = "lbl_TEMToDoMsg4";
            this.lbl_TEMToDoMsg4.Size = new System.Drawing.Size(352, 52);
            this.lbl_TEMToDoMsg4.TabIndex = 5;
            this.lbl_TEMToDoMsg4.Text = "The Execution Control List must be updated if the installed program are updated w" +
    "hile in Temporary Execution Mode. Otherwise the updated programs may not be able" +
    " to run.";
            // 
            // lbl_TEMToDoMsg5
            // 
            this.lbl_TEMToDoMsg5.Location = new System.Drawing.Point(101, 170);
            this.lbl_TEMToDoMsg5.Name = "lbl_TEMToDoMsg5";
            this.lbl_TEMToDoMsg5.Size = new System.Drawing.Size(352, 28);
            this.lbl_TEMToDoMsg5.TabIndex = 6;
            this.lbl_TEMToDoMsg5.Text = "Click Enable to enable Temporary Execution Mode";
            // 
            // QuestionPicBox
            // 
            this.QuestionPicBox.Location = new System.Drawing.Point(14, 33);
            this.QuestionPicBox.Name = "QuestionPicBox";
            this.QuestionPicBox.Size = new System.Drawing.Size(72, 75);
            this.QuestionPicBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.QuestionPicBox.TabIndex = 9;
            this.QuestionPicBox.TabStop = false;
            // 
            // TEModeToDoDlg
            // 
            this.AcceptButton = this.btn_Enable;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(472, 239);
            this.Controls.Add(this.QuestionPicBox);
            this.Controls.Add(this.lbl_TEMToDoMsg5);
            this.Controls.Add(this.lbl_TEMToDoMsg4);
            this.Controls.Add(this.lbl_TEMToDoMsg3);
            this.Controls.Add(this.lbl_TEMToDoMsg2);
            this.Controls.Add(this.lbl_TEMToDoMsg1);
            this.Controls.Add(this.lbl_TEMToDoMsg);
            this.Controls.Add(this.checkBox_DontShowDlg);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Enable);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TEModeToDoDlg";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Anti-Executable";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.QuestionPicBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

    }
}
