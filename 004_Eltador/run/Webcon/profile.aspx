<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.profile" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Profile</title></head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Change Password</h3>
<table>
  <tr><td>Old password</td><td><asp:TextBox id="txtOld" runat="server" TextMode="Password" /></td></tr>
  <tr><td>New password</td><td><asp:TextBox id="txtNew" runat="server" TextMode="Password" /></td></tr>
  <tr><td>Confirm password</td><td><asp:TextBox id="txtConfirm" runat="server" TextMode="Password" /></td></tr>
  <tr><td></td><td><asp:Button id="btnUpdate" runat="server" Text="Update" /></td></tr>
</table>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
