/*
 * Public properties through which the hosting console sets up and reads the form. Most are thin
 * wrappers whose value lives in a control: the Apply and Retrieve buttons' Enabled, the status
 * label, the license text box, and the DLL and JAR checkboxes. The console, WMI helper and
 * workstation list are kept in backing fields.
 */
using System;
using Obvilix.Console.SDK;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class AEConfigUI : CoreForm, ITaskEventSubscriber 
    {
        /// <summary>
        /// The Load handler reads this to choose the tab pages, so it must be set before the form
        /// loads; changing it later does not rebuild the tabs.
        /// </summary>
        public bool ShowUsersTabPage
        {
            get { return _ShowOnlyUsersTabPage; }
            set { _ShowOnlyUsersTabPage = value; }
        }


        public bool MonitorDLLState
        {
            get { return chkbx_MonitorDll.Checked; }
            set { chkbx_MonitorDll.Checked = value; }
        }

        public bool MonitorJARState
        {
            get { return chkbx_MonitorJAR.Checked; }
            set { chkbx_MonitorJAR.Checked = value; }
        }

        /// <summary>
        /// Setting it stores the flag and enables or disables the children of the Users page in
        /// manage-users mode, or of the Status page otherwise. OK is always left enabled, and
        /// failures are only traced.
        /// </summary>
        public bool DialogControlsState
        {
            get
            {
                return m_bUIEnabled;
            }
            set
            {
                m_bUIEnabled = value;
                try
                {
                    SetChildCtrlState(_ShowOnlyUsersTabPage);
                    btn_Ok.Enabled = true;
                   
                }
                catch (Exception e)
                {
                    m_Tracer.Trace("Failed in AEConfigUI::DialogControlsState. " + e.Message);
                }
            }
        }

        /// <summary>
        /// Only direct children are set; in WinForms a disabled container also disables the
        /// controls it holds.
        /// </summary>
        private void SetChildCtrlState(bool bShowOnlyUsersTabPage)
        {
            TabPage tPage = bShowOnlyUsersTabPage ? tabPage_Users : tabPage_Status;

            foreach (Control cwin in tPage.Controls)
            {
                cwin.Enabled = m_bUIEnabled;
            }
        }

        public bool RetrieveEnabled
        {
            get { return btn_Retrieve.Enabled; }
            set { btn_Retrieve.Enabled = value; }
        }

        public bool LicenseChanged
        {
            get { return m_bLicKeyChanged; }
            set { m_bLicKeyChanged = value; }
        }

        public bool ApplyEnabled
        {
            get { return btn_Apply.Enabled; }
            set { btn_Apply.Enabled = value; }
        }

        public TaskWorkstations SelectedWorkstations 
        {
            get { return m_selectedWorkstations; }
            set { m_selectedWorkstations = value; }
        }

        public string StatusMessage
        {
            get { return lbl_ActionsStatusMessage.Text; }
            set { lbl_ActionsStatusMessage.Text = value; }
        }

        public string License
        {
            get { return txtBox_LicenseKey.Text; }
            set { txtBox_LicenseKey.Text = value; }
        }

        public ICoreConsole Console
        {
            get { return m_console; }
            set { m_console = value; }
        }

        public INetworkCommunication WmiHelper
        {
            get { return m_WmiHelper; }
            set { m_WmiHelper = value; }
        }

    }
}
