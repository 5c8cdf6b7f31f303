<%@ Page Language="C#" AutoEventWireup="true" Inherits="MagSite.AdminWrite" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head>
    <title>コンテンツの作成</title>
    <link rel="stylesheet" type="text/css" href="<%= CssUrl %>" />
    <script type="text/javascript">
    //<![CDATA[
    // 検索結果のボタンから、本文の末尾に新しい行で "$$kind code" を加える
    function insertAsin(kind, code) {
        var box = document.getElementById("<%= TextBoxBody.ClientID %>");
        var text = box.value;
        if (text.length > 0 && text.charAt(text.length - 1) != "\n") {
            text += "\n";
        }
        box.value = text + "$$" + kind + " " + code;
    }
    // 検索結果のページ移動
    function searchNav(page) {
        document.getElementById("<%= TextBoxCurrentSearchPage.ClientID %>").value = page;
        document.getElementById("<%= ButtonPeruSearchContinue.ClientID %>").click();
    }
    //]]>
    </script>
</head>
<body>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<h1>【<asp:Label id="LabelKeyword" runat="server" />】のコンテンツの作成</h1>
<p><asp:Label id="LabelSupplyMessage" runat="server" /></p>
<p>日時:
<asp:TextBox id="TextBoxYear" runat="server" Columns="4" />年
<asp:TextBox id="TextBoxMonth" runat="server" Columns="2" />月
<asp:TextBox id="TextBoxDay" runat="server" Columns="2" />日
<asp:TextBox id="TextBoxHour" runat="server" Columns="2" />時
<asp:TextBox id="TextBoxMinute" runat="server" Columns="2" />分
<asp:TextBox id="TextBoxSecond" runat="server" Columns="2" />秒</p>
<p>タイトル: <asp:TextBox id="TextBoxTitle" runat="server" Columns="60" /></p>
<p>本文形式:
<asp:DropDownList id="DropDownListBodyType" runat="server">
    <asp:ListItem Value="PlaneText">テキスト</asp:ListItem>
    <asp:ListItem Value="MagML">MagML</asp:ListItem>
    <asp:ListItem Value="XHTML">XHTML</asp:ListItem>
</asp:DropDownList>
<asp:Button id="ButtonPreview2" runat="server" Text="確認" OnClick="ButtonPreview2_Click" />
<asp:Button id="ButtonFixParams" runat="server" Text="パラメータ整理" OnClick="ButtonFixParams_Click" />
<asp:Button id="ButtonToXhtml" runat="server" Text="XHTML変換" OnClick="ButtonToXhtml_Click" />
<asp:Button id="ButtonSaveDraft" runat="server" Text="OK" OnClick="ButtonSaveDraft_Click" />
<asp:Button id="ButtonDispose" runat="server" Text="破棄して終了" OnClick="ButtonDispose_Click" /></p>
<p>本文:<br /><asp:TextBox id="TextBoxBody" runat="server" TextMode="MultiLine" Rows="20" Columns="80" /></p>
<p><asp:Button id="ButtonPreview" runat="server" Text="確認" OnClick="ButtonPreview_Click" />
<asp:Button id="ButtonWrite" runat="server" Text="書き込む" OnClick="ButtonWrite_Click" /></p>
<h2>確認</h2>
<asp:Label id="LabelPreview" runat="server" />
<h2>商品検索</h2>
<p><asp:DropDownList id="DropDownListPeruSearchIndex" runat="server" />
<asp:TextBox id="TextBoxPeruSearchKeyword" runat="server" Columns="40" />
<asp:Button id="ButtonPeruSearchKW" runat="server" Text="検索" OnClick="ButtonPeruSearchKW_Click" />
ページ: <asp:TextBox id="TextBoxCurrentSearchPage" runat="server" Columns="3" />
<asp:Button id="ButtonPeruSearchContinue" runat="server" Text="ページ移動" OnClick="ButtonPeruSearchContinue_Click" /></p>
<h2>添付ファイル</h2>
<p>説明: <asp:TextBox id="TextBoxFileTitle" runat="server" Columns="60" /><br />
<input type="file" id="FileUpload" runat="server" />
<asp:Button id="ButtonSendFile" runat="server" Text="アップロード" OnClick="ButtonSendFile_Click" /></p>
<p><asp:ListBox id="ListBoxFiles" runat="server" Rows="5" /><br />
<asp:Button id="ButtonFileDelete" runat="server" Text="削除" OnClick="ButtonFileDelete_Click" />
新しい名前: <asp:TextBox id="TextBoxFileNewName" runat="server" Columns="40" />
<asp:Button id="ButtonChangeNameOfFile" runat="server" Text="名前変更" OnClick="ButtonChangeNameOfFile_Click" /></p>
<asp:Panel id="PanelPeruMenu" runat="server">
<asp:Label id="LabelPeruMenu" runat="server" />
<p>
<asp:Label id="LabelPeruCode1" runat="server" />: <asp:TextBox id="PeruAsin1" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode2" runat="server" />: <asp:TextBox id="PeruAsin2" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode3" runat="server" />: <asp:TextBox id="PeruAsin3" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode4" runat="server" />: <asp:TextBox id="PeruAsin4" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode5" runat="server" />: <asp:TextBox id="PeruAsin5" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode6" runat="server" />: <asp:TextBox id="PeruAsin6" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode7" runat="server" />: <asp:TextBox id="PeruAsin7" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode8" runat="server" />: <asp:TextBox id="PeruAsin8" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode9" runat="server" />: <asp:TextBox id="PeruAsin9" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode10" runat="server" />: <asp:TextBox id="PeruAsin10" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode11" runat="server" />: <asp:TextBox id="PeruAsin11" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode12" runat="server" />: <asp:TextBox id="PeruAsin12" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode13" runat="server" />: <asp:TextBox id="PeruAsin13" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode14" runat="server" />: <asp:TextBox id="PeruAsin14" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode15" runat="server" />: <asp:TextBox id="PeruAsin15" runat="server" Columns="15" /><br />
<asp:Label id="LabelPeruCode16" runat="server" />: <asp:TextBox id="PeruAsin16" runat="server" Columns="15" /><br />
</p>
</asp:Panel>
<h2>トラックバック</h2>
<p>送信対象のトラックバックURL (1行に1つ):<br /><asp:TextBox id="TextBoxWaitingTrackBacks" runat="server" TextMode="MultiLine" Rows="4" Columns="80" /></p>
<p>ペンディングURL:<br /><asp:ListBox id="ListboxPendingTrackBacks" runat="server" Rows="4" /><br />
<asp:Button id="ButtonDeletePendingTrackBack" runat="server" Text="削除" OnClick="ButtonDeletePendingTrackBack_Click" />
<asp:Button id="ButtonResendPendingTrackBack" runat="server" Text="送信対象に戻す" OnClick="ButtonResendPendingTrackBack_Click" /></p>
<p>送信済みURL:<br /><asp:ListBox id="ListboxAlreadySentTrackBacks" runat="server" Rows="4" /></p>
</form>
</body>
</html>
