/*
 * Describes serializable column metadata. Each CustomDataColumn holds one column's display,
 * validation and grouping settings, and it may carry a Lookupefinition that names another database
 * object whose key and display fields supply its values. A column counts as a lookup only when all
 * three lookup names are filled in. The error message falls back to a resource string when none is
 * set, and each new instance takes the next value of a static counter as its UniqueID.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Script.Serialization;

using Microsoft.SharePoint;

using ObteTec.WebParts.Resourcen;


namespace ObteTec.WebParts.DBConnectWP
{
    [Serializable()]
    public class Lookupefinition
    {
        public string DBObjectName { get; set; }
        public String DisplayField { get; set; }        
        public String KeyField { get; set; }
        public bool IsMultipleValues { get; set; }
        public bool AddEmptyEntry { get; set; }
        public string ShowListAs { get; set; }
    }

    [Serializable()]
    public class CustomDataColumn
    {
        /// <summary>
        /// This counter is shared by every instance in the process and goes up once per constructor
        /// call, so the first column built gets UniqueID 1, the second gets 2, and so on.
        /// </summary>
        public static int index = 0;

        public CustomDataColumn()
        {
            CustomDataColumn.index++;
            uniqueID = CustomDataColumn.index;
        }

        private int uniqueID = 0;
        public int UniqueID { get { return uniqueID; } }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsFilterable { get; set; }
        public bool IsVisible { get; set; }
        public int Position { get; set; }

        public string DisplayName { get; set; }
        public string Tooltip { get; set; }
        public bool IsDialogVisible { get; set; }
        public bool IsRequired { get; set; }
        public bool IsGroupable { get; set; }
        public bool IsUniqueColumn { get; set; }
        public string DataType { get; set; }
        public string InputFormat { get; set; }

        public Lookupefinition Lookup { get; set; }

        private string errorMessage = string.Empty;
        public string ErrorMessage 
        {
            get
            {
                // A null or empty message returns the resource text, so assigning string.Empty
                // restores the default message.
                if(string.IsNullOrEmpty(this.errorMessage))
                    return WPStrings.VAL_ErrorRequiredField;
                return this.errorMessage;
            }
            set
            {
                this.errorMessage = value;
            }
        }

        public string RegularExpression { get; set; }

        public string DBObjectName 
        {
            get
            {
                // This returns string.Empty rather than null when there is no Lookup, so callers
                // can test it with string.IsNullOrEmpty.
                if (this.Lookup != null)
                    return this.Lookup.DBObjectName;
                return string.Empty;
            }
        }

        public bool IsLookupColumn
        {
            get
            {
                // All three of object name, display field and key field must be non-empty. A
                // Lookup with only DBObjectName set still reports that name through DBObjectName
                // but is not treated as a lookup.
                return this.Lookup != null && !string.IsNullOrEmpty(Lookup.DBObjectName) && !string.IsNullOrEmpty(Lookup.DisplayField) && !string.IsNullOrEmpty(Lookup.KeyField);
            }
        }

    }
}
