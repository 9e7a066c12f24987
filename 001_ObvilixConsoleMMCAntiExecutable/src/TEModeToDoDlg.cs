using System;
using System.Windows.Forms;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public partial class TEModeToDoDlg : CoreForm
    {
        //Tracing
        private readonly Tracing m_Tracer;
        private Button btn_Enable;
        private Button btn_Cancel;
        private CheckBox checkBox_DontShowDlg;
        private Label lbl_TEMToDoMsg;
        private Label lbl_TEMToDoMsg1;
        private Label lbl_TEMToDoMsg2;
        private Label lbl_TEMToDoMsg3;
        private Label lbl_TEMToDoMsg4;
        private Label lbl_TEMToDoMsg5;
        private PictureBox QuestionPicBox;
        /// <summary>
        /// Starts true. It is cleared only by Enable with the checkbox ticked, and nothing here
        /// sets it back to true.
        /// </summary>
        bool m_bShowDlg = true;

        public TEModeToDoDlg()
        {
            m_Tracer = new Tracing("AntiExecutableLoadin", "TEModeToDoDlg");
            InitializeComponent();
            SetLocalisedString();
            btn_Cancel.Focus();
            
            // MakeTransparent with no argument treats the colour of the bitmap's bottom-left pixel
            // as transparent.
            System.Drawing.Bitmap questionMarkBmp = AEResourceManager.GetIcon("question").ToBitmap();
            questionMarkBmp.MakeTransparent();
            QuestionPicBox.Image = questionMarkBmp;
            // AutoSize resizes the box to the image, replacing the designer's 72x75.
            QuestionPicBox.SizeMode = PictureBoxSizeMode.AutoSize;   

        }
        void SetLocalisedString()
        {
            this.Text = AEResourceManager.GetString("tag_ae_ProductName");
            
            
            lbl_TEMToDoMsg.Text = AEResourceManager.GetString("tag_aeTEModeToDoDlg_lblMsg"); //"Temporary Execution mode will :";

            lbl_TEMToDoMsg1.Text = AEResourceManager.GetString("tag_aeTEModeToDoDlg_lblMsg1");//"-  Temporarily allow any file to execute";
            lbl_TEMToDoMsg2.Text = AEResourceManager.GetString("tag_aeTEModeToDoDlg_lblMsg2");//"-  Disables Microsoft Automatic Windows Updates";
            lbl_TEMToDoMsg3.Text = AEResourceManager.GetString("tag_aeTEModeToDoDlg_lblMsg3");//"-  Will continue to block any files that are specificaly blocked in the Execution Control List";
            lbl_TEMToDoMsg4.Text = AEResourceManager.GetString("tag_aeTEModeToDoDlg_lblMsg4");//"The Execution Control List must be updated if the installed programs are updated while in Temporary Execution Mode. Otherwise the updated programs may not be able to run.";
            lbl_TEMToDoMsg5.Text = AEResourceManager.GetString("tag_aeTEModeToDoDlg_lblMsg5");//"Click Enable to enable Temporary Execution Mode";

            checkBox_DontShowDlg.Text = AEResourceManager.GetString("tag_aeDlg_DonShowChkBxDesc");
            btn_Enable.Text = AEResourceManager.GetString("tag_aeDlg_btnEnabled");
            btn_Cancel.Text = AEResourceManager.GetString("tag_aeDlg_btnCancel");
        }

        /// <summary>
        /// The designer gives this button a Cancel result. Setting OK here means a click or Enter
        /// returns OK.
        /// </summary>
        private void btn_Enable_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            // The checkbox is honoured only on Enable. Cancelling with it ticked keeps the dialog
            // showing next time.
            if (checkBox_DontShowDlg.Checked)
            {
                m_bShowDlg = false;
            }
            this.Close();
        }
        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
        /// <summary>
        /// The caller can preset this before showing the dialog and read it after the dialog
        /// closes.
        /// </summary>
        public bool ShowDlg
        {
            get { return m_bShowDlg; }
            set {m_bShowDlg = value;}
        }
    }
}
