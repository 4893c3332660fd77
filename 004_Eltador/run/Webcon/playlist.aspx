<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.playlist" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Playlists</title>
<script type="text/javascript">
function getNewFilename() {
  document.getElementById('txtNewFilename').value = prompt('Name of the new playlist file:', '');
}
</script>
</head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Playlist Files</h3>
<asp:DataGrid id="MyGrid" runat="server" AutoGenerateColumns="False" AllowSorting="True" AllowPaging="True" PageSize="20" CellPadding="3">
  <HeaderStyle Font-Bold="True" />
  <Columns>
    <asp:TemplateColumn HeaderText="Filename" SortExpression="Filename">
      <ItemTemplate><%# FormatFileName(DataBinder.Eval(Container.DataItem, "FileName")) %></ItemTemplate>
      <EditItemTemplate><asp:TextBox id="editFileName" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "FileName") %>' /></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Size" SortExpression="Size">
      <ItemTemplate><%# FormatFileSize(DataBinder.Eval(Container.DataItem, "FileSize")) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:BoundColumn DataField="LastModified" HeaderText="Last Modified" SortExpression="LastModified" DataFormatString="{0:dd/MM/yyyy HH:mm}" ReadOnly="True" />
    <asp:EditCommandColumn EditText="Rename" UpdateText="Save" CancelText="Cancel" />
    <asp:ButtonColumn Text="Re-Upload" CommandName="ReUpload" />
    <asp:ButtonColumn Text="Verify" CommandName="Verify" />
    <asp:ButtonColumn Text="Download" CommandName="Download" />
    <asp:ButtonColumn Text="Delete" CommandName="Delete" />
  </Columns>
</asp:DataGrid>
<input id="txtNewFilename" type="hidden" runat="server" />
<p><asp:Button id="btnCreate" runat="server" Text="Create" /> <asp:Button id="btnAdd" runat="server" Text="Add" />
  <asp:Button id="btnRefresh" runat="server" Text="Refresh Screen" /></p>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
