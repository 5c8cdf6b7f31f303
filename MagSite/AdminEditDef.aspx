<%@ Page Language="C#" AutoEventWireup="true" Inherits="MagSite.AdminEditDef" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>キーワードの表示のカスタマイズ</title>
    <link rel="stylesheet" type="text/css" href="<%= CssUrl %>" />
</head>
<body>
<form id="Form1" method="post" runat="server">
<h1>【<asp:Label id="LabelKeyword" runat="server" />】の表示のカスタマイズ</h1>
<p>タイトル:<br /><asp:TextBox id="TextBoxTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterTitle" runat="server" /></p>
<p>管理者名:<br /><asp:TextBox id="TextBoxAdminstratorName" runat="server" Columns="60" /><asp:Label id="LabelAlterAdminstratorName" runat="server" /></p>
<p>管理者メールアドレス:<br /><asp:TextBox id="TextBoxAdminstratorMailAddress" runat="server" Columns="60" /><asp:Label id="LabelAlterAdminstratorMailAddress" runat="server" /></p>
<p>SMTPサーバー名:<br /><asp:TextBox id="TextBoxSmtpServerHostName" runat="server" Columns="60" /><asp:Label id="LabelAlterSmtpServerHostName" runat="server" /></p>
<p>ヘッダテキスト: <asp:CheckBox id="CheckBoxHeaderTextType" runat="server" Text="MagML" /><br /><asp:TextBox id="TextBoxHeadText" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><asp:Label id="LabelAlterHeadText" runat="server" /></p>
<p>フッタテキスト: <asp:CheckBox id="CheckboxFootTextType" runat="server" Text="MagML" /><br /><asp:TextBox id="TextBoxFootText" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><asp:Label id="LabelAlterFootText" runat="server" /></p>
<p>システムメッセージのタイトル:<br /><asp:TextBox id="TextBoxSystemMessageTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterSystemMessageTitle" runat="server" /></p>
<p>新着コンテンツのタイトル:<br /><asp:TextBox id="TextBoxNewContentsTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterNewContentsTitle" runat="server" /></p>
<p>人気コンテンツのタイトル:<br /><asp:TextBox id="TextBoxTopContentsTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterTopContentsTitle" runat="server" /></p>
<p>人気キーワードのタイトル:<br /><asp:TextBox id="TextBoxTopKeywordsTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterTopKeywordsTitle" runat="server" /></p>
<p>下位キーワードのタイトル:<br /><asp:TextBox id="TextBoxChildKeywordsTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterChildKeywordsTitle" runat="server" /></p>
<p>コンテンツ一覧のタイトル:<br /><asp:TextBox id="TextBoxContentsListTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterContentsListTitle" runat="server" /></p>
<p>リンクのタイトル:<br /><asp:TextBox id="TextBoxLinkTitle" runat="server" Columns="60" /><asp:Label id="LabelAlterLinkTitle" runat="server" /></p>
<p>タイトル画像のURI:<br /><asp:TextBox id="TextBoxTitlePictureURI" runat="server" Columns="60" /><asp:Label id="LabelAlterTitlePictureURI" runat="server" /></p>
<p>スタイルシートのURI:<br /><asp:TextBox id="TextBoxStyleSheetURI" runat="server" Columns="60" /><asp:Label id="LabelAlterStyleSheetURI" runat="server" /></p>
<p>自動通知先メールアドレス:<br /><asp:TextBox id="TextBoxAutoReportMailAddress" runat="server" Columns="60" /><asp:Label id="LabelAlterAutoReportMailAddress" runat="server" /></p>
<asp:Panel id="PanelPeruMenu" runat="server">
<p><asp:Label id="LabelPeruName" runat="server" />:<br /><asp:TextBox id="TextBoxPeruAssociateID" runat="server" Columns="60" /><asp:Label id="LabelAlterPeruAssociateID" runat="server" /></p>
</asp:Panel>
<p>Google AdSense ID:<br /><asp:TextBox id="TextBoxGoogleAdSenseID" runat="server" Columns="60" /><asp:Label id="LabelGoogleAdSenseID" runat="server" /></p>
<p>Google AdSense スロット:<br /><asp:TextBox id="TextBoxGoogleAdSenseSlot" runat="server" Columns="60" /><asp:Label id="LabelGoogleAdSenseSlot" runat="server" /></p>
<p>ゲーマータグ:<br /><asp:TextBox id="TextBoxGamerTag" runat="server" Columns="60" /><asp:Label id="LabelGamerTag" runat="server" /></p>
<p>Google Maps キー:<br /><asp:TextBox id="TextBoxGoogleMapsKey" runat="server" Columns="60" /><asp:Label id="LabelGoogleMapsKey" runat="server" /></p>
<p>短い名前:<br /><asp:TextBox id="TextBoxShortKeyword" runat="server" Columns="60" /></p>
<p><asp:Button id="ButtonSubmit" runat="server" Text="変更する" OnClick="ButtonSubmit_Click" /></p>
</form>
</body>
</html>
