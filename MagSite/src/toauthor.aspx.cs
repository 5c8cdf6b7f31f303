/*
 * Lets a visitor send a message by mail to the administrator of the section that owns a content
 * item. Page_Load takes the item ID from the text box, or from the "id" request value on first
 * use. It answers with an explanatory page unless the referrer URL contains that ID, and otherwise
 * fills the labels and stylesheet from the item and its section. ButtonSend_Click requires a body,
 * then sendAdministrator builds a plain-text mail with item details, the content URL and the form
 * fields, and sends it to the administrator's address.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;


using MagSiteLib;

using System.Web.Profile;

namespace MagSite
{
	public partial class toauthor : System.Web.UI.Page
	{

		/// <summary>
		/// Replaced by the section's stylesheet once a valid item is found.
		/// </summary>
		public string CssUrl = "default.css";

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The box is empty only until first filled; after that its value takes precedence over
			// Request["id"].
			if(TextBoxID.Text.Trim().Length == 0)
			{
				TextBoxID.Text = Request["id"];
			}

			// The page is served only when the referrer's text contains the ID; for example, a
			// referrer ending "Content.modf?id=123" passes for ID "123".
			if((Request.UrlReferrer == null
				|| !Request.UrlReferrer.ToString().Contains(this.TextBoxID.Text))){
				//不正なリファラ
				Response.Clear();
				// For an existing item, the explanatory page links back to that content, with the
				// HTML-encoded ID put in place of ※.
				if(ItemListManager.ContentList.IsExist(new ItemID(TextBoxID.Text))){

					Response.Write(
						@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head>
    <title>このページの使用方法について</title>
</head>
<body>
<p>このページは特定コンテンツのページの著者に対してメッセージを送るためのものです。</p>
<p>そのため、このページは<a href=""Content.modf?id=※"">コンテンツ本体のページ</a>から来た場合のみ使用できます。</p>
</body>
</html>".Replace("※", Server.HtmlEncode(TextBoxID.Text)));
				}else{
					Response.Write(
						@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head>
    <title>このページの使用方法について</title>
</head>
<body>
<p>このページは特定コンテンツのページの著者に対してメッセージを送るためのものです。</p>
<p>そのため、このページはコンテンツ本体のページから来た場合のみ使用できます。</p>
</body>
</html>");
				}

				// Response.End stops page processing, so the rest of Page_Load and any click
				// handler do not run.
				Response.End();
				return;
			}

			Item item = ItemListManager.ContentList.GetItem(new ItemID(TextBoxID.Text));

			// For an unknown ID, the labels are cleared and the send button is disabled.
			if(item.IsDummyItem()){
				LabelMessage.Text = "適切なIDが指定されていません。送信できません。";
				LabelAuthorName.Text = "";
				LabelAbout.Text = "";
				ButtonB01.Enabled = false;
				return;
			}

			SectionDef sectiondef = SectionDefManager.GetSectionDef(item.Keyword);
			
			CssUrl = sectiondef.StyleSheetURI;

			// Both label texts are HTML-encoded.
			LabelAbout.Text = Server.HtmlEncode(item.SubjectFull);
			LabelAuthorName.Text = Server.HtmlEncode(sectiondef.AdminstratorName);
			LabelMessage.Text = "";
		}

		#region Web フォーム デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion

		private string getContentUrl(ItemID itemID){
			//完全修飾URLを取得。
			string url = Request.Url.AbsoluteUri;

			int lastIndex = url.LastIndexOf("toauthor.aspx");
			if(lastIndex < 0) return "unknown";
			return url.Substring(0, lastIndex) + "Content.modf?id=" + itemID.ID;
		}

		private void sendAdministrator(ItemID itemID)
		{
			//メールメッセージの送信
			Item item = ItemListManager.ContentList.GetItem(itemID);
			SectionDef sectiondef = SectionDefManager.GetSectionDef(item.Keyword);

			System.Text.StringBuilder bld = new StringBuilder();

			bld.Append(sectiondef.Title);
			bld.Append("のコンテンツにコメントが送信されました。\r\n");
			bld.Append("\r\n");
			bld.Append("ID: " + itemID + "\r\n");
			bld.Append("Subject: " + item.SubjectFull + "\r\n");
			bld.Append("Keyword: " + WriteLib.KeywordToHumanReadableString(item.Keyword) + "\r\n");
			bld.Append("URL: " + getContentUrl(itemID)  + "\r\n");
			bld.Append("\r\n");
			bld.Append("名前: " + TextBoxA01.Text +"\r\n");
			bld.Append("メールアドレス: " + TextBoxA02.Text + "\r\n");
			bld.Append("本文:\r\n");
			// The body is split into lines of 40 characters; 95 characters give lines of 40, 40
			// and 15, each ending in CRLF.
			for(int i = 0; i < TextBoxA03.Text.Length;){
				int len = Math.Min(40, TextBoxA03.Text.Length-i);
				bld.Append(TextBoxA03.Text.Substring(i, len) + "\r\n");
				i += len;
			}
			bld.Append("\r\n");

			// The administrator address is used as both sender and recipient, and an empty array
			// is passed as the last argument.
			MailSender.Send(sectiondef.AdminstratorMailAddress,
				sectiondef.AdminstratorMailAddress,
				"著者向け、" + sectiondef.Title + "メッセージ送信通知",
				bld.ToString(), sectiondef.SmtpServerHostName, new string[0]);
		}

		protected void ButtonSend_Click(object sender, EventArgs e)
		{

			// 任意の入力項目をチェック
			if(TextBoxA03.Text.Trim().Length == 0)
			{
				LabelMessage.Text = "本文に何も入力されていません。少なくとも本文に入力してください。";
				return;
			}

			// Page_Load runs before this handler on postback, so the referrer check has already
			// passed by this point.
			this.sendAdministrator(new ItemID(TextBoxID.Text));
			LabelMessage.Text = "メッセージの送信を完了しました。";
			// Only the body is cleared; the name and address fields keep their values.
			TextBoxA03.Text = "";
		}

	}
}
