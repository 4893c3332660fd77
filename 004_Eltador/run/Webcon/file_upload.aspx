<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.media_upload" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Upload</title></head>
<body>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3><asp:Label id="lblTitle" runat="server" /></h3>
<table id="tblFileInfo" runat="server">
  <tr><td>Filename</td><td><asp:Label id="lblFilename" runat="server" /></td></tr>
  <tr><td>Size</td><td><asp:Label id="lblFileSize" runat="server" /></td></tr>
  <tr><td>Last modified</td><td><asp:Label id="lblLastModified" runat="server" /></td></tr>
</table>
<p><input id="MyFile" type="file" runat="server" /></p>
<p><asp:Button id="btnUpload" runat="server" Text="Upload" /> <asp:Button id="btnCancel" runat="server" Text="Back" /></p>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
