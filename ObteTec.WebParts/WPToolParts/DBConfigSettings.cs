/*
 * Builds an edit pane where an editor picks how the web part connects to SQL Server and which
 * table, view or stored procedure it reads. The connection can use integrated security, a user and
 * password, a named web.config connection string or an appSettings key. OnInit creates the
 * controls, fills the web.config lists, loads the stored settings and lists the objects of the
 * stored type through the stored connection string. Changing the mode, object type or object
 * clears the dependent values through ResetConfiguration. ApplyChanges rebuilds the connection
 * string from the controls and writes everything back, clearing column and link settings when the
 * chosen object changed.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using System.Configuration;
using System.ComponentModel.Design;

using System.Web.Configuration;

using ObteTec.WebParts.DBConnectWP;

using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint;

using ObteTec.WebParts.Resourcen;

namespace ObteTec.WebParts.WPToolParts
{
    /// <summary>
    /// Tool part that edits the connection and data source settings of the selected
    /// ObteTecDBConnectWP. Values are read from the web part in OnInit and written back in
    /// ApplyChanges.
    /// </summary>
    public class DBConfigSettings : ToolPart
    {
        /// <summary>
        /// These controls are created in OnInit, before CreateChildControls places them, so
        /// SetStoredValues can fill them and the postback handlers can read them.
        /// </summary>
        private Panel mainContainer = null;
        private TextBox txtDBServer = null;
        private TextBox txtDataBase = null;
        private TextBox txtDBUser = null;
        private TextBox txtDBPWd = null;

        private DropDownList ddConnectMode = null;
        private DropDownList ddWCDBConnect = null;
        private DropDownList ddWCAppKey = null;

        private DropDownList ddDataSourceType = null;
        private DropDownList ddObjectSourceObject = null;

        /// <summary>
        /// This is the connection string stored on the web part when the pane loads. It is used to
        /// list database objects and to recover the password when the password box comes back
        /// empty.
        /// </summary>
        private string savedConnectString = string.Empty;


        public DBConfigSettings(string title)
        {
            this.Title = title;
        }

        protected override void OnInit(EventArgs e)
        {
            // Create valid controls with event handlers
            mainContainer = new Panel() { ID = "MainContainer" };

            // AutoPostBack posts the page back as soon as the mode changes, so ResetConfiguration
            // clears the connection fields immediately.
            ddConnectMode = new DropDownList() { ID = "ddConnectMode", AutoPostBack = true };
            ddWCDBConnect = new DropDownList() { ID = "ddWCDBConnect" };
            ddWCAppKey = new DropDownList() { ID = "ddWCAppKey" };

            ddDataSourceType = new DropDownList() { ID = "ddDataSourceType", AutoPostBack = true };
            // Without auto postback, this list's change event is raised only on the next postback
            // that another control or the apply button causes.
            ddObjectSourceObject = new DropDownList() { ID = "ddObjectSourceObject", AutoPostBack = false };
            ddObjectSourceObject.SelectedIndexChanged += new EventHandler(ddObjectSourceObject_SelectedIndexChanged);

            txtDataBase = new TextBox() { ID = "txtDataBase" };
            txtDBServer = new TextBox() { ID = "txtDBServer" };
            txtDBUser = new TextBox() { ID = "txtDBUser" };
            txtDBPWd = new TextBox() { ID = "txtDBPWd", TextMode = TextBoxMode.Password };

            // Item values are the CONNECTMODE names, so the stored ConnectMode string selects an
            // entry, and ConnectionString compares against the same names.
            ddConnectMode.Items.Add(new ListItem("Please choose one mode ...", CONNECTMODE.NONE.ToString()));
            ddConnectMode.Items.Add(new ListItem("Integrated Security", CONNECTMODE.INTEGRATED.ToString()));
            ddConnectMode.Items.Add(new ListItem("Database User (plain password)", CONNECTMODE.DBUSER.ToString()));
            ddConnectMode.Items.Add(new ListItem("web.config Connection Information", CONNECTMODE.CONFIGCON.ToString()));
            ddConnectMode.Items.Add(new ListItem("web.config APP-Key value", CONNECTMODE.APPCONKEY.ToString()));
            ddConnectMode.SelectedIndexChanged += new EventHandler(ddConnectMode_SelectedIndexChanged);

            // The empty value of the first entry lets ResetConfiguration return to this
            // placeholder by setting SelectedValue to string.Empty.
            ddDataSourceType.Items.Add(new ListItem("Select db object type ...", string.Empty));
            ddDataSourceType.Items.Add(new ListItem("Table", "TABLE"));
            ddDataSourceType.Items.Add(new ListItem("View", "VIEW"));
            ddDataSourceType.Items.Add(new ListItem("Stored Procedure", "SP"));
            ddDataSourceType.SelectedIndexChanged += new EventHandler(ddDataSourceType_SelectedIndexChanged);

            // The web.config lists must be filled before SetStoredValues assigns their stored
            // selections.
            ReadConfigData();

            SetStoredValues();

            base.OnInit(e);
        }

        private void ddObjectSourceObject_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetConfiguration(CHANGETYPE.DBOBJECT);
        }

        private void ddConnectMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetConfiguration(CHANGETYPE.DBCONNECTIONMODE);
        }

        private void ddDataSourceType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetConfiguration(CHANGETYPE.DBOBJECTTYPE);
        }

        /// <summary>
        /// Lists database objects through the stored connection string, not the one currently typed
        /// into the controls. Any failure while opening or reading is swallowed, which leaves
        /// dbObjects null and the existing list unchanged. A type code other than TABLE, VIEW or SP
        /// also leaves it null.
        /// </summary>
        private void LoadDataBaseObjects(string selectObjectType)
        {
            if (!string.IsNullOrEmpty(savedConnectString))
            {
                SqlConnection connect = new SqlConnection(savedConnectString);
                DataTable dbObjects = null;
                try
                {
                    connect.Open();
                    if (selectObjectType.Equals("TABLE"))
                        dbObjects = connect.GetSchema(SqlClientMetaDataCollectionNames.Tables, new string[] { null, null, null, "BASE TABLE" });
                    if (selectObjectType.Equals("VIEW"))
                        dbObjects = connect.GetSchema(SqlClientMetaDataCollectionNames.Views);
                    if (selectObjectType.Equals("SP"))
                        dbObjects = connect.GetSchema(SqlClientMetaDataCollectionNames.Procedures);
                }
                catch (Exception) { }
                finally
                {
                    // This runs even after a failed Open, and closing a connection that never
                    // opened does not throw.
                    connect.Close();
                }
                if (dbObjects != null)
                {
                    ddObjectSourceObject.Items.Clear();
                    // The placeholder keeps an empty value at the top, so an editor can leave the
                    // object unselected.
                    ddObjectSourceObject.Items.Add(new ListItem("Please choose one entry ...", string.Empty));
                    foreach (DataRow row in dbObjects.Rows)
                    {
                        if (selectObjectType.Equals("TABLE"))
                            ddObjectSourceObject.Items.Add(new ListItem(row["table_name"].ToString(), row["table_name"].ToString()));
                        if (selectObjectType.Equals("SP"))
                            ddObjectSourceObject.Items.Add(new ListItem(row["routine_name"].ToString(), row["routine_name"].ToString()));
                        if (selectObjectType.Equals("VIEW"))
                            ddObjectSourceObject.Items.Add(new ListItem(row["table_name"].ToString(), row["table_name"].ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the string for the selected mode from the current control values. The NONE
        /// placeholder mode matches no branch and yields string.Empty.
        /// </summary>
        private string ConnectionString
        {
            get
            {
                string strConnection = string.Empty;

                if (ddConnectMode.SelectedValue == CONNECTMODE.INTEGRATED.ToString())
                    strConnection = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=True", txtDBServer.Text, txtDataBase.Text);                
                if (ddConnectMode.SelectedValue == CONNECTMODE.DBUSER.ToString())
                {
                    // A password TextBox does not render its text back to the browser, so it posts
                    // back empty unless retyped. In that case, the password is taken from the
                    // "Password=" segment of the stored string. For example, a stored "...;User
                    // ID=u;Password=p1" gives p1.
                    if (string.IsNullOrEmpty(txtDBPWd.Text) && !string.IsNullOrEmpty(savedConnectString))
                    { 
                        string password = string.Empty;
                        string[] tempString = this.savedConnectString.Split(new char[] { ';' });
                        foreach (string temp in tempString)
                        {
                            if (temp.StartsWith("Password="))
                                password = temp.Substring("Password=".Length);
                        }
                        strConnection = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", 
                            txtDBServer.Text, txtDataBase.Text, txtDBUser.Text, password);

                    }
                    else
                    {
                        strConnection = string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3}", 
                            txtDBServer.Text, txtDataBase.Text, txtDBUser.Text, txtDBPWd.Text);
                    }
                }

                if (ddConnectMode.SelectedValue == CONNECTMODE.APPCONKEY.ToString())
                    strConnection = System.Configuration.ConfigurationManager.AppSettings[ddWCAppKey.SelectedValue];

                if (ddConnectMode.SelectedValue == CONNECTMODE.CONFIGCON.ToString())
                {
                    // A name that is not a configured connection string, such as the placeholder
                    // text, leaves the result empty.
                    System.Configuration.ConnectionStringSettings setting = System.Configuration.ConfigurationManager.ConnectionStrings[ddWCDBConnect.SelectedValue];
                    if (setting != null)
                        strConnection = setting.ConnectionString;
                }

                return strConnection;
            }
        }

        /// <summary>
        /// Each control created in OnInit becomes one table row inside an UpdatePanel, so the
        /// auto-postback lists refresh the pane by partial postback. The column configuration link
        /// sits outside the panel.
        /// </summary>
        protected override void CreateChildControls()
        {
            UpdatePanel dbUpdatePanel = new UpdatePanel();
            HtmlTable dbTable = new HtmlTable();
            
            dbTable.Rows.Add(CreatePropertyEntry(ddConnectMode, "Connection mode:"));
            dbTable.Rows.Add(CreatePropertyEntry(txtDBServer, "MS SQL Server name:"));
            dbTable.Rows.Add(CreatePropertyEntry(txtDataBase, "Database name:"));
            dbTable.Rows.Add(CreatePropertyEntry(txtDBUser, "DB Username:"));
            dbTable.Rows.Add(CreatePropertyEntry(txtDBPWd, "DB User Password:"));
            dbTable.Rows.Add(CreatePropertyEntry(ddWCDBConnect, "Connection name"));
            dbTable.Rows.Add(CreatePropertyEntry(ddWCAppKey, "APP-Key name:"));            
            dbTable.Rows.Add(CreatePropertyEntry(ddDataSourceType, "DB object source type:"));
            dbTable.Rows.Add(CreatePropertyEntry(ddObjectSourceObject, "DB object name:"));

            dbUpdatePanel.ContentTemplateContainer.Controls.Add(dbTable);
            this.Controls.Add(dbUpdatePanel);

            HtmlGenericControl linkColumnConfiguration = new HtmlGenericControl("a") { InnerText = "Configure Columns and Details" };
            linkColumnConfiguration.Attributes.Add("href", "javascript;");
            // The link opens the column configuration page in a SharePoint modal dialog. The
            // handler returns false, so the browser does not follow the href.
            linkColumnConfiguration.Attributes.Add("onClick", OpenPopUpCommand("Please define the columns sorting and groups for the view", "/_layouts/ObteTecDBConnectWP/DBViewConfiguration.aspx"));
            this.Controls.Add(linkColumnConfiguration);

            base.CreateChildControls();
        }

        public override void ApplyChanges()
        {
            base.ApplyChanges();
            // When the selected web part is not an ObteTecDBConnectWP, nothing is written.
            ObteTecDBConnectWP myWebPart = this.ParentToolPane.SelectedWebPart as ObteTecDBConnectWP;
            if (myWebPart != null)
            {
                // This runs first so that the column and link settings come from the copy saved on
                // the page before they are compared, cleared or kept.
                this.RefreshDialogInfo(myWebPart);
                // A different object type or object name means the saved columns and links
                // described another object, so they are reset. ResetConfiguration clears the web
                // part's type or source on a change, which guarantees that this comparison sees
                // the change.
                if (myWebPart.DataSourceType != ddDataSourceType.SelectedValue || myWebPart.DataSource != ddObjectSourceObject.SelectedValue)
                {
                    myWebPart.CustomDataColumns = null;
                    myWebPart.ShowCustomLinks = false;
                    myWebPart.ShowDeleteLink = false;
                    myWebPart.ShowEditLink = false;
                    myWebPart.ShowNewLink = false;
                    myWebPart.ShowReadOnlyLink = false;
                }
                myWebPart.DataBaseServer = txtDBServer.Text;
                myWebPart.DataBaseName = txtDataBase.Text;

                myWebPart.DataBaseUser = txtDBUser.Text;
                // An empty password box stores an empty DataBasePassword, while ConnectionString
                // still recovers the earlier password from the stored string.
                myWebPart.DataBasePassword = txtDBPWd.Text;
                myWebPart.ConnectMode = ddConnectMode.SelectedValue;
                myWebPart.AppKey = ddWCAppKey.SelectedValue;
                myWebPart.ConnectKey = ddWCDBConnect.SelectedValue;
                // This is computed from the controls as they are now, using the stored string only
                // for password recovery.
                myWebPart.ConnectString = ConnectionString;
                myWebPart.DataSourceType = ddDataSourceType.SelectedValue;
                myWebPart.DataSource = ddObjectSourceObject.SelectedValue;
                
                myWebPart.RefreshDataGrid();
            }
        }

        private void SetStoredValues()
        {
            ObteTecDBConnectWP myWebPart = this.ParentToolPane.SelectedWebPart as ObteTecDBConnectWP;
            if (myWebPart != null)
            {
                txtDBServer.Text = myWebPart.DataBaseServer;
                txtDBUser.Text = myWebPart.DataBaseUser;
                txtDBPWd.Text = myWebPart.DataBasePassword;
                txtDataBase.Text = myWebPart.DataBaseName;

                // On a non-empty list, a null stored value clears the selection, and a value that
                // is not in the list throws.
                ddConnectMode.SelectedValue = myWebPart.ConnectMode;
                ddWCAppKey.SelectedValue = myWebPart.AppKey;
                ddWCDBConnect.SelectedValue = myWebPart.ConnectKey;

                ddDataSourceType.SelectedValue = myWebPart.DataSourceType;
                // The object list is still empty at this point, so this assignment only holds the
                // value as pending.
                ddObjectSourceObject.SelectedValue = myWebPart.DataSource;
                // This is saved before LoadDataBaseObjects runs, because that method reads it to
                // connect.
                this.savedConnectString = myWebPart.ConnectString;
                
                this.LoadDataBaseObjects(myWebPart.DataSourceType);

                // Once LoadDataBaseObjects has filled the items, this second assignment selects
                // the stored object. If loading failed, the list stays empty and the step is
                // skipped.
                if (ddObjectSourceObject != null && ddObjectSourceObject.Items.Count > 0)
                    ddObjectSourceObject.SelectedValue = myWebPart.DataSource;
            }
        }

        /// <summary>
        /// Reads a public property by name through reflection. For a missing name, GetProperty
        /// returns null and GetValue then throws, which is caught and returned as an error text
        /// instead.
        /// </summary>
        private object GetPropertyValue(object target, string name)
        {
            try
            {
                PropertyInfo prop = target.GetType().GetProperty(name);
                return prop.GetValue(target, null);
            }
            catch
            {
                return "Error: property '" + name + "' not found!";
            }
        }

        /// <summary>
        /// Unlike the reader, this lets a missing name or an incompatible value throw to the
        /// caller.
        /// </summary>
        private void SetPropertyValue(object target, string name, object value)
        {
            PropertyInfo prop = target.GetType().GetProperty(name);
            prop.SetValue(target, value, null);
        }

        /// <summary>
        /// Items added from plain strings use the text as their value, so the placeholder text is
        /// itself a selectable value. Entries come from the merged configuration that the
        /// application sees.
        /// </summary>
        private void ReadConfigData()
        {
            this.ddWCAppKey.Items.Add("Please choose one entry ...");
            this.ddWCDBConnect.Items.Add("Please choose one entry ...");
            foreach (string key in System.Configuration.ConfigurationManager.AppSettings)
                this.ddWCAppKey.Items.Add(key);
            foreach (System.Configuration.ConnectionStringSettings setting in System.Configuration.ConfigurationManager.ConnectionStrings)
                this.ddWCDBConnect.Items.Add(setting.Name);
        }

        /// <summary>
        /// A mode change clears the connection fields and object choices in the pane but leaves the
        /// web part alone. An object type change clears the web part's stored type and source and
        /// reloads the list for the new type. An object change clears only the stored source.
        /// </summary>
        private void ResetConfiguration(CHANGETYPE changeMode)
        {
            ObteTecDBConnectWP myWebPart = this.ParentToolPane.SelectedWebPart as ObteTecDBConnectWP;
            if (myWebPart != null)
            {
                if (changeMode == CHANGETYPE.DBCONNECTIONMODE || changeMode == CHANGETYPE.DBNAME)
                {
                    this.txtDataBase.Text = string.Empty;
                    this.txtDBPWd.Text = string.Empty;
                    this.txtDBServer.Text = string.Empty;
                    this.txtDBUser.Text = string.Empty;
                    // Setting the empty value selects the placeholder type entry.
                    this.ddDataSourceType.SelectedValue = string.Empty;
                    this.ddObjectSourceObject.Items.Clear();
                    this.ddWCAppKey.ClearSelection();
                    this.ddWCDBConnect.ClearSelection();
                }
                if (changeMode == CHANGETYPE.DBOBJECTTYPE)
                {
                    myWebPart.DataSourceType = string.Empty;
                    myWebPart.DataSource = string.Empty;
                    // The list is loaded through the stored connection string, so the objects come
                    // from the saved database even if the connection fields were just edited.
                    this.LoadDataBaseObjects(ddDataSourceType.SelectedValue);
                }
                if (changeMode == CHANGETYPE.DBOBJECT)
                {
                    myWebPart.DataSource = string.Empty;
                }   
            }
        }

        /// <summary>
        /// Loads the shared web part manager of the requested page, finds the part by ID and saves
        /// it. AllowUnsafeUpdates is raised only around the save and is reset in finally, even when
        /// saving throws.
        /// </summary>
        private void SaveChanges(string webpartID)
        {
            SPFile pageFile = SPContext.Current.Web.GetFile(System.Web.HttpContext.Current.Request.Url.ToString());
            SPLimitedWebPartManager limitedWebPartManager = pageFile.GetLimitedWebPartManager(PersonalizationScope.Shared);
            System.Web.UI.WebControls.WebParts.WebPart myApplicationWebPart = limitedWebPartManager.WebParts[webpartID];
            if (myApplicationWebPart != null)
            {
                try
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = true;
                    limitedWebPartManager.SaveChanges(myApplicationWebPart);
                }
                finally
                {
                    SPContext.Current.Web.AllowUnsafeUpdates = false;
                }
            }
        }

        /// <summary>
        /// Reads the page as stored, in shared scope, and copies the column list and link flags
        /// from the stored instance with the same ID onto the instance being edited. When no stored
        /// instance matches, nothing is copied.
        /// </summary>
        private void RefreshDialogInfo(ObteTecDBConnectWP webpart)
        {
            SPFile pageFile = SPContext.Current.Web.GetFile(System.Web.HttpContext.Current.Request.Url.ToString());
            SPLimitedWebPartManager limitedWebPartManager = pageFile.GetLimitedWebPartManager(PersonalizationScope.Shared);
            ObteTecDBConnectWP myApplicationWebPart = limitedWebPartManager.WebParts[webpart.ID] as ObteTecDBConnectWP;
            if (myApplicationWebPart != null)
            {
                webpart.CustomDataColumns = myApplicationWebPart.CustomDataColumns;
                webpart.ShowCustomLinks = myApplicationWebPart.ShowCustomLinks;
                webpart.ShowDeleteLink = myApplicationWebPart.ShowDeleteLink;
                webpart.ShowEditLink = myApplicationWebPart.ShowEditLink;
                webpart.ShowNewLink = myApplicationWebPart.ShowNewLink;
                webpart.ShowReadOnlyLink = myApplicationWebPart.ShowReadOnlyLink;
            }
        }

        /// <summary>
        /// Wraps a control in a one-cell row that holds a heading div with the label and a body div
        /// with the control, styled by the UserSection and UserControlGroup CSS classes.
        /// </summary>
        private HtmlTableRow CreatePropertyEntry(Control ctl, string description)
        {
            HtmlTableRow row = new HtmlTableRow();
            HtmlTableCell cell = new HtmlTableCell();
            
            row.Controls.Add(cell);

            HtmlGenericControl titleDiv = new HtmlGenericControl("DIV");
            titleDiv.Attributes.Add("class", "UserSectionHead");
            cell.Controls.Add(titleDiv);

            Label label = new Label() { Text = description };
            titleDiv.Controls.Add(label);

            HtmlGenericControl bodyDiv = new HtmlGenericControl("DIV");
            bodyDiv.Attributes.Add("class", "UserSectionBody");
            cell.Controls.Add(bodyDiv);

            HtmlGenericControl groupDiv = new HtmlGenericControl("DIV");
            groupDiv.Attributes.Add("class", "UserControlGroup");

            groupDiv.Controls.Add(ctl);

            bodyDiv.Controls.Add(groupDiv);
            return row;
        }

        private string OpenPopUpCommand(string title, string url)
        {
            // The doubled braces produce literal braces in string.Format, giving
            // "SP.UI.ModalDialog.showModalDialog({ url: "...", width: 800, height: 600, title:
            // "..." }); return false;".
            return string.Format("javascript:SP.UI.ModalDialog.showModalDialog({{ url: \"{0}\", width: 800, height: 600, title: \"{1}\" }}); return false;",
                url, title);
        }
    }
}
