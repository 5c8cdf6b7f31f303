/*
 * Drives the running site over HTTP with the test Browser, against data that SitePreparation wrote
 * before the site started. It checks redirects, the sitemap, RSS, TrackBack reception, the
 * message-to-author form, the picture page and master sign-in. Mail checks read the pickup
 * directory: each test lists it before acting and then expects exactly one new .eml file, or none
 * when the site refuses. Being in the "site" collection, the class shares one started site with
 * the other site tests, and xUnit does not run them in parallel with one another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The public pages, on the running site.
	/// </summary>
	[Collection("site")]
	public class PageTests
	{
		[Fact]
		public void RedirectPagesGoToTheModfPageWithTheQuery()
		{
			Browser browser = new Browser();
			// Browser does not follow redirects by itself, so Location is checked directly. Each
			// old .aspx address must redirect to its .modf page with the query kept.
			Assert.EndsWith("default.modf?kw=-", browser.Get("default.aspx?kw=-").Location);
			Assert.EndsWith("Content.modf?id=" + SitePreparation.Older, browser.Get("Content.aspx?id=" + SitePreparation.Older).Location);
			Assert.EndsWith("List.modf?kw=-&p=2", browser.Get("List.aspx?kw=-&p=2").Location);
		}

		[Fact]
		public void SiteMapListsPublishedItemsWithLastmod()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(new Browser().Get("SiteMap.aspx").Body);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("s", "http://www.sitemaps.org/schemas/sitemap/0.9");
			// The XPath picks the url entry whose loc is the full address of the older item's
			// content page.
			XmlNode url = doc.SelectSingleNode("//s:url[s:loc='" + Browser.Base + "Content.modf?id=" + SitePreparation.Older + "']", ns);
			Assert.NotNull(url);
			// lastmod must start with a full date and time in the year-month-dayThh:mm:ss form.
			Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d", url.SelectSingleNode("s:lastmod", ns).InnerText);
		}

		[Fact]
		public void RssListsTheKeywordsNewestItemsWithSubKeywords()
		{
			XmlDocument doc = new XmlDocument();
			// The keyword goes in its encoded form and is URL-encoded once more for the query
			// string.
			doc.LoadXml(new Browser().Get("rss.aspx?kw=" + System.Web.HttpUtility.UrlEncode(SitePreparation.Keyword.EncodedKeyword)).Body);
			XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("r", "http://purl.org/rss/1.0/");
			string titles = "";
			// Titles are joined with "|" so that each Contains check matches a whole title, not
			// part of a longer one.
			foreach (XmlNode title in doc.SelectNodes("//r:item/r:title", ns))
				titles += title.InnerText + "|";
			Assert.Contains("新しい記事|", titles);
			Assert.Contains("古い記事|", titles);
		}

		private static string[] mails()
		{
			return Directory.GetFiles(FileLayout.GetMailPickupDirectoryName(), "*.eml");
		}

		/// <summary>
		/// The body of the one mail sent since the list was taken (base64 as the site writes it).
		/// </summary>
		private static string newMail(string[] before)
		{
			// The set difference against the earlier listing, with Assert.Single, fails both on a
			// missing mail and on an extra one.
			string[] added = mails().Except(before).ToArray();
			Assert.Single(added);
			string text = File.ReadAllText(added[0]);
			Assert.Contains("Content-Transfer-Encoding: base64", text);
			// The body is taken from after the first blank line (CRLF CRLF) as one base64 block
			// and decoded as UTF-8.
			return Encoding.UTF8.GetString(Convert.FromBase64String(text.Substring(text.IndexOf("\r\n\r\n") + 4)));
		}

		private static Page ping(ItemID target, string source)
		{
			// The url field names a page under the older item's attach folder. The spam test
			// relies on which item that page names.
			return new Browser().Post("tb.aspx/" + target, new FormUrlEncodedContent(new Dictionary<string, string> {
				{ "title", "言及した記事" }, { "excerpt", "概要の文" }, { "blog_name", "よそのブログ" },
				{ "url", Browser.Base + "attach/" + SitePreparation.Older + "/" + source } }));
		}

		[Fact]
		public void TrackBackPingIsStoredAndReportedByMail()
		{
			string[] before = mails();
			// An error value of 0 means accepted: the ping is stored in the target's TrackBack
			// file and reported by one mail.
			Assert.Contains("<error>0</error>", ping(SitePreparation.Pinged, "source.html").Body);
			Assert.Contains("よそのブログ", File.ReadAllText(FileLayout.GetTrackBackFileName(SitePreparation.Pinged)));
			string mail = newMail(before);
			Assert.Contains("のコンテンツへのトラックバックを受信しました。", mail);
			Assert.Contains("タイトル: 言及した記事", mail);
			Assert.Contains("ID: " + SitePreparation.Pinged, mail);
		}

		[Fact]
		public void TrackBackPingFromAPageNotNamingTheItemIsRefusedAsSpam()
		{
			string[] before = mails();
			// source.html names Pinged, not Older
			Page page = ping(SitePreparation.Older, "source.html");
			// The refusal answers with error 1 and a rejection text, writes no TrackBack file and
			// sends no mail.
			Assert.Contains("<error>1</error>", page.Body);
			Assert.Contains("Trackback Spam Rejection", page.Body);
			Assert.False(File.Exists(FileLayout.GetTrackBackFileName(SitePreparation.Older)));
			Assert.Equal(before, mails());
		}

		[Fact]
		public void MessageToAuthorIsMailedAndAnEmptyBodyIsRefused()
		{
			Browser browser = new Browser();
			// The form is fetched with the item's content page as Referer.
			Page form = browser.Get("toauthor.aspx?id=" + SitePreparation.Message, Browser.Base + "Content.modf?id=" + SitePreparation.Message);
			Assert.Contains("著者宛", form.Body);
			string[] before = mails();

			// A body of a single space counts as empty: the refusal message shows and no mail is
			// written.
			Page refused = browser.Submit(form, "ButtonB01", new Dictionary<string, string> { { "TextBoxA03", " " } });
			Assert.Contains("本文に何も入力されていません。", refused.Body);
			Assert.Equal(before, mails());

			// Submitted from the first form page again, so its hidden fields are reused.
			Page sent = browser.Submit(form, "ButtonB01", new Dictionary<string, string> {
				{ "TextBoxA01", "読者" }, { "TextBoxA02", "reader@example.com" }, { "TextBoxA03", "感想をお送りします。" } });
			Assert.Contains("メッセージの送信を完了しました。", sent.Body);
			string mail = newMail(before);
			Assert.Contains("のコンテンツにコメントが送信されました。", mail);
			Assert.Contains("ID: " + SitePreparation.Message, mail);
			Assert.Contains("感想をお送りします。", mail);
		}

		[Fact]
		public void PicShowsTheResizedPictureWithItsSizeMenu()
		{
			Browser browser = new Browser();
			string id = SitePreparation.Picture.ID;
			// Decoding turns &amp; in the links into &, so the expected strings can use plain
			// query syntax.
			string body = WebUtility.HtmlDecode(browser.Get("Pic.aspx?id=" + id + "&no=1&w=320").Body);
			Assert.Contains("src=\"resize/" + id + "/320/photo.png\"", body);
			Assert.Contains("<a href=\"Content.modf?id=" + id + "\">戻る</a>", body);
			// Each size link carries its width and a ret value URL-encoded back to the content
			// page. 800 is labelled as the maximum rather than by its width.
			string link = "<a href=\"Pic.aspx?id=" + id + "&no=1&w=", ret = "&ret=Content.modf%3fid%3d" + id + "\">";
			foreach (string w in new[] { "160", "320", "640" })
				Assert.Contains(link + w + ret + "幅" + w + "</a>", body);
			Assert.Contains(link + "800" + ret + "最大</a>", body);
			Assert.Equal(HttpStatusCode.OK, browser.Get("resize/" + id + "/320/photo.png").Status);
			// A ret naming a javascript: address must not come out as a link target.
			Assert.DoesNotContain("href=\"javascript:", browser.Get("Pic.aspx?id=" + id + "&no=1&ret=javascript:history.back()").Body);
		}

		[Fact]
		public void MasterSignsInAndOut()
		{
			Browser browser = new Browser();
			// Without a session Admin redirects to Login; the same check after signout shows the
			// session was dropped.
			Assert.Contains("Login.aspx", browser.Get("Admin.aspx").Location);
			Assert.Contains("の管理ページ", browser.SignIn("master", "magsite", "Admin.aspx").Body);
			Assert.EndsWith("default.modf", browser.Get("AdminFn.aspx?fn=signout").Location);
			Assert.Contains("Login.aspx", browser.Get("Admin.aspx").Location);
		}
	}
}
