<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.schedule_event" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Play Event</title></head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Play Event</h3>
<table>
  <tr><td>Playlist</td><td><asp:Label id="lblPlaylist" runat="server" /> <asp:Button id="btnSelPlaylist" runat="server" Text="Select" CausesValidation="False" />
    <asp:DropDownList id="dropPlaylist" runat="server" AutoPostBack="True" Visible="False" /></td></tr>
  <tr><td>On</td><td><asp:CheckBox id="chkOn" runat="server" Checked="True" /></td></tr>
  <tr><td><asp:Label id="Label2" runat="server" Text="Priority" /></td><td><asp:TextBox id="txtPriority" runat="server" Text="1" />
    <asp:RegularExpressionValidator id="rev1" runat="server" ControlToValidate="txtPriority" ValidationExpression="\d+" ErrorMessage="A number" /></td></tr>
  <tr><td>Description</td><td><asp:TextBox id="txtDescription" runat="server" /></td></tr>
  <tr><td>Start date</td><td><asp:Calendar id="CalStart" runat="server" /></td></tr>
  <tr><td>Stop date</td><td><asp:Calendar id="CalStop" runat="server" /></td></tr>
  <tr><td>Start time (HH:mm)</td><td><asp:TextBox id="txtStartTime" runat="server" Text="00:00" />
    <asp:RegularExpressionValidator id="rev2" runat="server" ControlToValidate="txtStartTime" ValidationExpression="\d{1,2}:\d{2}" ErrorMessage="HH:mm" /></td></tr>
  <tr><td>Stop time (HH:mm)</td><td><asp:TextBox id="txtStopTime" runat="server" Text="23:59" />
    <asp:RegularExpressionValidator id="RegularExpressionValidator1" runat="server" ControlToValidate="txtStopTime" ValidationExpression="\d{1,2}:\d{2}" ErrorMessage="HH:mm" /></td></tr>
  <tr><td>Days</td><td><asp:CheckBoxList id="chkDays" runat="server" RepeatDirection="Horizontal">
    <asp:ListItem Value="0" Selected="True">Sunday</asp:ListItem>
    <asp:ListItem Value="1" Selected="True">Monday</asp:ListItem>
    <asp:ListItem Value="2" Selected="True">Tuesday</asp:ListItem>
    <asp:ListItem Value="3" Selected="True">Wednesday</asp:ListItem>
    <asp:ListItem Value="4" Selected="True">Thursday</asp:ListItem>
    <asp:ListItem Value="5" Selected="True">Friday</asp:ListItem>
    <asp:ListItem Value="6" Selected="True">Saturday</asp:ListItem>
  </asp:CheckBoxList></td></tr>
  <tr><td></td><td><asp:Button id="btnSubmit" runat="server" Text="Submit" /> <asp:Button id="btnCancel" runat="server" Text="Back" CausesValidation="False" /></td></tr>
</table>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
