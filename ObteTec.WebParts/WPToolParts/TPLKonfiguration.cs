/*
 * Short-backed enumerations naming a database connection method and which connection setting
 * changed; NONE is zero in both.
 */
using System.Web.UI.WebControls.WebParts;

namespace ObteTec.WebParts.WPToolParts
{
    public enum CONNECTMODE : short
    {
        NONE = 0,
        INTEGRATED = 1,
        DBUSER = 2,
        CONFIGCON = 3,
        APPCONKEY = 4
    }
    public enum CHANGETYPE : short
    {
        NONE = 0,
        DBCONNECTIONMODE = 1,
        DBOBJECTTYPE = 2,
        DBOBJECT = 3,
        DBNAME = 4,
        DBUSERNAME = 5,
        DBPASSWORD = 6
    }
}
