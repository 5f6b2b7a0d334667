/*
 * Tests SPGridViewAdvanced in memory, with no server. The first test pushes postback argument
 * strings through IPostBackEventHandler and checks which of the grid's events fire and what
 * SelectedAction and SelectedKey record. The header test builds grids with BoundGrid, binds them
 * and reads header-cell image URLs through Images. BoundGrid adds the ObjectDataSource and the
 * grid to the same Page, because the grid finds its source by DataSourceID in that control tree,
 * so DataBind only works on a grid it returned.
 */
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ObteTec.SharePoint.Core.Controls;
using Xunit;

public class GridViewTests
{
    [Fact]
    public void PostBackArgumentsRaiseMenuEventsAndPagingStillReachesTheGrid()
    {
        // Each handler stores its argument so the asserts can tell which event fired.
        var grid = new SPGridViewAdvanced();
        string deleted = null, selected = null;
        int newPage = -1;
        grid.MenuDelete += (s, e) => deleted = e.Param;
        grid.MenuSelection += (s, e) => selected = e.Param;
        grid.PageIndexChanging += (s, e) => newPage = e.NewPageIndex;

        ((IPostBackEventHandler)grid).RaisePostBackEvent("DELETE:7");
        Assert.Equal("7", deleted);
        Assert.Null(selected);
        Assert.Equal(MENUACTION.DELETE, grid.SelectedAction);
        Assert.Equal("7", grid.SelectedKey);

        ((IPostBackEventHandler)grid).RaisePostBackEvent("ID:3");
        Assert.Equal("3", selected);
        Assert.Equal(MENUACTION.SELECTION, grid.SelectedAction);

        // Cleared so the nulls below show that a paging argument raises no menu event.
        deleted = selected = null;
        ((IPostBackEventHandler)grid).RaisePostBackEvent("Page$2");
        // The page number in "Page$2" is 1-based and NewPageIndex is 0-based, so 2 becomes 1.
        Assert.Equal(1, newPage);
        Assert.Null(deleted);
        Assert.Null(selected);
    }

    private static SPGridViewAdvanced BoundGrid()
    {
        var table = new DataTable();
        table.Columns.Add("Name");
        table.Columns.Add("City");
        table.Rows.Add("Ann", "Oslo");
        // Joined as the web part joins it: an ObjectDataSource over DataTableWrapper.
        var source = new ObjectDataSource { ID = "ods", TypeName = typeof(DataTableWrapper).AssemblyQualifiedName, SelectMethod = "GetTable" };
        // The handler hands the data source a ready instance over the one-row table instead of
        // letting it construct the type.
        source.ObjectCreating += (s, e) => e.ObjectInstance = new DataTableWrapper(table);
        var grid = new SPGridViewAdvanced { AutoGenerateColumns = false, DataSourceID = "ods" };
        var page = new Page();
        page.Controls.Add(source);
        page.Controls.Add(grid);
        grid.Columns.Add(new BoundField { DataField = "Name", HeaderText = "Name", SortExpression = "Name" });
        grid.Columns.Add(new BoundField { DataField = "City", HeaderText = "City", SortExpression = "City" });
        return grid;
    }

    private static string[] Images(TableCell cell)
    {
        // Looks at each child of the cell and at that child's own children; an image nested any
        // deeper is not found.
        return cell.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>()))
            .OfType<Image>().Select(i => i.ImageUrl).ToArray();
    }

    [Fact]
    public void HeaderMarksTheFilteredAndTheSortedColumn()
    {
        var filtered = BoundGrid();
        filtered.FilterFieldName = "Name";
        filtered.DataBind();
        var nameHeader = filtered.HeaderRow.Cells[0];
        // The header text sits in a Literal inside the cell's first control.
        Assert.Equal("Name", nameHeader.Controls[0].Controls.OfType<Literal>().Single().Text);
        // Setting FilterFieldName alone marks the Name header with the filter image and leaves
        // City unmarked.
        Assert.Equal(new[] { "/_layouts/images/filter.gif" }, Images(nameHeader));
        Assert.Empty(Images(filtered.HeaderRow.Cells[1]));

        var sorted = BoundGrid();
        sorted.AllowFiltering = true;
        sorted.FilterDataFields = ",";
        // Sorting on City puts the sort-direction image only on the City header.
        sorted.Sort("City", SortDirection.Ascending);
        sorted.DataBind();
        Assert.Empty(Images(sorted.HeaderRow.Cells[0]));
        Assert.Equal(new[] { sorted.SortDirectionImageUrl }, Images(sorted.HeaderRow.Cells[1]));

        // Grouping puts one cell before the columns' header cells, as SharePoint's grid does.
        var grouped = BoundGrid();
        // The extra cell at index 0 shifts every column's header cell by one, so City's header
        // becomes cell 2.
        grouped.RowCreated += (s, e) => e.Row.Cells.AddAt(0, new TableCell());
        grouped.AllowGrouping = true;
        grouped.AllowFiltering = true;
        grouped.FilterDataFields = ",";
        grouped.Sort("City", SortDirection.Ascending);
        grouped.DataBind();
        Assert.Empty(Images(grouped.HeaderRow.Cells[1]));
        Assert.Equal(new[] { grouped.SortDirectionImageUrl }, Images(grouped.HeaderRow.Cells[2]));
    }
}
