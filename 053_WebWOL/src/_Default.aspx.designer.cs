namespace WebWOL
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::AjaxControlToolkit.ToolkitScriptManager ToolkitScriptManager1;

        protected global::AjaxControlToolkit.TextBoxWatermarkExtender Watermark1;

        protected global::AjaxControlToolkit.TextBoxWatermarkExtender Watermark2;

        protected global::System.Web.UI.WebControls.Literal PipeWarning;

        protected global::System.Web.UI.WebControls.Literal PipeError;

        protected global::System.Web.UI.WebControls.Label SelectLbl;

        protected global::System.Web.UI.WebControls.RadioButtonList RadioButtonListUsrOrAll;

        protected global::System.Web.UI.WebControls.Label ErrorPlaceholder;

        protected global::System.Web.UI.UpdatePanel UpdatePanelButtonWakeUp1;

        protected global::System.Web.UI.WebControls.Button ButtonWakeUp;

        protected global::System.Web.UI.WebControls.Button btnUpdate;

        protected global::System.Web.UI.WebControls.DropDownList ComboFilter;

        protected global::System.Web.UI.WebControls.TextBox TextBoxMultiPurpose1;

        protected global::System.Web.UI.WebControls.Button ButtonSearch;

        protected global::System.Web.UI.UpdatePanel UpdatePanelTextBoxSelectedCount;

        protected global::System.Web.UI.WebControls.Literal LiteralSelectedWksCount;

        protected global::System.Web.UI.WebControls.Literal TextBoxSelectedCount;

        protected global::System.Web.UI.WebControls.TextBox TextBoxMultiPurpose2;

        protected global::System.Web.UI.WebControls.Table tblControls;

        protected global::System.Web.UI.UpdatePanel wksUpdatePanel;

        protected global::System.Web.UI.WebControls.GridView grdWks;

        protected global::System.Web.UI.Timer RefreshTimer;

        protected global::System.Web.UI.UpdatePanel UpdatePanelButtonWakeUp2;

        protected global::System.Web.UI.WebControls.Button ButtonWakeUp2;

        protected global::System.Web.UI.WebControls.Button btnUpdate2;

        protected global::System.Web.UI.WebControls.Literal LiteralShow;

        protected global::System.Web.UI.WebControls.DropDownList ComboMaxRows;

        protected global::System.Web.UI.WebControls.Literal LiteralWksPerPage;
    }
}
