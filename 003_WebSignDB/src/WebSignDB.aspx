<%@ Page Language="C#" Inherits="WebSignDB.WebSignDB" %>
<html>
<body>
	<form runat="server">
		<asp:Image id="Image1" runat="server" />
	</form>
</body>
</html>
