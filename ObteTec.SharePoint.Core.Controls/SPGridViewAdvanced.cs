using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Data.Linq;
using System.Runtime.CompilerServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Globalization;
using Menu = Microsoft.SharePoint.WebControls.Menu;


namespace ObteTec.SharePoint.Core.Controls
{
    /// <summary>
    /// Enumerator for the Menu Actions
    /// </summary>
    public enum MENUACTION : byte
    {
        UNDEFINED = 0,
        SELECTION = 1,
        NEW = 2,
        DELETE = 3
    }


    /// <summary>
    /// Extends SPGridView to mark the filtered column and the sorted column in the header, and to
    /// raise selection and delete events.
    /// </summary>
    public class SPGridViewAdvanced : SPGridView
    {
        #region "Events"
        /// <summary>
        /// Delegate que vai conter o evento do menu de selecão
        /// </summary>
        public event EventHandler<MenuSelectionEventArgs> MenuSelection;

        /// <summary>
        /// Delegate que vai conter o evento do menu de delete
        /// </summary>
        public event EventHandler<MenuSelectionEventArgs> MenuDelete;
        #endregion


        #region "Public Properties"
        /// <summary>
        /// Get the current selected key
        /// </summary>
        public String SelectedKey
        {
            get { return selectedMenuValue; }
        }


        /// <summary>
        /// Get the current selected action action from menu
        /// </summary>
        public MENUACTION SelectedAction
        {
            get { return selectedAction; }
        }
        #endregion

        #region "Private Properties"
        private string selectedMenuValue = String.Empty;
        private MENUACTION selectedAction = MENUACTION.UNDEFINED;
        #endregion

