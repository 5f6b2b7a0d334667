// Stand-in for SharePoint 2010's server API (Microsoft.SharePoint.WebControls): plain controls with only what the
// project calls. SharePoint's own grouping rows, filter menus, drop-down menu chrome and property editors are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public class SPGridView : GridView
    {
        public bool AllowGrouping { get; set; }
        public string GroupField { get; set; }
        public string GroupFieldDisplayName { get; set; }
        public bool AllowGroupCollapse { get; set; }
        public bool DisplayGroupFieldName { get; set; }
        public bool AllowFiltering { get; set; }
        public string FilterDataFields { get; set; }
        public string FilteredDataSourcePropertyName { get; set; }
        public string FilteredDataSourcePropertyFormat { get; set; }
        public string FilterFieldName { get; set; }

        public string SortDirectionImageUrl
        {
            get { return SortDirection == SortDirection.Ascending ? "/_layouts/images/sortup.gif" : "/_layouts/images/sortdown.gif"; }
        }
    }

    /// <summary>Renders nothing: the GridView's own pager raises PageIndexChanging.</summary>
    public class SPGridViewPager : Control
    {
        public string GridViewId { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    /// <summary>Holds the menu items of an SPMenuField; renders nothing itself.</summary>
    public class MenuTemplate : Control
    {
        protected override void Render(HtmlTextWriter writer)
        {
        }
    }

    public class MenuItemTemplate : Control
    {
        public MenuItemTemplate(string text, string imageUrl)
        {
            Text = text;
            ImageUrl = imageUrl;
        }

        public string Text { get; set; }
        public string ImageUrl { get; set; }
        public string ClientOnClickScript { get; set; }
    }

    public class Menu : WebControl
    {
        public string ClientOnClickPreMenuOpen { get; set; }
        public string RightImageUrl { get; set; }
        public Unit ImageTextSpacing { get; set; }
    }

    /// <summary>
    /// Shows the row's TextFields value and the visible items of the MenuTemplate named MenuTemplateId, each running its
    /// ClientOnClickScript with %TOKENn% replaced by the row's value of the field named in TokenNameAndValueFields.
    /// </summary>
    public class SPMenuField : DataControlField
    {
        public string MenuTemplateId { get; set; }
        public string TextFields { get; set; }
        public string TokenNameAndValueFields { get; set; }

        protected override DataControlField CreateField()
        {
            return new SPMenuField();
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            base.InitializeCell(cell, cellType, rowState, rowIndex);
            if (cellType != DataControlCellType.DataCell)
                return;
            Literal content = new Literal();
            content.DataBinding += (sender, e) =>
            {
                object dataItem = DataBinder.GetDataItem(cell.NamingContainer);
                content.Text = MenuHtml(cell, dataItem);
            };
            cell.Controls.Add(content);
        }

        private string MenuHtml(Control cell, object dataItem)
        {
            string html = "<span class=\"ms-vb\">" + HttpUtility.HtmlEncode(Convert.ToString(DataBinder.Eval(dataItem, TextFields))) + "</span>";
            MenuTemplate template = null;
            for (Control container = cell.NamingContainer; container != null && template == null; container = container.NamingContainer)
                template = container.FindControl(MenuTemplateId) as MenuTemplate;
            if (template == null)
                return html;
            foreach (MenuItemTemplate item in template.Controls.OfType<MenuItemTemplate>().Where(i => i.Visible))
            {
                string script = item.ClientOnClickScript ?? string.Empty;
                foreach (string pair in (TokenNameAndValueFields ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] nameAndField = pair.Split('=');
                    script = script.Replace("%" + nameAndField[0].Trim() + "%",
                        Convert.ToString(DataBinder.Eval(dataItem, nameAndField[1].Trim())));
                }
                html += string.Format(" <a class=\"ms-menuitem\" href=\"javascript:;\" onclick=\"{0}; return false;\"><img src=\"{1}\" alt=\"\" />{2}</a>",
                    HttpUtility.HtmlAttributeEncode(script), HttpUtility.HtmlAttributeEncode(item.ImageUrl), HttpUtility.HtmlEncode(item.Text));
            }
            return html;
        }
    }

    public class LayoutsPageBase : Page
    {
    }

    /// <summary>Base class of the stand-in's ~/_layouts/dialog.master: a content area with OK and Cancel.</summary>
    public class DialogMaster : MasterPage
    {
        public Button OkButton;
    }

    /// <summary>Renders nothing: the scripts it names are SharePoint's own.</summary>
    public class ScriptLink : Control
    {
        public string Name { get; set; }
        public bool LoadAfterUI { get; set; }
        public bool Localizable { get; set; }
    }

    /// <summary>Renders nothing: there is no SharePoint request digest here.</summary>
    public class FormDigest : Control
    {
    }

    /// <summary>Renders nothing: SharePoint's style sheets are not here.</summary>
    public class CssRegistration : Control
    {
        public string Name { get; set; }
    }

    /// <summary>A date input: a text box in yyyy-MM-dd form.</summary>
    public class DateTimeControl : CompositeControl
    {
        private TextBox date;
        private DateTime selectedDate = DateTime.MinValue;

        /// <summary>
        /// Kept but unused: the box holds only a date either way, unlike SharePoint's
        /// DateTimeControl, where DateOnly false also shows hour and minute lists.
        /// </summary>
        public bool DateOnly { get; set; }
        public bool IsRequiredField { get; set; }
        public string ErrorMessage { get; set; }

        public DateTime SelectedDate
        {
            get
            {
                EnsureChildControls();
                DateTime value;
                return DateTime.TryParse(date.Text, out value) ? value : DateTime.MinValue;
            }
            set
            {
                selectedDate = value;
                if (date != null)
                    date.Text = value.ToString("yyyy-MM-dd");
            }
        }

        protected override void CreateChildControls()
        {
            date = new TextBox { ID = "Date" };
            if (selectedDate != DateTime.MinValue)
                date.Text = selectedDate.ToString("yyyy-MM-dd");
            Controls.Add(date);
            if (IsRequiredField)
                Controls.Add(new RequiredFieldValidator { ControlToValidate = date.ID, ErrorMessage = ErrorMessage, Display = ValidatorDisplay.Dynamic });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            date.Enabled = Enabled;
        }
    }
}
