using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using ObteTec.WebParts.Resourcen;
using System.Web.UI.WebControls;
using ObteTec.SharePoint.Core.Controls;
using ObteTec.WebParts.WPToolParts;
using System.Data;

namespace ObteTec.WebParts
{
  [ToolboxItemAttribute(false)]
  public class ObteTecDBConnectWP : Microsoft.SharePoint.WebPartPages.WebPart , IPostBackEventHandler
  {
    #region Private Constants

    /// <summary>
    /// String constant for the contextual menu of the result grid
    /// </summary>
    private const String RESULTGRIDMENUTEMPLATEID = "ResultGridMenuTemplateID";
    #endregion
    
    #region Private Variables

    private String loadingWaitText = string.Empty;
    private String loadingWaitImagePath = string.Empty;
    private String noDataFound = string.Empty;
    
    /// <summary>
    /// Initialize inline result grid
    /// </summary>
    private ObteTec.SharePoint.Core.Controls.SPGridViewAdvanced gvResult = null;

    /// <summary>
    /// Contains all controls which are representing the result grid
    /// </summary>
    private UpdatePanel pnlResult = null;
    
    /// <summary>
    /// UpdateProgress for the result grid
    /// </summary>
    private UpdateProgress upTaskPanelProgress = null;

    /// <summary>
    /// Panel container holding the result grid plus the header
    /// </summary>
    private Panel pnlContainer = null;

    /// <summary>
    /// Holds the entries for the grouping combobox.
    /// Enabled if at least one GROUPABLE column was detected
    /// </summary>
    private DropDownList cboGroupField = null;

    /// <summary>
    /// Holds the values for the item count/page of that WP
    /// </summary>
    private DropDownList cboPageCount = null;

    /// <summary>
    /// Pager for the grid
    /// </summary>
    private SPGridViewPager pager = null;

    /// <summary>
    /// Container for the selected menu action of the result grid
    /// </summary>
    private MENUACTION selectedAction = MENUACTION.UNDEFINED;

    /// <summary>    
    /// Container for the selected menu bar id 
    /// </summary>
    private String selectedMenuValue = string.Empty;

    #endregion
    
    [WebBrowsable(true), Description("If checked a default CSS file is added to the head section to load."),
     WebDisplayName("Include ObteTec CSS"), Category("EDBI WP - Result Grid"),
     Personalizable(PersonalizationScope.Shared)]
    public bool IncludeDefaultCSS {get; set;}
    
    [WebBrowsable(true), WebDisplayName("Wait Text"), Category("EDBI WP - Result Grid"),
    Personalizable(PersonalizationScope.Shared),
    WebDescription("Please enter the progress loading text that is displayed to the user.")]
    public String LoadingWaitText
    {
      get
      {
        if (string.IsNullOrEmpty(loadingWaitText))
          return "Loading data from the server ...";
        else
          return loadingWaitText;
      }
      set
      {
        loadingWaitText = value;
      }
    }

    [WebBrowsable(true), WebDisplayName("(Animated) loading indicator image"), Category("EDBI WP - Result Grid"),
    Personalizable(PersonalizationScope.Shared),
    WebDescription("Please specify an (animated) image that is displayed during data loading")]
    public String LoadingWaitImagePath
    {
      get
      {
        if(loadingWaitImagePath == null)
          return "/_layouts/images/MelraNia/wp-loading.gif";
        else
          return loadingWaitImagePath;
      }
      set
      {
        loadingWaitImagePath = value;
      }
    }

    [WebBrowsable(true), WebDisplayName("No results"), Category("EDBI WP - Result Grid"),
    Personalizable(PersonalizationScope.Shared),
    WebDescription("Message text when no data found")]
    public String NoDataMessage
    {
      get
      {
        if (string.IsNullOrEmpty(noDataFound))
          return "No data available.";
        else
          return noDataFound;
      }
      set
      {
        noDataFound = value;
      }
    }

    [WebBrowsable(true), WebDisplayName("Allow sorting"), Category("EDBI WP - Result Grid"),
    Personalizable(PersonalizationScope.Shared),
    WebDescription("Allow sorting the results inside the grid")]
    public Boolean AllowSortingOnAllCoumns {get; set;}

