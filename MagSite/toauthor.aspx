<%@ Page Language="C#" AutoEventWireup="true" Inherits="MagSite.toauthor" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>著者へのメッセージ</title>
    <link rel="stylesheet" type="text/css" href="<%= CssUrl %>" />
</head>
<body>
<form id="Form1" method="post" runat="server">
<h1>著者へのメッセージ</h1>
<p>コンテンツ: <asp:Label id="LabelAbout" runat="server" /></p>
<p>著者: <asp:Label id="LabelAuthorName" runat="server" /></p>
<p>ID: <asp:TextBox id="TextBoxID" runat="server" /></p>
<p>名前: <asp:TextBox id="TextBoxA01" runat="server" /></p>
<p>メールアドレス: <asp:TextBox id="TextBoxA02" runat="server" /></p>
<p>本文:<br /><asp:TextBox id="TextBoxA03" runat="server" TextMode="MultiLine" Rows="10" Columns="60" /></p>
<p><asp:Button id="ButtonB01" runat="server" Text="送信" OnClick="ButtonSend_Click" /></p>
<p><asp:Label id="LabelMessage" runat="server" /></p>
</form>
</body>
</html>
