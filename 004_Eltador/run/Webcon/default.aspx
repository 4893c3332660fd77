<%@ Page Language="C#" AutoEventWireup="false" Inherits="Eltador.WebForm1" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN">
<html>
<head><title>Web Console - Login</title></head>
<body>
<form id="Form1" method="post" runat="server">
<h3>Web Console</h3>
<table>
  <tr><td>Username</td><td><asp:TextBox id="txtUsername" runat="server" /></td></tr>
  <tr><td>Password</td><td><asp:TextBox id="txtPasswd" runat="server" TextMode="Password" /></td></tr>
  <tr><td></td><td><asp:Button id="btnLogin" runat="server" Text="Login" />
    <asp:Button id="btnCancel" runat="server" Text="Cancel" /></td></tr>
</table>
<asp:Label id="lblError" runat="server" ForeColor="Red" EnableViewState="False" />
</form>
</body>
</html>
