<%@ Page language="c#" Codebehind="default.aspx.cs" AutoEventWireup="false" Inherits="GenericPrincipalApp._default" %>
<!DOCTYPE HTML PUBLIC "-//W3C//DTD HTML 4.0 Transitional//EN" >
<HTML>
	<HEAD>
		<title>default</title>
	</HEAD>
	<body>
		<form id="Form1" method="post" runat="server">
			<asp:Label id="lblStatus" runat="server"></asp:Label><br>
			<asp:Button id="btnLogoff" runat="server" Text="Logoff"></asp:Button>
		</form>
	</body>
</HTML>