    [WebBrowsable(true), WebDisplayName("Show Header"), Category("EDBI WP - Result Grid"),
    Personalizable(PersonalizationScope.Shared),
    WebDescription("Switch on/off the header for the result grid")]
    public bool ShowGridHeader { get; set; }

    #region Hidden Properties (set by Property Editor)

    /// <summary>
    /// Server name where to connect to
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DataBaseServer { get; set; }

    /// <summary>
    /// The database name, not the application id
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DataBaseName { get; set; }

    /// <summary>
    /// The database user for connecting
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DataBaseUser { get; set; }

    /// <summary>
    /// The users password
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DataBasePassword { get; set; }

    /// <summary>
    /// The internal name of the programmable object which should be used
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DataSource { get; set; }

    /// <summary>
    /// Internal name of the source type
    /// SP=StoredProcedure
    /// TABLE=Table
    /// VIEW=View
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DataSourceType { get; set; }
    
    /// <summary>
    /// The instance key for reading the database credentials from the encrypted WebAppSettings
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String ConnectMode { get; set; }

    /// <summary>
    /// The instance key for the encryption/decryption
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String AppKey { get; set; }

    /// <summary>
    /// Name of the identifing key for the coonection string
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String ConnectKey { get; set; }

    /// <summary>
    /// The current connection string, stored to avoid
    /// having to recreate it for every call
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String ConnectString { get; set; }

    /// <summary>
    /// Available columns of the source
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public List<DBConnectWP.CustomDataColumn> CustomDataColumns { get; set; }

    /// <summary>
    /// Decide to show edit link or not
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public Boolean ShowEditLink { get; set; }

    /// <summary>
    /// Decide to show read only link or not
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public Boolean ShowReadOnlyLink { get; set; }

    /// <summary>
    /// Decide to show new link or not
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public Boolean ShowNewLink { get; set; }

    /// <summary>
    /// Decide to show delete link or not
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public Boolean ShowDeleteLink { get; set; }

    /// <summary>
    /// Decide to show custom links or not
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public Boolean ShowCustomLinks { get; set; }

    /// <summary>
    /// Container for the dialog title which is shown when using modal dialog
    /// </summary>
    [WebBrowsable(false), Personalizable(PersonalizationScope.Shared)]
    public String DetailDialogTitle { get; set; }
    #endregion

    public override ToolPart[] GetToolParts()
    {
      List<ToolPart> toolParts = new List<ToolPart>(base.GetToolParts());

      //Init configuration wizard
      DBConfigSettings configSettings = new DBConfigSettings("Specify database information");
      configSettings.ID = "DataBaseConfiguration";

      //Add container to pane
      toolParts.Add(configSettings);
      
      return toolParts.ToArray();
    }

    /// <summary>
    /// Register if the method code page_load throws an exception
    /// </summary>
    public bool IsErrorOnRendering { get; set; }

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// combobox to change the grouping on the result view
    /// </summary>
    /// <returns></returns>
    private Panel GetPanelGroupChoice()
    {
      Panel pnlGrouping = new Panel()
      {
        ID = "pnlGrouping"
      };

      pnlGrouping.Attributes.CssStyle.Add("margin-top", "5px");
      pnlGrouping.Attributes.CssStyle.Add("margin-bottom", "4px");

      Label lblGroupCaption = new Label() {
        Text = "Gruppierung nach:",
        ID="lblGroupBy"
      };
      cboGroupField.Attributes.CssStyle.Add("margin-left", "4px");

      //Add controls to dynamically generated panel
      pnlGrouping.Controls.Add(lblGroupCaption);
      pnlGrouping.Controls.Add(cboGroupField);
      return pnlGrouping;
    }

