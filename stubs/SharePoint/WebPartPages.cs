// Stand-in for SharePoint 2010's server API (Microsoft.SharePoint.WebPartPages): web parts, tool parts, the tool pane and
// the web part storage. SharePoint keeps personalization in its content database; this keeps it in memory, per page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Mono's WebPart.Direction throws NotImplementedException.
        public override ContentDirection Direction { get; set; }

        /// <summary>
        /// Returns no tool parts, unlike SharePoint, whose WebPart.GetToolParts by default returns
        /// its standard web part tool part and custom property tool part.
        /// </summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[0];
        }

        /// <summary>The host page gives its live web part the stored values (and stores it the first time).</summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            using (SPLimitedWebPartManager manager = new SPLimitedWebPartManager(Page.Request.Url.AbsolutePath))
            {
                if (!manager.Load(this))
                    manager.SaveChanges(this);
            }
        }
    }

    public abstract class ToolPart : Panel, INamingContainer
    {
        public string Title { get; set; }

        public ToolPane ParentToolPane { get; set; }

        public virtual void ApplyChanges()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.WriteEncodedText(Title ?? string.Empty);
            writer.RenderEndTag();
            base.Render(writer);
        }
    }

    /// <summary>Shows the selected part's tool parts and an OK button that applies and stores them.</summary>
    public class ToolPane : Panel, INamingContainer
    {
        private readonly List<ToolPart> toolParts = new List<ToolPart>();

        /// <summary>ID of the web part on the same page whose tool parts are shown.</summary>
        public string WebPartID { get; set; }

        public System.Web.UI.WebControls.WebParts.WebPart SelectedWebPart { get; set; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (SelectedWebPart == null)
                SelectedWebPart = NamingContainer.FindControl(WebPartID) as System.Web.UI.WebControls.WebParts.WebPart;
            WebPart part = SelectedWebPart as WebPart;
            if (part == null)
                return;
            foreach (ToolPart toolPart in part.GetToolParts())
            {
                toolPart.ParentToolPane = this;
                toolParts.Add(toolPart);
                Controls.Add(toolPart);
            }
            Button ok = new Button { ID = "OkButton", Text = "OK" };
            ok.Click += OkButton_Click;
            Controls.Add(ok);
        }

        private void OkButton_Click(object sender, EventArgs e)
        {
            foreach (ToolPart toolPart in toolParts)
                toolPart.ApplyChanges();
            using (SPLimitedWebPartManager manager = new SPLimitedWebPartManager(Page.Request.Url.AbsolutePath))
                manager.SaveChanges(SelectedWebPart);
            // Like SharePoint leaving edit mode: the page is loaded again with the stored settings.
            Page.Response.Redirect(Page.Request.RawUrl, false);
        }
    }

    public class SPLimitedWebPartCollection : IEnumerable
    {
        private readonly List<System.Web.UI.WebControls.WebParts.WebPart> parts;

        internal SPLimitedWebPartCollection(List<System.Web.UI.WebControls.WebParts.WebPart> parts)
        {
            this.parts = parts;
        }

        public System.Web.UI.WebControls.WebParts.WebPart this[string id]
        {
            get { return parts.FirstOrDefault(part => part.ID == id); }
        }

        public IEnumerator GetEnumerator()
        {
            return parts.GetEnumerator();
        }
    }

    /// <summary>
    /// Keeps, per page path (case-insensitive), each web part's ID, type and the values of its [Personalizable] properties.
    /// </summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private class StoredPart
        {
            public Type Type;
            public Dictionary<string, object> Values;
        }

        private static readonly Dictionary<string, List<KeyValuePair<string, StoredPart>>> pages =
            new Dictionary<string, List<KeyValuePair<string, StoredPart>>>(StringComparer.OrdinalIgnoreCase);

        private readonly string page;

        /// <summary>
        /// Built here straight from a page URL; SharePoint hands out this manager only through
        /// SPWeb.GetLimitedWebPartManager or SPFile.GetLimitedWebPartManager.
        /// </summary>
        public SPLimitedWebPartManager(string url)
        {
            Uri uri;
            string path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsolutePath : url.Split('?')[0];
            page = path.EndsWith("/") ? path + "default.aspx" : path;
        }

        private List<KeyValuePair<string, StoredPart>> Parts
        {
            get
            {
                lock (pages)
                {
                    List<KeyValuePair<string, StoredPart>> parts;
                    if (!pages.TryGetValue(page, out parts))
                        pages[page] = parts = new List<KeyValuePair<string, StoredPart>>();
                    return parts;
                }
            }
        }

        private static IEnumerable<PropertyInfo> Personalizable(Type type)
        {
            return type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
                && p.IsDefined(typeof(PersonalizableAttribute), true));
        }

        /// <summary>Fresh instances carrying the stored values.</summary>
        public SPLimitedWebPartCollection WebParts
        {
            get
            {
                List<System.Web.UI.WebControls.WebParts.WebPart> parts = new List<System.Web.UI.WebControls.WebParts.WebPart>();
                lock (pages)
                {
                    foreach (KeyValuePair<string, StoredPart> stored in Parts)
                    {
                        System.Web.UI.WebControls.WebParts.WebPart part =
                            (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(stored.Value.Type);
                        part.ID = stored.Key;
                        Load(part);
                        parts.Add(part);
                    }
                }
                return new SPLimitedWebPartCollection(parts);
            }
        }

        internal bool Load(System.Web.UI.WebControls.WebParts.WebPart part)
        {
            lock (pages)
            {
                StoredPart stored = Parts.Where(p => p.Key == part.ID).Select(p => p.Value).FirstOrDefault();
                if (stored == null)
                    return false;
                foreach (PropertyInfo property in Personalizable(part.GetType()))
                {
                    object value;
                    if (stored.Values.TryGetValue(property.Name, out value))
                        property.SetValue(part, value, null);
                }
                return true;
            }
        }

        public void SaveChanges(System.Web.UI.WebControls.WebParts.WebPart part)
        {
            lock (pages)
            {
                List<KeyValuePair<string, StoredPart>> parts = Parts;
                parts.RemoveAll(p => p.Key == part.ID);
                parts.Add(new KeyValuePair<string, StoredPart>(part.ID, new StoredPart
                {
                    Type = part.GetType(),
                    Values = Personalizable(part.GetType()).ToDictionary(p => p.Name, p => p.GetValue(part, null))
                }));
            }
        }

        public void Dispose()
        {
        }
    }
}
