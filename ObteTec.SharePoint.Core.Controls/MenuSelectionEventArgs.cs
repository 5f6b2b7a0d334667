using System;


namespace ObteTec.SharePoint.Core.Controls
{
    public class MenuSelectionEventArgs : EventArgs
    {
        // if there are any variables, they should be declared here
        private string param = String.Empty;

        // and a constructor to actually pass data into the object

        public MenuSelectionEventArgs(string param)
        {
            this.param = param;
        }

        public string Param
        {
            get { return param; }
        }
    }
}
