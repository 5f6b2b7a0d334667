/*
 * Unit tests, with no database, for DBTools.FullSelectStatement, the DBTypes classifiers,
 * Tools.EscapeJSMessages and the default of CustomDataColumn.ErrorMessage. Column builds the
 * column definitions that the SELECT tests feed in.
 */
using System.Collections.Generic;
using ObteTec.WebParts;
using ObteTec.WebParts.DBConnectWP;
using Xunit;

public class RulesTests
{
    private static CustomDataColumn Column(string name, bool visible, bool unique = false, Lookupefinition lookup = null)
    {
        return new CustomDataColumn { Name = name, IsVisible = visible, IsUniqueColumn = unique, Lookup = lookup };
    }

    [Fact]
    public void FullSelectStatementKeepsVisibleAndUniqueColumnsAndJoinsLookups()
    {
        // Per the expected text: hidden ProductID is kept because it is unique, hidden Secret is
        // dropped, a lookup with a DisplayField selects the joined [LOOKUPn] column instead of its
        // own, and Colour's lookup without a DisplayField keeps [Product].[Colour] and adds no
        // join.
        var columns = new List<CustomDataColumn>
        {
            Column("ProductID", false, unique: true),
            Column("Name", true),
            Column("Secret", false),
            Column("CategoryID", true, lookup: new Lookupefinition { DBObjectName = "Category", KeyField = "CatID", DisplayField = "CatName" }),
            Column("Colour", true, lookup: new Lookupefinition { DBObjectName = "Colours", KeyField = "ColourID" }),
            Column("Unit Price", true),
            Column("ParentID", true, lookup: new Lookupefinition { DBObjectName = "Category", KeyField = "CatID", DisplayField = "CatName" }),
        };

        // Names stay inside brackets; each join has its own alias, so one table can be joined twice.
        Assert.Equal(
            "SELECT [Product].[ProductID],[Product].[Name],[LOOKUP1].[CatName],[Product].[Colour],[Product].[Unit Price],[LOOKUP2].[CatName] FROM [Product]" +
            " LEFT OUTER JOIN [Category] [LOOKUP1] ON [Product].[CategoryID] = [LOOKUP1].[CatID]" +
            " LEFT OUTER JOIN [Category] [LOOKUP2] ON [Product].[ParentID] = [LOOKUP2].[CatID]",
            DBTools.FullSelectStatement(columns, "Product"));
    }

    [Fact]
    public void FullSelectStatementKeepsBracketedNamesInside()
    {
        // A "]" inside a name is doubled within the brackets: "a]b" becomes "[a]]b]".
        Assert.Equal("SELECT [x]]y].[a]]b] FROM [x]]y]", DBTools.FullSelectStatement(new List<CustomDataColumn> { Column("a]b", true) }, "x]y"));
    }

    [Theory]
    [InlineData("nvarchar", "text")]
    [InlineData("String", "text")]
    [InlineData("BIGINT", "int")]
    [InlineData("decimal", "decimal")]
    [InlineData("numeric", "none")]
    [InlineData("smallmoney", "money")]
    [InlineData("datetime2", "date")]
    [InlineData("timestamp", "none")]
    [InlineData("Bit", "bool")]
    public void DBTypesClassifiesTypeNamesWhateverTheirCase(string type, string expected)
    {
        var column = new CustomDataColumn { DataType = type };
        // Each predicate is checked on its own, so a type claimed by two classes shows as a
        // comma-joined pair and fails; "numeric" and "timestamp" must match none.
        var found = new List<string>();
        if (DBTypes.IsText(column)) found.Add("text");
        if (DBTypes.IsInteger(column)) found.Add("int");
        if (DBTypes.IsDecimal(column)) found.Add("decimal");
        if (DBTypes.IsMoney(column)) found.Add("money");
        if (DBTypes.IsDateTime(column)) found.Add("date");
        if (DBTypes.IsBoolean(column)) found.Add("bool");
        Assert.Equal(expected, found.Count == 0 ? "none" : string.Join(",", found));
    }

    [Fact]
    public void EscapeJSMessagesQuotesAndEscapes()
    {
        Assert.Equal("\"a\\\"b\\\\c\\nd\\te\\u00E9\\u0001\"", Tools.EscapeJSMessages("a\"b\\c\nd\te\u00e9\u0001"));
    }

    [Fact]
    public void ErrorMessageFallsBackToTheRequiredFieldText()
    {
        // An empty message reads back as the required-field text.
        Assert.Equal("Please enter a value for this field!", new CustomDataColumn { ErrorMessage = "" }.ErrorMessage);
    }
}
