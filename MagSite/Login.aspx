<%@ Page Language="C#" AutoEventWireup="true" %>
<script runat="server">
	protected void SignIn(object sender, EventArgs e)
	{
		if (FormsAuthentication.Authenticate(UserName.Text, Password.Text))
			FormsAuthentication.RedirectFromLoginPage(UserName.Text, false);
		else
			Message.Text = "IDまたはパスワードが違います。";
	}
</script>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml" xml:lang="ja-JP" lang="ja-JP">
<head><title>サインイン</title><link rel="stylesheet" type="text/css" href="default.css" /></head>
<body>
<form id="Form1" runat="server">
<h1>サインイン</h1>
<p>ID: <asp:TextBox ID="UserName" runat="server" /></p>
<p>パスワード: <asp:TextBox ID="Password" runat="server" TextMode="Password" /></p>
<p><asp:Button ID="SignInButton" runat="server" Text="サインイン" OnClick="SignIn" /></p>
<p><asp:Label ID="Message" runat="server" /></p>
</form>
</body>
</html>
