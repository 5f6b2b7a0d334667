/*
 * End-to-end tests against the running site at Browser.Site and its demo database. Each test sets
 * up the web part through the same postbacks a user makes: ConfigureSource drives the tool pane,
 * then EditColumn and ConfigureProducts drive the column dialog. Fresh Browser instances then load
 * "/" or the record dialog and assert on the HTML. A new Browser has no cookies yet sees the saved
 * settings, so configuration lives on the server, and within a test the order source, then
 * columns, then page matters. Sql works on the database directly to set up and check data.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

public class SiteTests
{
    /// <summary>The tool part as a user runs it: connection, then object type and object, through the tool pane.</summary>
    public static Browser ConfigureSource(string type, string objectName)
    {
        // The home page has to be loaded first so that Html holds the tool pane's form.
        var b = new Browser().Get("/");
        // The dictionary key is resolved by Name against the page before this post; posting the
        // drop-down as event target re-renders the pane with the DBUSER fields.
        b.Post(new Dictionary<string, string> { [b.Name("ddConnectMode")] = "DBUSER" }, b.Name("ddConnectMode"));
        b.Post(new Dictionary<string, string>
        {
            [b.Name("txtDBServer")] = "127.0.0.1", [b.Name("txtDataBase")] = "obtetec_demo",
            [b.Name("txtDBUser")] = "demo", [b.Name("txtDBPWd")] = "demo"
        }, button: "ToolPane$OkButton");
        // Posting the type drop-down refills the object list before an object is chosen.
        b.Post(new Dictionary<string, string> { [b.Name("ddDataSourceType")] = type }, b.Name("ddDataSourceType"));
        b.Post(new Dictionary<string, string> { [b.Name("ddObjectSourceObject")] = objectName }, button: "ToolPane$OkButton");
        return b;
    }

    public const string DialogPage = "/_layouts/ObteTecDBConnectWP/DBViewConfiguration.aspx?IsDlg=1";

    /// <summary>Edits one column's row in the column dialog (Edit, change, Save); a lookup is chosen first.</summary>
    public static void EditColumn(Browser d, string column, Dictionary<string, string> values, string lookupTable = null)
    {
        // The column's text is followed by a hidden input whose name ends in "$hdfUniqueID"; the
        // group captures that name's prefix, the row's naming container. An absent column gives an
        // empty prefix.
        string row = Regex.Match(d.Html, ">" + column + "<input[^>]*name=\"([^\"]*)\\$hdfUniqueID\"").Groups[1].Value;
        // The first post with btnEdit as event target puts the row into edit mode.
        d.Post(eventTarget: row + "$btnEdit");
        if (lookupTable != null)
            d.Post(new Dictionary<string, string> { [row + "$ddLookupObjects"] = lookupTable }, row + "$ddLookupObjects");
        var changes = new Dictionary<string, string>();
        foreach (var value in values)
            changes[row + "$" + value.Key] = value.Value;
        // Keys are given the row prefix, for example "<row>$txtPosition"; posting btnEdit again
        // with the changes saves the row.
        d.Post(changes, row + "$btnEdit");
    }

    /// <summary>The products table with a category lookup, ID column ProductID and the given menu entries.</summary>
    public static Browser ConfigureProducts(params string[] menuEntries)
    {
        // The tool-pane browser is discarded; its choice is already stored.
        ConfigureSource("TABLE", "Product");
        var d = new Browser().Get(DialogPage, "/");
        EditColumn(d, "ProductName", new Dictionary<string, string>
        {
            ["txtDisplayName"] = "Product", ["txtPosition"] = "1", ["chkIsVisible"] = "on", ["chkIsSortable"] = "on",
            ["chkIsDialogVisible"] = "on", ["chkIsRequired"] = "on", ["txtErrorMessage"] = "A name, please",
            ["txtRegularExpression"] = "[A-Za-z ]+", ["txtTooltip"] = "Product name"
        });
        EditColumn(d, "CategoryRef", new Dictionary<string, string>
        {
            ["txtDisplayName"] = "Category", ["txtPosition"] = "2", ["chkIsVisible"] = "on", ["chkIsGroupable"] = "on",
            ["chkIsDialogVisible"] = "on", ["ddLookupKeyField"] = "CategoryID", ["ddLookupValueField"] = "CategoryName", ["ddShowAs"] = "DROPDOWN"
        }, "Category");
        EditColumn(d, "Price", new Dictionary<string, string>
        {
            ["txtPosition"] = "3", ["chkIsVisible"] = "on", ["chkIsGroupable"] = "on", ["chkIsDialogVisible"] = "on", ["txtInputFormat"] = "99.99"
        });
        EditColumn(d, "InSale", new Dictionary<string, string> { ["txtPosition"] = "4", ["chkIsDialogVisible"] = "on" });
        EditColumn(d, "Launched", new Dictionary<string, string> { ["txtPosition"] = "5", ["chkIsDialogVisible"] = "on" });
        // Sets the ID column and the dialog title; other fields post as rendered.
        var settings = new Dictionary<string, string> { [d.Name("ddIDColumn")] = "ProductID", [d.Name("txtDialogTitle")] = "Product details" };
        foreach (string entry in new[] { "chkReadMode", "chkEditMode", "chkNew", "chkDelete" })
            settings[d.Name(entry)] = System.Array.IndexOf(menuEntries, entry) >= 0 ? "on" : null;
        return d.Post(settings, button: d.Name("OkButton"));
    }

    [Fact]
    public void ColumnDialogSavesTheColumnsAndTheGridShowsThem()
    {
        var d = ConfigureProducts();
        Assert.Contains("alert(\"Configuration saved\");window.frameElement.commitPopup();", d.Html);
        // The view state is base64, so it is decoded before searching it for connection text.
        Assert.DoesNotContain("Password=", ViewState(d));
        var page = new Browser().Get("/").Html;
        // Visible columns in Position order under their display names, the lookup showing the joined text.
        Assert.Matches(">Product</a></th><th[^>]*><a[^>]*>Category</a></th><th[^>]*><a[^>]*>Price</a></th>\\s*</tr><tr>\\s*<td>Hammer</td><td>Tools</td><td>9.90</td>", page);

        // A procedure's columns are read without running it; OK saves even when they cannot be read.
        Sql("CREATE TABLE IF NOT EXISTS CallLog (CallID INT AUTO_INCREMENT PRIMARY KEY)");
        Sql("DROP PROCEDURE IF EXISTS LogCall");
        // Each call inserts a CallLog row, so running the procedure would leave a trace.
        Sql("CREATE PROCEDURE LogCall() BEGIN INSERT INTO CallLog () VALUES (); SELECT COUNT(*) AS Calls FROM CallLog; END");
        ConfigureSource("SP", "LogCall");
        // The log is cleared after configuring so that the count below measures only the dialog
        // load.
        Sql("DELETE FROM CallLog");
        Assert.Contains(">Calls<input", new Browser().Get(DialogPage, "/").Html);
        // Zero rows means the dialog listed the Calls column without running the procedure.
        Assert.Equal(0L, Convert.ToInt64(Sql("SELECT COUNT(*) FROM CallLog")));
        // With the procedure gone its columns cannot be read, yet OK must still save.
        Sql("DROP PROCEDURE LogCall");
        d = new Browser().Get(DialogPage, "/");
        Assert.Contains("Configuration saved", d.Post(button: d.Name("OkButton")).Html);
    }

    /// <summary>Runs a statement on the demo database.</summary>
    private static object Sql(string text)
    {
        using (var connection = new SqlConnection("Data Source=127.0.0.1;Initial Catalog=obtetec_demo;User ID=demo;Password=demo"))
        {
            connection.Open();
            // ExecuteScalar returns the first column of the first row, so Sql("SELECT COUNT(*)
            // ...") yields the count.
            return new SqlCommand(text, connection).ExecuteScalar();
        }
    }

    /// <summary>The page's view state as the browser gets it.</summary>
    private static string ViewState(Browser b)
    {
        // Fields throws KeyNotFoundException here if the page has no __VIEWSTATE field.
        return Encoding.UTF8.GetString(Convert.FromBase64String(b.Fields()["__VIEWSTATE"]));
    }

    [Fact]
    public void ToolPartListsTheDatabaseObjectsAndStoresTheChoice()
    {
        var b = ConfigureSource("TABLE", "Product");
        Assert.Contains("<option selected=\"selected\" value=\"Product\">Product</option>", b.Html);
        Assert.Contains("<option value=\"Category\">Category</option>", b.Html);
        // Views are not listed when the type is TABLE.
        Assert.DoesNotContain(">ProductOverview<", b.Html);
    }

    public const string RecordPage = "/_layouts/ObteTecDBConnectWP/DLGDetailView.aspx?IsDlg=1";

    [Fact]
    public void RowMenuShowsTheChosenEntriesWithTheRowsId()
    {
        ConfigureProducts("chkReadMode", "chkEditMode", "chkDelete");
        var page = new Browser().Get("/").Html;
        // The lazy match takes Hammer's cell up to its first closing tag, where the menu calls are
        // rendered.
        string hammer = Regex.Match(page, "<td><span class=\"ms-vb\">Hammer</span>.*?</td>").Value;
        // The calls carry Hammer's ID value 1 and the part name.
        Assert.Contains("OpenEntryReadyOnlyMode(&#39;DBConnectWP&#39;, &#39;1&#39;)", hammer);
        Assert.Contains("OpenEntryEditMode(&#39;DBConnectWP&#39;, &#39;1&#39;)", hammer);
        Assert.Contains("DeleteEntry(&#39;DBConnectWP&#39;, &#39;1&#39;)", hammer);
        Assert.DoesNotContain("CreateEntry", hammer);
    }

    [Fact]
    public void ReadOnlyDialogShowsTheRecordDisabled()
    {
        ConfigureProducts();
        var d = new Browser().Get(RecordPage + "&id=2&MODE=READ", "/");
        Assert.Contains("Product details", d.Html);
        // Either attribute order is accepted.
        Assert.Matches("<input[^>]*value=\"Saw\"[^>]*disabled=\"disabled\"|<input[^>]*disabled=\"disabled\"[^>]*value=\"Saw\"", d.Html);
        // Mono renders a disabled drop-down with its disabled class only.
        Assert.Matches("<select[^>]*class=\"aspNetDisabled\">\\s*<option selected=\"selected\" value=\"1\">Tools</option>", d.Html);
        Assert.Matches("<input type=\"submit\"[^>]*OkButton[^>]*disabled", d.Html);

        // From a procedure: the record with the id, its lookup filled from a table.
        ConfigureSource("SP", "ListCategories");
        var c = new Browser().Get(DialogPage, "/");
        EditColumn(c, "CategoryName", new Dictionary<string, string> { ["chkIsVisible"] = "on", ["chkIsDialogVisible"] = "on" });
        EditColumn(c, "CategoryID", new Dictionary<string, string>
        {
            ["chkIsDialogVisible"] = "on", ["ddLookupKeyField"] = "CategoryID", ["ddLookupValueField"] = "CategoryName", ["ddShowAs"] = "DROPDOWN"
        }, "Category");
        c.Post(new Dictionary<string, string> { [c.Name("ddIDColumn")] = "CategoryID" }, button: c.Name("OkButton"));
        d = new Browser().Get(RecordPage + "&id=2&MODE=READ", "/");
        Assert.Matches("<input[^>]*value=\"Garden\"", d.Html);
        Assert.Contains("<option selected=\"selected\" value=\"2\">Garden</option>", d.Html);
    }

    [Fact]
    public void EditDialogUpdatesTheRecordAndReportsARefusal()
    {
        ConfigureProducts();
        var d = new Browser().Get(RecordPage + "&id=5&MODE=EDIT", "/");
        Assert.Contains("title=\"Product name\"", d.Html);
        Assert.Contains("devskycstformat=\"99.99\"", d.Html);
        // Fetches every WebResource.axd script the page references and joins them so the asserts
        // can find jQuery and the mask plugin.
        string scripts = string.Concat(Regex.Matches(d.Html, "src=\"(/WebResource.axd[^\"]*)\"").Cast<Match>()
            .Select(m => new Browser().Get(System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).Html));
        Assert.Contains("jQuery JavaScript Library", scripts);
        Assert.Contains("mask: function", scripts);
        Assert.Contains("A name, please", d.Html);
        Assert.Matches("type=\"checkbox\"[^>]*checked", d.Html);
        // The Launched date of record 5 is expected in the form.
        Assert.Contains("2010-09-09", d.Html);
        Assert.DoesNotContain("Password=", ViewState(d));
        // Category 2 is shown as Garden in the grid once saved.
        d.Post(new Dictionary<string, string> { [d.Name("ProductName")] = "Spanner", [d.Name("CategoryRef")] = "2", [d.Name("Price")] = "123456.78" }, button: d.Name("OkButton"));
        Assert.Contains("alert(\"Data successfully saved\");window.frameElement.commitPopup();", d.Html);
        Assert.Contains("<td>Spanner</td><td>Garden</td><td>123456.78</td>", new Browser().Get("/").Html);

        d = new Browser().Get(RecordPage + "&id=5&MODE=EDIT", "/");
        Assert.Contains("value=\"123456.78\"", d.Html);
        d.Post(new Dictionary<string, string> { [d.Name("Price")] = "<10>" }, button: d.Name("OkButton"));
        Assert.Contains("alert(\"Error during updating data:\\n Incorrect decimal value: '\\u003C10\\u003E'", d.Html);
    }

    [Fact]
    public void NewDialogInsertsARecord()
    {
        ConfigureProducts("chkNew");
        var d = new Browser().Get(RecordPage + "&id=1&MODE=NEW", "/");
        // NEW mode ignores the id, so Hammer's values are not filled in.
        Assert.DoesNotContain("value=\"Hammer\"", d.Html);
        d.Post(new Dictionary<string, string>
        {
            [d.Name("ProductName")] = "Trowel", [d.Name("Price")] = "3.50", [d.Name("CategoryRef")] = "2", [d.Name("Launched$Date")] = "2014-01-02"
        }, button: d.Name("OkButton"));
        Assert.Contains("Data successfully saved", d.Html);
        var b = new Browser().Get("/");
        // The new row is expected on the third page.
        b.Post(eventTarget: "DBConnectWP$ObteTecResultGrid", eventArgument: "Page$3");
        Assert.Contains(">Trowel</span>", b.Html);
    }

    [Fact]
    public void DeleteRemovesTheRowAndReportsARefusal()
    {
        ConfigureProducts();
        var b = new Browser().Get("/");
        // Without chkDelete the DELETE argument leaves Drill in the grid.
        b.Post(eventTarget: "DBConnectWP", eventArgument: "DELETE:3");
        Assert.Contains("<td>Drill</td>", b.Html);

        ConfigureProducts("chkDelete");
        b = new Browser().Get("/");
        // With a menu entry on, the name cell renders as a span.
        Assert.Contains(">Drill</span>", b.Html);
        b.Post(eventTarget: "DBConnectWP", eventArgument: "DELETE:3");
        Assert.DoesNotContain(">Drill</span>", b.Html);
        Assert.Contains(">Pliers</span>", b.Html);

        ConfigureSource("TABLE", "Category");
        var d = new Browser().Get(DialogPage, "/");
        EditColumn(d, "CategoryName", new Dictionary<string, string> { ["chkIsVisible"] = "on" });
        d.Post(new Dictionary<string, string> { [d.Name("ddIDColumn")] = "CategoryID", [d.Name("chkDelete")] = "on" }, button: d.Name("OkButton"));
        b = new Browser().Get("/");
        b.Post(eventTarget: "DBConnectWP", eventArgument: "DELETE:1");
        // Category 1 is still referenced by products, so the delete is refused, the database
        // message shows in an alert and Tools stays.
        Assert.Contains("alert(\"Cannot delete entry. Please consider the following message:\\nCannot delete or update a parent row", b.Html);
        Assert.Contains(">Tools</span>", b.Html);
    }

    /// <summary>A source with one visible column, configured through the tool pane and the column dialog.</summary>
    private static Browser ShowOneColumn(string type, string objectName, string column)
    {
        ConfigureSource(type, objectName);
        var d = new Browser().Get(DialogPage, "/");
        EditColumn(d, column, new Dictionary<string, string> { ["chkIsVisible"] = "on" });
        // OK posts all other settings as rendered.
        d.Post(button: d.Name("OkButton"));
        return new Browser().Get("/");
    }

    [Fact]
    public void GridShowsAViewAProcedureAndTheNoDataText()
    {
        Assert.Contains("<td>Garden</td>", ShowOneColumn("VIEW", "ProductOverview", "CategoryName").Html);
        Assert.Contains("<td>Garden</td>", ShowOneColumn("SP", "ListCategories", "CategoryName").Html);
        // The no-data text is shown for the Supplier source.
        Assert.Contains("No products found.", ShowOneColumn("TABLE", "Supplier", "SupplierName").Html);
        ConfigureSource("SP", "ProductsInCategory");
        // The columns of the ProductsInCategory procedure are read for the dialog.
        Assert.Contains(">ProductName<input", new Browser().Get(DialogPage, "/").Html);
    }

    [Fact]
    public void PageSizeAndPageLinks()
    {
        ConfigureProducts();
        var b = new Browser().Get("/");
        // Counts data rows by their category cell; ten appear on the first page.
        Assert.Equal(10, Regex.Matches(b.Html, "<td>[A-Za-z]+</td><td>(Tools|Garden|Kitchen)</td>").Count);
        b.Post(eventTarget: "DBConnectWP$ObteTecResultGrid", eventArgument: "Page$3");
        Assert.Contains("<td>Tongs</td>", b.Html);
        Assert.DoesNotContain("<td>Hammer</td>", b.Html);
        // Posting 25 in the page-count drop-down raises the row count to between 20 and 25.
        b.Post(new Dictionary<string, string> { ["DBConnectWP$cboPageCount"] = "25" }, "DBConnectWP$cboPageCount");
        Assert.InRange(Regex.Matches(b.Html, "<td>[A-Za-z]+</td><td>(Tools|Garden|Kitchen)</td>").Count, 20, 25);
    }

    [Fact]
    public void GroupingListSortsByTheChosenColumn()
    {
        ConfigureProducts();
        var b = new Browser().Get("/");
        // The list holds All and the groupable columns, Category and Price; Category's option
        // value is captured below rather than fixed.
        Assert.Matches("<option[^>]*value=\"ALLRECORDS\">All</option>\\s*<option value=\"(\\w+)\">Category</option>\\s*<option value=\"Price\">Price</option>\\s*</select>", b.Html);
        b.Post(new Dictionary<string, string> { ["DBConnectWP$cboGroupField"] = "Price" }, "DBConnectWP$cboGroupField");
        // Grouping by Price makes Whisk the first data row.
        Assert.Matches("</tr><tr>\\s*<td>Whisk</td>", b.Html);
        // A lookup column groups by the text it shows: Garden < Kitchen < Tools.
        string category = Regex.Match(b.Html, "<option[^>]*value=\"(\\w+)\">Category</option>").Groups[1].Value;
        b.Post(new Dictionary<string, string> { ["DBConnectWP$cboGroupField"] = category }, "DBConnectWP$cboGroupField");
        Assert.Matches("</tr><tr>\\s*<td>\\w+</td><td>Garden</td>", b.Html);
    }

    [Fact]
    public void HeaderSortMarksTheSortedColumn()
    {
        ConfigureProducts();
        var b = new Browser().Get("/");
        b.Post(eventTarget: "DBConnectWP$ObteTecResultGrid", eventArgument: "Sort$ProductName");
        // A first header sort is ascending, so sortup.gif follows the Product header only.
        Assert.Matches(">Product</a><img src=\"/_layouts/images/sortup.gif\"[^>]*/></th><th[^>]*><a[^>]*>Category</a></th>", b.Html);
        Assert.Single(Regex.Matches(b.Html, "sortup.gif").Cast<Match>());
        Assert.Matches("</tr><tr>\\s*<td>Chisel</td>", b.Html);
    }

    [Fact]
    public void WebPartSettingsShowInThePage()
    {
        ConfigureProducts();
        var page = new Browser().Get("/").Html;
        Assert.Contains("<link href=\"/_layouts/styles/MelraNia/core.css\" rel=\"stylesheet\"", page);
        Assert.Matches("id=\"DBConnectWP_upSearchPanelProgress\"[^>]*>\\s*<div[^>]*obtetec-wp-progressTemplateContainer-Task[\\s\\S]*Loading products \\.\\.\\.</span>", page);
        Assert.Contains("<th scope=\"col\">", page);
    }

    [Fact]
    public void ToolPartConnectionModesAndWrongPassword()
    {
        ConfigureProducts();
        var b = new Browser().Get("/");
        // After posting an empty password the grid still shows Hammer.
        b.Post(new Dictionary<string, string> { [b.Name("txtDBPWd")] = "" }, button: "ToolPane$OkButton");
        Assert.Contains("<td>Hammer</td>", b.Html);
        b.Post(new Dictionary<string, string> { [b.Name("txtDBPWd")] = "wrong" }, button: "ToolPane$OkButton");
        // The refused login is swallowed: a grid without values, no error page.
        Assert.Matches("</th>\\s*</tr><tr>\\s*<td></td><td></td><td></td>\\s*</tr>\\s*</table>", b.Html);
        Assert.DoesNotContain("Login failed", b.Html);
        // Each entry lists the connect mode, the ID of its selector field and the value to choose;
        // each mode is followed by the same source choice.
        foreach (var mode in new[] { new[] { "CONFIGCON", "ddWCDBConnect", "ObteTecDemo" }, new[] { "APPCONKEY", "ddWCAppKey", "ObteTecDemoKey" } })
        {
            b.Post(new Dictionary<string, string> { [b.Name("ddConnectMode")] = mode[0] }, b.Name("ddConnectMode"));
            b.Post(new Dictionary<string, string> { [b.Name(mode[1])] = mode[2] }, button: "ToolPane$OkButton");
            b.Post(new Dictionary<string, string> { [b.Name("ddDataSourceType")] = "TABLE" }, b.Name("ddDataSourceType"));
            b.Post(new Dictionary<string, string> { [b.Name("ddObjectSourceObject")] = "Product" }, button: "ToolPane$OkButton");
            Assert.Contains("<option selected=\"selected\" value=\"Product\">Product</option>", b.Html);
        }
        // Switching to VIEW lists ProductOverview and drops the Product table.
        b.Post(new Dictionary<string, string> { [b.Name("ddDataSourceType")] = "VIEW" }, b.Name("ddDataSourceType"));
        Assert.Contains("<option value=\"ProductOverview\">ProductOverview</option>", b.Html);
        Assert.DoesNotContain("value=\"Product\">", b.Html);
    }
}
