/*
 * Invisible helper form, zero-size, borderless and minimized, that listens for system clock
 * changes. On load it subscribes to SystemEvents.TimeChanged and removes that handler while
 * closing. Each time change makes the AlertModelManager given to the constructor resubscribe to
 * alerts.
 */
using System;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class HiddenForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private AlertModelManager _AlertModelManager;

        public HiddenForm(AlertModelManager alertModelManager)
        {
            InitializeComponent();
            _AlertModelManager = alertModelManager;
        }

        private void HiddenForm_Load(object sender, EventArgs e)
        {
            // SystemEvents is static and holds this handler, and through it the form. FormClosing
            // detaches it with an equal delegate for the same instance and method.
            Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        private void HiddenForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Microsoft.Win32.SystemEvents.TimeChanged -= new EventHandler(SystemEvents_TimeChanged);
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Runs on every clock change reported while the form is loaded.
            _AlertModelManager.ResubscribeToAlerts();
        }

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // HiddenForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "HiddenForm";
            this.Text = "HiddenForm";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.HiddenForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.HiddenForm_FormClosing);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
