using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MagSiteLib;

namespace MagSite {
	public class toauthor : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
		protected System.Web.UI.WebControls.Label LabelMessage;
		protected System.Web.UI.WebControls.Label LabelAbout;
		protected System.Web.UI.WebControls.Label LabelAuthorName;
		protected System.Web.UI.WebControls.TextBox TextBoxA01;
		protected System.Web.UI.WebControls.TextBox TextBoxA02;
		protected System.Web.UI.WebControls.TextBox TextBoxA03;
		protected System.Web.UI.WebControls.Button ButtonB01;
		protected System.Web.UI.WebControls.TextBox TextBoxID;
		protected System.Web.UI.HtmlControls.HtmlForm Form1;

		public string CssUrl = "default.css";

		protected void Page_Load(object sender, EventArgs e) {
			// The item ID comes from the query string only on the first load. After that it is
			// kept in TextBoxID, so postbacks keep the same item.
			if(TextBoxID.Text.Trim().Length == 0) {
				TextBoxID.Text = Request["id"];
			}
			Item item = ItemListManager.ContentList.GetItem(new ItemID(TextBoxID.Text));
			// Returns before the section is looked up, so CssUrl stays "default.css" and the
			// labels are emptied.
			if(item.IsDummyItem()) {
				LabelMessage.Text = "適切なIDが指定されていません。送信できません。";
				LabelAuthorName.Text = "";
				LabelAbout.Text = "";
				return;
			}

			SectionDef sectionDef = SectionDefManager.GetSectionDef(item.Keyword);
			this.CssUrl = sectionDef.StyleSheetURI;

			// 入力欄の下に表示させるラベルを作成
			// ・著作物名
			// ・著作権者名
			LabelAbout.Text = Server.HtmlEncode(item.Subject);
			LabelAuthorName.Text = Server.HtmlEncode(sectionDef.AdminstratorName);
			LabelMessage.Text = "";
		}


		private string getContentUrl(ItemID itemID) {
			string thisUri = Request.Url.AbsoluteUri;
			// LastIndexOf cuts the URL just before the page name, so the content link shares this
			// page's directory. The query string is dropped with it. A URL without the page name
			// gives "unknown".
			int thisUriItemListIndex = thisUri.LastIndexOf("toauthor.aspx");
			if(thisUriItemListIndex < 0) return "unknown";
			string contentUrl = thisUri.Substring(0, thisUriItemListIndex) + "Content.modf?id=" + itemID.ID;
			return contentUrl;
		}

		// コメントを管理者に送る
		private void sendAdministrator(ItemID itemID) {
			Item item = ItemListManager.ContentList.GetItem(itemID);
			SectionDef sectionDef = SectionDefManager.GetSectionDef(item.Keyword);
			string adminMailAddress = sectionDef.AdminstratorMailAddress;

			string subjectForAdministrator = "著者向け、" + sectionDef.Title + "メッセージ送信通知";
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append(sectionDef.Title);
			builder.Append("のコンテンツにコメントが送信されました。\r\n\r\n");
			builder.Append("ID: ");
			builder.Append(itemID.ToString());
			builder.Append("\r\n");
			builder.Append("Subject: ");
			builder.Append(item.Subject);
			builder.Append("\r\n");
			builder.Append("Keyword: ");
			builder.Append(WriteLib.KeywordToHumanReadableString(item.Keyword));
			builder.Append("\r\n");
			builder.Append("URL: ");
			builder.Append(getContentUrl(itemID));
			builder.Append("\r\n\r\n");
			builder.Append("名前: ");
			builder.Append(TextBoxA01.Text);
			builder.Append("\r\n");
			builder.Append("メールアドレス: ");
			builder.Append(TextBoxA02.Text);
			builder.Append("\r\n");
			builder.Append("本文:\r\n");
			// Splits the message body into 40-character lines with CRLF after each. For example,
			// 95 characters give lines of 40, 40 and 15. An empty body adds no lines, but the
			// click handler never sends one that is empty after trimming.
			for(int i = 0; i < TextBoxA03.Text.Length; i += 40) {
				int length = Math.Min(40, TextBoxA03.Text.Length - i);
				builder.Append(TextBoxA03.Text.Substring(i, length));
				builder.Append("\r\n");
			}
			builder.Append("\r\n");

			// システムから送るもの
			MailSender.Send(adminMailAddress, adminMailAddress, subjectForAdministrator, builder.ToString(), sectionDef.SmtpServerHostName);
		}

		protected void ButtonSend_Click(object sender, EventArgs e) {
			if(TextBoxA03.Text.Trim().Length == 0) {
				LabelMessage.Text = "本文に何も入力されていません。少なくとも本文に入力してください。";
				return;
			}

			// Page_Load runs before this handler and checks the ID. An unknown ID still reaches
			// here and sends mail for the item it names.
			sendAdministrator(new ItemID(TextBoxID.Text));
			LabelMessage.Text = "メッセージの送信を完了しました。";
			// Only the body is cleared. The name and address stay for another message.
			TextBoxA03.Text = "";
		}

		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。コードの内容をこのメソッドに合わせて、
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
		}

		protected System.Web.Profile.DefaultProfile Profile {
			get {
				return (System.Web.Profile.DefaultProfile)Context.Profile;
			}
		}

		protected System.Web.HttpApplication ApplicationInstance {
			get {
				return Context.ApplicationInstance;
			}
		}
	}
}
