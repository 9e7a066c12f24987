/*
 * Counts which selected workstations are frozen, optionally drops them from the selection, and
 * shows a warning about them. CheckSelectedWktInFrozenMode reads status rows for the selection,
 * stores the number of matching rows in nDFFrozenModeWorkStationsCount and removes the matches
 * from the caller's selection. SetDFreezeWktWarningMessage then picks singular or plural text for
 * a count. objDataStoreAccessHelper must be assigned before checking, because the constructor
 * leaves it null.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEEnableDFreezeMModeCompDlg : Form
    {
        /// <summary>
        /// Set by CheckSelectedWktInFrozenMode to the number of status rows that matched its
        /// filter.
        /// </summary>
        public long nDFFrozenModeWorkStationsCount;
        public DataStoreAccessHelper objDataStoreAccessHelper;

        public AEEnableDFreezeMModeCompDlg()
        {
            InitializeComponent();
            this.nDFFrozenModeWorkStationsCount = 0;
            this.objDataStoreAccessHelper = null;
            this.Icon = System.Drawing.SystemIcons.Warning;
            this.SetLocalisedString();

        }

        private void SetLocalisedString()
        {
            this.Text = AEResourceManager.GetString("tag_aeDFWarningdlg_Title");
            lbl_DFWarningMsg1.Text = AEResourceManager.GetString("tag_ae_DFreezeStatusMsg1");
            lbl_DFWarningMsg2.Text = AEResourceManager.GetString("tag_aeDFWarningdlg_msgText1");
            btn_OK.Text = AEResourceManager.GetString("tag_aeDFWarningdlg_btnOK");
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
     
            // Overwrites the Cancel result that the designer gives btn_OK, so the caller sees OK.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        public void SetDFreezeWktWarningMessage(long nNumOfWorkStations)
        {
            String sMsg = "";
            // Only exactly 1 takes the singular text; 0 and, for example, 3 both take the plural
            // text, with the count placed in the format string.
            if (nNumOfWorkStations == 1)
            {
                sMsg = string.Format(AEResourceManager.GetString("tag_ae_DFreezeStatusMsg1"), nNumOfWorkStations);
                lbl_DFWarningMsg2.Text = AEResourceManager.GetString("tag_aeDFWarningdlg_msgText1");
            }
            else
            {
                sMsg = string.Format(AEResourceManager.GetString("tag_ae_DFreezeStatusMsg2"), nNumOfWorkStations);
                lbl_DFWarningMsg2.Text = AEResourceManager.GetString("tag_aeDFWarningdlg_msgText2");
            }

            lbl_DFWarningMsg1.Text = sMsg;
        }

        public void CheckSelectedWktInFrozenMode(bool i_bIsConsoleUI, ref TaskWorkstations i_selectedWorkstations)
        {
            if (i_selectedWorkstations.Count == 0)
                return;

            // A single selected workstation is treated as a right-click on one task.
            bool isRightClickedOnTask = (i_selectedWorkstations.WorkstationIds.Count == 1);

            String szSql = null;
            //returns the number wkts in Deep Freeze mode...in some cases may not be all wkt selected
            DataRow[] wktDataArray = null;
            List<WorkstationId> wktToDisable = new List<WorkstationId>();
            StatusDataResult results = objDataStoreAccessHelper.GetStatusData(AELoadinConstants.AEProductId, i_selectedWorkstations.WorkstationIds);

            if (i_bIsConsoleUI)
            {
                //If its Maintenance UI, we need count of frozen wkts regardless of whether AE is enabled or disabled(coz user is about to enable AE now)
                szSql = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_DeepFreezeState=" + 1;
                // Console UI counts every frozen workstation, whatever its protection state.
                wktDataArray = results.DataTable.Select(szSql);
                this.nDFFrozenModeWorkStationsCount = wktDataArray.LongLength;
            }
            else
            {
                //If its FM UI, we need count of frozen and protected wkts
                szSql = "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_Protection<>" + AELoadinConstants.AE_WKT_PROTECTION_MAINTENANCE + " AND "
                    + "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_DeepFreezeState=" + 1 + " AND "
                    + "tbl064abc97_e328_46c6_aae1_55cd191408b0_Status_DFCompatibility=" + 1;
                // Other UI counts only rows that are frozen, have compatibility enabled and are
                // not in maintenance protection.
                wktDataArray = results.DataTable.Select(szSql);
                this.nDFFrozenModeWorkStationsCount = wktDataArray.LongLength;

            }
            if (wktDataArray.LongLength > 0)
            {
                foreach (DataRow dr in wktDataArray)
                {
                    // Column 0 is read as the workstation id. A selected id that appears twice is
                    // added twice.
                    WorkstationId wktId = new WorkstationId(dr[0].ToString());

                    foreach (WorkstationId wkt in i_selectedWorkstations.WorkstationIds)
                    {
                        if (wkt.Equals(wktId))
                        {
                            wktToDisable.Add(wkt);
                        }
                    }

                }
            }

            // The selection is left intact only for a single workstation in the console UI. For
            // example, in the console UI with three selected and two frozen, those two are
            // removed.
            if ( !isRightClickedOnTask || !i_bIsConsoleUI)
            {
                i_selectedWorkstations.removeWorkstations(wktToDisable);
                

            }

        }

    }
}
