/*
 * WinForms user control that shows two license keys, one enterprise and one server, each with its
 * license type and expiry text. The constructor builds the controls and then loads localized
 * captions. When the control loads, each key stored encrypted in the server configuration is
 * decrypted, validated by IsLicenseKeyValid and shown by UpgradeEnterpriseStatus or
 * UpgradeServerStatus. The Edit buttons open a LicenseDlg, copy its key, type and expiry into the
 * same controls, and flag the owner property page for Apply. The owner reads the keys back through
 * EntLicenseKey and ServerLicenseKey.
 */
using System;
using System.Text;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;
using Obvilix.Console.DataProvider;
using Obvilix.Console.Common;
using Obvilix.Console;
using Obvilix.Console.DataProvider.SQL;
using AE_NativeMethods;
using System.Windows.Forms;

namespace Obvilix.Console.MMC.AntiExecutable.PropertyPages
{
    public class AEWksInstallPropPageControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// InitializeComponent must run before SetLocalisedString, because SetLocalisedString
        /// writes to the labels, buttons and group boxes that InitializeComponent creates.
        /// </summary>
        public AEWksInstallPropPageControl(ICoreConsole i_console,AEWksInstallPropPage ownerPropertyPage, string i_strVersion, AEServerConfiguration i_serverConfiguration)
        {
            m_Tracer = new Common.Tracing("AntiExecutableLoadin", "AELicenseKey");           
            m_strVersion = i_strVersion;
            InitializeComponent();
            m_ownerPropertyPage = ownerPropertyPage;
            m_ownerConsole = i_console;
            m_serverConfiguration = i_serverConfiguration;
            SetLocalisedString();
        }

        #endregion

        #region Internal Functions

        internal void RefreshData(bool i_bOnCancel)
        {
        }


        /// <summary>
        /// Replaces the designer's English captions with resource strings. Both group boxes share
        /// the same key and expiry tags, and only the group titles and Edit buttons use separate
        /// tags. The Load handler later appends the version to the lbl_Version caption set here.
        /// </summary>
        private void SetLocalisedString()
        {

            lbl_Version.Text = AEResourceManager.GetString("tag_aeDlg_ProductVersion");

            groupBox_EntLic.Text = AEResourceManager.GetString("tag_aeLicDlg_groupBox_EntProdName");
            lbl_EntLickey.Text = AEResourceManager.GetString("tag_aeLicDlg_lblLickey");
            btn_EntLicEdit.Text = AEResourceManager.GetString("tag_aeLicDlg_btnEntLicEdit");
            lbl_EntLicExpiry.Text = AEResourceManager.GetString("tag_aeLicDlg_lblLicExpiry");

            groupBox_SrvEntLic.Text = AEResourceManager.GetString("tag_aeLicDlg_groupBox_SrvProdName");
            lbl_SrvLickey.Text = AEResourceManager.GetString("tag_aeLicDlg_lblLickey");
            btn_SrvLicEdit.Text = AEResourceManager.GetString("tag_aeLicDlg_btnSrvLicEdit");
            lbl_SrvLicExpiry.Text = AEResourceManager.GetString("tag_aeLicDlg_lblLicExpiry");

        }

        /// <summary>
        /// The two keys are handled independently, enterprise first and then server. A key is
        /// skipped if the configuration is null, the stored key is empty, or DecryptString returns
        /// false. A skipped key leaves its text box and labels at the designer defaults, so they
        /// stay empty.
        /// </summary>
        private void UpdateStatusForEnterpriseServerLicense()
        {
            if (m_serverConfiguration != null && !string.IsNullOrEmpty(m_serverConfiguration.AEEnterpriseLicenseKey))
            {
                string licenseKeyInFormat = "";
                if (MsiHelper.DecryptString(m_serverConfiguration.AEEnterpriseLicenseKey, out licenseKeyInFormat))
                {
                    UpgradeEnterpriseStatus(licenseKeyInFormat);
                }
            }

            if (m_serverConfiguration != null && !string.IsNullOrEmpty(m_serverConfiguration.AEServerLicenseKey))
            {
                string licenseKeyInFormat = "";
                if (MsiHelper.DecryptString(m_serverConfiguration.AEServerLicenseKey, out licenseKeyInFormat))
                {
                    UpgradeServerStatus(licenseKeyInFormat);
                }
            }

        }

