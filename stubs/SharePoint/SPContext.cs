// Stand-in for SharePoint 2010's server API (Microsoft.SharePoint): the site context, reduced to what the project calls.
using System;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        /// <summary>
        /// One instance for the whole process, unlike SharePoint, whose current context is per
        /// request and null outside one.
        /// </summary>
        private static readonly SPContext current = new SPContext();

        public static SPContext Current { get { return current; } }

        public SPWeb Web { get; } = new SPWeb();
    }

    public class SPWeb
    {
        public bool AllowUnsafeUpdates { get; set; }

        public SPLimitedWebPartManager GetLimitedWebPartManager(string url, PersonalizationScope scope)
        {
            return new SPLimitedWebPartManager(url);
        }

        public SPFile GetFile(string url)
        {
            return new SPFile(url);
        }
    }

    public class SPFile
    {
        private readonly string url;

        public SPFile(string url)
        {
            this.url = url;
        }

        public SPLimitedWebPartManager GetLimitedWebPartManager(PersonalizationScope scope)
        {
            return new SPLimitedWebPartManager(url);
        }
    }
}
