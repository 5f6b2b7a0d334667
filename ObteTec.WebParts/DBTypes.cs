/*
 * Classifies a column by the SQL type name in its DataType. The upper-cased name is matched
 * against fixed sets for text, integer, decimal, money and date/time types, or against single
 * names for image, bit, binary, GUID, timestamp, filestream and sql_variant. Each set is built
 * into a static StringCollection the first time its check runs and is reused by every later call.
 * The checks are independent of one another, and a null DataType throws at ToUpper in every one of
 * them.
 */
using System;

using System.Collections.Specialized;

using ObteTec.WebParts.DBConnectWP;


namespace ObteTec.WebParts
{
    public class DBTypes
    {
        /// <summary>
        /// Each set starts null and is filled by its own Is... method on first use. After that, the
        /// same instance serves all calls.
        /// </summary>
        private static StringCollection dtText = null;
        
        private static StringCollection dtInt = null;

        private static StringCollection dtDecimal = null;

        private static StringCollection dtMoney = null;

        private static StringCollection dtDate = null;


        public static bool IsText(CustomDataColumn column)
        {
            if (dtText == null)
            {
                dtText = new StringCollection();
                dtText.Add("CHAR");
                dtText.Add("NCHAR");
                dtText.Add("VARCHAR");
                dtText.Add("NVARCHAR");
                dtText.Add("TEXT");
                dtText.Add("NTEXT");
                dtText.Add("XML");
                dtText.Add("STRING");
            }
            // ToUpper makes the match case-insensitive: "nvarchar" becomes "NVARCHAR" and matches.
            // Contains compares whole strings, so a name with a size such as "nvarchar(50)" does
            // not match.
            return dtText.Contains(column.DataType.ToUpper());
        }

        public static bool IsInteger(CustomDataColumn column)
        {
            if (dtInt == null)
            {
                dtInt = new StringCollection();
                dtInt.Add("TINYINT");
                dtInt.Add("SMALLINT");
                dtInt.Add("INT");
                dtInt.Add("BIGINT");
            }
            // Only exact names match, so "int" and "BigInt" return true, while "integer" returns
            // false.
            return dtInt.Contains(column.DataType.ToUpper());
        }

        public static bool IsDecimal(CustomDataColumn column)
        {
            if (dtDecimal == null)
            {
                dtDecimal = new StringCollection();
                dtDecimal.Add("DECIMAL");
                dtDecimal.Add("REAL");
                dtDecimal.Add("FLOAT");
            }            
            // REAL and FLOAT are grouped with DECIMAL here, and money types are kept in their own
            // set.
            return dtDecimal.Contains(column.DataType.ToUpper());
        }

        public static bool IsMoney(CustomDataColumn column)
        {
            if (dtMoney == null)
            {
                dtMoney = new StringCollection();
                dtMoney.Add("MONEY");
                dtMoney.Add("SMALLMONEY");
            }
                        
            return dtMoney.Contains(column.DataType.ToUpper());
        }

        public static bool IsDateTime(CustomDataColumn column)
        {
            if (dtDate == null)
            {
                dtDate = new StringCollection();
                dtDate.Add("SMALLDATETIME");
                dtDate.Add("DATETIME");
                dtDate.Add("DATETIME2");
                dtDate.Add("DATE");
                dtDate.Add("TIME");
                dtDate.Add("DATETIMEOFFSET");
            }
            // DATE and TIME alone also count, so this returns true for pure date or pure time
            // columns as well as combined ones.
            return dtDate.Contains(column.DataType.ToUpper());
        }

        public static bool IsImage(CustomDataColumn column)
        {
            // The single-name checks compare directly without building a set, and they upper-case
            // the name on every call.
            return column.DataType.ToUpper().Equals("IMAGE");
        }

        public static bool IsBoolean(CustomDataColumn column)
        {
            return column.DataType.ToUpper().Equals("BIT");
        }

        public static bool IsBinary(CustomDataColumn column)
        {
            // Both BINARY and VARBINARY count. The upper-cased name is computed once for each
            // comparison.
            return column.DataType.ToUpper().Equals("BINARY") || column.DataType.ToUpper().Equals("VARBINARY");
        }

        public static bool IsGUID(CustomDataColumn column)
        {
            return column.DataType.ToUpper().Equals("UNIQUEIDENTIFIER");
        }

        public static bool IsTimeStamp(CustomDataColumn column)
        {
            return column.DataType.ToUpper().Equals("TIMESTAMP");
        }

        public static bool IsFileStream(CustomDataColumn column)
        {
            return column.DataType.ToUpper().Equals("FILESTREAM");
        }

        public static bool IsObject(CustomDataColumn column)
        {
            return column.DataType.ToUpper().Equals("SQL_VARIANT");
        }
    }
}
