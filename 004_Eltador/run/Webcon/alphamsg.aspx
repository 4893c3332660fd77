<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.alphamsg" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - LED Message</title></head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>LED Message</h3>
<table>
  <tr><td>Message</td><td><asp:TextBox id="txtMessage" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></td></tr>
  <tr><td>Colour R, G, B</td><td><asp:TextBox id="txtR" runat="server" Columns="3" Text="255" />
    <asp:TextBox id="txtG" runat="server" Columns="3" Text="0" /> <asp:TextBox id="txtB" runat="server" Columns="3" Text="0" /></td></tr>
  <tr><td></td><td><asp:Button id="btnTransmit" runat="server" Text="Transmit" /> <asp:Button id="btnCancel" runat="server" Text="Back" />
    <asp:Button id="btnClear" runat="server" Text="Clear History" /></td></tr>
</table>
<asp:DataGrid id="MyGrid" runat="server" AutoGenerateColumns="False" CellPadding="3">
  <HeaderStyle Font-Bold="True" />
  <Columns>
    <asp:TemplateColumn HeaderText="Message">
      <ItemTemplate><%# FormatMessage(DataBinder.Eval(Container.DataItem, "Message")) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:BoundColumn DataField="Color" HeaderText="Colour" />
    <asp:ButtonColumn Text="Edit" CommandName="Edit" />
    <asp:ButtonColumn Text="Delete" CommandName="Delete" />
  </Columns>
</asp:DataGrid>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
