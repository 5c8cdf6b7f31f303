/*
 * Admin procedure that posts the item's title, digest, absolute URL and blog name as form data to
 * each waiting TrackBack URL of the item. It records each outcome on the item and writes a result
 * page. Callers reach it through its one static instance, because the constructor is private.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using AWebProcedureFramework;
using NestedHtmlWriter;

namespace MagSiteLib
{
	/// <summary>
	/// TrackBack ping送信の手続き (AdminFn.aspx?fn=proc&amp;proc=...&amp;id=コンテンツID)
	/// </summary>
	public class TrackBackProcedure : WebProcItem
	{
		/// <summary> TrackBack ping送信の手続き </summary>
		public static readonly WebProcItem TrackBackSendWebProcItem = new TrackBackProcedure();

		private TrackBackProcedure()
		{
		}

		/// <summary>
		/// TrackBack ping を1つ送信する
		/// </summary>
		/// <param name="url">TrackBack ping URL</param>
		/// <param name="data">送信するフォームデータ</param>
		/// <returns>受信側が &lt;error&gt;0&lt;/error&gt; を返したら真</returns>
		private static bool send(string url, string data)
		{
			Uri uri;
			// Only absolute http or https URLs are sent; anything else counts as a failure without
			// any request being made.
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
				return false;
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Encoding = Encoding.UTF8;
					client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=utf-8";
					// Success depends only on the response body containing an error element whose
					// value is 0, with whitespace allowed around it.
					return Regex.IsMatch(client.UploadString(uri, data), @"<error>\s*0\s*</error>");
				}
			}
			catch (WebException)
			{
				return false;
			}
			catch (IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// 送信待ちのTrackBack ping URLすべてに送信し、結果のページを書き出す
		/// </summary>
		protected override void Process(HttpRequest request, AppendHttpResponseHeader appendHeader, TextWriter output, Page page)
		{
			Item item = GeneralContentsHandler.GetItem(URIQueryParser.ParseID(request.Params));
			// The form body is built once and sent unchanged to every URL.
			string data = "title=" + HttpUtility.UrlEncode(item.SubjectFull)
				+ "&excerpt=" + HttpUtility.UrlEncode(item.GetDigestText())
				+ "&url=" + HttpUtility.UrlEncode(WriteLib.BuildContentAbsoluteUrl(request.Url, item.ItemID))
				+ "&blog_name=" + HttpUtility.UrlEncode(SectionDefManager.GetSectionDef(item.Keyword).Title);
			using (NhQuickDocument doc = new MyOutputDocument(output, "TrackBack ping送信", item.Keyword))
			{
				doc.B.WriteHxText(1, "TrackBack ping送信");
				doc.B.WritePText("タイトル: " + item.SubjectFull);
				if (item.GetWaitingTrackBackUrls().Count == 0)
					doc.B.WritePText("送信待ちのTrackBack ping URLはありません。");
				foreach (string url in item.GetWaitingTrackBackUrls())
				{
					bool sent = send(url, data);
					// The URL is moved and the item saved together under the item's lock, once per
					// URL, so each result is stored before the next send begins.
					lock (item)
					{
						item.MoveWaitingTrackBackUrl(url, sent);
						item.Update();
					}
					using (NhP p = doc.B.CreateP())
					{
						if (sent)
							p.WriteText("送信しました: " + url);
						else
						{
							// A failed URL gets a link to the delete confirmation function for
							// that URL.
							p.WriteText("送信に失敗しました (ペンディングに移しました): " + url + " [");
							p.WriteAText("AdminFn.aspx?fn=deltbreqconf&id=" + item.ItemID + "&url=" + HttpUtility.UrlEncode(url), "このURLを削除する");
							p.WriteText("]");
						}
					}
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					p.WriteAText(WriteLib.BuildUrlToAdminMainPage(item.Keyword), "管理ページに戻る");
					p.WriteText("]");
				}
			}
		}
	}
}
