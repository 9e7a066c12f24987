namespace Obvilix.Console.Common {
    using System;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal partial class CoreResources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CoreResources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obvilix.Console.Common.CoreResources", typeof(CoreResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        internal static string AlertConsoleReportFormat_de {
            get {
                return ResourceManager.GetString("AlertConsoleReportFormat_de", resourceCulture);
            }
        }
        internal static string AlertConsoleReportFormat_en {
            get {
                return ResourceManager.GetString("AlertConsoleReportFormat_en", resourceCulture);
            }
        }
        internal static string AlertConsoleReportFormat_es {
            get {
                return ResourceManager.GetString("AlertConsoleReportFormat_es", resourceCulture);
            }
        }
        internal static string AlertConsoleReportFormat_fr {
            get {
                return ResourceManager.GetString("AlertConsoleReportFormat_fr", resourceCulture);
            }
        }
        internal static string AlertConsoleReportFormat_ja {
            get {
                return ResourceManager.GetString("AlertConsoleReportFormat_ja", resourceCulture);
            }
        }
        internal static string AlertConsoleReportFormat_zh {
            get {
                return ResourceManager.GetString("AlertConsoleReportFormat_zh", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap Banner {
            get {
                object obj = ResourceManager.GetObject("Banner", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap BannerBackground {
            get {
                object obj = ResourceManager.GetObject("BannerBackground", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap BannerLeft {
            get {
                object obj = ResourceManager.GetObject("BannerLeft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap BannerRight {
            get {
                object obj = ResourceManager.GetObject("BannerRight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap Bottom {
            get {
                object obj = ResourceManager.GetObject("Bottom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap BottomLeft {
            get {
                object obj = ResourceManager.GetObject("BottomLeft", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap BottomRight {
            get {
                object obj = ResourceManager.GetObject("BottomRight", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon ConfigureAgent {
            get {
                object obj = ResourceManager.GetObject("ConfigureAgent", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap consoleLogo {
            get {
                object obj = ResourceManager.GetObject("consoleLogo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap email {
            get {
                object obj = ResourceManager.GetObject("email", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string EwiConfig_XmlSkeleton_SetConfig {
            get {
                return ResourceManager.GetString("EwiConfig_XmlSkeleton_SetConfig", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap ObvilixCore {
            get {
                object obj = ResourceManager.GetObject("ObvilixCore", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap ObvilixCoreConsole {
            get {
                object obj = ResourceManager.GetObject("ObvilixCoreConsole", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon ObvilixCoreConsole16 {
            get {
                object obj = ResourceManager.GetObject("ObvilixCoreConsole16", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap ObvilixCorporation {
            get {
                object obj = ResourceManager.GetObject("ObvilixCorporation", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string FinishUserCtrl {
            get {
                return ResourceManager.GetString("FinishUserCtrl", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap FrameBottom {
            get {
                object obj = ResourceManager.GetObject("FrameBottom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameBottomRepeat {
            get {
                object obj = ResourceManager.GetObject("FrameBottomRepeat", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameLeftBottom {
            get {
                object obj = ResourceManager.GetObject("FrameLeftBottom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameLeftTop {
            get {
                object obj = ResourceManager.GetObject("FrameLeftTop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameRightBottom {
            get {
                object obj = ResourceManager.GetObject("FrameRightBottom", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameRightTop {
            get {
                object obj = ResourceManager.GetObject("FrameRightTop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameTop {
            get {
                object obj = ResourceManager.GetObject("FrameTop", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap FrameTopRepeat {
            get {
                object obj = ResourceManager.GetObject("FrameTopRepeat", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon GetStatus2 {
            get {
                object obj = ResourceManager.GetObject("GetStatus2", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap hashmarks {
            get {
                object obj = ResourceManager.GetObject("hashmarks", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap HtmlIntroBackground {
            get {
                object obj = ResourceManager.GetObject("HtmlIntroBackground", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string HtmlIntroPageTransform {
            get {
                return ResourceManager.GetString("HtmlIntroPageTransform", resourceCulture);
            }
        }
        internal static System.Drawing.Icon Install {
            get {
                object obj = ResourceManager.GetObject("Install", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap IsNotRelay {
            get {
                object obj = ResourceManager.GetObject("IsNotRelay", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap LeftSide {
            get {
                object obj = ResourceManager.GetObject("LeftSide", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap line {
            get {
                object obj = ResourceManager.GetObject("line", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap lineBack {
            get {
                object obj = ResourceManager.GetObject("lineBack", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon makeNote {
            get {
                object obj = ResourceManager.GetObject("makeNote", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap PageBackground {
            get {
                object obj = ResourceManager.GetObject("PageBackground", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap print {
            get {
                object obj = ResourceManager.GetObject("print", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap Relay {
            get {
                object obj = ResourceManager.GetObject("Relay", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon RemoteLaunch {
            get {
                object obj = ResourceManager.GetObject("RemoteLaunch", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap ReportLeftSide {
            get {
                object obj = ResourceManager.GetObject("ReportLeftSide", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Bitmap ReportRightSide {
            get {
                object obj = ResourceManager.GetObject("ReportRightSide", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon restart {
            get {
                object obj = ResourceManager.GetObject("restart", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap RightSide {
            get {
                object obj = ResourceManager.GetObject("RightSide", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static System.Drawing.Icon sendMessage {
            get {
                object obj = ResourceManager.GetObject("sendMessage", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Icon shutdown {
            get {
                object obj = ResourceManager.GetObject("shutdown", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        internal static System.Drawing.Bitmap spacer {
            get {
                object obj = ResourceManager.GetObject("spacer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        internal static string tag_about_BetaBrackets {
            get {
                return ResourceManager.GetString("tag_about_BetaBrackets", resourceCulture);
            }
        }
        internal static string tag_about_BetaExpiredOnBlank {
            get {
                return ResourceManager.GetString("tag_about_BetaExpiredOnBlank", resourceCulture);
            }
        }
        internal static string tag_about_TrialBrackets {
            get {
                return ResourceManager.GetString("tag_about_TrialBrackets", resourceCulture);
            }
        }
        internal static string tag_about_TrialExpiredOnBlank {
            get {
                return ResourceManager.GetString("tag_about_TrialExpiredOnBlank", resourceCulture);
            }
        }
        internal static string tag_about_TrialWillExpireOnBlank {
            get {
                return ResourceManager.GetString("tag_about_TrialWillExpireOnBlank", resourceCulture);
            }
        }
        internal static string tag_about_Version {
            get {
                return ResourceManager.GetString("tag_about_Version", resourceCulture);
            }
        }
        internal static string tag_adw_ConfirmDlgCaption {
            get {
                return ResourceManager.GetString("tag_adw_ConfirmDlgCaption", resourceCulture);
            }
        }
        internal static string tag_adw_WantToAdd {
            get {
                return ResourceManager.GetString("tag_adw_WantToAdd", resourceCulture);
            }
        }
        internal static string tag_af_AND {
            get {
                return ResourceManager.GetString("tag_af_AND", resourceCulture);
            }
        }
        internal static string tag_af_BadDateClauseDef {
            get {
                return ResourceManager.GetString("tag_af_BadDateClauseDef", resourceCulture);
            }
        }
        internal static string tag_af_BadVersionClauseDef {
            get {
                return ResourceManager.GetString("tag_af_BadVersionClauseDef", resourceCulture);
            }
        }
        internal static string tag_af_CannotFindProductClause {
            get {
                return ResourceManager.GetString("tag_af_CannotFindProductClause", resourceCulture);
            }
        }
        internal static string tag_af_CannotFindProductForColumn {
            get {
                return ResourceManager.GetString("tag_af_CannotFindProductForColumn", resourceCulture);
            }
        }
        internal static string tag_af_Days {
            get {
                return ResourceManager.GetString("tag_af_Days", resourceCulture);
            }
        }
        internal static string tag_af_DoesntMatch {
            get {
                return ResourceManager.GetString("tag_af_DoesntMatch", resourceCulture);
            }
        }
        internal static string tag_af_DoesntOccurOn {
            get {
                return ResourceManager.GetString("tag_af_DoesntOccurOn", resourceCulture);
            }
        }
        internal static string tag_af_EmptyRule {
            get {
                return ResourceManager.GetString("tag_af_EmptyRule", resourceCulture);
            }
        }
        internal static string tag_af_EmptyStringClauseDef {
            get {
                return ResourceManager.GetString("tag_af_EmptyStringClauseDef", resourceCulture);
            }
        }
        internal static string tag_af_Equals {
            get {
                return ResourceManager.GetString("tag_af_Equals", resourceCulture);
            }
        }
        internal static string tag_af_False {
            get {
                return ResourceManager.GetString("tag_af_False", resourceCulture);
            }
        }
        internal static string tag_af_Greater {
            get {
                return ResourceManager.GetString("tag_af_Greater", resourceCulture);
            }
        }
        internal static string tag_af_GreaterOrEqual {
            get {
                return ResourceManager.GetString("tag_af_GreaterOrEqual", resourceCulture);
            }
        }
        internal static string tag_af_GreaterThanZeroValueRequired {
            get {
                return ResourceManager.GetString("tag_af_GreaterThanZeroValueRequired", resourceCulture);
            }
        }
        internal static string tag_af_Less {
            get {
                return ResourceManager.GetString("tag_af_Less", resourceCulture);
            }
        }
        internal static string tag_af_LessOrEqual {
            get {
                return ResourceManager.GetString("tag_af_LessOrEqual", resourceCulture);
            }
        }
        internal static string tag_af_Matches {
            get {
                return ResourceManager.GetString("tag_af_Matches", resourceCulture);
            }
        }
        internal static string tag_af_MatchRegex {
            get {
                return ResourceManager.GetString("tag_af_MatchRegex", resourceCulture);
            }
        }
        internal static string tag_af_NoNameRule {
            get {
                return ResourceManager.GetString("tag_af_NoNameRule", resourceCulture);
            }
        }
        internal static string tag_af_NonRegexStringClauseDef {
            get {
                return ResourceManager.GetString("tag_af_NonRegexStringClauseDef", resourceCulture);
            }
        }
        internal static string tag_af_notEqual {
            get {
                return ResourceManager.GetString("tag_af_notEqual", resourceCulture);
            }
        }
        internal static string tag_af_NumValue {
            get {
                return ResourceManager.GetString("tag_af_NumValue", resourceCulture);
            }
        }
        internal static string tag_af_OccursAfter {
            get {
                return ResourceManager.GetString("tag_af_OccursAfter", resourceCulture);
            }
        }
        internal static string tag_af_OccursBefore {
            get {
                return ResourceManager.GetString("tag_af_OccursBefore", resourceCulture);
            }
        }
        internal static string tag_af_OccursOn {
            get {
                return ResourceManager.GetString("tag_af_OccursOn", resourceCulture);
            }
        }
        internal static string tag_af_OccursOnorAfter {
            get {
                return ResourceManager.GetString("tag_af_OccursOnorAfter", resourceCulture);
            }
        }
        internal static string tag_af_OccursOnorBefore {
            get {
                return ResourceManager.GetString("tag_af_OccursOnorBefore", resourceCulture);
            }
        }
        internal static string tag_af_OR {
            get {
                return ResourceManager.GetString("tag_af_OR", resourceCulture);
            }
        }
        internal static string tag_af_Product {
            get {
                return ResourceManager.GetString("tag_af_Product", resourceCulture);
            }
        }
        internal static string tag_af_ProductCannotFindColumn {
            get {
                return ResourceManager.GetString("tag_af_ProductCannotFindColumn", resourceCulture);
            }
        }
        internal static string tag_af_RuleInGroup {
            get {
                return ResourceManager.GetString("tag_af_RuleInGroup", resourceCulture);
            }
        }
        internal static string tag_af_RuleInGroups {
            get {
                return ResourceManager.GetString("tag_af_RuleInGroups", resourceCulture);
            }
        }
        internal static string tag_af_SameNameRule {
            get {
                return ResourceManager.GetString("tag_af_SameNameRule", resourceCulture);
            }
        }
        internal static string tag_af_SelectColumn {
            get {
                return ResourceManager.GetString("tag_af_SelectColumn", resourceCulture);
            }
        }
        internal static string tag_af_SelectCompOp {
            get {
                return ResourceManager.GetString("tag_af_SelectCompOp", resourceCulture);
            }
        }
        internal static string tag_af_SureDeleteRule {
            get {
                return ResourceManager.GetString("tag_af_SureDeleteRule", resourceCulture);
            }
        }
        internal static string tag_af_SureRemove {
            get {
                return ResourceManager.GetString("tag_af_SureRemove", resourceCulture);
            }
        }
        internal static string tag_af_SureReplace {
            get {
                return ResourceManager.GetString("tag_af_SureReplace", resourceCulture);
            }
        }
        internal static string tag_af_TheNext {
            get {
                return ResourceManager.GetString("tag_af_TheNext", resourceCulture);
            }
        }
        internal static string tag_af_ThePrevious {
            get {
                return ResourceManager.GetString("tag_af_ThePrevious", resourceCulture);
            }
        }
        internal static string tag_af_Today {
            get {
                return ResourceManager.GetString("tag_af_Today", resourceCulture);
            }
        }
        internal static string tag_af_True {
            get {
                return ResourceManager.GetString("tag_af_True", resourceCulture);
            }
        }
        internal static string tag_af_Value {
            get {
                return ResourceManager.GetString("tag_af_Value", resourceCulture);
            }
        }
        internal static string tag_af_Version {
            get {
                return ResourceManager.GetString("tag_af_Version", resourceCulture);
            }
        }
        internal static string tag_ahi_ConsoleShutdownWks {
            get {
                return ResourceManager.GetString("tag_ahi_ConsoleShutdownWks", resourceCulture);
            }
        }
        internal static string tag_alert_NewReportCaption {
            get {
                return ResourceManager.GetString("tag_alert_NewReportCaption", resourceCulture);
            }
        }
        internal static string tag_Alert_RepNoti_DlgCaption {
            get {
                return ResourceManager.GetString("tag_Alert_RepNoti_DlgCaption", resourceCulture);
            }
        }
        internal static string tag_Alert_ReportNameTooLong {
            get {
                return ResourceManager.GetString("tag_Alert_ReportNameTooLong", resourceCulture);
            }
        }
        internal static string tag_AlertReport_AlertSeverityError {
            get {
                return ResourceManager.GetString("tag_AlertReport_AlertSeverityError", resourceCulture);
            }
        }
        internal static string tag_AlertReport_AlertStatusError {
            get {
                return ResourceManager.GetString("tag_AlertReport_AlertStatusError", resourceCulture);
            }
        }
        internal static string tag_AlertReport_EndBeforeStartError {
            get {
                return ResourceManager.GetString("tag_AlertReport_EndBeforeStartError", resourceCulture);
            }
        }
        internal static string tag_ali_Failed {
            get {
                return ResourceManager.GetString("tag_ali_Failed", resourceCulture);
            }
        }
        internal static string tag_ali_FailedInstallers {
            get {
                return ResourceManager.GetString("tag_ali_FailedInstallers", resourceCulture);
            }
        }
        internal static string tag_ali_FarLoadinInstaller {
            get {
                return ResourceManager.GetString("tag_ali_FarLoadinInstaller", resourceCulture);
            }
        }
        internal static string tag_ali_Installed {
            get {
                return ResourceManager.GetString("tag_ali_Installed", resourceCulture);
            }
        }
        internal static string tag_ali_NowInstalling {
            get {
                return ResourceManager.GetString("tag_ali_NowInstalling", resourceCulture);
            }
        }
        internal static string tag_ali_Pending {
            get {
                return ResourceManager.GetString("tag_ali_Pending", resourceCulture);
            }
        }
        internal static string tag_apc_LoadinExpiresNever {
            get {
                return ResourceManager.GetString("tag_apc_LoadinExpiresNever", resourceCulture);
            }
        }
        internal static string tag_app_About_title {
            get {
                return ResourceManager.GetString("tag_app_About_title", resourceCulture);
            }
        }
        internal static string tag_app_Certificates_title {
            get {
                return ResourceManager.GetString("tag_app_Certificates_title", resourceCulture);
            }
        }
        internal static string tag_app_ConfigureDatabase_title {
            get {
                return ResourceManager.GetString("tag_app_ConfigureDatabase_title", resourceCulture);
            }
        }
        internal static string tag_app_Console_title {
            get {
                return ResourceManager.GetString("tag_app_Console_title", resourceCulture);
            }
        }
        internal static string tag_app_Database_title {
            get {
                return ResourceManager.GetString("tag_app_Database_title", resourceCulture);
            }
        }
        internal static string tag_app_Server_title {
            get {
                return ResourceManager.GetString("tag_app_Server_title", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_ActionGroup {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_ActionGroup", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_ActionGroup_ArrangeAlerts {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_ActionGroup_ArrangeAlerts", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_ActionGroup_SetStatus {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_ActionGroup_SetStatus", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_ConfigureAlerts {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_ConfigureAlerts", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_DeleteAlert {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_DeleteAlert", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_IndexByAge {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_IndexByAge", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_IndexByProduct {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_IndexByProduct", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_IndexBySeverity {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_IndexBySeverity", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_IndexByStatus {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_IndexByStatus", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_SetStatusAcknowledged {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_SetStatusAcknowledged", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_SetStatusClosed {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_SetStatusClosed", resourceCulture);
            }
        }
        internal static string tag_asn_ActionDesc_SetStatusNew {
            get {
                return ResourceManager.GetString("tag_asn_ActionDesc_SetStatusNew", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_ActionGroup {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_ActionGroup", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_ActionGroup_ArrangeAlerts {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_ActionGroup_ArrangeAlerts", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_ActionGroup_SetStatus {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_ActionGroup_SetStatus", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_ConfigureAlerts {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_ConfigureAlerts", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_DeleteAlert {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_DeleteAlert", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_IndexByAge {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_IndexByAge", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_IndexByProduct {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_IndexByProduct", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_IndexBySeverity {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_IndexBySeverity", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_IndexByStatus {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_IndexByStatus", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_SetStatusAcknowledged {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_SetStatusAcknowledged", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_SetStatusClosed {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_SetStatusClosed", resourceCulture);
            }
        }
        internal static string tag_asn_ActionName_SetStatusNew {
            get {
                return ResourceManager.GetString("tag_asn_ActionName_SetStatusNew", resourceCulture);
            }
        }
        internal static string tag_asn_AlertBehaviour_AddToHistory {
            get {
                return ResourceManager.GetString("tag_asn_AlertBehaviour_AddToHistory", resourceCulture);
            }
        }
        internal static string tag_asn_AlertBehaviour_EmailAlerts {
            get {
                return ResourceManager.GetString("tag_asn_AlertBehaviour_EmailAlerts", resourceCulture);
            }
        }
        internal static string tag_asn_AlertBehaviour_ShowInConsole {
            get {
                return ResourceManager.GetString("tag_asn_AlertBehaviour_ShowInConsole", resourceCulture);
            }
        }
        internal static string tag_asn_AlertModelOwnerType_LoadinUser {
            get {
                return ResourceManager.GetString("tag_asn_AlertModelOwnerType_LoadinUser", resourceCulture);
            }
        }
        internal static string tag_asn_AlertModelOwnerType_User {
            get {
                return ResourceManager.GetString("tag_asn_AlertModelOwnerType_User", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsInUseDialogueMessage {
            get {
                return ResourceManager.GetString("tag_asn_AlertsInUseDialogueMessage", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsInUseDialogueTitle {
            get {
                return ResourceManager.GetString("tag_asn_AlertsInUseDialogueTitle", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_AcknowledgedStatus {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_AcknowledgedStatus", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_ClosedStatus {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_ClosedStatus", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_HighSeverity {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_HighSeverity", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_LowSeverity {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_LowSeverity", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_MediumSeverity {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_MediumSeverity", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_NewStatus {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_NewStatus", resourceCulture);
            }
        }
        internal static string tag_asn_AlertsNodeName_NumberOfAlertsMeaning {
            get {
                return ResourceManager.GetString("tag_asn_AlertsNodeName_NumberOfAlertsMeaning", resourceCulture);
            }
        }
        internal static string tag_asn_AskUserDeleteAlerts {
            get {
                return ResourceManager.GetString("tag_asn_AskUserDeleteAlerts", resourceCulture);
            }
        }
        internal static string tag_asn_AskUserDeleteAlertsTitle {
            get {
                return ResourceManager.GetString("tag_asn_AskUserDeleteAlertsTitle", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_Behaviour {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_Behaviour", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_DateTime {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_DateTime", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_InstanceDescription {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_InstanceDescription", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_LongDescription {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_LongDescription", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_Owner {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_Owner", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_Product {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_Product", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_Severity {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_Severity", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_ShortName {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_ShortName", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_Status {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_Status", resourceCulture);
            }
        }
        internal static string tag_asn_ColumName_Workstations {
            get {
                return ResourceManager.GetString("tag_asn_ColumName_Workstations", resourceCulture);
            }
        }
        internal static string tag_asn_ColumnValue_SeverityHigh {
            get {
                return ResourceManager.GetString("tag_asn_ColumnValue_SeverityHigh", resourceCulture);
            }
        }
    }
}