        /// <summary>
        /// Shows the enterprise key only if IsLicenseKeyValid accepts it for the product code
        /// AELoadinConstants.FarLabsId. If the key is rejected, nothing in the group changes. Eval
        /// and subscription types show the expiry string returned by the validator, while full,
        /// standard and not-for-resale types show the fixed full-license text. A type with no
        /// branch leaves the labels untouched.
        /// </summary>
        private void UpgradeEnterpriseStatus(string i_strLicenseKey)
        {

            string strExpirydata =  "";        
            bool bIsLicenseExpired = false;
            // Passed by ref, so if the validator never sets it, it stays Lic_LT_First and is
            // displayed as a full license.
            Lic_LicenseKeyType licenseKeytype = Lic_LicenseKeyType.Lic_LT_First;

            if (IsLicenseKeyValid(i_strLicenseKey, AELoadinConstants.FarLabsId, ref licenseKeytype, ref strExpirydata, ref bIsLicenseExpired) == true)
            {               
                txtbx_EntLicKey.Text = i_strLicenseKey;

                // An expired key is always labelled as an evaluation and shown as expired,
                // whatever its actual key type.
                if (bIsLicenseExpired == true)
                {                  
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Eval");
                    lbl_EntLicExpDate.Text = AEResourceManager.GetString("tag_About_Expired");                    
                    if (String.IsNullOrEmpty(strExpirydata))
                    {
                        // This control never sets Visible back to true, so the type label stays
                        // hidden for the life of the control.
                        lbl_EntLicType.Visible = false;
                    }                   
                }
                else
                {
                    if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Eval)
                    {
                        lbl_EntLicExpDate.Text = strExpirydata;                        
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Eval");
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_First)
                    {
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Full");
                        lbl_EntLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_NotForResale)
                    {
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_NotForResale");
                        lbl_EntLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription)
                    {
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Subscription");                        
                        lbl_EntLicExpDate.Text = strExpirydata;
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                    {
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionEval");                      
                        lbl_EntLicExpDate.Text = strExpirydata;
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_NotForResale)
                    {
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionNotForResale");                      
                        lbl_EntLicExpDate.Text = strExpirydata;
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Standard)
                    {
                        lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Full");
                        lbl_EntLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same steps as UpgradeEnterpriseStatus, but for the server group and with
        /// product code "ASE", which is also the code btn_SrvLicEdit_Click passes to LicenseDlg.
        /// </summary>
        private void UpgradeServerStatus(string i_strLicenseKey)
        {
            
            string strExpirydata = "";          
            bool bIsLicenseExpired = false;
            Lic_LicenseKeyType licenseKeytype = Lic_LicenseKeyType.Lic_LT_First;

            if (IsLicenseKeyValid(i_strLicenseKey, "ASE", ref licenseKeytype, ref strExpirydata, ref bIsLicenseExpired) == true)
            {
                txtbx_SrvLicKey.Text = i_strLicenseKey;

                if (bIsLicenseExpired == true)
                {                   
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Eval");
                    lbl_SrvLicExpDate.Text = AEResourceManager.GetString("tag_About_Expired");                  
                    if (String.IsNullOrEmpty(strExpirydata))
                    {
                        lbl_SrvLicType.Visible = false;
                    }
                }
                else
                {
                    if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Eval)
                    {
                        lbl_SrvLicExpDate.Text = strExpirydata;                      
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Eval");
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_First)
                    {                       
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Full");
                        lbl_SrvLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_NotForResale)
                    {                      
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_NotForResale");
                        lbl_SrvLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription)
                    {                      
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Subscription");
                        lbl_SrvLicExpDate.Text = strExpirydata;
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                    {                        
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionEval");                     
                        lbl_SrvLicExpDate.Text = strExpirydata;
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_NotForResale)
                    {                        
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionNotForResale");                        
                        lbl_SrvLicExpDate.Text = strExpirydata;
                    }
                    else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Standard)
                    {                        
                        lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Full");
                        lbl_SrvLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                    }
                }
            }
        }

        /// <summary>
        /// Returns whatever AELicenseHelper.IsValidLicense reports, and that call also fills the
        /// three ref outputs. It returns false, leaving the outputs as the caller initialised them,
        /// in three cases: the key is empty, the product code is empty, or anything throws. Any
        /// exception is swallowed, including Convert.ToByte overflow when the assembly's major
        /// version or the reduced minor version exceeds 255.
        /// </summary>
        private bool IsLicenseKeyValid(string i_strLisenceKey, string i_strProductCode, ref Lic_LicenseKeyType o_licenseKeyType, ref string o_strExpiryDate, ref bool o_bIsLicenseExpired)
        {
            bool bRetVal = false;
            // The version numbers used for validation come from the executing assembly, not from
            // m_strVersion.
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var priVer = ver.Major.ToString();
            string secVer = ver.Minor.ToString();
            try
            {

                if (string.IsNullOrEmpty(i_strLisenceKey))                
                    return bRetVal;

                var time = DateTime.Now;
                AELicenseHelper license = null;

                if (string.IsNullOrEmpty(i_strProductCode) || string.IsNullOrEmpty(secVer) || string.IsNullOrEmpty(priVer))
                {
                    return bRetVal;
                }
                else
                {
                    // For example, minor 5 becomes 0 and minor 30 becomes 3.
                    int tempVer = Convert.ToInt32(secVer);
                    tempVer = tempVer / 10;  // Currently we are using two digit versions i.e. 3.0 so for Loadin int version is 30. We need to allow 30 and 33 (LOADIN 3.3) to generate OEM versions of same product. Thus, divided to take only integral part. 

                    // The current time is passed as a UTC Windows file time, counted in
                    // 100-nanosecond ticks since 1601.
                    Int64 lCurrentFileTime = Convert.ToInt64(DateTime.Now.ToFileTimeUtc());

                    license = new AELicenseHelper(i_strLisenceKey, Convert.ToByte(priVer), Convert.ToByte(tempVer), i_strProductCode, lCurrentFileTime, 1);
                }
                if (license != null)
                {
                    return license.IsValidLicense(ref o_licenseKeyType, ref o_strExpiryDate, ref o_bIsLicenseExpired);
                }
            }
            catch (Exception)
            {                
            }
            return bRetVal;
        }
                
        #endregion

        #region Event Handlers


        /// <summary>
        /// Opens the license dialog with product code "AEE" and only acts on OK; Cancel leaves
        /// every control and flag unchanged.
        /// </summary>
        private void btn_EntLicEdit_Click(object sender, EventArgs e)
        {
            LicenseDlg licenseDlg = new LicenseDlg("AEE");
            licenseDlg.StartPosition = FormStartPosition.CenterScreen;
            if (m_ownerConsole.ShowDialog(licenseDlg) == DialogResult.OK)
            {
                txtbx_EntLicKey.Text = licenseDlg.LicenseKey;
                // The type-to-label mapping here has no branch for Lic_LT_First and no expired
                // case. Any unlisted type keeps the labels' previous text, while the key text box
                // is still updated.
                Lic_LicenseKeyType licenseKeytype = licenseDlg.GetLiceseneKeyType;
                string strExpiryDate = licenseDlg.GetExpiryDate;
                if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Eval)
                {
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Eval");                    
                    lbl_EntLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_NotForResale)
                {
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_NotForResale");                    
                    lbl_EntLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription)
                {
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Subscription");                    
                    lbl_EntLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                {
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionEval");                    
                    lbl_EntLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_NotForResale)
                {
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionNotForResale");                    
                    lbl_EntLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Standard)
                {
                    lbl_EntLicType.Text = AEResourceManager.GetString("tag_ahi_License_Full");                    
                    lbl_EntLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                }
                // These flags tell the owner page that Apply is needed and that a license key
                // changed. They are set only after OK, even if the dialog returned the same key.
                m_ownerPropertyPage.ApplyEnabled = true;
                m_ownerPropertyPage.LicenseKeyModified = true;
            }
        }

        /// <summary>
        /// Server counterpart of btn_EntLicEdit_Click, using product code "ASE" and the server
        /// group's controls, with the same type mapping and owner-page flags.
        /// </summary>
        private void btn_SrvLicEdit_Click(object sender, EventArgs e)
        {
            LicenseDlg licenseDlg = new LicenseDlg("ASE");
            licenseDlg.StartPosition = FormStartPosition.CenterScreen;
            if (m_ownerConsole.ShowDialog(licenseDlg) == DialogResult.OK)
            {
                txtbx_SrvLicKey.Text = licenseDlg.LicenseKey;
                Lic_LicenseKeyType licenseKeytype = licenseDlg.GetLiceseneKeyType;
                string strExpiryDate = licenseDlg.GetExpiryDate;
                if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Eval)
                {
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Eval");                    
                    lbl_SrvLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_NotForResale)
                {
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_NotForResale");                   
                    lbl_SrvLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription)
                {
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Subscription");                    
                    lbl_SrvLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_Eval)
                {
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionEval");                   
                    lbl_SrvLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Subscription_NotForResale)
                {
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_SubscriptionNotForResale");                    
                    lbl_SrvLicExpDate.Text = strExpiryDate;
                }
                else if (licenseKeytype == Lic_LicenseKeyType.Lic_LT_Standard)
                {
                    lbl_SrvLicType.Text = AEResourceManager.GetString("tag_ahi_License_Full");                    
                    lbl_SrvLicExpDate.Text = AEResourceManager.GetString("tag_About_FullLicenInfo");
                }
                m_ownerPropertyPage.ApplyEnabled = true;
                m_ownerPropertyPage.LicenseKeyModified = true;
            }
        }

        /// <summary>
        /// Fills both license groups from the stored configuration. It then appends the version
        /// string to the localized caption that SetLocalisedString put in lbl_Version, and
        /// lbl_VesrionValue stays empty.
        /// </summary>
        private void AEWksInstallPropPageControl_Load(object sender, EventArgs e)
        {        
            UpdateStatusForEnterpriseServerLicense();
            lbl_Version.Text += m_strVersion;  
        }

        #endregion

        #region Protected Function

        protected override void Dispose(bool disposing)
        {
            // Child controls are disposed by base.Dispose; this step only releases the components
            // container when it exists.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Variables

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox AEpictureBox;
        private Label lbl_Version;
        private Label lbl_VesrionValue;
        private Label lbl_EntLickey;
        private Button btn_EntLicEdit;
        private TextBox txtbx_EntLicKey;
        private Label lbl_EntLicExpDate;
        private Label lbl_EntLicExpiry;
        private GroupBox groupBox_EntLic;
        private GroupBox groupBox_SrvEntLic;
        private Button btn_SrvLicEdit;
        private TextBox txtbx_SrvLicKey;
        private Label lbl_SrvLicExpDate;
        private Label lbl_SrvLicExpiry;
        private Label lbl_SrvLickey;
        private Label lbl_EntLicType;
        private Label lbl_SrvLicType;
        /// <summary>
        /// Source of the encrypted enterprise and server keys. It may be null, in which case both
        /// groups stay empty.
        /// </summary>
        private AEServerConfiguration m_serverConfiguration;

        /// <summary>
        /// Owner page that receives the ApplyEnabled and LicenseKeyModified flags after a
        /// successful edit.
        /// </summary>
        AEWksInstallPropPage m_ownerPropertyPage;
        ICoreConsole m_ownerConsole;

        private Common.Tracing m_Tracer;
        /// <summary>
        /// Version text supplied by the caller and appended to the version caption at Load.
        /// </summary>
        private string m_strVersion = "";
        #endregion

        #region Properties

        /// <summary>
        /// Returns the plain key shown in the text box: the decrypted stored key, the key from the
        /// last OK'd dialog, or an empty string if neither exists.
        /// </summary>
        public string EntLicenseKey
        {
            get { return txtbx_EntLicKey.Text; }
        }

        /// <summary>
        /// Same as EntLicenseKey, for the server key text box.
        /// </summary>
        public string ServerLicenseKey
        {
            get { return txtbx_SrvLicKey.Text; }
        }

        #endregion


        /// <summary>
        /// Designer layout. Both key text boxes are disabled, so a key can change only through its
        /// Edit dialog. The type labels have a fixed 185x26 size without AutoSize, so long
        /// localized text wraps into two lines. The Edit Click handlers and the Load handler are
        /// wired here, and layout is suspended while the children are added.
        /// </summary>
        private void InitializeComponent()
        {
            this.AEpictureBox = new System.Windows.Forms.PictureBox();
            this.lbl_Version = new System.Windows.Forms.Label();
            this.lbl_VesrionValue = new System.Windows.Forms.Label();
            this.lbl_EntLickey = new System.Windows.Forms.Label();
            this.btn_EntLicEdit = new System.Windows.Forms.Button();
            this.txtbx_EntLicKey = new System.Windows.Forms.TextBox();
            this.lbl_EntLicExpDate = new System.Windows.Forms.Label();
            this.lbl_EntLicExpiry = new System.Windows.Forms.Label();
            this.groupBox_EntLic = new System.Windows.Forms.GroupBox();
            this.lbl_EntLicType = new System.Windows.Forms.Label();
            this.groupBox_SrvEntLic = new System.Windows.Forms.GroupBox();
            this.lbl_SrvLicType = new System.Windows.Forms.Label();
            this.btn_SrvLicEdit = new System.Windows.Forms.Button();
            this.txtbx_SrvLicKey = new System.Windows.Forms.TextBox();
            this.lbl_SrvLicExpDate = new System.Windows.Forms.Label();
            this.lbl_SrvLicExpiry = new System.Windows.Forms.Label();
            this.lbl_SrvLickey = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.AEpictureBox)).BeginInit();
            this.groupBox_EntLic.SuspendLayout();
            this.groupBox_SrvEntLic.SuspendLayout();
            this.SuspendLayout();
            // 
            // AEpictureBox
            // 
            this.AEpictureBox.Image = AEResources.AE_About;
            this.AEpictureBox.Location = new System.Drawing.Point(15, 7);
            this.AEpictureBox.Name = "AEpictureBox";
            this.AEpictureBox.Size = new System.Drawing.Size(450, 80);
            this.AEpictureBox.TabIndex = 0;
            this.AEpictureBox.TabStop = false;
            // 
            // lbl_Version
            // 
            this.lbl_Version.AutoSize = true;
            this.lbl_Version.Location = new System.Drawing.Point(22, 97);
            this.lbl_Version.Name = "lbl_Version";
            this.lbl_Version.Size = new System.Drawing.Size(45, 13);
            this.lbl_Version.TabIndex = 0;
            this.lbl_Version.Text = "Version:";
            // 
            // lbl_VesrionValue
            // 
            this.lbl_VesrionValue.AutoSize = true;
            this.lbl_VesrionValue.Location = new System.Drawing.Point(120, 97);
            this.lbl_VesrionValue.Name = "lbl_VesrionValue";
            this.lbl_VesrionValue.Size = new System.Drawing.Size(0, 13);
            this.lbl_VesrionValue.TabIndex = 1;
            // 
            // lbl_EntLickey
            // 
            this.lbl_EntLickey.AutoSize = true;
            this.lbl_EntLickey.Location = new System.Drawing.Point(15, 23);
            this.lbl_EntLickey.Name = "lbl_EntLickey";
            this.lbl_EntLickey.Size = new System.Drawing.Size(68, 13);
            this.lbl_EntLickey.TabIndex = 0;
            this.lbl_EntLickey.Text = "License Key:";
            // 
            // btn_EntLicEdit
            // 
            this.btn_EntLicEdit.Location = new System.Drawing.Point(351, 19);
            this.btn_EntLicEdit.Name = "btn_EntLicEdit";
            this.btn_EntLicEdit.Size = new System.Drawing.Size(75, 23);
            this.btn_EntLicEdit.TabIndex = 2;
            this.btn_EntLicEdit.Text = "Edit";
            this.btn_EntLicEdit.UseVisualStyleBackColor = true;
            this.btn_EntLicEdit.Click += new System.EventHandler(this.btn_EntLicEdit_Click);
            //
            // txtbx_EntLicKey
            // 
            this.txtbx_EntLicKey.Enabled = false;
            this.txtbx_EntLicKey.Location = new System.Drawing.Point(108, 20);
            this.txtbx_EntLicKey.Name = "txtbx_EntLicKey";
            this.txtbx_EntLicKey.Size = new System.Drawing.Size(229, 20);
            this.txtbx_EntLicKey.TabIndex = 1;            
            // 
            // lbl_EntLicExpDate
            // 
            this.lbl_EntLicExpDate.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbl_EntLicExpDate.AutoSize = true;
            this.lbl_EntLicExpDate.Location = new System.Drawing.Point(106, 55);
            this.lbl_EntLicExpDate.Name = "lbl_EntLicExpDate";
            this.lbl_EntLicExpDate.Size = new System.Drawing.Size(0, 13);
            this.lbl_EntLicExpDate.TabIndex = 4;
            // 
            // lbl_EntLicExpiry
            // 
            this.lbl_EntLicExpiry.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.lbl_EntLicExpiry.AutoSize = true;
            this.lbl_EntLicExpiry.Location = new System.Drawing.Point(15, 55);
            this.lbl_EntLicExpiry.Name = "lbl_EntLicExpiry";
            this.lbl_EntLicExpiry.Size = new System.Drawing.Size(61, 13);
            this.lbl_EntLicExpiry.TabIndex = 3;
            this.lbl_EntLicExpiry.Text = "Expires On:";
            // 
            // groupBox_EntLic
            //             
            this.groupBox_EntLic.Controls.Add(this.lbl_EntLicType);
            this.groupBox_EntLic.Controls.Add(this.btn_EntLicEdit);
            this.groupBox_EntLic.Controls.Add(this.lbl_EntLicExpDate);                     
            this.groupBox_EntLic.Controls.Add(this.lbl_EntLickey);
            this.groupBox_EntLic.Controls.Add(this.lbl_EntLicExpiry);            
            this.groupBox_EntLic.Controls.Add(this.txtbx_EntLicKey);
            this.groupBox_EntLic.Location = new System.Drawing.Point(15, 117);
            this.groupBox_EntLic.Name = "groupBox_EntLic";
            this.groupBox_EntLic.Size = new System.Drawing.Size(450, 84);
            this.groupBox_EntLic.TabIndex = 2;
            this.groupBox_EntLic.TabStop = false;
            this.groupBox_EntLic.Text = "Anti-Executable Enterprise";
            // 
            // lbl_EntLicType
            // 
            this.lbl_EntLicType.Location = new System.Drawing.Point(263, 55);
            this.lbl_EntLicType.Name = "lbl_EntLicType";
            this.lbl_EntLicType.Size = new System.Drawing.Size(185, 26);
            this.lbl_EntLicType.TabIndex = 5;            
            // 
            // groupBox_SrvEntLic
            // 
            this.groupBox_SrvEntLic.Controls.Add(this.lbl_SrvLicType);
            this.groupBox_SrvEntLic.Controls.Add(this.btn_SrvLicEdit);
            this.groupBox_SrvEntLic.Controls.Add(this.txtbx_SrvLicKey);
            this.groupBox_SrvEntLic.Controls.Add(this.lbl_SrvLicExpDate);
            this.groupBox_SrvEntLic.Controls.Add(this.lbl_SrvLicExpiry);
            this.groupBox_SrvEntLic.Controls.Add(this.lbl_SrvLickey);
            this.groupBox_SrvEntLic.Location = new System.Drawing.Point(15, 218);
            this.groupBox_SrvEntLic.Name = "groupBox_SrvEntLic";
            this.groupBox_SrvEntLic.Size = new System.Drawing.Size(450, 84);
            this.groupBox_SrvEntLic.TabIndex = 3;
            this.groupBox_SrvEntLic.TabStop = false;
            this.groupBox_SrvEntLic.Text = "Anti-Executable Server Enterprise";
            // 
            // lbl_SrvLicType
            // 
            this.lbl_SrvLicType.Location = new System.Drawing.Point(263, 55);
            this.lbl_SrvLicType.Name = "lbl_SrvLicType";
            this.lbl_SrvLicType.Size = new System.Drawing.Size(185, 26);
            this.lbl_SrvLicType.TabIndex = 5;            
            // 
            // btn_SrvLicEdit
            // 
            this.btn_SrvLicEdit.Location = new System.Drawing.Point(351, 20);
            this.btn_SrvLicEdit.Name = "btn_SrvLicEdit";
            this.btn_SrvLicEdit.Size = new System.Drawing.Size(75, 23);
            this.btn_SrvLicEdit.TabIndex = 2;
            this.btn_SrvLicEdit.Text = "Edit";
            this.btn_SrvLicEdit.UseVisualStyleBackColor = true;
            this.btn_SrvLicEdit.Click += new System.EventHandler(this.btn_SrvLicEdit_Click);
            // 
            // txtbx_SrvLicKey
            // 
            this.txtbx_SrvLicKey.Enabled = false;
            this.txtbx_SrvLicKey.Location = new System.Drawing.Point(108, 20);
            this.txtbx_SrvLicKey.Name = "txtbx_SrvLicKey";
            this.txtbx_SrvLicKey.Size = new System.Drawing.Size(229, 20);
            this.txtbx_SrvLicKey.TabIndex = 1;           
            // 
            // lbl_SrvLicExpDate
            // 
            this.lbl_SrvLicExpDate.AutoSize = true;
            this.lbl_SrvLicExpDate.Location = new System.Drawing.Point(106, 55);
            this.lbl_SrvLicExpDate.Name = "lbl_SrvLicExpDate";
            this.lbl_SrvLicExpDate.Size = new System.Drawing.Size(0, 13);
            this.lbl_SrvLicExpDate.TabIndex = 4;            
            // 
            // lbl_SrvLicExpiry
            // 
            this.lbl_SrvLicExpiry.AutoSize = true;
            this.lbl_SrvLicExpiry.Location = new System.Drawing.Point(15, 55);
            this.lbl_SrvLicExpiry.Name = "lbl_SrvLicExpiry";
            this.lbl_SrvLicExpiry.Size = new System.Drawing.Size(61, 13);
            this.lbl_SrvLicExpiry.TabIndex = 3;
            this.lbl_SrvLicExpiry.Text = "Expires On:";
            // 
            // lbl_SrvLickey
            // 
            this.lbl_SrvLickey.AutoSize = true;
            this.lbl_SrvLickey.Location = new System.Drawing.Point(15, 23);
            this.lbl_SrvLickey.Name = "lbl_SrvLickey";
            this.lbl_SrvLickey.Size = new System.Drawing.Size(68, 13);
            this.lbl_SrvLickey.TabIndex = 0;
            this.lbl_SrvLickey.Text = "License Key:";
            // 
            // AEWksInstallPropPageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox_SrvEntLic);
            this.Controls.Add(this.groupBox_EntLic);            
            this.Controls.Add(this.lbl_VesrionValue);
            this.Controls.Add(this.lbl_Version);
            this.Controls.Add(this.AEpictureBox);
            this.Name = "AEWksInstallPropPageControl";
            this.Size = new System.Drawing.Size(479, 309);
            this.Load += new System.EventHandler(this.AEWksInstallPropPageControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.AEpictureBox)).EndInit();
            this.groupBox_EntLic.ResumeLayout(false);
            this.groupBox_EntLic.PerformLayout();
            this.groupBox_SrvEntLic.ResumeLayout(false);
            this.groupBox_SrvEntLic.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
