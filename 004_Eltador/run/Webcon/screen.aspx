<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.screen" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Screen</title></head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Screen Descriptor</h3>
<table id="Table2" runat="server">
  <tr><td>Screen name</td><td><asp:TextBox id="txtScrName" runat="server" /></td></tr>
  <tr><td>Windows screen index</td><td><asp:TextBox id="txtWinScrIndex" runat="server" /></td></tr>
  <tr><td>Left</td><td><asp:TextBox id="txtLeft" runat="server" /></td></tr>
  <tr><td>Top</td><td><asp:TextBox id="txtTop" runat="server" /></td></tr>
  <tr><td>Width</td><td><asp:TextBox id="txtWidth" runat="server" /></td></tr>
  <tr><td>Height</td><td><asp:TextBox id="txtHeight" runat="server" /></td></tr>
  <tr><td>Back colour R, G, B</td><td><asp:TextBox id="txtBackColorR" runat="server" Columns="3" />
    <asp:TextBox id="txtBackColorG" runat="server" Columns="3" /> <asp:TextBox id="txtBackColorB" runat="server" Columns="3" /></td></tr>
  <tr><td>TCP hostname</td><td><asp:TextBox id="txtHostname" runat="server" /></td></tr>
  <tr><td>TCP port</td><td><asp:TextBox id="txtPortNo" runat="server" /></td></tr>
  <tr><td>COM port</td><td><asp:TextBox id="txtComPort" runat="server" /></td></tr>
  <tr><td>Restart on publish</td><td><asp:CheckBox id="chkRestartOnPublish" runat="server" /></td></tr>
  <tr><td>Live capture timer delay (ms)</td><td><asp:TextBox id="txtLiveCaptureTimerDelay" runat="server" /></td></tr>
  <tr><td>Quit if port taken</td><td><asp:CheckBox id="chkQuitIfPortTaken" runat="server" /></td></tr>
  <tr><td>Kill via taken port</td><td><asp:CheckBox id="chkKillViaTakenPort" runat="server" /></td></tr>
  <tr><td></td><td><asp:Button id="btnUpdate" runat="server" Text="Update" /></td></tr>
</table>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
