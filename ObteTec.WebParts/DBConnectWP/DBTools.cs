/*
 * Builds a SELECT statement over one table from column settings. Every identifier is
 * bracket-quoted through QuoteName, and each lookup column adds a LEFT OUTER JOIN that fetches its
 * display field.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;

using System.Collections.Generic;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Linq;
using System.Text;

namespace ObteTec.WebParts.DBConnectWP
{
    public class DBTools
    {
        public static string FullSelectStatement(List<CustomDataColumn> columns, string tableName)
        {
            StringBuilder sb = new StringBuilder("SELECT [SELECTFIELDLIST] FROM ");
            sb.AppendFormat("[{0}]", QuoteName(tableName));
            StringBuilder sbSelectColumns=new StringBuilder();
            int lookupIndex = 0;
            // Hidden columns are still selected if they are marked unique.
            foreach (CustomDataColumn cdc in columns.Where(col => col.IsVisible||col.IsUniqueColumn))
            {
                if (cdc.IsLookupColumn)
                {
                    // Each join gets its own alias, so one lookup table can be joined for several columns.
                    string alias = "LOOKUP" + (++lookupIndex);
                    sbSelectColumns.AppendFormat(",[{0}].[{1}]", alias, QuoteName(cdc.Lookup.DisplayField));
                    sb.AppendFormat(" LEFT OUTER JOIN [{0}] [{4}] ON [{2}].[{3}] = [{4}].[{1}]", QuoteName(cdc.Lookup.DBObjectName), QuoteName(cdc.Lookup.KeyField), QuoteName(tableName), QuoteName(cdc.Name), alias);
                }
                else
                    sbSelectColumns.AppendFormat(",[{0}].[{1}]", QuoteName(tableName), QuoteName(cdc.Name));
            }
            // Substring(1) drops the leading comma, giving e.g. "SELECT
            // [Items].[Id],[LOOKUP1].[Title] FROM [Items] LEFT OUTER JOIN [Cats] [LOOKUP1] ON
            // [Items].[CatId] = [LOOKUP1].[Id]". With no selected columns, Substring throws
            // ArgumentOutOfRangeException.
            return sb.ToString().Replace("[SELECTFIELDLIST]", sbSelectColumns.ToString().Substring(1));
        }

        public static string QuoteName(string name)
        {
            // Doubles each ], so "a]b" becomes "a]]b" and cannot close its brackets early; null is
            // returned as null.
            return name == null ? null : name.Replace("]", "]]");
        }

    }
}