        #region "Base Methods"
        /// <summary>
        /// Performs the same as the base render, but first adjusts the style of the header
        /// cells holding a filter menu and fixes the menu template client id.
        /// </summary>
        /// <param name="writer"></param>
        protected override void Render(HtmlTextWriter writer)
        {
            // Check first if there is some header row to be rendered
            if (this.HeaderRow != null)
            {
                // iterate over the header row cell collection
                foreach (TableCell cell in this.HeaderRow.Cells)
                {
                    // Check if there is some control on this cell
                    if (cell.Controls.Count > 0)
                    {
                        // Try to cast to a menu control
                        Menu menu = cell.Controls[0] as Menu;
                        if (menu != null)
                        {
                            // Ok, we found the menu used for the filtering box
                            // so we will keep it's initial design
                            cell.Style["vertical-align"] = "middle";
                            // Restores the borders and padding SharePoint strips from a header
                            // cell that hosts the filter menu.
                            cell.Style["border-top-width"] = "1px";
                            cell.Style["border-right-width"] = "1px";
                            cell.Style["padding-top"] = "0px";

                            // check if there this is stil here a nasty sharepoint bug!
                            menu.ClientOnClickPreMenuOpen = menu.ClientOnClickPreMenuOpen.Replace(
                              "%TEMPLATECLIENTID%", this.ClientID + "_SPGridViewFilterMenuTemplate");
                        }
                    }
                }
            }

            // Any exception from the base render is swallowed, so a failing grid renders partially
            // or not at all, without error.
            try
            {
                base.Render(writer);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Override the base implementation, need this to add and render the image
        /// used for resents the filtered rows
        /// </summary>
        /// <param name="e"></param>
        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            base.OnRowDataBound(e);
            // Only the header row carries the filter and sort markers; data rows keep the base
            // behaviour.
            if (e.Row.RowType != DataControlRowType.Header)
            {
                return;
            }

            // Check if we have a chance to handle the same event
            if (string.IsNullOrEmpty(base.FilterFieldName) &&
                string.IsNullOrEmpty(this.SortExpression))
            {
                // With neither a filter nor a sort active there is nothing to mark in the header.
                return;
            }
            
            // Ok, we have the chance to handle a filter, continue by get the HeaderRow
            // and working on the correct cell who contains a SPMenu control in it, where
            // the value is the same of the FilterFieldName
            DataControlField dataControlField = null;
            for (int index = 0; index < this.Columns.Count; ++index)
            {
                dataControlField = this.Columns[index];
                
                // skip if there is no sort expression definition
                if ( dataControlField.SortExpression == null || !(dataControlField.SortExpression.Length > 0) )
                    continue;

                // The match is on header text, not data field, so two columns sharing a header
                // text would both get the icon.
                if (dataControlField.HeaderText == base.FilterFieldName)
                {
                    Image filterImage = new Image();
                    filterImage.ImageUrl = "/_layouts/images/filter.gif";
                    filterImage.Style[HtmlTextWriterStyle.MarginLeft] = "2px";
                    Literal headerLiteral = new Literal();
                    headerLiteral.Text = dataControlField.HeaderText;
                    PlaceHolder placeholder = new PlaceHolder();
                    placeholder.Controls.Add(headerLiteral); 
                    placeholder.Controls.Add(filterImage);
                    
                    // Clearing the cell drops the existing filter menu, leaving the header text
                    // followed by the filter image. Cells before the columns' own (grouping puts
                    // one there) are skipped.
                    e.Row.Cells[index + e.Row.Cells.Count - this.Columns.Count].Controls.Clear();
                    e.Row.Cells[index + e.Row.Cells.Count - this.Columns.Count].Controls.Add(placeholder);
                }
            }
        }

        /// <summary>
        /// Handle the sort direction icon on SPGridView sort expresions and filters results.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="dataBinding"></param>
        /// <returns></returns>
        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            // get the OWS assembly internal members, thus we can deal with OWS design
            FieldInfo previousGroupValueField = typeof(SPGridView)
                .GetField("previousGroupFieldValue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            
            // zero to the previous group value fiend, what want to get a soft design
            // for the SPMenu filter control
            if (previousGroupValueField != null)
                previousGroupValueField.SetValue(this, null);

            // Stays -1 when the base call throws, and that value is returned to the caller.
            int controls = -1;
            
            // Need to handle the exceptions because not all datasources
            // works correctly, otherwise then go head
            try
            {
                controls = base.CreateChildControls(dataSource, dataBinding);
            }
            catch (Exception)
            {
                // ignore this because this doesnt mean any kind of incorrection
            }

            // The sort icons are only adjusted when filtering is on, a header exists and a sort is
            // active.
            if (base.AllowFiltering && 
                this.HeaderRow != null && 
                !string.IsNullOrEmpty(this.SortExpression))
            {
                // FilterDataFields is positional, one entry per column, so "Title,,Created" leaves
                // column 1 without a filter menu.
                List<string> filterFields = new List<string>(base.FilterDataFields.Split(new char[]{','}));
                if (base.AllowGrouping)
                    filterFields.Insert(0, string.Empty);
                // Header cells before the columns' own (grouping puts one there) belong to no column.
                int leadingCells = this.HeaderRow.Cells.Count - this.Columns.Count;

                for (int index = 0; index < this.HeaderRow.Cells.Count; ++index)
                {
                    DataControlFieldHeaderCell headerCell = this.HeaderRow.Cells[index] as DataControlFieldHeaderCell;

                    if (headerCell != null && index >= leadingCells)
                    {
                        Image sortImage = null;
                        // Ends holding the sort image if one is found; otherwise it holds the last
                        // Image in the cell, or null.
                        foreach (Control control in headerCell.Controls)
                        {
                            sortImage = control as Image;
                            if (sortImage != null && sortImage.ImageUrl == base.SortDirectionImageUrl)
                                break;
                        }
                        
                        // check if we have some location witch contains valid filtering place
                        if (index < filterFields.Count && filterFields[index].Trim() != string.Empty)
                        {
                            if (sortImage != null)
                                headerCell.Controls.Remove(sortImage);
                            foreach (Control control in headerCell.Controls)
                            {
                                if (control is Menu)
                                {
                                    Menu menu = control as Menu;
                                    if (this.SortExpression.Equals(this.Columns[index - leadingCells].SortExpression, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        menu.RightImageUrl = base.SortDirectionImageUrl;
                                        menu.ImageTextSpacing = new Unit("2px", CultureInfo.InvariantCulture);
                                    }
                                    else if (menu.RightImageUrl == base.SortDirectionImageUrl)
                                    {
                                        menu.RightImageUrl = null;
                                        menu.ImageTextSpacing = Unit.Empty;
                                    }
                                }
                            }
                        }
                        else if (this.SortExpression.Equals(this.Columns[index - leadingCells].SortExpression, StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (sortImage == null)
                            {
                                sortImage = new Image();
                                sortImage.ImageUrl = base.SortDirectionImageUrl;
                                sortImage.Style[HtmlTextWriterStyle.MarginLeft] = "2px";
                                headerCell.Controls.Add(sortImage);
                            }
                        }
                        else if (sortImage != null)
                        {
                            headerCell.Controls.Remove(sortImage);
                        }
                    }
                }
            }
            return controls;
        }
        #endregion


        #region "Overrided event handling"

        /// <summary>
        /// "ID:&lt;key&gt;" is a selection, "DELETE:&lt;key&gt;" a delete; any other argument goes to SPGridView.
        /// </summary>
        protected override void RaisePostBackEvent(string eventArgument)
        {
            if (!String.IsNullOrEmpty(eventArgument) && eventArgument.StartsWith("ID:"))
            {
                selectedAction = MENUACTION.SELECTION;
                selectedMenuValue = eventArgument.Split(':')[1];
                OnMenuSelection(new MenuSelectionEventArgs(selectedMenuValue));
            }
            else if (!String.IsNullOrEmpty(eventArgument) && eventArgument.StartsWith("DELETE:"))
            {
                selectedAction = MENUACTION.DELETE;
                selectedMenuValue = eventArgument.Split(':')[1];
                OnMenuDelete(new MenuSelectionEventArgs(selectedMenuValue));
            }
            else
                base.RaisePostBackEvent(eventArgument);
        }

        /// <summary>
        /// Dispatch the selected menu item event to delegate mehtod MenuSelection
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnMenuSelection(MenuSelectionEventArgs e)
        {
            // check if we have some event atached
            if (MenuSelection != null)
            {
                // Call event dispatcher
                MenuSelection(this, e);
            }
        }

        /// <summary>
        /// Dispatch the selected delete item event to delegate mehtod MenuDelete
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnMenuDelete(MenuSelectionEventArgs e)
        {
            // check if we have some event atached
            if (MenuDelete != null)
            {
                // Call event dispatcher
                MenuDelete(this, e);
            }
        }  
        #endregion
    }
}
