<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.schedule" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Schedule</title></head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Schedule - <asp:Label id="lblSelDate" runat="server" /></h3>
<asp:Calendar id="MyCal" runat="server" />
<asp:DataGrid id="MyGrid" runat="server" AutoGenerateColumns="False" CellPadding="3">
  <HeaderStyle Font-Bold="True" />
  <Columns>
    <asp:TemplateColumn HeaderText="On">
      <ItemTemplate><asp:CheckBox id="chkOn" runat="server" Checked='<%# Convert.ToBoolean(DataBinder.Eval(Container.DataItem, "Enabled")) %>' /></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Playlist">
      <ItemTemplate><%# FormatPlaylist(DataBinder.Eval(Container.DataItem, "PlayEventID"), DataBinder.Eval(Container.DataItem, "Playlist"), touchTimeout) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:BoundColumn DataField="Priority" HeaderText="Priority" />
    <asp:BoundColumn DataField="Description" HeaderText="Description" />
    <asp:BoundColumn DataField="StartDate" HeaderText="Start Date" DataFormatString="{0:dd/MM/yyyy}" />
    <asp:BoundColumn DataField="StopDate" HeaderText="Stop Date" DataFormatString="{0:dd/MM/yyyy}" />
    <asp:BoundColumn DataField="StartTime" HeaderText="Start Time" DataFormatString="{0:HH:mm}" />
    <asp:BoundColumn DataField="StopTime" HeaderText="Stop Time" DataFormatString="{0:HH:mm}" />
    <asp:TemplateColumn HeaderText="Days">
      <ItemTemplate><%# FormatDayOfWeek(DataBinder.Eval(Container.DataItem, "RecurDayOfWeek")) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:ButtonColumn Text="Delete" CommandName="Delete" />
  </Columns>
</asp:DataGrid>
<p><asp:Button id="btnSave" runat="server" Text="Save" /> <asp:Button id="btnAdd" runat="server" Text="Add" />
  <asp:Button id="btnRefresh" runat="server" Text="Refresh Screen" /></p>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
