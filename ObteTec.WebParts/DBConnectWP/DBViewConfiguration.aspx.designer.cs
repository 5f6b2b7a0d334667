namespace ObteTec.WebParts.DBConnectWP
{
    public partial class DBViewConfiguration
    {
        protected global::Microsoft.SharePoint.WebControls.CssRegistration CssRegistration1;

        protected global::Microsoft.SharePoint.WebControls.ScriptLink ScriptLink1;

        protected global::Microsoft.SharePoint.WebControls.FormDigest FormDigest1;

        protected global::System.Web.UI.WebControls.Label lblUniqueCol;

        protected global::System.Web.UI.WebControls.DropDownList ddIDColumn;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.CheckBox chkDelete;

        protected global::System.Web.UI.WebControls.CheckBox chkNew;

        protected global::System.Web.UI.WebControls.CheckBox chkEditMode;

        protected global::System.Web.UI.WebControls.CheckBox chkReadMode;

        protected global::System.Web.UI.WebControls.CheckBox chkCustomLinks;

        protected global::System.Web.UI.WebControls.CheckBox chkUseSPSSecurity;

        protected global::System.Web.UI.WebControls.Label lblDialogTitle;

        protected global::System.Web.UI.WebControls.TextBox txtDialogTitle;

        protected global::System.Web.UI.WebControls.Repeater rptColumns;
    }
}
