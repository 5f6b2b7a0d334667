/*
 * Loads and saves the display settings of a database-connected web part on another page, found
 * through the opener URL. ReadConfigFromPage copies values from the first web part of that type
 * into this object's properties, where they can be edited. SaveConfiguration writes the editable
 * settings back through a shared-scope web part manager. Both find the web part by type only. A
 * found instance is cached in dbwp for reading, while saving always searches the page again and
 * replaces the cache.
 */
using System;
using System.Web;
using Microsoft.SharePoint;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using System.Collections.Generic;

namespace ObteTec.WebParts.DBConnectWP
{
    public class Configuration
    {
        private ObteTecDBConnectWP dbwp = null;
        private String openerURL = String.Empty;
        private Guid currentWPGuid = Guid.Empty;
        public Configuration(Guid webPartGuid,String openerURL)
        {
            this.openerURL = openerURL;
            this.currentWPGuid = webPartGuid;
        }
        /// <summary>
        /// Returns false and leaves the properties untouched when the opener page holds no matching
        /// web part; otherwise it fills them all and returns true.
        /// </summary>
        public bool ReadConfigFromPage()
        {
            if (CurrentWebPart != null)
            {
                // dbwp can be read directly here because evaluating CurrentWebPart in the
                // condition above has just set it.
                this.DBConnectString = dbwp.ConnectString;
                // The data source type and name, like the connect string, have private setters and
                // are not written back by SaveConfiguration.
                this.DBObjectType = this.CurrentWebPart.DataSourceType;
                this.DBObjectName = this.CurrentWebPart.DataSource;
                this.ShowCustomLinks = dbwp.ShowCustomLinks;
                this.ShowDeleteMenuEntry = dbwp.ShowDeleteLink;
                this.ShowEditLinkMenuEntry = dbwp.ShowEditLink;
                this.ShowNewMenuEntry = dbwp.ShowNewLink;
                this.ShowReadOnlyMenuEntry = dbwp.ShowReadOnlyLink;
                this.CustomDataColumns = CurrentWebPart.CustomDataColumns;
                this.DialogTitle = CurrentWebPart.DetailDialogTitle;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Persists only the custom columns, link flags and dialog title; if no matching web part
        /// is on the page, the loop ends without saving anything.
        /// </summary>
        public void SaveConfiguration()
        {
            using (SPLimitedWebPartManager webMgr = SPContext.Current.Web.GetLimitedWebPartManager(openerURL, PersonalizationScope.Shared))
            {
                foreach (System.Web.UI.WebControls.WebParts.WebPart webPart in webMgr.WebParts)
                {
                    // Writes to the first ObteTecDBConnectWP found on the page, matching what
                    // ReadConfigFromPage reads.
                    if (webPart is ObteTecDBConnectWP)
                    {
                        dbwp = webPart as ObteTecDBConnectWP;
                        dbwp.CustomDataColumns = this.CustomDataColumns;
                        dbwp.ShowCustomLinks = this.ShowCustomLinks;
                        dbwp.ShowDeleteLink = this.ShowDeleteMenuEntry;
                        dbwp.ShowEditLink = this.ShowEditLinkMenuEntry;
                        dbwp.ShowNewLink = this.ShowNewMenuEntry;
                        dbwp.ShowReadOnlyLink = this.ShowReadOnlyMenuEntry;
                        dbwp.DetailDialogTitle = this.DialogTitle;
                        // The changed properties are stored for the page only once SaveChanges
                        // runs; assigning them alone alters just this instance.
                        webMgr.SaveChanges(dbwp);
                        break;
                    }
                }
            }
        }

        private ObteTecDBConnectWP CurrentWebPart
        {
            get
            {
                // When a web part is found, the search runs once per Configuration; when none is
                // found, dbwp stays null and every later access searches again.
                if (dbwp == null)
                {
                    using (SPLimitedWebPartManager webMgr = SPContext.Current.Web.GetLimitedWebPartManager(openerURL, PersonalizationScope.Shared))
                    {
                        // Only the first ObteTecDBConnectWP on the page is used, even if the page
                        // holds several.
                        foreach (var webPart in webMgr.WebParts)
                        {
                            if (webPart is ObteTecDBConnectWP)
                            {
                                dbwp = webPart as ObteTecDBConnectWP;
                                break;
                            }
                        }
                    }
                }
                return this.dbwp;
            }
        }

        /// <summary>
        /// Set only by a successful ReadConfigFromPage; null before that.
        /// </summary>
        public String DBConnectString { get; private set; }
        public String DBObjectName { get; private set; }
        public String DBObjectType { get; private set; }

        public bool ShowDeleteMenuEntry { get; set; }
        public bool ShowEditLinkMenuEntry { get; set; }
        public bool ShowReadOnlyMenuEntry { get; set; }
        public bool ShowNewMenuEntry { get; set; }
        public bool ShowCustomLinks
        {
            get;
            set;
        }
        public String DialogTitle { get; set; }
        public List<CustomDataColumn> CustomDataColumns { get; set; }
    }
}
