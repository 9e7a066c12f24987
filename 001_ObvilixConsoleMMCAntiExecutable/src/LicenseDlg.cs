using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Asks for a licence key of one product (product type code, e.g. "AEE" or "ASE"). OK closes
    /// the dialog only for a key AELicenseHelper accepts for that product and this version; the
    /// key's type and expiry text are then available.
    /// </summary>
    public class LicenseDlg : CoreForm
    {
        private readonly string m_strProductCode;
        private Lic_LicenseKeyType m_licenseKeyType;
        private string m_strExpiryDate;
        private Label lblEnterLicense;
        private TextBox txtLicenseKey;
        private Button btnOK;
        private Button btnCancel;

        public LicenseDlg(string productCode)
        {
            m_strProductCode = productCode;
            m_strExpiryDate = string.Empty;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblEnterLicense = new Label();
            this.txtLicenseKey = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblEnterLicense.AutoSize = true;
            this.lblEnterLicense.Location = new Point(12, 15);
            this.lblEnterLicense.Text = AEResourceManager.GetString("tag_License_lbl_EnterLicense");
            this.txtLicenseKey.Location = new Point(12, 35);
            this.txtLicenseKey.Size = new Size(330, 20);
            this.btnOK.Location = new Point(186, 70);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = AEResourceManager.GetString("tag_License_btn_Ok");
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new Point(267, 70);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_License_btn_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(354, 105);
            this.Controls.AddRange(new Control[] { this.lblEnterLicense, this.txtLicenseKey, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = AEResourceManager.GetString("tag_License_Title");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            Lic_LicenseKeyType keyType = m_licenseKeyType;
            string strExpiryDate = string.Empty;
            bool bExpired = false;
            if (!IsLicenseKeyValid(this.LicenseKey, ref keyType, ref strExpiryDate, ref bExpired) || bExpired)
            {
                MessageBox.Show(this, AEResourceManager.GetString(bExpired ? "tag_aeui_StatusPage_LicenseExpired" : "tag_ahi_License_Invalid"), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_licenseKeyType = keyType;
            m_strExpiryDate = strExpiryDate;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The check AEWksInstallPropPageControl makes: this assembly's major version and the tens
        /// of its minor version, today's date.
        /// </summary>
        private bool IsLicenseKeyValid(string strLicenseKey, ref Lic_LicenseKeyType o_keyType, ref string o_strExpiryDate, ref bool o_bExpired)
        {
            if (string.IsNullOrEmpty(strLicenseKey) || string.IsNullOrEmpty(m_strProductCode))
            {
                return false;
            }
            try
            {
                Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                AELicenseHelper license = new AELicenseHelper(strLicenseKey, Convert.ToByte(ver.Major), Convert.ToByte(ver.Minor / 10),
                                                              m_strProductCode, DateTime.Now.ToFileTimeUtc(), 1);
                return license.IsValidLicense(ref o_keyType, ref o_strExpiryDate, ref o_bExpired);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string LicenseKey
        {
            get { return this.txtLicenseKey.Text.Trim(); }
        }

        public Lic_LicenseKeyType GetLiceseneKeyType
        {
            get { return m_licenseKeyType; }
        }

        public string GetExpiryDate
        {
            get { return m_strExpiryDate; }
        }
    }
}
