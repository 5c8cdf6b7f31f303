/*
 * Edits the stored settings of the section named by the request's keyword. During Init,
 * AdminEditDef_Init copies the section's raw definition into the text boxes and check boxes, and
 * sets each companion label to the parent section's value as the text shown for a blank box.
 * Page_Load then runs the access check for the current user and keyword and takes CssUrl from the
 * section's style sheet. ButtonSubmit_Click loads the raw definition afresh and copies every box
 * back. It then either redirects with a message when the requested short name is taken, or saves
 * and redirects to AdminFn.aspx with a result message.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// Session state is required through IRequiresSessionState, and the control fields below are
	/// bound to the markup's controls of the same IDs.
	/// </summary>
	public class AdminEditDef : System.Web.UI.Page, IRequiresSessionState
	{
		/// <summary>
		/// Casts Context.Profile on each access, so a profile of another type throws
		/// InvalidCastException.
		/// </summary>
		protected DefaultProfile Profile{ get{ return (DefaultProfile)Context.Profile; } }
		protected HttpApplication ApplicationInstance{ get{ return Context.ApplicationInstance; } }

		protected System.Web.UI.WebControls.Label LabelKeyword;
		protected System.Web.UI.WebControls.TextBox TextBoxTitle;
		/// <summary>
		/// Each label paired with a text box receives, in AdminEditDef_Init, HTML built by
		/// createAlterText or createAlterMultiLineText from the parent section's value for that
		/// field.
		/// </summary>
		protected System.Web.UI.WebControls.Label LabelAlterTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxAdminstratorName;
		protected System.Web.UI.WebControls.Label LabelAlterAdminstratorName;
		protected System.Web.UI.WebControls.TextBox TextBoxAdminstratorMailAddress;
		protected System.Web.UI.WebControls.Label LabelAlterAdminstratorMailAddress;
		protected System.Web.UI.WebControls.TextBox TextBoxSmtpServerHostName;
		protected System.Web.UI.WebControls.Label LabelAlterSmtpServerHostName;
		protected System.Web.UI.WebControls.CheckBox CheckBoxHeaderTextType;
		protected System.Web.UI.WebControls.TextBox TextBoxHeadText;
		protected System.Web.UI.WebControls.Label LabelAlterHeadText;
		protected System.Web.UI.WebControls.CheckBox CheckboxFootTextType;
		protected System.Web.UI.WebControls.TextBox TextBoxFootText;
		protected System.Web.UI.WebControls.Label LabelAlterFootText;
		protected System.Web.UI.WebControls.TextBox TextBoxSystemMessageTitle;
		protected System.Web.UI.WebControls.Label LabelAlterSystemMessageTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxNewContentsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterNewContentsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxTopContentsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterTopContentsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxTopKeywordsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterTopKeywordsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxChildKeywordsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterChildKeywordsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxContentsListTitle;
		protected System.Web.UI.WebControls.Label LabelAlterContentsListTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxLinkTitle;
		protected System.Web.UI.WebControls.Label LabelAlterLinkTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxTitlePictureURI;
		protected System.Web.UI.WebControls.Label LabelAlterTitlePictureURI;
		protected System.Web.UI.WebControls.TextBox TextBoxStyleSheetURI;
		protected System.Web.UI.WebControls.Label LabelAlterStyleSheetURI;
		protected System.Web.UI.WebControls.TextBox TextBoxAutoReportMailAddress;
		protected System.Web.UI.WebControls.Label LabelAlterAutoReportMailAddress;
		/// <summary>
		/// Its text is set in AdminEditDef_Init on every request, as the caption for
		/// TextBoxPeruAssociateID.
		/// </summary>
		protected System.Web.UI.WebControls.Label LabelPeruName;
		protected System.Web.UI.WebControls.TextBox TextBoxPeruAssociateID;
		protected System.Web.UI.WebControls.Label LabelAlterPeruAssociateID;
		protected System.Web.UI.WebControls.Panel PanelPeruMenu;
		protected System.Web.UI.WebControls.TextBox TextBoxGoogleAdSenseID;
		/// <summary>
		/// Serves as the parent-value label for TextBoxGoogleAdSenseID, as the three labels below
		/// do for their own boxes.
		/// </summary>
		protected System.Web.UI.WebControls.Label LabelGoogleAdSenseID;
        protected System.Web.UI.WebControls.TextBox TextBoxGoogleAdSenseSlot;
        protected System.Web.UI.WebControls.Label LabelGoogleAdSenseSlot;
        protected System.Web.UI.WebControls.TextBox TextBoxGamerTag;
        protected System.Web.UI.WebControls.Label LabelGamerTag;
        protected System.Web.UI.WebControls.TextBox TextBoxGoogleMapsKey;
        protected System.Web.UI.WebControls.Label LabelGoogleMapsKey;
		/// <summary>
		/// Has no parent-value label; on submit its text goes through the uniqueness check in
		/// ButtonSubmit_Click.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TextBoxShortKeyword;
		protected System.Web.UI.WebControls.Button ButtonSubmit;

		protected System.Web.UI.HtmlControls.HtmlForm Form1;
	
		/// <summary>
		/// InitializeComponent attaches AdminEditDef_Init before base.OnInit raises the Init event;
		/// if it were called afterwards, the handler would not run for this request.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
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
			this.Init += new System.EventHandler(this.AdminEditDef_Init);
		}

		/// <summary>
		/// Holds the default style sheet name until Page_Load replaces it with the section's
		/// StyleSheetURI.
		/// </summary>
		public string CssUrl = @"default.css";
		/// <summary>
		/// Builds the HTML for a parent-value label: a line break, the caption for a blank field,
		/// and the encoded text in bold; for example the text A&amp;B yields &lt;br&gt;空欄にした場合:
		/// &lt;strong&gt;A&amp;amp;B&lt;/strong&gt;.
		/// </summary>
		private string createAlterText(string text)
		{
			return("<br>空欄にした場合: <strong>" + Server.HtmlEncode(text) + "</strong>");			
		}
		/// <summary>
		/// Multi-line variant: StringReader.ReadLine splits on \r\n, \n or \r, and each line gets
		/// its own line break and bold run, so a\r\nb yields the caption followed by
		/// &lt;br&gt;&lt;strong&gt;a&lt;/strong&gt;&lt;br&gt;&lt;strong&gt;b&lt;/strong&gt;. An
		/// empty string yields the caption alone, since the first ReadLine returns null.
		/// </summary>
		private string  createAlterMultiLineText(string  text)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("<br>空欄にした場合: ");
			System.IO.StringReader sr = new System.IO.StringReader(text);
			while( true )
			{
				string  oneLine = sr.ReadLine();
				if( oneLine == null ) break;
				sb.Append("<br><strong>");
				sb.Append(Server.HtmlEncode(oneLine));
				sb.Append("</strong>");
			}
			return(sb.ToString());
		}

		/// <summary>
		/// Runs after AdminEditDef_Init has filled the controls; the access check is made on every
		/// request, including the postback that carries ButtonSubmit_Click, which fires after Load.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// 権限チェック
			Authorization.ConfirmAccessPermission(
				User.Identity.Name,
				URIQueryParser.ParseKeyword( Request.Params ) );

			// CSSリンク作成
			FullKeyword  fullKeyword = URIQueryParser.ParseKeyword( Request.Params );
			SectionDef  sectionDef = SectionDefManager.GetSectionDef(fullKeyword);
			this.CssUrl = sectionDef.StyleSheetURI;
		}

		/// <summary>
		/// Alterの初期化
		/// </summary>
		protected void AdminEditDef_Init(object sender, System.EventArgs e)
		{
			LabelPeruName.Text = "Amazon アソシエイトID"; 
			FullKeyword  fullKeyword = URIQueryParser.ParseKeyword( Request.Params );
			// Text boxes show the raw definition of this section, while the labels below draw on
			// the parent's SectionDef from GetParentKeyword.
			RawSectionDef  sectionDef = SectionDefManager.GetSectionDef(fullKeyword).GetRawSectionDef();
			SectionDef  parentSectionDef = SectionDefManager.GetSectionDef(fullKeyword.GetParentKeyword());

			// Label.Text is rendered as markup, so the keyword is HTML-encoded here; the
			// parent-value labels are encoded inside createAlterText and createAlterMultiLineText
			// instead.
			LabelKeyword.Text = Server.HtmlEncode(WriteLib.KeywordToHumanReadableString(fullKeyword));

			TextBoxTitle.Text = sectionDef.Title;
			LabelAlterTitle.Text = createAlterText( parentSectionDef.Title );

			// Checked only for MagML. Any other stored type shows unchecked, and saving an
			// unchecked box writes PlaneText, so such a type becomes PlaneText after a save.
			CheckBoxHeaderTextType.Checked = (sectionDef.HeadTextType == EBodyType.MagML);
			TextBoxHeadText.Text = sectionDef.HeadText;
			// Head text can span lines, so its parent value goes through createAlterMultiLineText.
			LabelAlterHeadText.Text = createAlterMultiLineText( parentSectionDef.HeadText );

			CheckboxFootTextType.Checked = (sectionDef.FootTextType == EBodyType.MagML);
			TextBoxFootText.Text = sectionDef.FootText;
			LabelAlterFootText.Text = createAlterText( parentSectionDef.FootText );

			TextBoxFootText.Text = sectionDef.FootText;
			LabelAlterFootText.Text = createAlterMultiLineText( parentSectionDef.FootText );

			TextBoxSystemMessageTitle.Text = sectionDef.SystemMessageTitle;
			LabelAlterSystemMessageTitle.Text = createAlterText( parentSectionDef.SystemMessageTitle );

			TextBoxNewContentsTitle.Text = sectionDef.NewContentsTitle;
			LabelAlterNewContentsTitle.Text = createAlterText( parentSectionDef.NewContentsTitle );

			TextBoxTopContentsTitle.Text = sectionDef.TopContentsTitle;
			LabelAlterTopContentsTitle.Text = createAlterText( parentSectionDef.TopContentsTitle );

			TextBoxTopKeywordsTitle.Text = sectionDef.TopKeywordsTitle;
			LabelAlterTopKeywordsTitle.Text = createAlterText( parentSectionDef.TopKeywordsTitle );
		
			TextBoxChildKeywordsTitle.Text = sectionDef.ChildKeywordsTitle;
			LabelAlterChildKeywordsTitle.Text = createAlterText( parentSectionDef.ChildKeywordsTitle );

			TextBoxContentsListTitle.Text = sectionDef.ContentsListTitle;
			LabelAlterContentsListTitle.Text = createAlterText( parentSectionDef.ContentsListTitle );

			TextBoxLinkTitle.Text = sectionDef.LinkTitle;
			LabelAlterLinkTitle.Text = createAlterText( parentSectionDef.LinkTitle );

			TextBoxAdminstratorMailAddress.Text = sectionDef.AdminstratorMailAddress;
			LabelAlterAdminstratorMailAddress.Text = createAlterText( parentSectionDef.AdminstratorMailAddress );

			TextBoxTitlePictureURI.Text = sectionDef.TitlePictureURI;
			LabelAlterTitlePictureURI.Text = createAlterText( parentSectionDef.TitlePictureURI );

			TextBoxStyleSheetURI.Text = sectionDef.StyleSheetURI;
			LabelAlterStyleSheetURI.Text = createAlterText( parentSectionDef.StyleSheetURI );
			
			TextBoxAdminstratorName.Text = sectionDef.AdminstratorName;
			LabelAlterAdminstratorName.Text = createAlterText( parentSectionDef.AdminstratorName );

			TextBoxAutoReportMailAddress.Text = sectionDef.AutoReportMailAddress;
			LabelAlterAutoReportMailAddress.Text = createAlterText( parentSectionDef.AutoReportMailAddress );

			TextBoxSmtpServerHostName.Text = sectionDef.SmtpServerHostName;
			LabelAlterSmtpServerHostName.Text = createAlterText( parentSectionDef.SmtpServerHostName );

			TextBoxPeruAssociateID.Text = sectionDef.PeruAssociateID;
			LabelAlterPeruAssociateID.Text = createAlterText( parentSectionDef.PeruAssociateID );

			TextBoxGoogleAdSenseID.Text = sectionDef.GoogleAdSenseID;
			LabelGoogleAdSenseID.Text = createAlterText( parentSectionDef.GoogleAdSenseID );

			TextBoxGoogleAdSenseSlot.Text = sectionDef.GoogleAdSenseSlot;
			LabelGoogleAdSenseSlot.Text = createAlterText( parentSectionDef.GoogleAdSenseSlot );

			TextBoxGamerTag.Text = sectionDef.GamerTag;
			LabelGamerTag.Text = createAlterText( parentSectionDef.GamerTag );

			TextBoxGoogleMapsKey.Text = sectionDef.GoogleMapsKey;
			LabelGoogleMapsKey.Text = createAlterText( parentSectionDef.GoogleMapsKey );

			// The short keyword is shown without a parent value.
			TextBoxShortKeyword.Text = sectionDef.ShortKeyword;
		}

		/// <summary>
		/// Builds AdminFn.aspx?msg=…&amp;kw=… with both parts URL-encoded; for a message OK and an
		/// encoded keyword a/b the target is AdminFn.aspx?msg=OK&amp;kw=a%2fb. Response.Redirect
		/// with only a URL ends the response, so code after a call to this method does not run.
		/// </summary>
		private void RedirectResult(string message,FullKeyword keyword)
		{
			System.Text.StringBuilder resultUrl = new System.Text.StringBuilder();
			resultUrl.Append("AdminFn.aspx");
			resultUrl.Append("?msg=");
			resultUrl.Append(Server.UrlEncode(message));
			resultUrl.Append("&kw=");
			resultUrl.Append(Server.UrlEncode(keyword.EncodedKeyword));
			Response.Redirect( resultUrl.ToString() );
		}

		/// <summary>
		/// Reloads the section's raw definition rather than keeping the object from Init, then
		/// overwrites each field with the posted control values; Page_Load's access check has
		/// already run for this postback.
		/// </summary>
		protected void ButtonSubmit_Click(object sender, System.EventArgs e)
		{
			FullKeyword  fullKeyword = URIQueryParser.ParseKeyword( Request.Params );
			RawSectionDef  sectionDef = SectionDefManager.GetSectionDef(fullKeyword).GetRawSectionDef();

			sectionDef.Title = TextBoxTitle.Text;
			// The check boxes choose only between MagML and PlaneText.
			sectionDef.HeadTextType = CheckBoxHeaderTextType.Checked ? EBodyType.MagML : EBodyType.PlaneText;
			sectionDef.HeadText = TextBoxHeadText.Text;
			sectionDef.FootTextType = CheckboxFootTextType.Checked ? EBodyType.MagML : EBodyType.PlaneText;
			sectionDef.FootText = TextBoxFootText.Text;
			sectionDef.SystemMessageTitle = TextBoxSystemMessageTitle.Text;
 			sectionDef.NewContentsTitle = TextBoxNewContentsTitle.Text;
			sectionDef.TopContentsTitle = TextBoxTopContentsTitle.Text;
			sectionDef.TopKeywordsTitle = TextBoxTopKeywordsTitle.Text;
			sectionDef.ChildKeywordsTitle = TextBoxChildKeywordsTitle.Text;
			sectionDef.ContentsListTitle = TextBoxContentsListTitle.Text;
			sectionDef.LinkTitle = TextBoxLinkTitle.Text;
			sectionDef.AdminstratorMailAddress = TextBoxAdminstratorMailAddress.Text;
			sectionDef.TitlePictureURI = TextBoxTitlePictureURI.Text;
			sectionDef.StyleSheetURI = TextBoxStyleSheetURI.Text;
			sectionDef.AdminstratorName = TextBoxAdminstratorName.Text;
			sectionDef.SmtpServerHostName = TextBoxSmtpServerHostName.Text;
			sectionDef.AutoReportMailAddress = TextBoxAutoReportMailAddress.Text;
			sectionDef.PeruAssociateID = TextBoxPeruAssociateID.Text;
			sectionDef.GoogleAdSenseID = TextBoxGoogleAdSenseID.Text;
			sectionDef.GoogleAdSenseSlot = TextBoxGoogleAdSenseSlot.Text;
			sectionDef.GamerTag = TextBoxGamerTag.Text;
			sectionDef.GoogleMapsKey = TextBoxGoogleMapsKey.Text;
			// The lookup runs only for a new, non-blank short name, so keeping the current name
			// never clashes with itself and clearing the box always passes. A taken name redirects
			// with an error message before Update is reached, so nothing from this submit is
			// written to disk.
			if( sectionDef.ShortKeyword != TextBoxShortKeyword.Text 
				&& TextBoxShortKeyword.Text != ""
				&& ShortKeywordFinder.IsShortKeyword(TextBoxShortKeyword.Text) )
			{
				// 短い名前が既に存在した場合は、変更しない
				RedirectResult( "短い名前 [" + TextBoxShortKeyword.Text + "] は既に使用されています。Webブラウザの「戻る」ボタンで戻って変更して下さい。", fullKeyword);
				return;
			}
			// Reached only when the name is unchanged, blank, or not already in use.
			sectionDef.ShortKeyword = TextBoxShortKeyword.Text;

			// ディスクに保存
			sectionDef.Update();

			// Success also goes through RedirectResult, so the result is shown on AdminFn.aspx for
			// the same keyword.
			RedirectResult( "変更しました。", fullKeyword );
		}
}
}
