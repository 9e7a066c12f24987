/*
 * Small error dialog. The constructor builds the designer controls, sets the system error icon,
 * and then replaces the title, message and button text with localised strings. The OK button
 * closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEMaintenanceModeErrorDlg : Form
    {
        #region Class Initialization / Destruction

        public AEMaintenanceModeErrorDlg()
        {
            InitializeComponent();
            Icon = SystemIcons.Error;
            // Runs after InitializeComponent, so the localised strings replace the designer's
            // default texts. Called any earlier, it would find the label and button still null.
            SetLocalisedString();
        }

        /// <summary>
        /// Localise all form strings
        /// </summary>
        private void SetLocalisedString()
        {
            Text = AEResourceManager.GetString("tag_ae_MaintenanceModeErrorDlg_Title");
            lblMaintenanceModeErrorMessage.Text = AEResourceManager.GetString("tag_ae_MaintenanceModeErrorDlg_Message");
            btnOk.Text = AEResourceManager.GetString("tag_ae_MaintenanceModeErrorDlg_btnOk");
        }

        #endregion

        #region Private Event Handlers

        private void AEMaintenanceModeErrorDlg_Load(object sender, EventArgs e)
        {
            
        }

        void btnOk_Click(object sender, EventArgs e)
        {
            // btnOk has DialogResult Cancel and is also the form's CancelButton, so OK and Escape
            // both end a modal ShowDialog with Cancel.
            Close();
        }

        #endregion

        private void lblMaintenanceModeErrorMessage_Click(object sender, EventArgs e)
        {

        }
    }
}
