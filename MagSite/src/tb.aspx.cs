/*
 * Accepts TrackBack pings POSTed to tb.aspx/<itemID> and answers each with a small XML reply from
 * writeTrackBackResponse. Page_Load takes the item ID from the path info, then turns away requests
 * that are not POST, carry a charset other than UTF-8, or lack title, excerpt, url or blog_name.
 * isSpam then fetches the sender's url and rejects the ping unless that page contains the item ID.
 * Under a lock on the content list the record is stored if the item exists, the success reply is
 * written, and sendAdministrator mails a report; each rejection writes its own error reply and
 * returns.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Net;
using System.Xml;

using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// Summary description for TrackBackPage.
	///	ドキュメントのURLを /tb.aspx/<itemID> に飛ばす必要あり
	/// </summary>
	public class TrackBackPage : System.Web.UI.Page, IRequiresSessionState
	{
		protected DefaultProfile Profile{ get{ return (DefaultProfile)Context.Profile; } }
		protected HttpApplication ApplicationInstance{ get{ return Context.ApplicationInstance; } }

		// 言及元ページは先頭からこの文字数(ISO-8859-1なのでバイト数)までを読む
		private const int  maxSourceLength = 1024 * 1024;

		private const string  spamRejectMessage = @"Trackback Spam Rejection: Your trackback may not include URL for our contents, so your request was rejected. 送信されたトラックバックには、対象となったコンテンツへのURLを検出できませんでした。そのため、リクエストはリジェクトされました。対象となったコンテンツへの参照(URL)を持たないURLからのリクエストはトラックバック スパムと見なし、受け付けない運用を行っています。";

		/// <summary>
		/// Rebuilds the content page URL from the request URL by replacing the last tb.aspx/ and
		/// keeping what follows as the id, so …/mag/tb.aspx/ABC becomes …/mag/Content.modf?id=ABC;
		/// without tb.aspx/ it returns unknown.
		/// </summary>
		private string  getContentUrl()
		{
			string  url = Request.Url.AbsoluteUri;
			int  pos = url.LastIndexOf("tb.aspx/");
			if( pos < 0 )
			{
				return "unknown";
			}

			string  baseUrl = url.Substring(0,pos);
			string  contentUrl = baseUrl + "Content.modf?id=" + url.Substring(pos + "tb.aspx/".Length);
			return contentUrl;
		}

		/// <summary>
		/// Mails a report of an accepted ping to the administrator address of the item's section,
		/// used as both sender and recipient, through that section's SMTP host and with no
		/// attachments.
		/// </summary>
		private void  sendAdministrator(ItemID  itemID,TrackBackRecord  record)
		{
			// 対象コンテンツの設定ドキュメント
			Item  item = ItemListManager.ContentList.GetItem(itemID);
			SectionDef  sectionDef = SectionDefManager.GetSectionDef(item.Keyword);

			// メール本文を作りましょう
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(sectionDef.Title);
			sb.Append("のコンテンツへのトラックバックを受信しました。\r\n");
			sb.Append("\r\n");
			sb.Append("●受信対象となったコンテンツ\r\n");
			sb.Append("ID: ");
			sb.Append(itemID.ToString());
			sb.Append("\r\n");
			sb.Append("URL: ");
			sb.Append(getContentUrl());
			sb.Append("\r\n");
			sb.Append("Subject: ");
			sb.Append(item.SubjectFull);
			sb.Append("\r\n");
			sb.Append("Keyword: ");
			sb.Append(WriteLib.KeywordToHumanReadableString(item.Keyword));
			sb.Append("\r\n");
			sb.Append("\r\n");
			sb.Append("●受信されたトラックバック内容\r\n");
			sb.Append("タイトル: ");
			sb.Append(record.Title);
			sb.Append("\r\n");
			sb.Append("サイト名: ");
			sb.Append(record.SiteName);
			sb.Append("\r\n");
			sb.Append("URL: ");
			sb.Append(record.Url);
			sb.Append("\r\n");
			sb.Append("IPアドレス: ");
			sb.Append(record.IpAddress.ToString());
			sb.Append("\r\n");
			sb.Append("概要: ");
			// The excerpt is wrapped into lines of up to 36 characters; an 80-character excerpt
			// gives lines of 36, 36 and 8.
			for(int  i=0; i<record.Excerpt.Length;)
			{
				// 36文字ずつ
				int  cutLength = Math.Min(36,record.Excerpt.Length - i);
				sb.Append( record.Excerpt.Substring(i,cutLength) );
				sb.Append("\r\n");
				i = i + cutLength;
			}
			sb.Append("\r\n");
			sb.Append("Powered by MagSite1 Version 0.92 (Beta-Test)");
			sb.Append("\r\n");

			MailSender.Send(
				sectionDef.AdminstratorMailAddress,			// To
				sectionDef.AdminstratorMailAddress,			// From
				sectionDef.Title + " トラックバック受信レポート" ,			// Subject
				sb.ToString(),		// Body
				sectionDef.SmtpServerHostName,				// Smtp server
				new string[] {}								// attached files
				);
		}

		/// <summary>
		/// Writes the TrackBack reply: error 0 for success, or error 1 with a message element. Each
		/// call writes a complete document, and callers return right after an error reply, so each
		/// request gets one document.
		/// </summary>
		private void  writeTrackBackResponse( bool errorState, string  message )
		{
			Response.ContentType = "application/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;
			System.Xml.XmlTextWriter  xw 
				= new System.Xml.XmlTextWriter( Response.OutputStream, System.Text.Encoding.UTF8);
			try
			{
				xw.WriteStartDocument();
				xw.Formatting = System.Xml.Formatting.Indented;

				xw.WriteStartElement("response");
				xw.WriteElementString("error", errorState ? "1" : "0");
				if( errorState )
				{
					xw.WriteElementString("message",message);
				}
				xw.WriteEndElement();

				xw.WriteEndDocument();
			}
			finally
			{
				xw.Flush();
			}
		}

		/// <summary>
		/// Returns the trimmed form value, or writes an error reply and returns an empty string.
		/// Whitespace-only counts as missing, and the caller must return on empty because the reply
		/// is already written.
		/// </summary>
		private string  simpleCheck(string  name)
		{
			if( Request[name] != null && Request[name].Trim().Length > 0 )
			{
				return Request[name].Trim();
			}
			writeTrackBackResponse(
				true, 
				@"パラメータ [" + name + @"]が指定されていません。TrackBack pingは受け付けられませんでした。");
			return string.Empty;
		}

		/// <summary>
		/// Only absolute http or https URLs are fetched. The page is decoded as ISO-8859-1 so each
		/// byte becomes one character, which lets an ASCII item ID be found whatever the page's
		/// real encoding; the ping is spam when the ID is absent. IOException and WebException
		/// become an error reply, and true always means a reply was written.
		/// </summary>
		private bool  isSpam(ItemID itemID,string url)
		{
			Uri  sourceUri;
			if( ! Uri.TryCreate(url, UriKind.Absolute, out sourceUri)
				|| ( sourceUri.Scheme != Uri.UriSchemeHttp && sourceUri.Scheme != Uri.UriSchemeHttps ) )
			{
				writeTrackBackResponse(
					true, 
					url + @"への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
				return true;
			}

			WebClient  client = new WebClient();
			client.Headers.Add("user-agent","MagSite1 Version 0.92 (Beta-Test)");
			bool  spamFound = false;
			try
			{
				using( System.IO.StreamReader  sr = new System.IO.StreamReader(
						   client.OpenRead(sourceUri),
						   System.Text.Encoding.GetEncoding("ISO-8859-1")
						   ) )
				{
					char[]  buffer = new char[maxSourceLength];
					// ReadBlock keeps reading until the buffer is full or the stream ends, so
					// content holds the whole page or its first maxSourceLength characters.
					string  content = new string(buffer, 0, sr.ReadBlock(buffer, 0, buffer.Length));
					spamFound = ( content.IndexOf( itemID.ID ) < 0 );
				}
			}
			catch(System.IO.IOException)
			{
				writeTrackBackResponse(
					true, 
					url + @"への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
				return true;
			}
			catch(WebException)
			{
				writeTrackBackResponse(
					true, 
					url + @"への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
				return true;
			}

			if(spamFound)
			{
				writeTrackBackResponse(
					true, 
					spamRejectMessage
					);
				return true;
			}

			return false;
		}

		/// <summary>
		/// TrackBack受信処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// itemIDの取得 /tb.aspx/<itemID>
			string  pathInfo = Request.PathInfo;
			// PathInfo /ABC becomes the ID text ABC; whether that item exists is checked later
			// under the lock.
			if( pathInfo.StartsWith("/") ) pathInfo = pathInfo.Substring(1);
			ItemID  itemID = new ItemID( pathInfo );

			// POSTエラーチェック
			if( Request.HttpMethod.ToUpper() != "POST" )
			{
				writeTrackBackResponse(true, 
					@"[" + Request.HttpMethod + "]リクエストを受信しました。POSTリクエストのみを受け付けます。TrackBack pingは受け付けられませんでした。");
				return;
			}

			// charsetチェック
			if( Request["charset"] != null && Request["charset"].Trim().Length > 0 )
			{
				string  charset = Request["charset"].Trim();
				// The comparison ignores case, so utf-8 passes; a missing or blank charset is
				// accepted as well.
				if( charset.ToUpper() != "UTF-8" )
				{
					writeTrackBackResponse(true, 
						@"charset=[" + charset + @"]のリクエストを受信しました。UTF-8のみを受け付けます。TrackBack pingは受け付けられませんでした。");
					return;
				}
			}

			// パラメータチェック
			string  title = simpleCheck("title");
			if( title == string.Empty ) return;
			string  excerpt = simpleCheck("excerpt");
			if( excerpt == string.Empty ) return;
			string  returnUrl = simpleCheck("url");
			if( returnUrl == string.Empty ) return;
			string  siteName = simpleCheck("blog_name");
			if( siteName == string.Empty ) return;

			// データベースに保存するクラス インスタンスを作成
			if( isSpam(itemID,returnUrl) ) return;	// スパム拒絶
			TrackBackRecord  trackBackRecord
				= new TrackBackRecord(
					itemID,						// 対象記事のID
					title,						// タイトル
					excerpt,					// 概説
					returnUrl,					// 返信いただいたURL
					siteName,					// インデックス化されるブログ名
					IPAddress.Parse(Request.UserHostAddress),		// IPアドレス
					System.DateTime.Now			// 送信日時
					);

			// 対象ページとともに格納(存在しないページの場合は、存在しないことをレスポンスに書き込んで終了)
			lock(ItemListManager.ContentList)
			{
				if( ! ItemListManager.ContentList.IsExist(itemID) )
				{
					writeTrackBackResponse(true, 
						@"ID: [" + pathInfo + @"]は存在しません。TrackBack pingは受け付けられませんでした。");
					return;
				}
				TrackBackRecordManager.AddRecord( itemID, trackBackRecord );
			}

			// 通常応答
			writeTrackBackResponse(false,"");

			// LOG出力
			sendAdministrator( itemID, trackBackRecord );
		}

		#region Web フォーム デザイナで生成されたコード 
		override protected void OnInit(EventArgs e)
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

		}
		#endregion
	}
}
