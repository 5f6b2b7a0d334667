<%@ Page Language="C#" Inherits="ObteTec.WebParts.DBConnectWP.DBViewConfiguration" MasterPageFile="~/_layouts/dialog.master" %>
<%@ Register Assembly="Microsoft.SharePoint" Namespace="Microsoft.SharePoint.WebControls" TagPrefix="SharePoint" %>
<asp:Content ContentPlaceHolderID="PlaceHolderAdditionalPageHead" runat="server">
  <SharePoint:CssRegistration ID="CssRegistration1" runat="server" />
  <SharePoint:ScriptLink ID="ScriptLink1" runat="server" />
  <script type="text/javascript">
    function DetailDialogConfig(chk, panelId, imgId) {
      document.getElementById(panelId).style.display = chk.checked ? 'block' : 'none';
      var img = document.getElementById(imgId);
      if (img) img.src = chk.checked ? '/_layouts/images/ObteTecSolutions/arrow_up.png' : '/_layouts/images/ObteTecSolutions/arrow_down.png';
    }
    function OpenMoreSettings(img, panelId) {
      var panel = document.getElementById(panelId), open = panel.style.display == 'none';
      panel.style.display = open ? 'block' : 'none';
      img.src = open ? '/_layouts/images/ObteTecSolutions/arrow_up.png' : '/_layouts/images/ObteTecSolutions/arrow_down.png';
    }
  </script>
