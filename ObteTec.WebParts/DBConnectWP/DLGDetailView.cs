/*
 * Shows one database record in a SharePoint modal dialog as a form and writes it back with a
 * parameterized INSERT or UPDATE. On the first request, Page_Load takes the record id and mode
 * from the query string. It also copies the connection, object name, object type and column
 * settings from the configuration of the referring page into view state. CreateChildControls calls
 * RenderControls, which reads the record through ReadData, builds one input per dialog-visible
 * column through ControlFactory and lays each out with BuildTableRow. On OK, SaveData finds those
 * inputs again by their column-name IDs, so the controls must be rebuilt with the same IDs on
 * every request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using ObteTec.WebParts;

namespace ObteTec.WebParts.DBConnectWP
{
    public class DLGDetailView : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        protected ScriptLink ScriptLink1;
        protected FormDigest FormDigest1;
        protected Label txtDialogTitle;
        /// <summary>
        /// Holds the generated form table; the FindControl calls in UpdateData and InsertData
        /// search only inside it.
        /// </summary>
        protected Panel dlgFields;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The referrer is the page that opened the dialog, and its URL locates the
                // configuration both here and when the connection string is read again on
                // postbacks.
                OpenerURL = this.Request.UrlReferrer != null ? this.Request.UrlReferrer.AbsoluteUri : String.Empty;
                UniqueDataIdentifier = Request.QueryString["id"];

                // IsReadOnly is only written when MODE is present, and its getter defaults to
                // true, so without MODE the form opens disabled. MODE=EDIT sets it false and keeps
                // the id, while MODE=NEW sets it false and replaces the id with "-1", which
                // IsNewMode recognises.
                if (Request.QueryString["MODE"] != null)
                {
                    IsReadOnly = Request.QueryString["MODE"].Equals("READ");

                    if (!IsReadOnly && Request.QueryString["MODE"].Equals("NEW")) 
                        UniqueDataIdentifier = "-1";
                }

                ReadConfigFromPage();                
            }

            DialogMaster dm = Master as DialogMaster;
            // Event handlers are not kept across requests, so the OK handler is attached on every
            // load, postbacks included, for the click to reach OkButton_Click.
            dm.OkButton.Click +=new EventHandler(OkButton_Click);
            dm.OkButton.Enabled = !IsReadOnly;                        
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            // Reruns the server side of the validators built in RenderControls; with invalid input
            // nothing is saved and the validators show their own messages.
            if (!Page.IsValid)
                return;

            string error = SaveData();
            
            // An empty message means success, and the alert is then followed by closing the
            // dialog; on error the dialog stays open so the input can be corrected.
            if (String.IsNullOrEmpty(error))
                Tools.Show("Data successfully saved", true);
            else
                Tools.Show(String.Format("Error during updating data:\n {0}", error), false);
        }

        /// <summary>
        /// Returns an empty string on success, or the message of the exception thrown while opening
        /// the connection or executing the command.
        /// </summary>
        private string SaveData()
        {
            string updateMessage = String.Empty;
            Control ctl = null;

            SqlCommand cmd = null;
            // The unique column supplies the WHERE column for UpdateData.
            CustomDataColumn uniqueColumn = CustomDataColumns.Where(dataColumn => dataColumn.IsUniqueColumn).FirstOrDefault();

            if (IsNewMode)
                cmd = InsertData(ctl, uniqueColumn);
            else
                cmd = UpdateData(ctl, uniqueColumn);

            // On a postback the getter reads the connection string again from the opener page's
            // configuration.
            SqlConnection conn = new SqlConnection(CustomerConnectionString);

            try
            {
                conn.Open();
                cmd.Connection = conn;

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                updateMessage = ex.Message;
            }
            finally
            {
                // Closed in finally so the connection is released whether or not the command
                // failed.
                conn.Close();
            }

            return updateMessage;
        }

        private SqlCommand UpdateData(Control ctl, CustomDataColumn dc)
        {
            SqlCommand cmd = new SqlCommand();            
            SqlParameter para = null;
            // Identifiers go through DBTools.QuoteName and values are passed as parameters;
            // [FIELDLIST] is a placeholder replaced once the SET list is known.
            string sql = String.Format("UPDATE [{0}] SET [FIELDLIST] Where [{1}] = @UniqueDataIdentifier", DBTools.QuoteName(DBObjectName), DBTools.QuoteName(dc.Name));
            cmd.Parameters.AddWithValue("@UniqueDataIdentifier", (object)UniqueDataIdentifier ?? DBNull.Value);
            StringBuilder sb = new StringBuilder();

            foreach (CustomDataColumn field in CustomDataColumns)
            {
                if (field.IsDialogVisible)
                {
                    ctl = dlgFields.FindControl(field.Name);

                    if (ctl != null)
                    {
                        para = new SqlParameter();
                        // Names follow the current parameter count, so each is unique within the
                        // command.
                        para.ParameterName = "@p" + cmd.Parameters.Count;

                        // Each input kind from ControlFactory matches one of these types, so the
                        // value comes from the property that fits it: text, checked state,
                        // selected value or selected date.
                        if (ctl is TextBox)
                            para.Value = ((TextBox)ctl).Text;

                        if (ctl is CheckBox)
                            para.Value = ((CheckBox)ctl).Checked;

                        if (ctl is ListControl)
                            para.Value = ((ListControl)ctl).SelectedValue;

                        if (ctl is DateTimeControl)
                            para.Value = ((DateTimeControl)ctl).SelectedDate;

                        cmd.Parameters.Add(para);
                        sb.AppendFormat(",[{0}]={1}", DBTools.QuoteName(field.Name), para.ParameterName);
                    }
                }
            }

            // Substring(1) drops the comma that precedes the first entry.
            sql = sql.Replace("[FIELDLIST]", sb.ToString().Substring(1));
            cmd.CommandText = sql;
            return cmd;
        }

        private SqlCommand InsertData(Control ctl, CustomDataColumn dc)
        {
            SqlCommand cmd = new SqlCommand();
            SqlParameter para = null;
            string sql = String.Format("INSERT INTO [{0}] ([FIELDLIST]) VALUES ([VALUELIST])", DBTools.QuoteName(DBObjectName));
            StringBuilder sb = new StringBuilder();
            StringBuilder sb_value = new StringBuilder();

            foreach (CustomDataColumn field in CustomDataColumns)
            {
                if (field.IsDialogVisible)
                {
                    ctl = dlgFields.FindControl(field.Name);

                    if (ctl != null)
                    {
                        para = new SqlParameter();
                        para.ParameterName = "@p" + cmd.Parameters.Count;

                        if (ctl is TextBox)
                            para.Value = ((TextBox)ctl).Text;

                        if (ctl is CheckBox)
                            para.Value = ((CheckBox)ctl).Checked;

                        if (ctl is ListControl)
                            para.Value = ((ListControl)ctl).SelectedValue;

                        if (ctl is DateTimeControl)
                            para.Value = ((DateTimeControl)ctl).SelectedDate;
                                                
                        cmd.Parameters.Add(para);
                        sb.AppendFormat(",[{0}]", DBTools.QuoteName(field.Name));
                        sb_value.AppendFormat(",{0}", para.ParameterName);
                    }
                }
            }

            sql = sql.Replace("[FIELDLIST]", sb.ToString().Substring(1));
            // Both lists grow in the same iteration, so the Nth column lines up with the Nth
            // parameter.
            sql = sql.Replace("[VALUELIST]", sb_value.ToString().Substring(1));
            cmd.CommandText = sql;
            return cmd;
        }

        /// <summary>
        /// Cached for the current request only; null means it has not been read yet.
        /// </summary>
        private string customerConnectionString = null;

        private string CustomerConnectionString
        {
            set
            {
                customerConnectionString = value;
            }

            get
            {
                // Not kept in the view state, which the browser can read: a postback reads it again from the opener page.
                if (customerConnectionString == null)
                {
                    Configuration cInfo = new Configuration(Guid.Empty, OpenerURL);
                    if (cInfo.ReadConfigFromPage())
                        customerConnectionString = cInfo.DBConnectString;
                }
                return customerConnectionString;
            }
        }

        /// <summary>
        /// Name of the table, view or stored procedure from the configuration, kept in view state
        /// across postbacks.
        /// </summary>
        private string DBObjectName
        {
            set
            {
                ViewState["DLGDBOBJECTNAME"] = value;
            }

            get
            {
                return ViewState["DLGDBOBJECTNAME"] as string;
            }
        }

        /// <summary>
        /// Derived from UniqueDataIdentifier on each call, so it survives postbacks through view
        /// state.
        /// </summary>
        private bool IsNewMode
        {
            get
            {
                return "-1".Equals(UniqueDataIdentifier);
            }
        }

        /// <summary>
        /// ReadData compares this with "SP", "TABLE" and "VIEW" to choose how the record is read.
        /// </summary>
        private string DBObjectType
        {
            set
            {
                ViewState["DLGDBOBJECTTYPE"] = value;
            }

            get
            {
                return ViewState["DLGDBOBJECTTYPE"] as string;
            }
        }

        /// <summary>
        /// Empty when the dialog was opened without a referrer, and Configuration then receives an
        /// empty URL.
        /// </summary>
        private string OpenerURL
        {
            set
            {
                ViewState["OpenerURL"] = value;
            }
            
            get
            {
                if (ViewState["OpenerURL"] == null)
                    return String.Empty;
                else
                    return ViewState["OpenerURL"].ToString();
            }
        }

        private string UniqueDataIdentifier
        {
            set
            {
                ViewState["UniqueDataIdentifier"] = value;
            }

            get
            {
                return ViewState["UniqueDataIdentifier"] as string;
            }
        }

        /// <summary>
        /// Defaults to true when unset, so every input is disabled and OK stays off.
        /// </summary>
        private Boolean IsReadOnly
        {
            set
            {
                ViewState["IsReadOnly"] = value;
            }

            get
            {
                if (ViewState["IsReadOnly"] != null)
                    return (Boolean)ViewState["IsReadOnly"];
                else
                    return true;
            }
        }

        /// <summary>
        /// Kept in view state, so the column type must be serializable; it decides which inputs
        /// RenderControls builds and which values SaveData sends.
        /// </summary>
        private List<CustomDataColumn> CustomDataColumns
        {
            set
            {
                ViewState["DATACOLUMNS"] = value;
            }

            get
            {
                return ViewState["DATACOLUMNS"] as List<CustomDataColumn>;
            }
        }

        /// <summary>
        /// Copies the opener page's configuration into the properties and the dialog title; if
        /// reading fails nothing is set and the column list stays null.
        /// </summary>
        private void ReadConfigFromPage()
        {
            Configuration cInfo = new Configuration(Guid.Empty, OpenerURL);

            if (cInfo.ReadConfigFromPage())
            {
                CustomerConnectionString = cInfo.DBConnectString;
                DBObjectName = cInfo.DBObjectName;
                DBObjectType = cInfo.DBObjectType;
                CustomDataColumns = cInfo.CustomDataColumns;
                txtDialogTitle.Text = cInfo.DialogTitle;
            }
        }

        /// <summary>
        /// Returns the record as a DataTable: empty when nothing matches, or null when an exception
        /// occurs before the table is created, since every exception is swallowed. A table or view
        /// is selected by the unique column with a parameter. A procedure runs without arguments,
        /// and rows whose unique value as a string differs from id are removed. dt.Select() returns
        /// an array, so rows can be removed while iterating over it.
        /// </summary>
        private DataTable ReadData(string id)
        {
            DataTable dt = null;
            SqlConnection conn = new SqlConnection(CustomerConnectionString);
            
            try
            {
                CustomDataColumn uniqueColumn = CustomDataColumns.Where(dataColumn => dataColumn.IsUniqueColumn).FirstOrDefault();
                
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;

                // Both branches need a unique column: the procedure branch to filter rows by it,
                // the table or view branch to form the WHERE clause.
                if (uniqueColumn != null && DBObjectType.Equals("SP"))
                {
                    cmd.CommandText = DBObjectName;
                    cmd.CommandType = CommandType.StoredProcedure;
                }

                if (uniqueColumn != null && (DBObjectType.Equals("TABLE") || DBObjectType.Equals("VIEW")))
                {
                    cmd.CommandText = String.Format("SELECT * FROM [{0}] Where [{1}] = @id", DBTools.QuoteName(DBObjectName), DBTools.QuoteName(uniqueColumn.Name));
                    // A null id is sent as DBNull.
                    cmd.Parameters.AddWithValue("@id", (object)id ?? DBNull.Value);
                    cmd.CommandType = CommandType.Text;
                }

                if (cmd != null)
                {
                    conn.Open();

                    using (SqlDataAdapter dap = new SqlDataAdapter(cmd))
                    {
                        dt = new DataTable();
                        dap.Fill(dt);
                    }

                    // A procedure returns all its rows: only the one with the record's id is kept.
                    if (DBObjectType.Equals("SP"))
                        foreach (DataRow row in dt.Select())
                            if (!Convert.ToString(row[uniqueColumn.Name]).Equals(id))
                                dt.Rows.Remove(row);
                }                
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return dt;
        }

        /// <summary>
        /// Reads the key and display columns for a lookup list. Returns null when the source name
        /// is empty or the query fails, and ControlFactory then leaves the list unbound.
        /// </summary>
        private DataTable ReadLookupData(string dbSource, string keyField, string valueField)
        {
            DataTable dt = null;            
            SqlConnection conn = new SqlConnection(CustomerConnectionString);

            try
            {
                conn.Open();

                if (!String.IsNullOrEmpty(dbSource))
                {
                    string sql = String.Format("SELECT [{0}], [{1}] FROM [{2}]", DBTools.QuoteName(keyField), DBTools.QuoteName(valueField), DBTools.QuoteName(dbSource));
                    using (SqlDataAdapter dap = new SqlDataAdapter(sql, conn))
                    {
                        dt = new DataTable();
                        dap.Fill(dt);
                    }                    
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
                conn.Dispose();
            }

            return dt;
        }

        /// <summary>
        /// Adds jQuery and the masked-input plugin from the assembly's embedded resources;
        /// ControlFactory puts each column's InputFormat in a devskycstformat attribute on its
        /// input.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            ClientScriptManager csm = Page.ClientScript;
            csm.RegisterClientScriptResource(typeof(DLGDetailView), "ObteTec.WebParts.JavaScript.jquery-1.7.1.min.js");
            csm.RegisterClientScriptResource(typeof(DLGDetailView), "ObteTec.WebParts.JavaScript.jquery.maskedinput-1.3.js");            
        }

        /// <summary>
        /// Runs on the first load and on postbacks, so posted values and FindControl in SaveData
        /// have the same controls to find.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            RenderControls();
        }

        /// <summary>
        /// Builds the form only when ReadData returned a row or the dialog is in new mode, where
        /// dataRow stays null and every input starts empty. Otherwise it shows an alert that also
        /// closes the dialog.
        /// </summary>
        private void RenderControls()
        {
            DataTable dataTable = ReadData(UniqueDataIdentifier);
            DataRow dataRow = null;

            if (dataTable != null && dataTable.Rows.Count > 0 || IsNewMode)
            {
                if (dataTable != null && dataTable.Rows.Count > 0)
                    dataRow = dataTable.Rows[0];

                RequiredFieldValidator reqValidator = null;
                RegularExpressionValidator regexValidator = null;
                
                Control ctlInput = null;
                HtmlTable tbl = new HtmlTable();                
                tbl.Attributes.Add("id", "dv-layoutTable");
                tbl.Attributes.Add("class", "dv-wpTopTable");
                tbl.Attributes.Add("cellSpacing", "0");
                tbl.Attributes.Add("cellPadding", "0");
                tbl.Attributes.Add("border", "0");                
                tbl.Attributes.Add("class", "ms-formtable");
                dlgFields.Controls.Add(tbl);

                HtmlTableCell cell;
                HtmlTableRow row;

                foreach (CustomDataColumn field in CustomDataColumns)
                {
                    // Reset per column so a validator from the previous column is not added again.
                    reqValidator = null;
                    regexValidator = null;

                    if (field.IsDialogVisible)
                    {
                        ctlInput = ControlFactory(field, dataRow);

                        if (ctlInput != null)
                        {
                            // Check boxes and date controls get no RequiredFieldValidator; a
                            // required date uses the control's own IsRequiredField below.
                            if (field.IsRequired && !(ctlInput is CheckBox) && !(ctlInput is DateTimeControl))
                            {
                                reqValidator = new RequiredFieldValidator();
                                // Relies on the column name being the input's ID, set in
                                // ControlFactory.
                                reqValidator.ControlToValidate = ctlInput.ID;
                                reqValidator.ErrorMessage = field.ErrorMessage;
                                reqValidator.EnableClientScript = true;
                                reqValidator.Display = ValidatorDisplay.Dynamic;
                            }

                            if (!String.IsNullOrEmpty(field.RegularExpression) && !(ctlInput is CheckBox) && !(ctlInput is DateTimeControl))
                            {
                                regexValidator = new RegularExpressionValidator();
                                regexValidator.EnableClientScript = true;
                                regexValidator.ValidationExpression = field.RegularExpression;
                                regexValidator.ErrorMessage = field.ErrorMessage;
                                regexValidator.Display = ValidatorDisplay.Dynamic;
                                regexValidator.ControlToValidate = ctlInput.ID;
                            }

                            if (field.IsRequired && ctlInput is DateTimeControl)
                            {
                                ((DateTimeControl)ctlInput).IsRequiredField = true;
                                ((DateTimeControl)ctlInput).ErrorMessage = field.ErrorMessage;
                            }

                            // The label and input row goes first, and each validator then gets its
                            // own two-column row beneath it.
                            tbl.Rows.Add(BuildTableRow(field, ctlInput));

                            if (reqValidator != null)
                            {
                                cell = new HtmlTableCell();
                                row = new HtmlTableRow();
                                row.Cells.Add(cell);

                                cell.ColSpan = 2;
                                cell.Attributes.Add("class", "errorMessage");
                                cell.Controls.Add(reqValidator);
                                tbl.Rows.Add(row);
                            }

                            if (regexValidator != null)
                            {
                                cell = new HtmlTableCell();
                                row = new HtmlTableRow();
                                row.Cells.Add(cell);

                                cell.ColSpan = 2;
                                cell.Attributes.Add("class", "errorMessage");
                                cell.Controls.Add(regexValidator);
                                tbl.Rows.Add(row);
                            }
                        }
                    }
                }
            }
            else
            {
                // Passing true closes the dialog after the alert.
                Tools.Show("Unable to load detail data.\nPlease verify that you have specified the correct unique data column.", true);
            }
        }

        /// <summary>
        /// Creates the input for one column, filled from row when one is given. Lookup columns
        /// become list controls bound to ReadLookupData. Other columns are tested against each
        /// DBTypes check in turn, and when several match, the last assignment wins. Returns null
        /// when no kind applies, and RenderControls then skips the column.
        /// </summary>
        private Control ControlFactory(CustomDataColumn column, DataRow row)
        {
            Control ctlInput = null;
            String currentValue = String.Empty;
            
            if (row != null)
                currentValue = row[column.Name] != null ? row[column.Name].ToString() : String.Empty;

            if (column.IsLookupColumn)
            {
                DataTable dt = ReadLookupData(column.Lookup.DBObjectName, column.Lookup.KeyField, column.Lookup.DisplayField);

                ListControl ctlListControl = null;

                // NONE is shown as a drop-down as well.
                if (column.Lookup.ShowListAs.Equals("DROPDOWN") || column.Lookup.ShowListAs.Equals("NONE"))
                    ctlListControl = new DropDownList();

                if (column.Lookup.ShowListAs.Equals("RADIOBUTTON"))
                    ctlListControl = new RadioButtonList();

                if (column.Lookup.ShowListAs.Equals("CHECKBOX"))
                    ctlListControl = new CheckBoxList();

                if (dt != null)
                {
                    ctlListControl.DataSource = dt;
                    ctlListControl.DataValueField = column.Lookup.KeyField;
                    ctlListControl.DataTextField = column.Lookup.DisplayField;
                    // Set before DataBind, so the stored key is selected once the items exist.
                    ctlListControl.SelectedValue = currentValue;
                    ctlListControl.DataBind();
                }

                ctlInput = ctlListControl;
            }
            else
            {
                if (DBTypes.IsBoolean(column))
                    ctlInput = new CheckBox() { Checked = currentValue.ToUpper().Equals("TRUE") };

                if (DBTypes.IsDateTime(column))
                {
                    DateTime dt = DateTime.MinValue;

                    // Only a parseable value is shown, as a date without time; otherwise the
                    // control starts empty.
                    if (!String.IsNullOrEmpty(currentValue) && DateTime.TryParse(currentValue, out dt))
                        ctlInput = new DateTimeControl() { SelectedDate = dt, DateOnly = true };
                    else
                        ctlInput = new DateTimeControl();
                    
                }

                if (DBTypes.IsText(column))
                    ctlInput = new TextBox() { Text = currentValue, TextMode = TextBoxMode.SingleLine };

                if (DBTypes.IsInteger(column))
                {
                    long number = 0;

                    // Round-trips through long so the box shows the plain form of the number, e.g.
                    // "007" becomes "7".
                    if (long.TryParse(currentValue, out number))
                        ctlInput = new TextBox() { Text = number.ToString() };
                    else
                        ctlInput = new TextBox();
                }

                if (DBTypes.IsDecimal(column))
                {
                    Decimal number = 0;

                    // Float style with a null provider parses in the current culture and accepts
                    // exponent notation.
                    if (Decimal.TryParse(currentValue, System.Globalization.NumberStyles.Float, null, out number))
                        ctlInput = new TextBox() { Text = number.ToString() };
                    else
                        ctlInput = new TextBox();
                }

                if (DBTypes.IsMoney(column))
                {
                    Decimal number = 0;

                    // Money uses the default number style of the current culture.
                    if (Decimal.TryParse(currentValue, out number))
                        ctlInput = new TextBox() { Text = number.ToString() };
                    else
                        ctlInput = new TextBox();
                }
            }

            if (ctlInput != null)
            {
                // The column name as ID ties the input to its validators and to FindControl in
                // SaveData.
                ctlInput.ID = column.Name;

                if (!String.IsNullOrEmpty(column.InputFormat) && ctlInput is WebControl)
                    ((WebControl)ctlInput).Attributes.Add("devskycstformat", column.InputFormat);

                if (!String.IsNullOrEmpty(column.Tooltip) && ctlInput is WebControl)
                    ((WebControl)ctlInput).Attributes.Add("title", column.Tooltip);

                // In read-only mode every input is disabled, and DateTimeControl gets its own
                // Enabled setting below.
                if (ctlInput is WebControl)
                    ((WebControl)ctlInput).Enabled = !IsReadOnly;                

                if (ctlInput is DateTimeControl)
                    ((DateTimeControl)ctlInput).Enabled = !IsReadOnly;                
            }

            return ctlInput;
        }

        /// <summary>
        /// Returns a two-cell row. The label cell shows the display name, falling back to the
        /// column name, plus " *" for required columns. The body cell wraps the input in a span.
        /// </summary>
        private HtmlTableRow BuildTableRow(CustomDataColumn column, Control input)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            cell.Attributes.Add("valign", "top");
            cell.Attributes.Add("class", "dv-formlabel");

            HtmlGenericControl label = new HtmlGenericControl("h3");
            label.Attributes.Add("class", "dv-standardheader");

            HtmlGenericControl nobr = new HtmlGenericControl("nobr");
            nobr.InnerText = String.IsNullOrEmpty(column.DisplayName) ? column.Name : column.DisplayName;

            if (column.IsRequired)
            {
                HtmlGenericControl star = new HtmlGenericControl("span");
                star.InnerText = " *";
                star.Attributes.Add("class", "dv-formvalidation");

                nobr.Controls.Add(star);
            }

            label.Controls.Add(nobr);
            cell.Controls.Add(label);
            row.Cells.Add(cell);

            cell = new HtmlTableCell();
            cell.Attributes.Add("valign", "top");
            cell.Attributes.Add("class", "dv-formbody");

            HtmlGenericControl span = new HtmlGenericControl("span");
            span.Attributes.Add("dir","none");

            // Text inputs get the dv-long class.
            if (DBTypes.IsText(column) && input is WebControl)
                ((WebControl)input).Attributes.Add("class", "dv-long");

            span.Controls.Add(input);

            cell.Controls.Add(span);
            row.Cells.Add(cell);

            return row;
        }
    }
}