    /// <summary>
    /// combobox to change the showed record limit in the result view
    /// </summary>
    /// <returns></returns>
    private Panel GetPanelPageSize()
    {
      Panel pnlPageSize = new Panel()
      {
        ID = "pnlPageSize"
      };

      pnlPageSize.Attributes.CssStyle.Add("margin-top", "5px");
      pnlPageSize.Attributes.CssStyle.Add("margin-bottom", "4px");

      Label lblPageSizeCaption = new Label()
      {
        Text = "Anzahl Treffer auf einer Seite:",
        ID = "lblPageCount"
      };

      cboPageCount.Attributes.CssStyle.Add("margin-left", "4px");

      //Add controls to dynamically generated panel
      pnlPageSize.Controls.Add(lblPageSizeCaption);
      pnlPageSize.Controls.Add(cboPageCount);
      return pnlPageSize;
    }

    /// <summary>
    /// Prepares the HTML table for the head card region.
    /// </summary>
    /// <returns>HTML table</returns>
    private System.Web.UI.HtmlControls.HtmlTable HeaderTable()
    {
      System.Web.UI.HtmlControls.HtmlTable tblHeader = new System.Web.UI.HtmlControls.HtmlTable();
      tblHeader.CellPadding = 0;
      tblHeader.CellSpacing = 0;
      tblHeader.Width = "100%";
      System.Web.UI.HtmlControls.HtmlTableRow row = new System.Web.UI.HtmlControls.HtmlTableRow();
      System.Web.UI.HtmlControls.HtmlTableCell cell = null;
      cell = new System.Web.UI.HtmlControls.HtmlTableCell();
      cell.Align = "left";
      cell.Controls.Add(GetPanelGroupChoice());      
      row.Cells.Add(cell);
      cell = new System.Web.UI.HtmlControls.HtmlTableCell();
      cell.Align = "right";
      cell.Controls.Add(GetPanelPageSize());
      row.Cells.Add(cell);
      tblHeader.Rows.Add(row);

      return tblHeader;
    }
    
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      //Register embedded JavaScript resource
      ClientScriptManager scriptManager = this.Page.ClientScript;
      scriptManager.RegisterClientScriptResource(this.GetType(), "ObteTec.WebParts.JavaScript.devskydbwp.js");

      if (IncludeDefaultCSS)
        {
        System.Web.UI.HtmlControls.HtmlLink cssLinkTag = new System.Web.UI.HtmlControls.HtmlLink();
        cssLinkTag.Href = "/_layouts/styles/MelraNia/core.css";
        cssLinkTag.Attributes.Add("rel", "stylesheet");
        cssLinkTag.Attributes.Add("type", "text/css");
        //Add included stylesheet to the head section
        this.Page.Header.Controls.Add(cssLinkTag);
        }

      //Initialize classical construction of an aspx site
      gvResult = new SPGridViewAdvanced() {  ID="ObteTecResultGrid" };
      gvResult.PageIndexChanging += new GridViewPageEventHandler(gvResult_PageIndexChanging);

      cboGroupField = new DropDownList()
      {
        ID = "cboGroupField",
        AutoPostBack = true
      };
      cboGroupField.SelectedIndexChanged += new EventHandler(cboGroupField_SelectedIndexChanged);

      cboPageCount = new DropDownList()
      {
        ID = "cboPageCount",
        AutoPostBack = true
      };
      cboPageCount.SelectedIndexChanged += new EventHandler(cboPageCount_SelectedIndexChanged);

      //Init pager
      pager = new SPGridViewPager() { ID = "GridResultPager", GridViewId = gvResult.ID };

      //Create a new update panel
      pnlResult  = new UpdatePanel() { ID = "upGridViewResult", ChildrenAsTriggers = false };
      pnlResult.UpdateMode = UpdatePanelUpdateMode.Conditional;

      //Add triggers for AJAX calls
      pnlResult.Triggers.Add(new AsyncPostBackTrigger() { ControlID = pager.ID });
      pnlResult.Triggers.Add(new AsyncPostBackTrigger() { ControlID = gvResult.ID });
      pnlResult.Triggers.Add(new AsyncPostBackTrigger() { ControlID = cboGroupField.ID });
      pnlResult.Triggers.Add(new AsyncPostBackTrigger() { ControlID = cboPageCount.ID });

      //Create update progress control
      upTaskPanelProgress = new UpdateProgress() {  
        ID="upSearchPanelProgress"
      };

