<%-- Example host page: does SharePoint's part of loading the web part, with its tool pane beside it. --%>
<%@ Page Language="C#" %>
<%@ Register Assembly="ObteTec.WebParts" Namespace="ObteTec.WebParts" TagPrefix="obtetec" %>
<%@ Register Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebPartPages" TagPrefix="sp" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>ObteTec DB Connect web part</title>
  <script type="text/javascript" src="/_layouts/sp.ui.dialog.js"></script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <table style="width:100%"><tr>
      <td style="vertical-align:top">
        <obtetec:ObteTecDBConnectWP ID="DBConnectWP" runat="server" IncludeDefaultCSS="true" ShowGridHeader="true"
          AllowSortingOnAllCoumns="true" LoadingWaitText="Loading products ..." NoDataMessage="No products found." />
      </td>
      <td style="vertical-align:top;width:320px">
        <sp:ToolPane ID="ToolPane" runat="server" WebPartID="DBConnectWP" />
      </td>
    </tr></table>
  </form>
</body>
</html>
