using System.Data;


namespace ObteTec.SharePoint.Core.Controls
{
    /// <summary>
    /// This class is to represent the datatable data.
    /// </summary>
    public class DataTableWrapper
    {
		/// <summary>
		/// The initial empty table is replaced by whatever the constructor receives, including
		/// null.
		/// </summary>
		private DataTable dataTable = new DataTable();


        public DataTableWrapper(DataTable dataTable)
        {
            this.dataTable = dataTable;
        }
   

        public DataTable GetTable()
        {
            return dataTable;
        }
    }

}
