<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.playlist_verify" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Verify Playlist</title></head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Verify Playlist</h3>
<table id="tblFileInfo" runat="server">
  <tr><td>Filename</td><td><asp:Label id="lblFilename" runat="server" /></td></tr>
  <tr><td>Size</td><td><asp:Label id="lblFileSize" runat="server" /></td></tr>
  <tr><td>Last modified</td><td><asp:Label id="lblLastModified" runat="server" /></td></tr>
</table>
<asp:DataGrid id="MyGrid" runat="server" AutoGenerateColumns="False" CellPadding="3">
  <HeaderStyle Font-Bold="True" />
  <Columns>
    <asp:BoundColumn DataField="FileName" HeaderText="Media File" />
    <asp:TemplateColumn HeaderText="Status">
      <ItemTemplate><%# FormatFileStatus(DataBinder.Eval(Container.DataItem, "FileName"), DataBinder.Eval(Container.DataItem, "FileSize")) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Size">
      <ItemTemplate><%# FormatFileSize(DataBinder.Eval(Container.DataItem, "FileSize")) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Last Modified">
      <ItemTemplate><%# FormatLastModified(DataBinder.Eval(Container.DataItem, "LastModified")) %></ItemTemplate>
    </asp:TemplateColumn>
  </Columns>
</asp:DataGrid>
<p><asp:Button id="btnBack" runat="server" Text="Back" /></p>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
