/*
 * Checks the admin TrackBack sending flow against a local HttpListener that acts as the remote
 * receivers. Prepare runs before the site starts and writes a section title and two published
 * items. The first item has three waiting URLs: a path answering success, a path answering an
 * error, and a port with nothing listening. The second item has two pending URLs. One test signs
 * in, starts sending, follows the redirects to the result page, and reads the item file to see
 * where each URL ended up. The other uses the edit page's buttons to resend and delete pending
 * URLs.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// TrackBack ping sending from the admin pages, to a receiver on 127.0.0.1.
	/// </summary>
	[Collection("site")]
	public class SendingTests
	{
		/// <summary>
		/// Static so that the Prepare run before the site and the tests later share the same
		/// keyword, IDs and URLs.
		/// </summary>
		private static FullKeyword keyword;
		private static ItemID sending, editing;
		private static int port;
		private static string ok, ng, closed, p1, p2;

		/// <summary>
		/// Makes this class's data before the site starts.
		/// </summary>
		internal static void Prepare()
		{
			keyword = TestData.NewKeyword("send");
			RawSectionDef raw = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			raw.Title = "送信ブログ";
			raw.Update();
			port = freePort();
			string receiver = "http://127.0.0.1:" + port + "/";
			ok = receiver + "ok";
			ng = receiver + "ng";
			// This second port is found free and then left unused, so a ping to it is expected to
			// fail to connect.
			closed = "http://127.0.0.1:" + freePort() + "/tb";
			p1 = receiver + "p1";
			p2 = receiver + "p2";

			// The body holds two spaces; the excerpt sent is expected with one, so the run of
			// spaces is collapsed on sending.
			sending = TestData.Publish(new DateTime(2011, 6, 22, 9, 0, 0), keyword, "送る記事", EBodyType.PlaneText, "送る  本文");
			Item item = ItemListManager.ContentList.GetItem(sending);
			foreach (string url in new[] { ok, ng, closed })
				item.AddWaitingTrackBackUrl(url);
			item.Update();

			editing = TestData.Publish(new DateTime(2011, 6, 22, 10, 0, 0), keyword, "保留のある記事", EBodyType.PlaneText, "本文");
			item = ItemListManager.ContentList.GetItem(editing);
			foreach (string url in new[] { p1, p2 }) {
				item.AddWaitingTrackBackUrl(url);
				// Moving with false sends each URL to pending, so this item starts with two
				// pending URLs and none waiting.
				item.MoveWaitingTrackBackUrl(url, false);
			}
			item.Update();
		}

		private static int freePort()
		{
			// Port 0 lets the system choose a free loopback port. Stopping the listener releases
			// it, so the number is only free at that moment.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int free = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return free;
		}

		/// <summary>
		/// The TrackBack receiver: "/ok" answers success, other paths an error; keeps each path's posted form.
		/// </summary>
		private static HttpListener receive(Dictionary<string, string> posts)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			ThreadPool.QueueUserWorkItem(delegate {
				try {
					while (true) {
						// GetContext blocks until a request arrives. Closing the listener makes it
						// throw, which ends the loop through the catch.
						HttpListenerContext c = listener.GetContext();
						using (StreamReader r = new StreamReader(c.Request.InputStream))
							lock (posts)
								posts[c.Request.Url.AbsolutePath] = r.ReadToEnd();
						byte[] answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\"?><response><error>"
							+ (c.Request.Url.AbsolutePath == "/ok" ? "0" : "1") + "</error></response>");
						c.Response.ContentType = "text/xml";
						c.Response.OutputStream.Write(answer, 0, answer.Length);
						c.Response.Close();
					}
				}
				catch (Exception) {
					// stopped
				}
			});
			return listener;
		}

		private static Item read()
		{
			// Builds the Item straight from its content file, so it sees what the site wrote.
			return new Item(FileLayout.GetContentFileName, sending, keyword, delegate { });
		}

		private static string href(Page page, string text)
		{
			Match m = Regex.Match(page.Body, "<a href=\"([^\"]*)\">" + Regex.Escape(text) + "</a>");
			Assert.True(m.Success, text + " not in " + page.Body);
			// Decoded so that &amp; in a link's query becomes & before the link is requested.
			return HttpUtility.HtmlDecode(m.Groups[1].Value);
		}

		[Fact]
		public void ProcSendsWaitingUrlsAndAFailedOneCanBeDeleted()
		{
			Dictionary<string, string> posts = new Dictionary<string, string>();
			Browser browser = Browser.Master();
			Page result;
			HttpListener listener = receive(posts);
			try {
				// The listener must stay open while Follow runs the redirects that do the sending.
				// The finally closes it even when an assert fails.
				Page wait = browser.Get("AdminFn.aspx?fn=tbwait&id=" + sending);
				Assert.Contains("fn=tbgo", wait.Location);
				result = browser.Follow(wait);
			}
			finally {
				listener.Close();
			}
			Assert.Contains("fn=proc", result.Url);
			Assert.Contains("送信しました: " + ok, result.Body);
			Assert.Contains("送信に失敗しました (ペンディングに移しました): " + ng, result.Body);
			Assert.Contains("送信に失敗しました (ペンディングに移しました): " + closed, result.Body);
			Item item = read();
			Assert.Empty(item.GetWaitingTrackBackUrls());
			Assert.Equal(new[] { ok }, item.GetAlreadySentTrackBackUrls());
			// The URL that answered 0 moves to already sent. The error answer and the failed
			// connection both go to pending, in their original order, and waiting ends empty.
			Assert.Equal(new[] { ng, closed }, item.GetPendingTrackBackUrls());

			// The receiver stored the raw post body for "/ok", which parses as form fields.
			NameValueCollection form = HttpUtility.ParseQueryString(posts["/ok"]);
			Assert.Equal("送る記事", form["title"]);
			Assert.Equal("送る 本文", form["excerpt"]);
			Assert.Equal(Browser.Base + "Content.modf?id=" + sending, form["url"]);
			Assert.Equal("送信ブログ", form["blog_name"]);

			// the first "delete" link is the first failed URL
			Page confirm = browser.Get(href(result, "このURLを削除する"));
			Assert.Contains("削除するURL: " + ng, confirm.Body);
			// The confirmation page alone changes nothing; the pending list is unchanged until the
			// second link is followed.
			Assert.Equal(new[] { ng, closed }, read().GetPendingTrackBackUrls());
			Page deleted = browser.Get(href(confirm, "本当に削除する"));
			Assert.Contains("TrackBack ping URLは正常に削除されました", deleted.Body);
			Assert.Equal(new[] { closed }, read().GetPendingTrackBackUrls());
			Assert.Contains("fn=proc", href(deleted, "TrackBack ping送信を続ける"));
		}

		[Fact]
		public void AdminWriteResendsAndDeletesPendingUrls()
		{
			Browser browser = Browser.Master();
			// Follow covers a possible redirect before the edit form is read.
			Page page = browser.Follow(browser.Get("AdminWrite.aspx?id=" + editing));
			Assert.Contains("<option value=\"" + p1 + "\">", page.Body);

			// Resending moves p1 into the waiting text box and out of the pending list box,
			// leaving p2 there.
			page = browser.Submit(page, "ButtonResendPendingTrackBack", new Dictionary<string, string> { { "ListboxPendingTrackBacks", p1 } });
			Assert.Contains(p1, waiting(page));
			Assert.DoesNotContain("<option value=\"" + p1 + "\">", page.Body);
			Assert.Contains("<option value=\"" + p2 + "\">", page.Body);

			page = browser.Submit(page, "ButtonDeletePendingTrackBack", new Dictionary<string, string> { { "ListboxPendingTrackBacks", p2 } });
			Assert.Contains("[" + p2 + "]をペンディングURLのリストから削除しました。", page.Body);
			Assert.DoesNotContain("<option value=\"" + p2 + "\">", page.Body);
			Assert.Contains(p1, waiting(page));
		}

		private static string waiting(Page page)
		{
			// Takes the textarea's text up to the next "<", which is enough for URLs with no
			// markup in them.
			return Regex.Match(page.Body, "<textarea[^>]*name=\"TextBoxWaitingTrackBacks\"[^>]*>([^<]*)").Groups[1].Value;
		}
	}
}
