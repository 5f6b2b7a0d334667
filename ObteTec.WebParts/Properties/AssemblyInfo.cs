using System.Web.UI;

[assembly: WebResource("ObteTec.WebParts.JavaScript.devskydbwp.js", "text/javascript")]
[assembly: WebResource("ObteTec.WebParts.JavaScript.jquery-1.7.1.min.js", "text/javascript")]
[assembly: WebResource("ObteTec.WebParts.JavaScript.jquery.maskedinput-1.3.js", "text/javascript")]