      upTaskPanelProgress.AssociatedUpdatePanelID = pnlResult.ID;      
      upTaskPanelProgress.ProgressTemplate = new ProgressLoadingTemplate(LoadingWaitImagePath, LoadingWaitText);

      pnlContainer = new Panel();
      pnlContainer.ID = "pnlContainer";
    }

    protected override void OnLoad(EventArgs e)
    {
      if (!IsErrorOnRendering)
      {
        try
        {
          base.OnLoad(e);
          this.EnsureChildControls();

          if (this.Page.IsPostBack)
          {
            gvResult.DataBind();
          }
        }
        catch (Exception ex)
        {
          HandleException(ex);
        }
      }
      IsErrorOnRendering = false;
    }

    void gvResult_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
      gvResult.PageIndex = e.NewPageIndex;
      gvResult.DataBind();
    }

    void ds_ObjectCreating(object sender, ObjectDataSourceEventArgs e)
    {
      e.ObjectInstance = new ObteTec.SharePoint.Core.Controls.DataTableWrapper(ReadData());
    }

    private DataTable ReadData()
    {
      DataTable dtReturn = null;
      SqlCommand cmd = null;
      // 1. open Connection
      SqlConnection objConnection = new SqlConnection(ConnectString);

      try
      {
        if (DataSourceType.Equals("SP"))
          cmd = new SqlCommand(DataSource, objConnection) { CommandType = CommandType.StoredProcedure};

        if (DataSourceType.Equals("TABLE") || DataSourceType.Equals("VIEW"))
          cmd = new SqlCommand(DBConnectWP.DBTools.FullSelectStatement(CustomDataColumns, DataSource), objConnection) { CommandType = CommandType.Text};

        // 2. Define the SQL Command
        if (cmd != null)
        {
          //Open the objConnection
          objConnection.Open();

          // 4. Execute the SQL Command using SQLDataAdapter
          using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
          {
            // 5. Update data
            dtReturn = new DataTable();
            sda.Fill(dtReturn);
          }
        }

        //Append extra column for grouping - data itself has no information on grouping
        if(cboGroupField.Items.Count > 0)
          dtReturn.Columns.Add(new DataColumn("AllRecords", typeof(String)));

      }
      catch (Exception)
      {
      }
      finally
      {
        objConnection.Close();
        objConnection.Dispose();
      }

      return dtReturn;
    }

    void cboPageCount_SelectedIndexChanged(object sender, EventArgs e)
    {
      ListItem li = cboPageCount.SelectedItem;
      if (li != null)
      {
        int iValue = 0;
        if (int.TryParse(li.Value, out iValue))
        {
          //Initialize grid for correct refreshing the static header
          gvResult.PageSize = iValue;
          gvResult.PageIndex = 0;
          gvResult.DataBind();
        }
      }
    }

    void cboGroupField_SelectedIndexChanged(object sender, EventArgs e)
    {
      ListItem li = (sender as DropDownList).SelectedItem;
      gvResult.GroupField = li.Value;
      gvResult.PageIndex = 0;

      //Inits the static headers and grouping interface correctly
      gvResult.Sort(gvResult.GroupField, SortDirection.Ascending);
      gvResult.DataBind();
    }
    
    protected override void CreateChildControls()
    {
      if (!IsErrorOnRendering)
      {
        try
        {
          //Render parent class
          base.CreateChildControls();

          //Clear and then init controls on page
          Controls.Clear();

          //Init the result grid
          gvResult = InitResultGrid(gvResult);
          if (ConnectionStringValid && ColumnConfigurationValid)
          {
            //After init add optionally the app menu
            CreateMenuItems();
            
            //Start with column creation - create columns for showing in grid and filtering if context menu
            String filterFields = String.Empty;
            
            //Init grid with configured columns
            gvResult = InitResultGridColumns(gvResult, out filterFields);

            //Check if the "All" - entry should be added at first position to the grouping combobox
            if (cboGroupField.Items.Count > 0)
            {
              //Add additional "All" to the group combobox
              cboGroupField.Items.Insert(0, new ListItem("All", "ALLRECORDS"));

              gvResult.AllowGrouping = true;
              gvResult.GroupField = "AllRecords";
              gvResult.GroupFieldDisplayName = "All Records";
              gvResult.GridLines = GridLines.Horizontal;
              gvResult.AllowGroupCollapse = true;
            } 
            else
            {
              cboGroupField.Visible = false;
            }

            //Show filter only if header is enabled
            if (!string.IsNullOrEmpty(filterFields) && ShowGridHeader)
            {
              gvResult.AllowFiltering = true;
              gvResult.FilterDataFields = filterFields;
              gvResult.FilteredDataSourcePropertyName = "FilterExpression";
              gvResult.FilteredDataSourcePropertyFormat = "{1} like '{0}'";
            }

            //Create a new web (object) data source in code
            ObjectDataSource odsDataSource = new ObjectDataSource();
            odsDataSource.ID = "odsDataSource";
            odsDataSource.TypeName = typeof(ObteTec.SharePoint.Core.Controls.DataTableWrapper).AssemblyQualifiedName;
            odsDataSource.SelectMethod = "GetTable";
            odsDataSource.ObjectCreating += new ObjectDataSourceObjectEventHandler(ds_ObjectCreating);
            Controls.Add(odsDataSource);
            gvResult.DataSourceID = "odsDataSource";
          }

          //Init page count combobox
          cboPageCount.Items.Clear();
          cboPageCount.Items.Add(new ListItem("10", "10"));
          cboPageCount.Items.Add(new ListItem("25", "25"));
          cboPageCount.Items.Add(new ListItem("50", "50"));
          cboPageCount.Items.Add(new ListItem("75", "75"));
          cboPageCount.Items.Add(new ListItem("100", "100"));

          pnlContainer.Controls.Add(HeaderTable());
          pnlContainer.Controls.Add(gvResult);
          pnlResult.ContentTemplateContainer.Controls.Add(pnlContainer);
          pnlResult.ContentTemplateContainer.Controls.Add(pager);         
          Controls.Add(upTaskPanelProgress);
          Controls.Add(pnlResult);
          gvResult.DataBind();
        }
        catch (Exception ex)
        {
          HandleException(ex);          
        }
      }
      IsErrorOnRendering = false;
    }

    /// <summary>
    /// Inits the columns for the result grid
    /// </summary>
    /// <param name="gvResult"></param>
    /// <returns></returns>
    private SPGridViewAdvanced InitResultGridColumns(ObteTec.SharePoint.Core.Controls.SPGridViewAdvanced gvResult, out String filterFields)
    {
      //Clear whole columns container
      gvResult.Columns.Clear();

      filterFields = String.Empty;
      if (CustomDataColumns != null)
      {
        //Render columns for binding fields
        BoundField bfNew = null;
        foreach (DBConnectWP.CustomDataColumn column in from col in CustomDataColumns where col.IsVisible == true orderby col.Position select col)
        {
          if (gvResult.Columns.Count == 0 && AddMenuToGridEntries)
          {
            //Search for unique column in the list - without unique column there is no link possible
            String sUniqueColumnName = CustomDataColumns.Where<DBConnectWP.CustomDataColumn>(cdc => cdc.IsUniqueColumn).Select(cdc => cdc.Name).FirstOrDefault();
            gvResult.Columns.Add(BuildGridMenu(column, sUniqueColumnName));
          }
          else
          {
            bfNew = new BoundField();
            if (column.IsLookupColumn)
            {
              bfNew.DataField = column.Lookup.DisplayField; //Show ("Lookupfield" = ID)
              bfNew.SortExpression = column.Lookup.DisplayField;
            }
            else
            {
              bfNew.DataField = column.Name;
              bfNew.SortExpression = column.Name;
            }

            bfNew.HeaderText = string.IsNullOrEmpty(column.DisplayName) ? column.Name : column.DisplayName;
            gvResult.Columns.Add(bfNew);
          }

          //Identify grouping columns and add them groupable combobox and internal page grouping
          if (column.IsGroupable)
            cboGroupField.Items.Add(new ListItem(string.IsNullOrEmpty(column.DisplayName) ? column.Name : column.DisplayName, column.IsLookupColumn ? column.Lookup.DisplayField : column.Name));

          //Add filtering
          if (column.IsFilterable)
          {
            filterFields += (column.IsLookupColumn ? column.Lookup.DisplayField : column.Name) + ",";
          }
          else
            filterFields += ","; //Needed for correct initialization
        }
      }
      return gvResult;
    }

    /// <summary>
    /// Inits the result grid
    /// </summary>
    /// <param name="gvResult"></param>
    /// <returns></returns>
    private ObteTec.SharePoint.Core.Controls.SPGridViewAdvanced InitResultGrid(ObteTec.SharePoint.Core.Controls.SPGridViewAdvanced gvResult)
    {
      //Must be switched off because we render columns ourself
      gvResult.AutoGenerateColumns = false;
      gvResult.Enabled = true;
      gvResult.ShowHeader = ShowGridHeader;
      gvResult.Width = Unit.Percentage(100);
      gvResult.AllowGrouping = false; //Switch at runtime
      gvResult.AllowPaging = true;
      gvResult.AllowSorting = AllowSortingOnAllCoumns;
      gvResult.AllowFiltering = false; //Switch at runtime
      gvResult.DisplayGroupFieldName = false;
      gvResult.EmptyDataText = NoDataMessage;
      gvResult.PageSize = 10; //Initial value
      gvResult.PageIndex = 0; //Initial settings

      return gvResult;
    }

    /// <summary>
    /// Build for each data bind field a pop up menu 
    /// </summary>
    /// <param name="column">The current column</param>
    /// <returns>A menu field with linked text fields (content + token which is equal to the identifiing field like ID)</returns>
    private SPMenuField BuildGridMenu(DBConnectWP.CustomDataColumn column, String uniqueColumnName)
    {
      SPMenuField menuField = new SPMenuField();
      menuField.MenuTemplateId = RESULTGRIDMENUTEMPLATEID;
      menuField.HeaderText = string.IsNullOrEmpty(column.DisplayName) ? column.Name : column.DisplayName;
      if (column.IsLookupColumn)
      {
        menuField.TextFields = column.Lookup.DisplayField;
        menuField.SortExpression = column.Lookup.DisplayField;
      }
      else
      {
        menuField.TextFields = column.Name;           
        menuField.SortExpression = column.Name;
      }          

      if (!String.IsNullOrEmpty(uniqueColumnName))
        menuField.TokenNameAndValueFields = "TOKEN1=" + uniqueColumnName;

      return menuField;
    }

    private void HandleException(Exception ex)
    {
      this.IsErrorOnRendering = true;
      this.Controls.Clear();
      this.Controls.Add(new LiteralControl(ex.Message));      
    }

    /// <summary>
    /// The connection string is always treated as valid
    /// </summary>
    public Boolean ConnectionStringValid
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Valid if can read the columns (CustomData.List)
    /// </summary>
    public Boolean ColumnConfigurationValid
    {
      get
      {
        return CustomDataColumns != null && CustomDataColumns.Count > 0;
      }
    }

    /// <summary>
    /// If all are set to invisible no contextual menu
    /// </summary>
    public Boolean AddMenuToGridEntries
    {
      get
      {
        return !(!ShowReadOnlyLink && !ShowNewLink && !ShowEditLink && !ShowDeleteLink) || ShowCustomLinks;        
      }
    }

    /// <summary>
    /// Refresh the data in the grid view - must be public
    /// </summary>
    public void RefreshDataGrid()
    {
      //Go to the first page
      gvResult.PageIndex = 0;

      //Rebind only possible if the first call from the configuration panel we have at least one column available
      if (CustomDataColumns != null)
        gvResult.DataBind();
      else
        gvResult.Columns.Clear();
    }

    /// <summary>
    /// Service method for initializing the IDropDownMenu of the result grid
    /// </summary>
    private void CreateMenuItems()
    {
      MenuTemplate gridMenu = new MenuTemplate();
      gridMenu.ID = RESULTGRIDMENUTEMPLATEID;

      MenuItemTemplate readOnlyItem = new MenuItemTemplate(WPStrings.GRDMNU_ReadOnly, "/_layouts/images/MelraNia/grdmnu_read.png");
      readOnlyItem.ClientOnClickScript = "OpenEntryReadyOnlyMode('" + this.UniqueID + "', '%TOKEN1%')";
      gridMenu.Controls.Add(readOnlyItem);
      readOnlyItem.Visible = ShowReadOnlyLink;      

      MenuItemTemplate editItem = new MenuItemTemplate(WPStrings.GRDMNU_EditItem, "/_layouts/images/MelraNia/grdmnu_edit.png");
      editItem.ClientOnClickScript = "OpenEntryEditMode('"+ this.UniqueID +"', '%TOKEN1%')";
      gridMenu.Controls.Add(editItem);
      editItem.Visible = ShowEditLink;

      MenuItemTemplate newItem = new MenuItemTemplate(WPStrings.GRDMNU_NewItem, "/_layouts/images/MelraNia/grdmnu_new.png");
      gridMenu.Controls.Add(newItem);
      newItem.ClientOnClickScript = "CreateEntry('" + this.UniqueID + "', '%TOKEN1%')";
      newItem.Visible = ShowNewLink;

      MenuItemTemplate deleteItem = new MenuItemTemplate(WPStrings.GRDMNU_DeleteItem, "/_layouts/images/MelraNia/grdmnu_delete.png");
      gridMenu.Controls.Add(deleteItem);
      deleteItem.ClientOnClickScript = "DeleteEntry('" + this.UniqueID + "', '%TOKEN1%')";
      deleteItem.Visible = ShowDeleteLink;
      
      pnlContainer.Controls.Add(gridMenu);
    }

    /// <summary>
    /// Codebehind method for raising pre or postback events
    /// </summary>    
    public void RaisePostBackEvent(string eventArgument)
    {
      selectedAction = MENUACTION.UNDEFINED;

      //Check if opening a "detail view"
      if (!String.IsNullOrEmpty(eventArgument) && eventArgument.StartsWith("ID:"))        
        selectedAction = MENUACTION.SELECTION;
      
      if (!String.IsNullOrEmpty(eventArgument) && eventArgument.StartsWith("DELETE:") && ShowDeleteLink)
      {        
        selectedMenuValue = eventArgument.Split(':')[1];
        DeleteEntry(selectedMenuValue); //Delete action can be tracked internally - because not showing any dialog
        gvResult.DataBind(); //The grid was bound before the delete; show the rows as they are now
      }
    }

    /// <summary>
    /// Deletes an entry from a datasource
    /// </summary>
    /// <param name="selectedMenuValue">The entries unique id</param>
    private void DeleteEntry(String selectedMenuValue)
    {
      DBConnectWP.CustomDataColumn uniqueColumn = CustomDataColumns.Where<DBConnectWP.CustomDataColumn>(dataColumn => dataColumn.IsUniqueColumn).FirstOrDefault();
      if (uniqueColumn != null)
      {
        //Init command text and append parameter
        SqlCommand cmd = new SqlCommand();
        //Delete formular = DELETE FROM {TABLE} Where {UNIQUEID} = {PARAMETER}
        cmd.CommandText = string.Format("DELETE FROM [{0}] Where [{1}] = @uniqueValue", DBConnectWP.DBTools.QuoteName(DataSource), DBConnectWP.DBTools.QuoteName(uniqueColumn.Name));
        cmd.Parameters.AddWithValue("@uniqueValue", (object)selectedMenuValue ?? DBNull.Value);
       
        SqlConnection con = new SqlConnection(ConnectString);
        try
        {
          con.Open();
          cmd.Connection = con;
        
          cmd.ExecuteNonQuery();
        }
        catch (Exception ex)
        {
          //Show exception if delete was done by "F5"-Refresh
          this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ErrorMessage",
            "alert(" + Tools.EscapeJSMessages(String.Format("Cannot delete entry. Please consider the following message:\n{0}", ex.Message)) + ");", true);
        }
        finally
        {
          con.Close();
        }
      }
    }
  }
}
