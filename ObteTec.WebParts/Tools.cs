/*
 * Shows messages in the browser from server code. Show registers a startup script that runs an
 * alert and can also commit the SharePoint dialog holding the page. EscapeJSMessages turns the
 * message into a JavaScript string literal, and CloseDialog writes a closing script straight into
 * the response and ends it.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace ObteTec.WebParts
{
    public class Tools
    {
        /// <summary>
        /// Does nothing when the current HTTP handler is not a Page.
        /// </summary>
        public static void Show(string message, bool closeModalDialog)
        {   
            string sScript = String.Empty;

            // commitPopup on the frame element closes the SharePoint modal dialog hosting the page
            // once the alert is dismissed.
            if (closeModalDialog)
                sScript = "<script type=\"text/javascript\">alert(" + EscapeJSMessages(message) + ");window.frameElement.commitPopup();</script>";
            else
                sScript = "<script type=\"text/javascript\">alert(" + EscapeJSMessages(message) + ");</script>";

            //get the instance of the current Page object
            Page page = HttpContext.Current.CurrentHandler as Page;
            //make sure the page object is obtained successfully rather than be null then register script
            if (page != null && !page.ClientScript.IsClientScriptBlockRegistered("alert"))
            {
                page.ClientScript.RegisterStartupScript(typeof(Tools), "alert", sScript);
            }
        }

        public static String EscapeJSMessages(String message)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("\"");
            foreach (char c in message)
            {
                switch (c)
                {
                    case '"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = (int)c;
                        // Angle brackets too, so that no "</script>" in a message ends the script block.
                        if (i < 32 || i > 127 || c == '<' || c == '>')
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append("\"");

            return sb.ToString();
        }

        public static void CloseDialog()
        {
            // Only requests opened as a dialog, marked with IsDlg=1, are closed; others continue
            // unchanged.
            if (HttpContext.Current.Request["IsDlg"] == "1")
            {
                HttpContext.Current.Response.Write("<script type='text/javascript'>window.frameElement.commitPopup();</script>");
                HttpContext.Current.Response.Flush();
                // Ending the response stops the rest of the page from running or rendering.
                HttpContext.Current.Response.End();
            }
        }
    }
}
