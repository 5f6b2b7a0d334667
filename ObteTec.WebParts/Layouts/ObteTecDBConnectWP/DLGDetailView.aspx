<%@ Page Language="C#" Inherits="ObteTec.WebParts.DBConnectWP.DLGDetailView" MasterPageFile="~/_layouts/dialog.master" %>
<%@ Register Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" TagPrefix="SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
  <SharePoint:ScriptLink ID="ScriptLink1" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodyMainSection" runat="server">
  <SharePoint:FormDigest ID="FormDigest1" runat="server" />
  <h2><asp:Label ID="txtDialogTitle" runat="server" /></h2>
  <asp:Panel ID="dlgFields" runat="server" />
  <script type="text/javascript">
    // Every input carrying an input format gets it as its mask.
    jQuery(function ($) {
      $('[devskycstformat]').each(function () { $(this).mask($(this).attr('devskycstformat')); });
    });
  </script>
</asp:Content>
