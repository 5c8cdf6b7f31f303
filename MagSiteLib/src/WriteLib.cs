/*
 * Shared helpers for writing pages. It turns keywords into display strings and builds relative and
 * absolute URLs carrying the kw, id and fn parameters. It writes footers and link lists through
 * the NestedHtmlWriter objects and assembles a preview XHTML string. Most URL builders go through
 * BuildKeywordParameter, which URL-encodes the keyword's encoded form. GetAdditionalTitle fetches
 * product XML through QueryPeruAsin for each representative code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;
using NestedHtmlWriter;

namespace MagSiteLib
{
	/// <summary>
	/// ページを書くための共通の部品と、URLの組み立て。
	/// </summary>
	public class WriteLib
	{
		/// <summary>
		/// Marks the root in every display form and in the first link that WriteKeyword writes.
		/// </summary>
		private const string rootMark = "▲";
		private const string separator = "→";
		/// <summary>
		/// Namespace expected in the product XML; a response in any other namespace yields no
		/// titles.
		/// </summary>
		private const string peruNamespace = "http://webservices.amazon.com/AWSECommerceService/2009-03-31";

		/// <summary>
		/// キーワードの表示形式。例: ▲→A→B (▲はルート)。NoKeywordは空文字列。
		/// </summary>
		public static string KeywordToHumanReadableString(FullKeyword keyword)
		{
			if (keyword.IsNoKeyword())
				return "";
			// The keyword A, B gives ▲→A→B; the root keyword, which has no parts, gives just ▲.
			StringBuilder sb = new StringBuilder(rootMark);
			foreach (string s in keyword.Keywords)
				sb.Append(separator).Append(s);
			return sb.ToString();
		}

		/// <summary>
		/// キーワードの短い表示形式。最後の段、ルートなら▲。
		/// </summary>
		public static string KeywordToShortHumanReadableString(FullKeyword keyword)
		{
			if (keyword.IsNoKeyword())
				return "";
			string[] keywords = keyword.Keywords;
			// The root, with no parts, shows ▲; otherwise only the last part is shown, so A→B
			// shows B.
			return keywords.Length == 0 ? rootMark : keywords[keywords.Length - 1];
		}

		/// <summary>
		/// キーワードを▲→A→Bの形で、段ごとに linkPage?kw=... へのリンクにして書く。
		/// </summary>
		public static void WriteKeyword(NhInline inline, FullKeyword keyword, string linkPage, string userName)
		{
			string[] keywords = keyword.Keywords;
			// The loop runs once more than there are parts so that the root link comes first; step
			// n links to the first n parts, so for A, B the links point at the root, at A and at
			// A→B.
			for (int n = 0; n <= keywords.Length; n++) {
				// Array.Copy takes the first n parts to build each ancestor keyword.
				string[] upper = new string[n];
				Array.Copy(keywords, upper, n);
				if (n > 0)
					inline.WriteText(separator);
				inline.WriteAText(linkPage + "?" + BuildKeywordParameter(new FullKeyword(upper)), n == 0 ? rootMark : keywords[n - 1]);
			}
		}

		public static void WriteHrefAttr(NhA a, FullKeyword keyword, string page)
		{
			a.WriteAttribute("href", page + "?" + BuildKeywordParameter(keyword));
		}

		public static void WriteHrefAttr(NhA a, FullKeyword keyword, ItemID id, string page, string fn)
		{
			a.WriteAttribute("href", buildFnUrl(keyword, id, page, fn));
		}

		public static void WriteHrefAttr(NhA a, FullKeyword keyword, ItemID id, string page, string fn, string extraName, string extraValue)
		{
			// Only the extra value is URL-encoded; the extra name is inserted as given.
			a.WriteAttribute("href", buildFnUrl(keyword, id, page, fn) + "&" + extraName + "=" + HttpUtility.UrlEncode(extraValue));
		}

		private static string buildFnUrl(FullKeyword keyword, ItemID id, string page, string fn)
		{
			// The id is written without encoding and left out entirely for NoItem.
			return page + "?fn=" + HttpUtility.UrlEncode(fn) + "&" + BuildKeywordParameter(keyword)
				+ (id.IsNoItem() ? "" : "&id=" + id.ID);
		}

		/// <summary>
		/// リクエストと同じフォルダにある page の絶対URL。query (「?」なし) が空でなければ付ける。
		/// </summary>
		public static string CreateMyUri(Uri requestUrl, string page, string query)
		{
			// page is resolved against the request URL and replaces its last path segment: a
			// request to /site/a.aspx with the page Content.modf gives /site/Content.modf.
			string uri = new Uri(requestUrl, page).AbsoluteUri;
			return query.Length == 0 ? uri : uri + "?" + query;
		}

		public static string BuildKeywordParameter(FullKeyword keyword)
		{
			return "kw=" + HttpUtility.UrlEncode(keyword.EncodedKeyword);
		}

		public static string BuildContentAbsoluteUrl(Uri requestUrl, ItemID id)
		{
			// The absolute content URL that TrackBack pings send for an item.
			return CreateMyUri(requestUrl, "Content.modf", "id=" + id.ID);
		}

		public static string BuildUrlToAdminMainPage(FullKeyword keyword)
		{
			// Relative to the current folder, like the other admin links here.
			return "Admin.aspx?" + BuildKeywordParameter(keyword);
		}

		public static string BuildUrlToSendingTrackBackProcedure(AWebProcedureFramework.WebProcItem proc, ItemID id)
		{
			// The procedure name is URL-encoded; the id is inserted raw.
			return "AdminFn.aspx?fn=proc&proc=" + HttpUtility.UrlEncode(proc.Name) + "&id=" + id.ID;
		}

		/// <summary>
		/// 添付ファイルのURL。幅0なら元のファイル、それ以外はその幅に縮小したファイル。
		/// </summary>
		public static string CreateAttachedFileURI(ItemID id, string fileName, int width)
		{
			// Width 0 points under attach/; any other width points under resize/ with the width as
			// a folder. Only the file name is path-encoded.
			if (width == 0)
				return "attach/" + id.ID + "/" + HttpUtility.UrlPathEncode(fileName);
			return "resize/" + id.ID + "/" + width.ToString() + "/" + HttpUtility.UrlPathEncode(fileName);
		}

		/// <summary>
		/// 水平線の代わりに、class "hr" の段落を書く。
		/// </summary>
		public static void WriteHorizontalLine(NhBlock b)
		{
			using (NhP p = b.CreateP()) {
				// The class lets a style sheet show this paragraph as a rule.
				p.WriteClassAttr("hr");
				p.WriteText("――――――――――――――――――――");
			}
		}

		public static void WriteNormalFooter(NhBlock b, FullKeyword keyword)
		{
			using (NhP p = b.CreateP()) {
				p.WriteText("[");
				p.WriteAText("default.modf?" + BuildKeywordParameter(keyword), KeywordToHumanReadableString(keyword) + "のページへ戻る");
				p.WriteText("]");
			}
		}

		public static void WriteAdminFooter(NhBlock b, FullKeyword keyword)
		{
			using (NhP p = b.CreateP()) {
				p.WriteText("[");
				// NoKeyword is replaced by the root keyword, so the link always carries a keyword.
				p.WriteAText(BuildUrlToAdminMainPage(keyword.IsNoKeyword() ? FullKeyword.RootKeyword : keyword), "管理ページへ戻る");
				p.WriteText("] [");
				p.WriteAText("AdminFn.aspx?fn=signout", "サインアウト");
				p.WriteText("]");
			}
		}

		/// <summary>
		/// 見出しと、1段下のキーワードへのリンクの一覧を書く。下位キーワードがなければ何も書かない。
		/// </summary>
		public static void WriteChildKeywordsList(FullKeyword keyword, NhQuickDocument doc, string title, string linkPage, string userName)
		{
			FullKeyword[] children = ItemListManager.ContentList.GetOneLevelSubKeywordList(keyword);
			// No heading is written when there are no children.
			if (children.Length == 0)
				return;
			// Sorted with FullKeyword's own comparison before being written.
			Array.Sort(children);
			doc.B.WriteHxText(2, title);
			using (NhP p = doc.B.CreateP()) {
				foreach (FullKeyword child in children) {
					p.WriteText("[");
					p.WriteAText(linkPage + "?" + BuildKeywordParameter(child), KeywordToShortHumanReadableString(child));
					p.WriteText("] ");
				}
			}
		}

		/// <summary>
		/// Pic.aspx で表示する大きさを選ぶリンク。縮小済みの幅 (ディスクにあるもの) と元のサイズ。
		/// </summary>
		public static void CreatePictureSizeMenuItem(NhP p, ItemID id, Item.AttachedFile file, string returnUrl)
		{
			List<int> widths = new List<int>();
			string resizeDir = FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(id);
			// Only widths whose folder holds a file of this name are offered; folders with
			// non-numeric names are ignored.
			if (Directory.Exists(resizeDir)) {
				foreach (string dir in Directory.GetDirectories(resizeDir)) {
					int width;
					if (int.TryParse(Path.GetFileName(dir), out width) && File.Exists(Path.Combine(dir, file.FileName)))
						widths.Add(width);
				}
			}
			widths.Sort();
			// The original width is appended after sorting, so it always comes last and gets the
			// maximum label.
			widths.Add(file.PixelSize.Width);
			// The return URL is passed along only when one is given.
			string ret = returnUrl.Length == 0 ? "" : "&ret=" + HttpUtility.UrlEncode(returnUrl);
			for (int i = 0; i < widths.Count; i++) {
				p.WriteText(" [");
				p.WriteAText("Pic.aspx?id=" + id.ID + "&no=" + file.Number.ToString() + "&w=" + widths[i].ToString() + ret,
					i == widths.Count - 1 ? "最大" : "幅" + widths[i].ToString());
				p.WriteText("]");
			}
		}

		/// <summary>
		/// アイテムのカテゴリ名の一覧 (重複なし)。
		/// </summary>
		public static ArrayList CreateCategoryFullList(Item item, ArrayList names)
		{
			ArrayList list = new ArrayList();
			// Keeps the first occurrence of each name in order; Contains compares strings by
			// value.
			foreach (string name in names) {
				if (!list.Contains(name))
					list.Add(name);
			}
			return list;
		}

		public static string BuildSubject(string subject, string additionalTitle)
		{
			// An empty extra title leaves the subject unchanged; otherwise the two are joined by
			// one space.
			return additionalTitle.Length == 0 ? subject : subject + " " + additionalTitle;
		}

		/// <summary>
		/// 代表ASINの商品名をつないだもの。アソシエイトIDが "*" (未設定) なら空文字列。
		/// </summary>
		public static string GetAdditionalTitle(Item item, string peruAssociateID)
		{
			// "*" short-circuits before any web request is made.
			if (peruAssociateID == "*")
				return "";
			GetPeruAsinDocument getDocument = new GetPeruAsinDocument(QueryPeruAsin.GetItemDocument);
			List<string> titles = new List<string>();
			foreach (string asin in item.RepresentPeruAsin) {
				// One synchronous web request per representative code; a failing request throws
				// out of this method.
				XmlDocument doc = getDocument(asin, peruAssociateID);
				XmlNamespaceManager nsm = new XmlNamespaceManager(doc.NameTable);
				nsm.AddNamespace("p", peruNamespace);
				// A code whose XML has no Title is skipped rather than adding an empty entry.
				XmlNode title = doc.SelectSingleNode("//p:ItemAttributes/p:Title", nsm);
				if (title != null)
					titles.Add(title.InnerText);
			}
			// Titles X and Y give "X / Y"; no titles give "".
			return String.Join(" / ", titles.ToArray());
		}

		/// <summary>
		/// AdminWrite のプレビュー。タイトル、日付、キーワード、本文、添付ファイル、ASINコード。
		/// </summary>
		public static string BuildPreviewXhtmlFragment(ItemID id, string subject, DateTime date, FullKeyword keyword, string body, Item.AttachedFile[] files, List<string> asins, bool isXhtml)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<div class=\"preview\">\r\n");
			sb.Append("<h2>").Append(HttpUtility.HtmlEncode(subject)).Append("</h2>\r\n");
			// The date uses the invariant culture, so the output does not depend on the server's
			// culture.
			sb.Append("<p>").Append(HttpUtility.HtmlEncode(date.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + " キーワード: " + KeywordToHumanReadableString(keyword))).Append("</p>\r\n");
			sb.Append("<div class=\"body\">\r\n");
			// An XHTML body is inserted as is; a text body is HTML-encoded, and each line break
			// becomes a br.
			if (isXhtml)
				sb.Append(body);
			else
				sb.Append(HttpUtility.HtmlEncode(body.Replace("\r\n", "\n")).Replace("\n", "<br />\r\n"));
			sb.Append("\r\n</div>\r\n");
			foreach (Item.AttachedFile f in files) {
				// The URI is HTML-encoded because it sits inside an attribute.
				sb.Append("<p>添付ファイル: <a href=\"").Append(HttpUtility.HtmlEncode(CreateAttachedFileURI(id, f.FileName, 0))).Append("\">")
					.Append(HttpUtility.HtmlEncode(f.ToString())).Append("</a></p>\r\n");
			}
			// The ASIN paragraph appears only when there is at least one code.
			if (asins.Count > 0)
				sb.Append("<p>ASIN: ").Append(HttpUtility.HtmlEncode(String.Join(", ", asins.ToArray()))).Append("</p>\r\n");
			sb.Append("</div>\r\n");
			return sb.ToString();
		}
	}
}
