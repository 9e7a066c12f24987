using System;
using System.Drawing;
using System.Data;
using System.Text;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Warning dialog when Keyboard management is enabled. 
    /// This Dialog displays a warning against enabling AE while the workstations are in Maintenance mode
    /// </summary>
    public partial class AEKBMWarningDlg : Form
    {
        /// <summary>
        /// Callers set the workstation list and the data store helper before calling
        /// CheckSelectedWktInMaintenanceMode. The count is reset only by the constructor, so
        /// repeated checks add to it.
        /// </summary>
        public int nMaintenaceModeWorkStationsCount;
        public DataStoreAccessHelper objDataStoreAccessHelper;
        public TaskWorkstations m_SelectedWorkstations;
        private Tracing m_tracer;

        public AEKBMWarningDlg()
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "AEKBMWarningDlg");

            InitializeComponent();
            nMaintenaceModeWorkStationsCount = 0;
            objDataStoreAccessHelper = null;
            m_SelectedWorkstations = null;

            Icon = SystemIcons.Warning;

            SetLocalisedString();
        }

        private void SetLocalisedString()
        {
            Text = AEResourceManager.GetString("tag_aeMWarningdlg_Title");
            lblWarningMsg1.Text = AEResourceManager.GetString("tag_aeMWarningdlg_msgText1");
            lblWarningMsg2.Text = AEResourceManager.GetString("tag_aeMWarningdlg_msgText2");
            btnContinue.Text = AEResourceManager.GetString("tag_aeMWarningdlg_btnContinue");
            btnCancel.Text = AEResourceManager.GetString("tag_aeMWarningdlg_btnCancel");
            btnCancel.Focus();
        }

        /// <summary>
        /// btnContinue               : When clicked - result of this function is OK and the dialog is closed
        /// </summary>
        private void btnContinue_Click(object sender, EventArgs e)
        {
            // Continue is the only path that returns OK. Cancel, Escape and closing the window all
            // give Cancel.
            DialogResult = DialogResult.OK;
            Close();            
        }

        /// <summary>
        /// btnCancel               : When clicked - result of this function is Cancel and the dialog is closed
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();            
        }


        ///<summary>
        /// SetMaintenanceModeWorkstationWarningMessage: Constructs the warning message to be shown on the dialog for maintenance mode workstations 
        /// based on a singular or plural selection
        ///</summary>
        public void SetMaintenanceModeWorkstationWarningMessage(int nNumOfWorkStations)
        {
            string sWktMaintenanceModeWarningMsg = "";
            // Exactly one workstation uses the singular message. Zero and any larger count use the
            // plural one, and the count is the single format argument.
            if (nNumOfWorkStations == 1)
            {
                sWktMaintenanceModeWarningMsg = string.Format(AEResourceManager.GetString("tag_ae_MaintenanceModeStatusMsg1"), nNumOfWorkStations);
            }
            else
            {
                sWktMaintenanceModeWarningMsg = string.Format(AEResourceManager.GetString("tag_ae_MaintenanceModeStatusMsg2"), nNumOfWorkStations);                    
            }
            // Replaces the default first message set by SetLocalisedString.
            lblWarningMsg1.Text = sWktMaintenanceModeWarningMsg;
        }


        ///<summary>
        /// CheckSelectedWktInMaintenanceMode  : Determines whether any of the Selected machines contains any Workstations that are in Maintenance Mode
        ///</summary>
        public void CheckSelectedWktInMaintenanceMode()
        {
            try
            {
                // A null workstation list or helper throws here. The catch below traces it and
                // leaves the count unchanged.
                if (this.m_SelectedWorkstations.WorkstationIds.Count > 0)
                {
                    StatusDataResult statusData = objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, m_SelectedWorkstations.WorkstationIds);

                    for (int wktCnt = 0; wktCnt < statusData.Data.Count; wktCnt++)
                    {
                        string wktAEStatus = statusData.DataTable.Rows[wktCnt][AELoadinConstants.AE_PROTECTION_COLUMN_NAME].ToString();

                        // Empty status values are skipped. A non-numeric value makes int.Parse
                        // throw, which ends the loop through the catch and keeps the workstations
                        // counted so far.
                        if (!string.IsNullOrEmpty(wktAEStatus) && (AELoadinConstants.AE_WKT_PROTECTION_MAINTENANCE == int.Parse(wktAEStatus)))
                        {
                            nMaintenaceModeWorkStationsCount++;
                        }
                    }
                }
            }
            catch (Exception oEx)
            {
                m_tracer.Trace("Exception in CheckSelectedWktInMaintenanceMode(): " + oEx.Message);
            }

        }

    }
}