</asp:Content>
<asp:Content ContentPlaceHolderID="PlaceHolderDialogBodyMainSection" runat="server">
  <SharePoint:FormDigest ID="FormDigest1" runat="server" />
  <table>
    <tr><td><asp:Label ID="lblUniqueCol" runat="server" Text="ID column:" /></td><td><asp:DropDownList ID="ddIDColumn" runat="server" /></td></tr>
    <tr><td><asp:Label ID="Label3" runat="server" Text="Menu entries:" /></td>
      <td><asp:CheckBox ID="chkReadMode" runat="server" Text="Read only" /> <asp:CheckBox ID="chkEditMode" runat="server" Text="Edit item" />
        <asp:CheckBox ID="chkNew" runat="server" Text="New item" /> <asp:CheckBox ID="chkDelete" runat="server" Text="Delete item" />
        <asp:CheckBox ID="chkCustomLinks" runat="server" Text="Custom links" /> <asp:CheckBox ID="chkUseSPSSecurity" runat="server" Text="Use SharePoint security" /></td></tr>
    <tr><td><asp:Label ID="lblDialogTitle" runat="server" Text="Dialog title:" /></td><td><asp:TextBox ID="txtDialogTitle" runat="server" /></td></tr>
  </table>
  <asp:Repeater ID="rptColumns" runat="server" OnItemCommand="rptColumns_ItemCommand">
    <HeaderTemplate><table class="ms-listviewtable"><tr><th>Column</th><th>Type</th><th>Display name</th><th>Position</th><th>Tooltip</th>
      <th>Visible</th><th>Sortable</th><th>Groupable</th><th>In dialog</th><th></th></tr></HeaderTemplate>
    <ItemTemplate>
      <tr>
        <td><%# Eval("Name") %><asp:HiddenField ID="hdfUniqueID" runat="server" Value='<%# Eval("UniqueID") %>' /></td>
        <td><%# Eval("DataType") %></td>
        <td><asp:Literal ID="litDisplayName" runat="server" Text='<%# Eval("DisplayName") %>' /><asp:TextBox ID="txtDisplayName" runat="server" Visible="false" Text='<%# Eval("DisplayName") %>' /></td>
        <td><asp:Literal ID="litPosition" runat="server" Text='<%# Eval("Position") %>' /><asp:TextBox ID="txtPosition" runat="server" Visible="false" Columns="3" Text='<%# Eval("Position") %>' /></td>
        <td><asp:Literal ID="litTooltip" runat="server" Text='<%# Eval("Tooltip") %>' /><asp:TextBox ID="txtTooltip" runat="server" Visible="false" Text='<%# Eval("Tooltip") %>' /></td>
        <td><asp:Image ID="imgIsVisible" runat="server" AlternateText='<%# (bool)Eval("IsVisible") ? "yes" : "no" %>' ImageUrl='<%# (bool)Eval("IsVisible") ? "/_layouts/images/CbChecked.gif" : "/_layouts/images/CbUnChecked.gif" %>' /><asp:CheckBox ID="chkIsVisible" runat="server" Visible="false" Checked='<%# Eval("IsVisible") %>' /></td>
        <td><asp:Image ID="imgIsSortable" runat="server" AlternateText='<%# (bool)Eval("IsFilterable") ? "yes" : "no" %>' ImageUrl='<%# (bool)Eval("IsFilterable") ? "/_layouts/images/CbChecked.gif" : "/_layouts/images/CbUnChecked.gif" %>' /><asp:CheckBox ID="chkIsSortable" runat="server" Visible="false" Checked='<%# Eval("IsFilterable") %>' /></td>
        <td><asp:Image ID="imgIsGroupable" runat="server" AlternateText='<%# (bool)Eval("IsGroupable") ? "yes" : "no" %>' ImageUrl='<%# (bool)Eval("IsGroupable") ? "/_layouts/images/CbChecked.gif" : "/_layouts/images/CbUnChecked.gif" %>' /><asp:CheckBox ID="chkIsGroupable" runat="server" Visible="false" Checked='<%# Eval("IsGroupable") %>' /></td>
        <td><asp:Image ID="imgIsDialogVisible" runat="server" AlternateText='<%# (bool)Eval("IsDialogVisible") ? "yes" : "no" %>' ImageUrl='<%# (bool)Eval("IsDialogVisible") ? "/_layouts/images/CbChecked.gif" : "/_layouts/images/CbUnChecked.gif" %>' /><asp:CheckBox ID="chkIsDialogVisible" runat="server" Visible="false" Checked='<%# Eval("IsDialogVisible") %>' />
          <asp:Image ID="imgDetails" runat="server" Visible="false" AlternateText="details" /></td>
        <td><asp:LinkButton ID="btnEdit" runat="server" CommandName="EditRow" Text="Edit" /> <asp:LinkButton ID="btnCancel" runat="server" CommandName="CancelEdit" Text="Cancel" Visible="false" /></td>
      </tr>
      <tr><td colspan="10">
        <asp:Panel ID="DetailCfg" runat="server" style="display:none">
          Lookup table: <asp:DropDownList ID="ddLookupObjects" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddLookupObjects_SelectedIndexChanged" />
          key field: <asp:DropDownList ID="ddLookupKeyField" runat="server" /> display field: <asp:DropDownList ID="ddLookupValueField" runat="server" />
          show as: <asp:DropDownList ID="ddShowAs" runat="server"><asp:ListItem Value="DROPDOWN">Drop-down</asp:ListItem><asp:ListItem Value="RADIOBUTTON">Radio buttons</asp:ListItem><asp:ListItem Value="CHECKBOX">Check boxes</asp:ListItem><asp:ListItem Value="NONE">None</asp:ListItem></asp:DropDownList>
          <asp:CheckBox ID="chkMultipleValues" runat="server" Text="Multiple values" /> <asp:CheckBox ID="chkAddEmptyEntry" runat="server" Text="Empty entry" /><br />
          <asp:CheckBox ID="chkIsRequired" runat="server" Text="Required" Checked='<%# Eval("IsRequired") %>' />
          pattern: <asp:TextBox ID="txtRegularExpression" runat="server" Text='<%# Eval("RegularExpression") %>' />
          message: <asp:TextBox ID="txtErrorMessage" runat="server" Text='<%# Eval("ErrorMessage") %>' />
          input format: <asp:TextBox ID="txtInputFormat" runat="server" Text='<%# Eval("InputFormat") %>' />
        </asp:Panel>
      </td></tr>
    </ItemTemplate>
    <FooterTemplate></table></FooterTemplate>
  </asp:Repeater>
</asp:Content>
