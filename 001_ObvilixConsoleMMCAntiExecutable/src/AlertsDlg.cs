/*
 * Borderless page form that edits the alert settings held in an Alerts object: two violation
 * messages and an alert image. LoadConfigSettings copies the stored texts and image into the
 * controls. The image is either Base64 pieces that are joined and decoded, or a default resource
 * bitmap. With the Change button the user picks a bitmap, which is re-encoded as PNG,
 * size-checked, turned into Base64 and kept as a string array. SaveConfigSettings writes the texts
 * back and copies the image only when IsAlertImageModified is set. Every edit raises ApplyEnabled
 * on the shared AntiExecutablePolicy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.Common.Extensions;
using Obvilix.Core.LoadinServiceExtensions;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class AlertsDlg : Form, IAEConfigFormBase
    {
        #region Class Initialization / Destruction

        /// <summary>
        /// Upper bound of 1,048,576 bytes (1024 × 1024) on the PNG bytes of a chosen image. The
        /// check uses &gt;, so exactly 1,048,576 bytes passes and 1,048,577 is rejected.
        /// </summary>
        private const int MaxMessageSize = 1048576;
        /// <summary>
        /// Passed to the Split extension when the Base64 text of a chosen image becomes the string
        /// array stored in Alerts.Image.
        /// </summary>
        private const int MaxByteChunkLength = 50000;
        /// <summary>
        /// Resource key of the default bitmap, shown when no stored image exists.
        /// </summary>
        private const string MessageImageKey = "message";

        private Tracing m_Tracer = new Tracing("AntiExecutable", "AlertsDlg");

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="alerts"></param>
        ///  <param name="aePolicy"></param>
        public AlertsDlg(Alerts alerts, AntiExecutablePolicy aePolicy)
        {
            // Both fields are set before the controls are built. SetLocalizedStrings assigns the
            // text boxes, which can raise TextChanged, and those handlers dereference _AEPolicy.
            _AEPolicy = aePolicy;
            _alertsSetting = alerts;
            InitializeComponent();
            SetLocalizedStrings();
        }

        /// <summary>
        /// Localised all the form strings
        /// </summary>
        private void SetLocalizedStrings()
        {
            gbAlerts.Text = AEResourceManager.GetString("tag_aeui_NotiPage_grBox_Alerts");
            lblImage.Text = AEResourceManager.GetString("tag_aeui_NotiPage_lbl_Image");
            btnChange.Text = AEResourceManager.GetString("tag_aeui_NotiPage_btn_Change");

            lblWhiteListVoilMsg.Text = AEResourceManager.GetString("tag_aeui_NotiPage_lbl_WhiteListViolMsg");
            lblBlackListVoilMsg.Text = AEResourceManager.GetString("tag_aeui_NotiPage_lbl_BlackListViolMsg");
            txtWhiteListVoilMsg.Text = AEResourceManager.GetString("tag_aeui_NotiPage_DefaultMsg");
            txtBlackListVoilMsg.Text = AEResourceManager.GetString("tag_aeui_NotiPage_DefaultMsg");
        }

        /// <summary>
        /// Any change to either message marks the policy as having changes to apply. Setting Text
        /// from code, as LoadConfigSettings does, triggers this too.
        /// </summary>
        void txtWhiteListVoilMsg_TextChanged(object sender, EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
        }

        void txtBlackListVoilMsg_TextChanged(object sender, EventArgs e)
        {
            _AEPolicy.ApplyEnabled = true;
        }

        void btnChange_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openDlg = new OpenFileDialog();

                openDlg.DefaultExt = AEResourceManager.GetString("tag_aeui_NotificationPage_BmpExt");
                openDlg.Filter = AEResourceManager.GetString("tag_aeui_NotificationPage_BmpFilter");
                openDlg.Multiselect = false;

                // Owned by ForegroundWindow.Instance; nothing changes unless the user confirms a
                // file with OK.
                if (openDlg.ShowDialog(ForegroundWindow.Instance) == DialogResult.OK)
                {
                    // On success the new image is held in _AlertImageString and flagged for
                    // saving. On failure the picture box is reset to the stored image, or to the
                    // default resource image when Image is null.
                    if (LoadAlertBmp(openDlg.FileName))
                    {
                        _alertsSetting.IsAlertImageModified = true;
                    }
                    else
                    {
                        if (_alertsSetting.Image != null)
                            LoadAlertBmpFromString(string.Join("", _alertsSetting.Image));
                        else
                            LoadAlertBmpFromString(string.Empty);
                    }

                    // Set whenever a file was confirmed, whether or not it loaded.
                    _AEPolicy.ApplyEnabled = true;
                }
            }
            catch (Exception exp)
            {
                m_Tracer.Trace("Failed in AEConfigUI::btnChange_Click(). " + exp.Message);
            }
        }

        void btnChange_MouseHover(object sender, EventArgs e)
        {
            _ToolTip.Show(AEResourceManager.GetString("tag_aeui_NotiPage_ChangeImgAlertMsg"), btnChange);
        }


        #endregion

        #region IAEConfigFormBase Members

        /// <summary>
        /// Message texts are always copied back. The image is copied only when IsAlertImageModified
        /// is set, which btnChange_Click does after a successful load. Any exception returns false.
        /// </summary>
        public bool SaveConfigSettings()
        {
            try
            {
                _alertsSetting.ECLAllowedMessage = txtWhiteListVoilMsg.Text;
                _alertsSetting.ECLBlockedMessage = txtBlackListVoilMsg.Text;

                if (_alertsSetting.IsAlertImageModified)
                {
                    _alertsSetting.Image = _AlertImageString;
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the page from _alertsSetting. The stored image is a string array whose pieces are
        /// concatenated with no separator to rebuild one Base64 string before decoding. Any
        /// exception returns false.
        /// </summary>
        public bool LoadConfigSettings()
        {
            try
            {
                txtWhiteListVoilMsg.Text = _alertsSetting.ECLAllowedMessage;
                txtBlackListVoilMsg.Text = _alertsSetting.ECLBlockedMessage;

                if (_alertsSetting.Image != null)
                    LoadAlertBmpFromString(string.Join("", _alertsSetting.Image));
                else
                    LoadAlertBmpFromString(string.Empty);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Re-encodes the bitmap as PNG in memory and returns those bytes, so a chosen BMP file is
        /// stored in PNG form.
        /// </summary>
        byte[] ImageToByteArray(Bitmap bitmap)
        {
            byte[] byteList = null;

            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                byteList = ms.ToArray();
            }

            return byteList;
        }

        /// <summary>
        /// Returns true only when the path is non-empty, the file opens as a Bitmap and its PNG
        /// bytes fit within MaxMessageSize. Errors are traced and return false.
        /// </summary>
        private bool LoadAlertBmp(string i_strBmpPath)
        {
            bool result = false;

            try
            {
                if (!(string.IsNullOrEmpty(i_strBmpPath)))
                {
                    Bitmap bmp = new Bitmap(i_strBmpPath);

                    byte[] byteList = ImageToByteArray(bmp);

                    if (byteList != null)
                    {
                        if (byteList.Length > MaxMessageSize)
                        {
                            // The size refusal is shown to the user and the method returns without
                            // touching _AlertImageString or the picture box.
                            MessageBox.Show("Icon size is too large.", AEResourceManager.GetString("tag_ErrorMsgBoxTitle"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return result;
                        }
                    }

                    // Base64 text of the PNG bytes, split into the array that SaveConfigSettings
                    // later copies into Alerts.Image.
                    _AlertImageString = System.Convert.ToBase64String(byteList).Split(MaxByteChunkLength);
                    alertImage.Image = bmp;
                    alertImage.SizeMode = PictureBoxSizeMode.StretchImage;

                    result = true;
                }

            }
            catch (Exception exp)
            {
                m_Tracer.Trace("Failed in AlertsDlg::LoadBmp(). " + exp.Message);
            }

            return result;
        }

        /// <summary>
        /// A null or empty string shows the default resource bitmap with its default transparent
        /// colour applied. Any other string is decoded from Base64 into a new bitmap.
        /// </summary>
        private void LoadAlertBmpFromString(string strByteString)
        {
            Bitmap bmpAlert = null;

            if (string.IsNullOrEmpty(strByteString))
            {
                bmpAlert = AEResourceManager.GetObject(MessageImageKey) as Bitmap;
                bmpAlert.MakeTransparent();
                alertImage.Image = bmpAlert;
                alertImage.SizeMode = PictureBoxSizeMode.Normal;
            }
            else
            {
                byte[] bytes = System.Convert.FromBase64String(strByteString);
                // The stream is left open, because GDI+ needs the source stream for as long as a
                // Bitmap built from it is in use.
                MemoryStream ms = new MemoryStream(bytes, 0, bytes.Length);
                bmpAlert = new Bitmap(ms);
            }


            // Both branches end here, so whichever bitmap was chosen is shown stretched to the
            // picture box.
            alertImage.Image = bmpAlert;
            alertImage.SizeMode = PictureBoxSizeMode.StretchImage;
        }

        /// <summary>
        /// Nothing on this page is checked, so every call passes, whether for cancel or not.
        /// </summary>
        public bool ValidatePage(bool i_bIsCancel)
        {
            return true;
        }

        public bool IsPageDirty
        {
            get
            {
                return _IsPageDirty;
            }
            set
            {
                _IsPageDirty = value;
            }
        }
        #endregion
        #region Form Designer generated code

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlertsDlg));
            this.gbAlerts = new System.Windows.Forms.GroupBox();
            this.alertImage = new System.Windows.Forms.PictureBox();
            this.btnChange = new System.Windows.Forms.Button();
            this.txtWhiteListVoilMsg = new System.Windows.Forms.TextBox();
            this.txtBlackListVoilMsg = new System.Windows.Forms.TextBox();
            this.lblBlackListVoilMsg = new System.Windows.Forms.Label();
            this.lblWhiteListVoilMsg = new System.Windows.Forms.Label();
            this.lblImage = new System.Windows.Forms.Label();
            this.gbAlerts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.alertImage)).BeginInit();
            this.SuspendLayout();
            // 
            // gbAlerts
            // 
            this.gbAlerts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbAlerts.Controls.Add(this.alertImage);
            this.gbAlerts.Controls.Add(this.btnChange);
            this.gbAlerts.Controls.Add(this.txtWhiteListVoilMsg);
            this.gbAlerts.Controls.Add(this.txtBlackListVoilMsg);
            this.gbAlerts.Controls.Add(this.lblBlackListVoilMsg);
            this.gbAlerts.Controls.Add(this.lblWhiteListVoilMsg);
            this.gbAlerts.Controls.Add(this.lblImage);
            this.gbAlerts.Location = new System.Drawing.Point(12, 9);
            this.gbAlerts.Name = "gbAlerts";
            this.gbAlerts.Size = new System.Drawing.Size(677, 403);
            this.gbAlerts.TabIndex = 0;
            this.gbAlerts.TabStop = false;
            this.gbAlerts.Text = "Alerts";
            // 
            // alertImage
            // 
            this.alertImage.Image = ((System.Drawing.Image)(resources.GetObject("alertImage.Image")));
            this.alertImage.Location = new System.Drawing.Point(14, 52);
            this.alertImage.Name = "alertImage";
            this.alertImage.Size = new System.Drawing.Size(101, 97);
            this.alertImage.TabIndex = 16;
            this.alertImage.TabStop = false;
            // 
            // btnChange
            // 
            this.btnChange.Location = new System.Drawing.Point(26, 154);
            this.btnChange.Name = "btnChange";
            this.btnChange.Size = new System.Drawing.Size(75, 23);
            this.btnChange.TabIndex = 0;
            this.btnChange.Text = "Change";
            this.btnChange.UseVisualStyleBackColor = true;
            this.btnChange.Click += new System.EventHandler(this.btnChange_Click);
            this.btnChange.MouseHover += new System.EventHandler(this.btnChange_MouseHover);
            // 
            // txtWhiteListVoilMsg
            // 
            this.txtWhiteListVoilMsg.Location = new System.Drawing.Point(134, 50);
            this.txtWhiteListVoilMsg.MaxLength = 255;
            this.txtWhiteListVoilMsg.MinimumSize = new System.Drawing.Size(200, 30);
            this.txtWhiteListVoilMsg.Multiline = true;
            this.txtWhiteListVoilMsg.Name = "txtWhiteListVoilMsg";
            this.txtWhiteListVoilMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtWhiteListVoilMsg.Size = new System.Drawing.Size(520, 50);
            this.txtWhiteListVoilMsg.TabIndex = 1;
            this.txtWhiteListVoilMsg.Text = "This action violates the acceptable use policy";
            this.txtWhiteListVoilMsg.TextChanged += new System.EventHandler(this.txtWhiteListVoilMsg_TextChanged);
            // 
            // txtBlackListVoilMsg
            // 
            this.txtBlackListVoilMsg.Location = new System.Drawing.Point(134, 131);
            this.txtBlackListVoilMsg.MaxLength = 255;
            this.txtBlackListVoilMsg.MinimumSize = new System.Drawing.Size(200, 30);
            this.txtBlackListVoilMsg.Multiline = true;
            this.txtBlackListVoilMsg.Name = "txtBlackListVoilMsg";
            this.txtBlackListVoilMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtBlackListVoilMsg.Size = new System.Drawing.Size(520, 50);
            this.txtBlackListVoilMsg.TabIndex = 2;
            this.txtBlackListVoilMsg.Text = "This action violates the acceptable use policy";
            this.txtBlackListVoilMsg.TextChanged += new System.EventHandler(this.txtBlackListVoilMsg_TextChanged);
            // 
            // lblBlackListVoilMsg
            // 
            this.lblBlackListVoilMsg.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lblBlackListVoilMsg.AutoSize = true;
            this.lblBlackListVoilMsg.Location = new System.Drawing.Point(134, 109);
            this.lblBlackListVoilMsg.Name = "lblBlackListVoilMsg";
            this.lblBlackListVoilMsg.Size = new System.Drawing.Size(143, 13);
            this.lblBlackListVoilMsg.TabIndex = 12;
            this.lblBlackListVoilMsg.Text = "Black List violation message:";
            // 
            // lblWhiteListVoilMsg
            // 
            this.lblWhiteListVoilMsg.AutoSize = true;
            this.lblWhiteListVoilMsg.Location = new System.Drawing.Point(134, 29);
            this.lblWhiteListVoilMsg.Name = "lblWhiteListVoilMsg";
            this.lblWhiteListVoilMsg.Size = new System.Drawing.Size(144, 13);
            this.lblWhiteListVoilMsg.TabIndex = 11;
            this.lblWhiteListVoilMsg.Text = "White List violation message:";
            // 
            // lblImage
            // 
            this.lblImage.AutoSize = true;
            this.lblImage.Location = new System.Drawing.Point(14, 29);
            this.lblImage.Name = "lblImage";
            this.lblImage.Size = new System.Drawing.Size(39, 13);
            this.lblImage.TabIndex = 10;
            this.lblImage.Text = "Image:";
            // 
            // AlertsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(702, 439);
            this.ControlBox = false;
            this.Controls.Add(this.gbAlerts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AlertsDlg";
            this.Text = "AlertsDlg";
            this.gbAlerts.ResumeLayout(false);
            this.gbAlerts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.alertImage)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Tooltip that btnChange_MouseHover uses to show localised help over the Change button.
        /// </summary>
        readonly ToolTip _ToolTip = new ToolTip();
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox gbAlerts;
        private System.Windows.Forms.PictureBox alertImage;
        private System.Windows.Forms.Button btnChange;
        private System.Windows.Forms.TextBox txtWhiteListVoilMsg;
        private System.Windows.Forms.TextBox txtBlackListVoilMsg;
        private System.Windows.Forms.Label lblBlackListVoilMsg;
        private System.Windows.Forms.Label lblWhiteListVoilMsg;
        private System.Windows.Forms.Label lblImage;
        private Alerts _alertsSetting;
        private AntiExecutablePolicy _AEPolicy;
        private bool _IsPageDirty;
        /// <summary>
        /// Null until a chosen file loads; then holds the encoded image until SaveConfigSettings
        /// copies it.
        /// </summary>
        string[] _AlertImageString = null;
    }
}
