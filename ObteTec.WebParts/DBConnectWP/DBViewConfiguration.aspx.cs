/*
 * Serves a SharePoint layouts dialog that edits the column and menu settings of a data viewer
 * page. On the first load it remembers the referring page's URL, reads that page's configuration
 * through Configuration, and either shows the stored column list or builds one from the database
 * schema of the configured table, view or stored procedure. The column list lives in view state
 * between postbacks, while the connection string is read again from the opener page in each
 * request that needs it. The repeater's row commands edit one column at a time in that list, the
 * lookup drop-downs are filled from live schema queries, and the OK button writes everything back
 * to the referring page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.WebControls;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;
using ObteTec.SharePoint.Core;

namespace ObteTec.WebParts.DBConnectWP
{
    public partial class DBViewConfiguration : LayoutsPageBase
    {
        /// <summary>
        /// Filled by ReadConfigFromPage with the configured object type and object name and passed
        /// to InitColumnGrid; as plain fields they only hold values during the first, non-postback
        /// request.
        /// </summary>
        string objectType = string.Empty;
        string objectTypeSource = string.Empty;
        /// <summary>
        /// Caches the table and view names for the life of this page instance, that is one request,
        /// so repeated FillLookupDBObjects calls in one request query the database once; it stays
        /// null when the schema query fails.
        /// </summary>
        List<ListItem> dbLookupObjects = null;

        /// <summary>
        /// Null means not yet read in this request; an empty string means the read was tried and
        /// gave no connection string.
        /// </summary>
        private string customerConnectionString = null;

        private string CustomerConnectionString
        {
            get
            {
                // Not kept in the view state, which the browser can read: a postback reads it again from the opener page.
                if (customerConnectionString == null)
                {
                    Configuration config = new Configuration(Guid.Empty, OpenerURL);
                    // A failed read and a stored null both end as an empty string, so the null
                    // check above does not repeat the read later in the same request.
                    customerConnectionString = (config.ReadConfigFromPage() ? config.DBConnectString : null) ?? string.Empty;
                }
                return customerConnectionString;
            }
            set
            {
                customerConnectionString = value;
            }
        }

        /// <summary>
        /// Kept in view state so postbacks, including the OK click, still know which page to read
        /// from and save to; empty when never set.
        /// </summary>
        private string OpenerURL
        {
            get
            {
                if (ViewState["OpenerURL"] == null)
                    return string.Empty;
                else
                    return ViewState["OpenerURL"].ToString();
            }
            set
            {
                ViewState["OpenerURL"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The referring page is the page that holds the data viewer; the configuration is
                // read from it and later saved back to it. A request without a referrer has none.
                OpenerURL = Request.UrlReferrer != null ? Request.UrlReferrer.AbsoluteUri : string.Empty;
                // Runs only on the first load; on postbacks the controls and DataColumns come back
                // from view state, so reading again would overwrite the user's unsaved edits.
                ReadConfigFromPage();
            }

            // The Click handler is attached on every request, postbacks included, because event
            // subscriptions made in code do not survive between requests and the OK click arrives
            // as a postback.
            DialogMaster master = this.Master as DialogMaster;
            master.OkButton.Click += OkButton_Click;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // The configuration is saved before the message is passed to Tools.Show.
            SaveConfiguration();
            Tools.Show("Configuration saved", true);
        }

        /// <summary>
        /// Inits the column grid.
        /// </summary>
        /// <param name="dbObjectName">Name of the data object.</param>
        /// <param name="dbObjectType">Type of the data object.</param>
        protected void InitColumnGrid(string dbObjectName, string dbObjectType)
        {
            // Only the exact string "SP" selects the stored procedure path; any other type goes to
            // the table or view schema lookup.
            if (dbObjectType.Equals("SP"))
            {
                InitColumnFromSP(dbObjectName, dbObjectType);
            }
            else
            {
                InitColumnFromTableView(dbObjectName, dbObjectType);
            }
        }

        /// <summary>
        /// Inits the column from table view.
        /// </summary>
        /// <param name="dbObjectName">Name of the data object.</param>
        /// <param name="dbObjectType">Type of the data object.</param>
        protected void InitColumnFromTableView(string dbObjectName, string dbObjectType)
        {
            // Open is called before the try, so a connection failure is not caught here and
            // reaches the caller, while a failing schema query is swallowed and leaves the grid
            // unchanged.
            SqlConnection dbConnect = new SqlConnection(CustomerConnectionString);
            DataTable table = null;
            dbConnect.Open();

            try
            {
                // The Columns restrictions are catalog, schema and table name, so only objects in
                // the dbo schema of the connection's database are found; an unknown name gives an
                // empty table rather than null, which then yields an empty column list.
                table = dbConnect.GetSchema(
                    SqlClientMetaDataCollectionNames.Columns,
                    new string[] { dbConnect.Database, "dbo", dbObjectName });
            }
            catch (Exception)
            {
            }
            finally
            {
                dbConnect.Close();
            }

            if (table != null)
            {
                List<CustomDataColumn> columns = new List<CustomDataColumn>();
                int iPos = 0;
                foreach (DataRow schemaRow in table.Rows)
                {
                    // Positions are 1-based in schema row order: the third schema row gets
                    // Position 3.
                    iPos++;

                    // Description holds the IS_NULLABLE text of the column and DataType the SQL
                    // type name such as nvarchar, unlike the stored procedure path, which stores
                    // .NET type names.
                    columns.Add(new CustomDataColumn()
                    {
                        Description = schemaRow["IS_NULLABLE"].ToString(),
                        IsFilterable = false,
                        Name = schemaRow["COLUMN_NAME"].ToString(),
                        Position = iPos,
                        DataType = schemaRow["DATA_TYPE"].ToString()
                    });

                }

                DataColumns = columns;
                rptColumns.DataSource = DataColumns;
                // Page-level DataBind binds the repeater along with every other data-bound control
                // on the page.
                DataBind();
            }
        }

        /// <summary>
        /// Inits the column from SP.
        /// </summary>
        /// <param name="dbObjectName">Name of the data object.</param>
        /// <param name="dbObjectType">Type of the data object.</param>
        private void InitColumnFromSP(string dbObjectName, string dbObjectType)
        {
            // Every error, from connecting to reading the schema, ends in the catch, which sets
            // table to null so the grid is left as it was.
            SqlConnection dbConnect = new SqlConnection(CustomerConnectionString);
            SqlCommand cmd = new SqlCommand(dbObjectName, dbConnect);
            DataTable table = new DataTable();
            cmd.CommandType = CommandType.StoredProcedure;

            try
            {
                dbConnect.Open();
                // DeriveParameters asks the server for the procedure's parameter list, which also
                // holds the return value parameter; the direction check below skips that one and
                // pure output parameters.
                SqlCommandBuilder.DeriveParameters(cmd);

                if (cmd.Parameters != null && cmd.Parameters.Count > 0)
                {
                    // Every input parameter gets -1 so the procedure can be called for its result
                    // columns; columns are read only from the first result set.
                    foreach (SqlParameter parameter in cmd.Parameters)
                        if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput)
                            parameter.Value = -1;
                }

                table = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    // Only the columns are asked for (SET FMTONLY ON), so the procedure changes no data.
                    da.FillSchema(table, SchemaType.Source);
                }
            }
            catch (Exception)
            {
                table = null;
            }
            finally
            {
                dbConnect.Close();
            }

            if (table != null)
            {
                List<CustomDataColumn> columns = new List<CustomDataColumn>();
                int iPos = 0;
                // Each column of the first result set becomes a row: a procedure returning an int
                // Id and an nvarchar Name gives Position 1 with DataType Int32 and Position 2 with
                // DataType String.
                foreach (DataColumn dbColumn in table.Columns)
                {
                    iPos++;

                    // Description is not set on this path.
                    columns.Add(new CustomDataColumn()
                    {
                        IsFilterable = false,
                        Name = dbColumn.ColumnName,
                        Position = iPos,
                        DataType = dbColumn.DataType.Name
                    });
                }

                DataColumns = columns;
                rptColumns.DataSource = DataColumns;
                DataBind();
            }
        }

        /// <summary>
        /// Gets or sets the data columns.
        /// </summary>
        /// <value>
        /// The data columns.
        /// </value>
        private List<CustomDataColumn> DataColumns
        {
            get
            {
                // Returns null when nothing has been stored, for example when the page had no
                // columns and the schema lookup failed; the getter hands out the stored list
                // itself, so SaveRow changes its objects in place, and because view state is
                // serialized CustomDataColumn has to be serializable.
                return ViewState["DATACOLUMNS"] as List<CustomDataColumn>;
            }
            set
            {
                ViewState["DATACOLUMNS"] = value;
            }
        }

        /// <summary>
        /// Handles the ItemCommand event of the rptColumns control.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.RepeaterCommandEventArgs"/> instance containing the event data.</param>
        protected void rptColumns_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            RepeaterItem item = e.Item;
            int selectedID = 0;

            // The controls are found by ID in the row's template; FindControl returns null for an
            // ID that is not in the markup.
            Literal litDisplayName = (Literal)item.FindControl("litDisplayName");
            TextBox txtDisplayName = (TextBox)item.FindControl("txtDisplayName");

            Literal litPosition = (Literal)item.FindControl("litPosition");
            TextBox txtPosition = (TextBox)item.FindControl("txtPosition");

            Literal litTooltip = (Literal)item.FindControl("litTooltip");
            TextBox txtTooltip = (TextBox)item.FindControl("txtTooltip");

            Image imgIsDialogVisible = (Image)item.FindControl("imgIsDialogVisible");
            CheckBox chkIsDialogVisible = (CheckBox)item.FindControl("chkIsDialogVisible");

            CheckBox chkIsVisible = (CheckBox)item.FindControl("chkIsVisible");
            Image imgIsVisible = (Image)item.FindControl("imgIsVisible");

            CheckBox chkIsSortable = (CheckBox)item.FindControl("chkIsSortable");
            Image imgIsSortable = (Image)item.FindControl("imgIsSortable");

            CheckBox chkIsGroupable = (CheckBox)item.FindControl("chkIsGroupable");
            Image imgIsGroupable = (Image)item.FindControl("imgIsGroupable");

            LinkButton btnEdit = (LinkButton)item.FindControl("btnEdit");
            LinkButton btnCancel = (LinkButton)item.FindControl("btnCancel");
            HiddenField uniqueID = (HiddenField)item.FindControl("hdfUniqueID");

            Panel detailConfig = (Panel)item.FindControl("DetailCfg");

            DropDownList ddLookupObjects = (DropDownList)item.FindControl("ddLookupObjects");
            DropDownList ddLookupKeyField = (DropDownList)item.FindControl("ddLookupKeyField");
            DropDownList ddLookupValueField = (DropDownList)item.FindControl("ddLookupValueField");
            Image imgDetails = (Image)item.FindControl("imgDetails");

            TextBox txtErrorMessage = (TextBox)item.FindControl("txtErrorMessage");
            CheckBox chkIsRequired = (CheckBox)item.FindControl("chkIsRequired");
            TextBox txtRegularExpression = (TextBox)item.FindControl("txtRegularExpression");

            CheckBox chkMultipleValues = (CheckBox)item.FindControl("chkMultipleValues");
            CheckBox chkAddEmptyEntry = (CheckBox)item.FindControl("chkAddEmptyEntry");
            DropDownList ddShowAs = (DropDownList)item.FindControl("ddShowAs");
            TextBox txtInputFormat = (TextBox)item.FindControl("txtInputFormat");

            // The hidden field carries the column's UniqueID; an empty or non-numeric value leaves
            // selectedID at 0, which SaveRow treats as no column.
            int.TryParse(uniqueID.Value, out selectedID);

            // btnEdit serves for both EditRow and SaveRow because SwitchEditMode and
            // SwitchReadOnlyMode swap its CommandName, so one click opens a row for editing and
            // the next one saves it.
            if (e.CommandName == "EditRow")
            {
                SwitchEditMode(
                    imgDetails, ddLookupObjects, detailConfig,
                    litDisplayName, txtDisplayName,
                    litPosition, txtPosition,
                    litTooltip, txtTooltip,
                    imgIsDialogVisible, chkIsDialogVisible,
                    chkIsVisible, imgIsVisible,
                    chkIsSortable, imgIsSortable,
                    chkIsGroupable, imgIsGroupable,
                    btnEdit, btnCancel);

                // Finds the row's column in the view state list by UniqueID; the first match wins.
                CustomDataColumn dataColumn = DataColumns.Where(item2 => item2.UniqueID == selectedID).FirstOrDefault();

                // The lookup drop-downs keep their items across postbacks, so the database is
                // queried only the first time a row is edited and later edits reuse the items.
                if (ddLookupObjects.Items.Count == 0)
                {
                    FillLookupDBObjects(ddLookupObjects);

                    // Fill lookup Value
                    if (dataColumn.Lookup != null)
                    {
                        if (!string.IsNullOrEmpty(dataColumn.Lookup.DBObjectName))
                            FillTableColumns(dataColumn.Lookup.DBObjectName, ddLookupKeyField, ddLookupValueField);
                    }
                }

                // A stored name that is no longer in its list selects nothing (assigning it as
                // SelectedValue would throw).
                if (dataColumn.Lookup != null)
                {
                    ddLookupKeyField.SelectedIndex = ddLookupKeyField.Items.IndexOf(ddLookupKeyField.Items.FindByValue(dataColumn.Lookup.KeyField));
                    ddLookupValueField.SelectedIndex = ddLookupValueField.Items.IndexOf(ddLookupValueField.Items.FindByValue(dataColumn.Lookup.DisplayField));
                    ddLookupObjects.SelectedIndex = ddLookupObjects.Items.IndexOf(ddLookupObjects.Items.FindByValue(dataColumn.Lookup.DBObjectName));
                    chkMultipleValues.Checked = dataColumn.Lookup.IsMultipleValues;
                    chkAddEmptyEntry.Checked = dataColumn.Lookup.AddEmptyEntry;
                    ddShowAs.SelectedValue = dataColumn.Lookup.ShowListAs;
                }
            }

            // Cancel only restores the read-only controls; no field is written back, so the list
            // in view state keeps its earlier values.
            if (e.CommandName == "CancelEdit")
                SwitchReadOnlyMode(
                    imgDetails, detailConfig,
                    litDisplayName, txtDisplayName,
                    litPosition, txtPosition,
                    litTooltip, txtTooltip,
                    imgIsDialogVisible, chkIsDialogVisible,
                    chkIsVisible, imgIsVisible,
                    chkIsSortable, imgIsSortable,
                    chkIsGroupable, imgIsGroupable,
                    btnEdit, btnCancel);

            if (e.CommandName == "SaveRow")
            {
                List<CustomDataColumn> dataColumns = DataColumns;

                if (dataColumns != null)
                {
                    if (selectedID > 0)
                    {
                        int iPosition = 0;
                        var dataColumn = dataColumns.Where(item2 => item2.UniqueID == selectedID).FirstOrDefault();
                        if (dataColumn != null)
                        {
                            // A position that is not a whole number is saved as 0.
                            int.TryParse(txtPosition.Text, out iPosition);
                            dataColumn.DisplayName = txtDisplayName.Text;
                            dataColumn.IsDialogVisible = chkIsDialogVisible.Checked;
                            dataColumn.IsGroupable = chkIsGroupable.Checked;
                            // IsFilterable takes its value from the chkIsSortable box.
                            dataColumn.IsFilterable = chkIsSortable.Checked;
                            dataColumn.IsVisible = chkIsVisible.Checked;
                            dataColumn.Position = iPosition;
                            dataColumn.Tooltip = txtTooltip.Text;
                            dataColumn.ErrorMessage = txtErrorMessage.Text;
                            dataColumn.RegularExpression = txtRegularExpression.Text;
                            dataColumn.IsRequired = chkIsRequired.Checked;
                            dataColumn.InputFormat = txtInputFormat.Text;

                            // The "Please choose one entry ..." items have an empty value, so
                            // leaving any of the four lists on it removes the lookup: choosing an
                            // object and a key but no display field sets Lookup to null.
                            if (!string.IsNullOrEmpty(ddLookupObjects.SelectedValue)
                                && !string.IsNullOrEmpty(ddLookupValueField.SelectedValue)
                                && !string.IsNullOrEmpty(ddLookupKeyField.SelectedValue)
                                && !string.IsNullOrEmpty(ddShowAs.SelectedValue)
                                )
                            {
                                // An existing lookup object is reused and its fields overwritten.
                                if (dataColumn.Lookup == null)
                                    dataColumn.Lookup = new Lookupefinition();

                                dataColumn.Lookup.DBObjectName = ddLookupObjects.SelectedValue;
                                dataColumn.Lookup.DisplayField = ddLookupValueField.SelectedValue;
                                dataColumn.Lookup.KeyField = ddLookupKeyField.SelectedValue;
                                dataColumn.Lookup.IsMultipleValues = chkMultipleValues.Checked;
                                dataColumn.Lookup.AddEmptyEntry = chkAddEmptyEntry.Checked;
                                dataColumn.Lookup.ShowListAs = ddShowAs.SelectedValue;
                            }
                            else
                                dataColumn.Lookup = null;

                            // Rebinding shows the saved values in the rows; the list is the one
                            // held in view state, so the edits also reach later postbacks and
                            // SaveConfiguration.
                            rptColumns.DataSource = DataColumns;
                            rptColumns.DataBind();
                        }
                    }
                }

                // Runs even when no column was found or selectedID was 0, so the row always leaves
                // edit mode.
                SwitchReadOnlyMode(
                    imgDetails, detailConfig,
                    litDisplayName, txtDisplayName,
                    litPosition, txtPosition,
                    litTooltip, txtTooltip,
                    imgIsDialogVisible, chkIsDialogVisible,
                    chkIsVisible, imgIsVisible,
                    chkIsSortable, imgIsSortable,
                    chkIsGroupable, imgIsGroupable,
                    btnEdit, btnCancel);
            }
        }

        /// <summary>
        /// ddLookupObjects  Selected Index Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ddLookupObjects_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownList ddList = sender as DropDownList;
            if (ddList != null)
            {
                // The key and value lists and the detail panel are looked up through the
                // drop-down's parent, so all of them must sit in the same container of the row
                // template.
                Panel detailConfig = (Panel)ddList.Parent.FindControl("DetailCfg");
                DropDownList ddLookupKeyField = (DropDownList)ddList.Parent.FindControl("ddLookupKeyField");
                DropDownList ddLookupValueField = (DropDownList)ddList.Parent.FindControl("ddLookupValueField");

                // Both lists are emptied before refilling so columns of the previously chosen
                // object never remain; choosing the placeholder entry leaves them empty.
                ddLookupKeyField.Items.Clear();
                ddLookupValueField.Items.Clear();

                if (!string.IsNullOrEmpty(ddList.SelectedValue))
                    FillTableColumns(ddList.SelectedValue, ddLookupKeyField, ddLookupValueField);

                // Sets the detail panel to display block so it stays visible in the response to
                // this request.
                detailConfig.Style["display"] = "block";
            }
        }

        /// <summary>
        /// Switches to edit mode.
        /// </summary>
        /// <param name="litDisplayName">Name of the lit display.</param>
        /// <param name="txtDisplayName">Name of the TXT display.</param>
        /// <param name="litPosition">The lit position.</param>
        /// <param name="txtPosition">The TXT position.</param>
        /// <param name="litTooltip">The lit tooltip.</param>
        /// <param name="txtTooltip">The TXT tooltip.</param>
        /// <param name="chkIsDialogVisible">The CHK is dialog visible.</param>
        /// <param name="chkIsVisible">The CHK is visible.</param>
        /// <param name="chkIsSortable">The CHK is sortable.</param>
        /// <param name="chkIsGroupable">The CHK is groupable.</param>
        /// <param name="btnEdit">The BTN edit.</param>
        /// <param name="btnCancel">The BTN cancel.</param>
        private void SwitchEditMode(
            Image imgDetails,
            DropDownList ddLookupObjects,
            Panel detailConfig,

            Literal litDisplayName,
            TextBox txtDisplayName,

            Literal litPosition,
            TextBox txtPosition,

            Literal litTooltip,
            TextBox txtTooltip,
            Image imgIsDialogVisible,
            CheckBox chkIsDialogVisible,
            CheckBox chkIsVisible,
            Image imgIsVisible,
            CheckBox chkIsSortable,

            Image imgIsSortable,
            CheckBox chkIsGroupable,
            Image imgIsGroupable,

            LinkButton btnEdit,
            LinkButton btnCancel)
        {
            // Hides the read-only literals and images and shows the matching inputs;
            // SwitchReadOnlyMode does the reverse for the same controls.
            litDisplayName.Visible = false;
            imgIsDialogVisible.Visible = false;
            litTooltip.Visible = false;
            imgIsVisible.Visible = false;
            imgIsSortable.Visible = false;
            imgIsGroupable.Visible = false;
            litPosition.Visible = false;

            txtDisplayName.Visible = true;
            chkIsDialogVisible.Visible = true;
            txtTooltip.Visible = true;
            chkIsVisible.Visible = true;
            chkIsSortable.Visible = true;
            txtPosition.Visible = true;
            chkIsGroupable.Visible = true;

            // The next click of the same button sends SaveRow.
            btnEdit.Text = "Save";
            btnEdit.CommandName = "SaveRow";
            btnCancel.Visible = true;

            // The onclick handlers are removed and added again with the current client IDs of this
            // row's panel and image, which the client functions DetailDialogConfig and
            // OpenMoreSettings receive.
            chkIsDialogVisible.Attributes.Remove("onclick");
            chkIsDialogVisible.Attributes.Add("onclick", string.Format("DetailDialogConfig(this,'{0}','{1}')", detailConfig.ClientID, imgDetails.ClientID));

            // The detail panel starts open only when the column is shown in the dialog, and the
            // arrow image points up for an open panel and down for a closed one.
            detailConfig.Style["display"] = chkIsDialogVisible.Checked ? "block" : "none";
            imgDetails.Visible = true;
            imgDetails.Attributes.Remove("onclick");
            imgDetails.Attributes.Add("onclick", string.Format("OpenMoreSettings(this,'{0}')", detailConfig.ClientID));
            imgDetails.ImageUrl = chkIsDialogVisible.Checked ? "/_layouts/images/ObteTecSolutions/arrow_up.png" : "/_layouts/images/ObteTecSolutions/arrow_down.png";
        }

        private void SwitchReadOnlyMode(
            Image imgDetails,
            Panel detailConfig,
            Literal litDisplayName,
            TextBox txtDisplayName,
            Literal litPosition,
            TextBox txtPosition,
            Literal litTooltip,
            TextBox txtTooltip,
            Image imgIsDialogVisible,
            CheckBox chkIsDialogVisible,
            CheckBox chkIsVisible,
            Image imgIsVisible,
            CheckBox chkIsSortable,
            Image imgIsSortable,
            CheckBox chkIsGroupable,
            Image imgIsGroupable,
            LinkButton btnEdit,
            LinkButton btnCancel)
        {
            // Reverses SwitchEditMode; the detail panel and its arrow image are hidden whatever
            // the dialog check box says.
            litDisplayName.Visible = true;
            imgIsDialogVisible.Visible = true;
            litTooltip.Visible = true;
            imgIsVisible.Visible = true;
            imgIsSortable.Visible = true;
            imgIsGroupable.Visible = true;
            litPosition.Visible = true;

            txtDisplayName.Visible = false;
            chkIsDialogVisible.Visible = false;
            txtTooltip.Visible = false;
            chkIsVisible.Visible = false;
            chkIsSortable.Visible = false;
            txtPosition.Visible = false;
            chkIsGroupable.Visible = false;

            // The next click of the same button sends EditRow again.
            btnEdit.CommandName = "EditRow";
            btnEdit.Text = "Edit";
            btnCancel.Visible = false;

            detailConfig.Style["display"] = "none";
            imgDetails.Visible = false;
        }

        private void SaveConfiguration()
        {
            // Starts from a new Configuration for the opener URL and sets only the menu flags,
            // dialog title and columns before saving.
            Configuration config = new Configuration(Guid.Empty, OpenerURL);
            config.ShowCustomLinks = chkCustomLinks.Checked;
            config.ShowDeleteMenuEntry = chkDelete.Checked;
            config.ShowEditLinkMenuEntry = chkEditMode.Checked;
            config.ShowNewMenuEntry = chkNew.Checked;
            config.ShowReadOnlyMenuEntry = chkReadMode.Checked;
            config.DialogTitle = txtDialogTitle.Text;
            
            // Every column is reset first so that at most one column carries IsUniqueColumn, even
            // when the ID column is changed or cleared. Without columns only the settings are saved.
            foreach (CustomDataColumn dataColumn in DataColumns ?? new List<CustomDataColumn>())
                dataColumn.IsUniqueColumn = false;

            // ddIDColumn has no empty entry, and a drop-down with items always reports a selected
            // value, so when columns exist the first column becomes the unique one unless another
            // is picked.
            if (!string.IsNullOrEmpty(ddIDColumn.SelectedValue))
            {
                // Matches by Name, so of two columns with the same name only the first is marked.
                CustomDataColumn dataColumn = DataColumns.Where(dataColumn2 => dataColumn2.Name == ddIDColumn.SelectedValue).FirstOrDefault();

                if (dataColumn != null)
                    dataColumn.IsUniqueColumn = true;
            }

            // The list from view state, with the edits made by SaveRow, is handed to the
            // configuration.
            config.CustomDataColumns = DataColumns;

            config.SaveConfiguration();
        }

        /// <summary>
        /// When the read fails nothing is set, so the controls keep their markup defaults and no
        /// columns are shown.
        /// </summary>
        private void ReadConfigFromPage()
        {
            Configuration config = new Configuration(Guid.Empty, OpenerURL);
            if (config.ReadConfigFromPage())
            {
                // Sets the cache directly, so the CustomerConnectionString getter does not read
                // the page a second time during this request.
                CustomerConnectionString = config.DBConnectString;

                objectTypeSource = config.DBObjectName;
                objectType = config.DBObjectType;

                // Applying defaults...
                chkCustomLinks.Checked = config.ShowCustomLinks;
                chkDelete.Checked = config.ShowDeleteMenuEntry;
                chkEditMode.Checked = config.ShowEditLinkMenuEntry;
                chkNew.Checked = config.ShowNewMenuEntry;
                chkReadMode.Checked = config.ShowReadOnlyMenuEntry;
                txtDialogTitle.Text = config.DialogTitle;

                // Stored columns take precedence; only when the page has none is the list built
                // from the schema of the configured object, which sets DataColumns itself when it
                // succeeds.
                DataColumns = config.CustomDataColumns;
                if (DataColumns != null)
                {
                    rptColumns.DataSource = DataColumns;
                    DataBind();
                }
                else
                    InitColumnGrid(objectTypeSource, objectType);

                // Filled after the possible schema lookup so freshly read columns appear; if that
                // lookup failed DataColumns is still null and the list stays empty.
                ddIDColumn.Items.Clear();

                if (DataColumns != null)
                {
                    foreach (CustomDataColumn dataColumn in DataColumns)
                    {
                        ddIDColumn.Items.Add(new ListItem(dataColumn.Name, dataColumn.Name));
                    }

                    // The first column flagged as unique is selected; with none flagged the
                    // drop-down falls back to its first entry.
                    CustomDataColumn dataColumn2 = DataColumns.Where(dataColumn => dataColumn.IsUniqueColumn).FirstOrDefault();
                    if(dataColumn2!=null)
                        ddIDColumn.SelectedValue = dataColumn2.Name;
                }

            }
        }

        /// <summary>
        /// Fills a lookup drop-down with the database's base tables and views behind a placeholder
        /// entry; when the names cannot be read the drop-down is left unchanged.
        /// </summary>
        private void FillLookupDBObjects(DropDownList ddList)
        {
            if (dbLookupObjects == null)
            {
                SqlConnection dbConnect = new SqlConnection(CustomerConnectionString);
                DataTable table = null;

                try
                {
                    // Open is inside the try here, so any failure leaves table null, the cache
                    // null and the drop-down untouched.
                    dbConnect.Open();
                    // The fourth Tables restriction is the table type, so only base tables come
                    // back and views are merged in from a second query; if that second query
                    // fails, table still holds the tables and they are listed alone.
                    table = dbConnect.GetSchema(
                        SqlClientMetaDataCollectionNames.Tables,
                        new string[] { null, null, null, "BASE TABLE" });

                    table.Merge(
                        dbConnect.GetSchema(
                        SqlClientMetaDataCollectionNames.Views
                        )
                        );


                }
                catch (Exception)
                {
                }
                finally
                {
                    dbConnect.Close();
                }

                if (table != null)
                {
                    dbLookupObjects = new List<ListItem>();

                    // Only the bare name is used, without schema, so equal names in two schemas
                    // produce two identical entries.
                    foreach (DataRow schemaRow in table.Rows)
                        dbLookupObjects.Add(
                            new ListItem(schemaRow["table_name"].ToString(), schemaRow["table_name"].ToString())
                            );
                }
            }

            if (dbLookupObjects != null)
            {
                ddList.Items.Clear();
                // The placeholder has an empty value, which the SaveRow check and the
                // SelectedIndexChanged handler read as no object chosen.
                ddList.Items.Add(new ListItem("Please choose one entry ...", string.Empty));

                foreach (ListItem item in dbLookupObjects)
                    ddList.Items.Add(item);
            }
        }

        /// <summary>
        /// Fills the table columns.
        /// </summary>
        /// <param name="dbObjectName">Name of the data object.</param>
        /// <param name="ddList">The dd list.</param>
        protected void FillTableColumns(string dbObjectName, DropDownList ddList, DropDownList ddList2)
        {
            // As in InitColumnFromTableView, Open is outside the try so a connection failure
            // reaches the caller, and only objects in the dbo schema are found.
            SqlConnection dbConnect = new SqlConnection(CustomerConnectionString);
            DataTable table = null;
            dbConnect.Open();

            try
            {
                table = dbConnect.GetSchema(
                    SqlClientMetaDataCollectionNames.Columns,
                    new string[] { dbConnect.Database, "dbo", dbObjectName });
            }
            catch (Exception)
            {
            }
            finally
            {
                dbConnect.Close();
            }

            // On a failed schema query both lists are left as they were; the SelectedIndexChanged
            // handler clears them beforehand, the EditRow path does not.
            if (table != null)
            {
                ddList.Items.Clear();
                ddList.Items.Add(new ListItem("Please choose one entry ...", string.Empty));

                ddList2.Items.Clear();
                ddList2.Items.Add(new ListItem("Please choose one entry ...", string.Empty));

                // Both lists get the same column names in schema order, so key and display field
                // are chosen from the same set.
                foreach (DataRow schemaRow in table.Rows)
                {
                    ddList.Items.Add(
                        new ListItem(schemaRow["COLUMN_NAME"].ToString(), schemaRow["COLUMN_NAME"].ToString())
                        );

                    ddList2.Items.Add(
                        new ListItem(schemaRow["COLUMN_NAME"].ToString(), schemaRow["COLUMN_NAME"].ToString())
                        );
                }
            }
        }

    }
}
