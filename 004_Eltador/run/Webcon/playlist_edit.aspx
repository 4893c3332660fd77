<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.playlist_edit" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Edit Playlist</title>
<script type="text/javascript">
function dropMedia_change() {
  var warning = document.getElementById('lblFileNotFound');
  if (warning) warning.style.display = 'none';
}
</script>
</head>
<body>
<form id="Form1" method="post" runat="server">
<p><a href="screen.aspx">Screen</a> | <a href="media.aspx">Media</a> | <a href="playlist.aspx">Playlists</a> | <a href="schedule.aspx">Schedule</a> | <a href="alphamsg.aspx">LED Message</a> | <a href="profile.aspx">Profile</a> | <a href="logout.aspx">Logout</a></p>
<h3>Edit Playlist</h3>
<table id="tblFileInfo" runat="server">
  <tr><td>Filename</td><td><asp:Label id="lblFilename" runat="server" /></td></tr>
  <tr><td>Size</td><td><asp:Label id="lblFileSize" runat="server" /></td></tr>
  <tr><td>Last modified</td><td><asp:Label id="lblLastModified" runat="server" /></td></tr>
</table>
<table><tr><td valign="top">
<asp:TreeView id="treePlaylist" runat="server" OnSelectedNodeChanged="treePlaylist_SelectedNodeChanged" />
</td><td valign="top">
<table id="tblEmsFile" runat="server">
  <tr><td>File</td><td><asp:Label id="lblFile" runat="server" /></td></tr>
  <tr><td>Author</td><td><asp:TextBox id="txtAuthor" runat="server" /></td></tr>
  <tr><td>Date created</td><td><asp:Label id="lblDateCreated" runat="server" /></td></tr>
  <tr><td>Comments</td><td><asp:TextBox id="txtComments" runat="server" TextMode="MultiLine" /></td></tr>
  <tr><td>Content type</td><td><asp:TextBox id="txtContent" runat="server" /></td></tr>
</table>
<table id="tblEScreen" runat="server">
  <tr><td>Wide</td><td><asp:CheckBox id="chkWide" runat="server" /></td></tr>
  <tr><td>Resizable</td><td><asp:CheckBox id="chkResizable" runat="server" /></td></tr>
  <tr><td>Width</td><td><asp:TextBox id="txtSWidth" runat="server" /></td></tr>
  <tr><td>Height</td><td><asp:TextBox id="txtSHeight" runat="server" /></td></tr>
  <tr><td>Back colour R, G, B</td><td><asp:TextBox id="txtR" runat="server" Columns="3" />
    <asp:TextBox id="txtG" runat="server" Columns="3" /> <asp:TextBox id="txtB" runat="server" Columns="3" /></td></tr>
</table>
<table id="tblEFrame" runat="server">
  <tr><td>Frame</td><td><asp:Label id="lblFrameID" runat="server" /></td></tr>
  <tr><td>Left</td><td><asp:TextBox id="txtLeft" runat="server" /></td></tr>
  <tr><td>Top</td><td><asp:TextBox id="txtTop" runat="server" /></td></tr>
  <tr><td>Width</td><td><asp:TextBox id="txtWidth" runat="server" /></td></tr>
  <tr><td>Height</td><td><asp:TextBox id="txtHeight" runat="server" /></td></tr>
  <tr><td>Delay (s)</td><td><asp:TextBox id="txtFDelay" runat="server" /></td></tr>
  <tr><td>Shuffle</td><td><asp:CheckBox id="chkShuffle" runat="server" /></td></tr>
  <tr><td>Repeat</td><td><asp:TextBox id="txtRepeat" runat="server" /></td></tr>
</table>
<table id="tblPlayItem" runat="server">
  <tr><td>Play item</td><td><asp:Label id="lblPlayItemID" runat="server" /></td></tr>
  <tr><td>Frame</td><td><asp:Label id="lblFrameID2" runat="server" /></td></tr>
  <tr><td>Media file</td><td><asp:DropDownList id="dropMediaFile" runat="server" />
    <asp:Label id="lblFileNotFound" runat="server" ForeColor="Red" Visible="False" /></td></tr>
  <tr><td>Delay (s)</td><td><asp:TextBox id="txtDelay" runat="server" /></td></tr>
  <tr><td>Order</td><td><asp:TextBox id="txtOrder" runat="server" /></td></tr>
</table>
<p><asp:Button id="btnSave" runat="server" Text="Save" /> <asp:Button id="btnDelete" runat="server" Text="Delete" />
  <asp:Button id="btnNewFrame" runat="server" Text="New Frame" /> <asp:Button id="btnNewPlayitem" runat="server" Text="New Media" /></p>
</td></tr></table>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
