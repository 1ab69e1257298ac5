<%@ Page language="c#" Codebehind="WebForm1.aspx.cs" AutoEventWireup="false" Inherits="GenericPrincipalApp.WebForm1" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>WebForm1</title>
	</HEAD>
	<body>
		<form id="Form1" method="post" runat="server">
			<asp:Label id="Label1" runat="server">User Name:</asp:Label>
			<asp:TextBox id="txtUserName" runat="server"></asp:TextBox><br>
			<asp:Label id="Label2" runat="server">Password:</asp:Label>
			<asp:TextBox id="txtPassword" runat="server" TextMode="Password"></asp:TextBox><br>
			<asp:CheckBox id="cbxPersist" runat="server" Text="Persist"></asp:CheckBox><br>
			<asp:Button id="btnLogon" runat="server" Text="Logon"></asp:Button><br>
			<asp:Label id="lblStatus" runat="server"></asp:Label>
		</form>
	</body>
</HTML>
