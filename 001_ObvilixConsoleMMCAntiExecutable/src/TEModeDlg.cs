/*
 * A modal WinForms dialog lets the user pick a duration for temporary execution mode as a count
 * plus a unit (hours, minutes or days), and reports that duration in minutes. The constructor
 * loads the localised unit names into the units box and fills the count box with "1" to "60".
 * Choosing a unit rebuilds the count list to suit that unit. OK turns the choice into minutes,
 * stores it in iTotalDuration and closes with DialogResult.OK, and callers then read it through
 * AETEMTimeDuration.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;


namespace Obvilix.Console.MMC.AntiExecutable
{
    public class TEModeDlg : CoreForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lbl_TEModeDesc;
        private System.Windows.Forms.ComboBox comBox_Interval;
        private System.Windows.Forms.Button btn_Ok;
        private System.Windows.Forms.Button btn_Cancel;
        private System.Windows.Forms.ComboBox comBox_Units;
        private Tracing m_Tracer;

        /// <summary>
        /// Localised unit names filled in by SetLocalisedString; the handlers compare the selected
        /// unit text against these to tell which unit is chosen.
        /// </summary>
        string strHours = "";
        string strMinutes = "";
        string strDays = "";
        /// <summary>
        /// Total in minutes; it stays 0 unless OK is pressed with a recognised unit.
        /// </summary>
        int iTotalDuration = 0;
        public TEModeDlg()
        {
            m_Tracer = new Tracing( "AntiExecutableLoadin", "TEModeDlg" );
            InitializeComponent();
            SetLocalisedString();
            // Count items are the strings "1" to "60", matching the minutes range set by the units
            // handler.
            object[] listObject = new object[60];
            for (int i = 0; i < 60; i++ )
            {
                listObject[i] = (i+1).ToString();
            }
            comBox_Interval.Items.AddRange(listObject);
            // Index 1 is minutes because SetLocalisedString adds hours, minutes and days in that
            // order. Setting it raises SelectedIndexChanged, which rebuilds the count list for
            // minutes before the next line selects "15".
            comBox_Units.SelectedIndex = 1;
            comBox_Interval.SelectedIndex = 14;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbl_TEModeDesc = new System.Windows.Forms.Label();
            this.comBox_Interval = new System.Windows.Forms.ComboBox();
            this.btn_Ok = new System.Windows.Forms.Button();
            this.btn_Cancel = new System.Windows.Forms.Button();
            this.comBox_Units = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // lbl_TEModeDesc
            // 
            this.lbl_TEModeDesc.Location = new System.Drawing.Point(12, 23);
            this.lbl_TEModeDesc.Name = "lbl_TEModeDesc";
            this.lbl_TEModeDesc.Size = new System.Drawing.Size(207, 31);
            this.lbl_TEModeDesc.TabIndex = 0;
            this.lbl_TEModeDesc.Text = "Turn Temporary Execution Mode on for:";
            // 
            // comBox_Interval
            // 
            this.comBox_Interval.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Interval.DropDownWidth = 49;
            this.comBox_Interval.FormattingEnabled = true;
            this.comBox_Interval.Location = new System.Drawing.Point(225, 20);
            this.comBox_Interval.Name = "comBox_Interval";
            this.comBox_Interval.Size = new System.Drawing.Size(100, 21);
            this.comBox_Interval.TabIndex = 1;
            // 
            // btn_Ok
            // 
            this.btn_Ok.Location = new System.Drawing.Point(154, 69);
            this.btn_Ok.Name = "btn_Ok";
            this.btn_Ok.Size = new System.Drawing.Size(82, 23);
            this.btn_Ok.TabIndex = 3;
            this.btn_Ok.Text = "OK";
            this.btn_Ok.UseVisualStyleBackColor = true;
            this.btn_Ok.Click += new System.EventHandler(this.btn_Ok_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.Location = new System.Drawing.Point(258, 69);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(82, 23);
            this.btn_Cancel.TabIndex = 4;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new System.EventHandler(this.btn_Cancel_Click);
            // 
            // comBox_Units
            // 
            this.comBox_Units.DisplayMember = "Minutes";
            this.comBox_Units.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comBox_Units.DropDownWidth = 75;
            this.comBox_Units.FormattingEnabled = true;
            this.comBox_Units.Location = new System.Drawing.Point(348, 20);
            this.comBox_Units.Name = "comBox_Units";
            this.comBox_Units.Size = new System.Drawing.Size(100, 21);
            this.comBox_Units.TabIndex = 2;
            this.comBox_Units.SelectionChangeCommitted += new System.EventHandler(this.comBox_Units_SelectionChangeCommitted);
            this.comBox_Units.SelectedIndexChanged += new System.EventHandler(this.cmbBox_Units_SelectedIndexChanged);
            // 
            // TEModeDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(469, 110);
            this.Controls.Add(this.comBox_Units);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_Ok);
            this.Controls.Add(this.comBox_Interval);
            this.Controls.Add(this.lbl_TEModeDesc);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TEModeDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Anti-Executable";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        private void SetLocalisedString()
        {
            strHours = AEResourceManager.GetString("tag_aedlg_Hours");
            strMinutes = AEResourceManager.GetString("tag_aedlg_Minutes");
            strDays = AEResourceManager.GetString("tag_aedlg_Days");

            // This order fixes the indices the constructor relies on.
            comBox_Units.Items.Add(strHours);
            comBox_Units.Items.Add(strMinutes);
            comBox_Units.Items.Add(strDays);
            this.Text = AEResourceManager.GetString("tag_ae_ProductName");
            lbl_TEModeDesc.Text = AEResourceManager.GetString("tag_aeTEModedlg_lblduration");
            btn_Ok.Text = AEResourceManager.GetString("tag_aedlg_btnOk");
            btn_Cancel.Text = AEResourceManager.GetString("tag_aeDlg_btnCancel"); ;
            
        }

        /// <summary>
        /// Rebuilds the count list for the chosen unit: 1–60 for minutes, 1–24 for hours and 1–7
        /// for days, with any unrecognised text treated as minutes.
        /// </summary>
        private void cmbBox_Units_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // update the items of the second combo box according to the first one.
            string strItem = "";
            int iMaxLoopValue = 0;
            strItem = this.comBox_Units.SelectedItem.ToString();
            if (strItem.Equals(strMinutes, StringComparison.InvariantCultureIgnoreCase))
            {
                iMaxLoopValue = 60;

            }
            else if (strItem.Equals(strHours, StringComparison.InvariantCultureIgnoreCase))
            {
                iMaxLoopValue = 24;
            }
            else if (strItem.Equals(strDays, StringComparison.InvariantCultureIgnoreCase))
            {
                iMaxLoopValue = 7;
            }
            else
            {
                iMaxLoopValue = 60;
            }
            // The old selection is saved before Clear removes it, so it can be restored by its
            // string value after the rebuild.
            object comBox_IntervalValue = this.comBox_Interval.SelectedItem;
            comBox_Interval.Items.Clear();
            object[] listObject = new object[iMaxLoopValue];
            for (int i = 0; i < iMaxLoopValue; i++)
            {
                listObject[i] = (i + 1).ToString();
            }

            this.comBox_Interval.Items.AddRange(listObject);
            this.comBox_Interval.SelectedItem = comBox_IntervalValue;

 
        }


        /// <summary>
        /// The count is scaled to minutes by its unit, for example 3 hours gives 3 × 60 = 180 and 2
        /// days gives 2 × 24 × 60 = 2880, while 15 minutes stays 15.
        /// </summary>
        private void btn_Ok_Click(object sender, EventArgs e)
        {
            // Convert the user input to an integer variable (minutes)
            // Set the ok to true

            string strItem = "";

            strItem = this.comBox_Units.SelectedItem.ToString();

            if (strItem.Equals(strHours,StringComparison.InvariantCultureIgnoreCase))
            {
                iTotalDuration = Convert.ToInt32(this.comBox_Interval.SelectedItem.ToString()) * 60;

            }
            else if (strItem.Equals(strMinutes, StringComparison.InvariantCultureIgnoreCase))
            {
                iTotalDuration = Convert.ToInt32(this.comBox_Interval.SelectedItem.ToString());

            }
            else if (strItem.Equals(strDays, StringComparison.InvariantCultureIgnoreCase))
            {
                iTotalDuration = Convert.ToInt32(this.comBox_Interval.SelectedItem.ToString()) * 24 * 60;
            }
            // Callers should check for DialogResult.OK before reading AETEMTimeDuration.
            this.DialogResult = DialogResult.OK;
            this.Close();

        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            // Set cancel to true
            this.DialogResult = DialogResult.Cancel;
            // Cancel leaves iTotalDuration as it was.
            this.Close();
        }


        /// <summary>
        /// Duration in minutes as computed by btn_Ok_Click.
        /// </summary>
        public int AETEMTimeDuration
        {
            get
            {
                return iTotalDuration;
            }
        }


        /// <summary>
        /// Raised only for user choices, not programmatic ones, so a unit the user picks resets the
        /// count to "1", while the constructor's default of 15 minutes is kept.
        /// </summary>
        private void comBox_Units_SelectionChangeCommitted(object sender, System.EventArgs e)
        {
            this.comBox_Interval.SelectedIndex = 0;
        }
    }
}
