using System;
using System.Drawing;
using System.Windows.Forms;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Asks for the users and groups to add to the Anti-Executable user list. SelectedUsers and
    /// SelectedGroup are semicolon-separated names ("DOMAIN\user;user2"), as
    /// AEConfigUI.FillAE_UserList splits them.
    /// </summary>
    public class AddAEUsersDlg : CoreForm
    {
        private readonly ICoreConsole m_console;
        private Label lblUsers;
        private TextBox txtUsers;
        private Label lblGroups;
        private TextBox txtGroups;
        private Button btnOK;
        private Button btnCancel;

        public AddAEUsersDlg(ICoreConsole console)
        {
            m_console = console;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblUsers = new Label();
            this.txtUsers = new TextBox();
            this.lblGroups = new Label();
            this.txtGroups = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lblUsers.AutoSize = true;
            this.lblUsers.Location = new Point(12, 12);
            this.lblUsers.Text = AEResourceManager.GetString("tag_aeui_UsersPage_colAEAdmins");
            this.txtUsers.Location = new Point(12, 30);
            this.txtUsers.Size = new Size(330, 20);
            this.lblGroups.AutoSize = true;
            this.lblGroups.Location = new Point(12, 60);
            this.lblGroups.Text = AEResourceManager.GetString("tag_aeui_UsersPage_grBox_Gruops");
            this.txtGroups.Location = new Point(12, 78);
            this.txtGroups.Size = new Size(330, 20);
            this.btnOK.Location = new Point(186, 112);
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.Text = AEResourceManager.GetString("tag_aeui_Ok");
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnCancel.Location = new Point(267, 112);
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.Text = AEResourceManager.GetString("tag_aeui_Cancel");
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(354, 147);
            this.Controls.AddRange(new Control[] { this.lblUsers, this.txtUsers, this.lblGroups, this.txtGroups, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.Text = AEResourceManager.GetString("tag_aeui_UsersPage_btn_AddUsers");
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public string SelectedUsers
        {
            get { return this.txtUsers.Text.Trim(); }
        }

        public string SelectedGroup
        {
            get { return this.txtGroups.Text.Trim(); }
        }
    }
}
