/*
 * Tests the admin pages against the running site, signed in as the master, in the shared "site"
 * collection. Prepare writes the fixtures to disk before the site starts: keywords, published
 * items, drafts, a category that no item belongs in, and an attached page for a trackback ping.
 * Most tests work on keywords made for them alone and kept in the static fields. Each test drives
 * the pages through Browser, follows confirmation links with click, and then checks both the
 * returned HTML and the files or records behind it, through FileLayout and the library managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The admin pages (Admin.aspx, AdminFn.aspx), signed in as the master, on the running site.
	/// </summary>
	[Collection("site")]
	public class AdminTests
	{
		/// <summary>
		/// Static because Prepare fills them before any test instance exists; the tests only read
		/// them.
		/// </summary>
		private static FullKeyword listed, listedChild, addTo, deleted, withItem, fillA, fillB, contents, writer, other, pinged;
		private static ItemID listedItem, listedDraft, item, draft, pingedItem;

		/// <summary>
		/// Makes this class's data before the site starts.
		/// </summary>
		internal static void Prepare()
		{
			listed = TestData.NewKeyword("adm");
			listedChild = TestData.Child(listed, "sub");
			listedItem = TestData.Publish(new DateTime(2012, 2, 1, 9, 0, 0), listed, "一覧の記事", EBodyType.PlaneText, "本文");
			// A reserved draft has no title yet, so the admin page has to show it with the
			// untitled placeholder that the first test looks for.
			listedDraft = DraftManager.ReserveDraftID(listed);

			addTo = TestData.NewKeyword("addto");
			deleted = TestData.NewKeyword("delkw");
			SectionDef def = SectionDefManager.GetSectionDef(deleted);
			// Gives this keyword a short name before it is deleted, so the deletion test covers a
			// keyword that has one.
			def.GetRawSectionDef().ShortKeyword = "delkwshort";
			def.Update();
			withItem = TestData.NewKeyword("delkwitem");
			// Having an item is what makes delkw refuse to delete withItem.
			TestData.Publish(new DateTime(2012, 2, 2, 9, 0, 0), withItem, "残る記事", EBodyType.PlaneText, "本文");

			fillA = TestData.NewKeyword("fill");
			// Both keywords come from the same prefix and have no short name, so fillShortKW has
			// to pick two different names for them.
			fillB = TestData.NewKeyword("fill");

			contents = TestData.NewKeyword("delcont");
			item = TestData.Publish(new DateTime(2012, 2, 3, 9, 0, 0), contents, "消す公開記事", EBodyType.PlaneText, "本文");
			// After its item and this draft are deleted, contents has no draft left, which is why
			// the drafts heading must disappear from its page.
			draft = DraftManager.ReserveDraftID(contents);

			// 再作成で消えるはずの古いカテゴリ
			Category stale = CategoryManager.OnlyOneCache.GetCategory("古い分類");
			// No real item belongs in this category, so a rebuild from the items must leave no
			// file for it.
			stale.Add(listedItem.ID);
			stale.Update();

			writer = TestData.NewKeyword("writer");
			other = TestData.NewKeyword("other");

			pinged = TestData.NewKeyword("tb");
			pingedItem = TestData.Publish(new DateTime(2012, 2, 4, 9, 0, 0), pinged, "受信する記事", EBodyType.PlaneText, "本文");
			// The ping test sends this file's URL as its source, and the file holds a link back to
			// the item.
			File.WriteAllText(FileLayout.GetAttachedFileName(pingedItem, "source.html"), "Content.modf?id=" + pingedItem);
		}

		// as the pages write it for these ASCII keywords (HttpUtility.UrlEncode)
		private static string kw(FullKeyword keyword)
		{
			return "kw=" + Uri.EscapeDataString(keyword.EncodedKeyword);
		}

		/// <summary>
		/// Follows the page's link with the given text.
		/// </summary>
		private static Page click(Browser browser, Page page, string text)
		{
			// The href has to be the link's only attribute and the text has to match exactly; the
			// captured href is HTML-decoded because an & in it is written as &amp;.
			Match m = Regex.Match(page.Body, "<a href=\"([^\"]*)\">" + Regex.Escape(text) + "</a>");
			Assert.True(m.Success, text + " is not on the page");
			return browser.Get(System.Net.WebUtility.HtmlDecode(m.Groups[1].Value));
		}

		[Fact]
		public void AdminPageShowsDraftsContentsChildKeywordsAndMasterTools()
		{
			Browser master = Browser.Master();
			string body = master.Get("Admin.aspx?" + kw(listed)).Body;
			Assert.Contains("Admin.aspx?" + kw(listedChild) + "\">sub</a>", body);
			Assert.Contains("このキーワードの作成中コンテンツ一覧", body);
			Assert.Contains("AdminWrite.aspx?id=" + listedDraft, body);
			Assert.Contains("(タイトル未入力)", body);
			Assert.Contains("このキーワードのコンテンツ一覧", body);
			Assert.Contains("<a href=\"Content.modf?id=" + listedItem + "\">一覧の記事</a>", body);
			Assert.Contains("子キーワードを持つキーワードは削除できません。", body);
			Assert.Contains("一般ライターIDの追加", body);
			Assert.DoesNotContain("特殊な管理用", body);
			// well-formed XHTML
			new System.Xml.XmlDocument().Load(System.Xml.XmlReader.Create(new StringReader(body), new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore }));

			// kw=- opens the top-level page, where the site-wide master tools appear and deletion
			// is refused.
			string root = master.Get("Admin.aspx?kw=-").Body;
			Assert.Contains("AdminFn.aspx?fn=fillShortKW", root);
			Assert.Contains("AdminFn.aspx?fn=reCreateCat", root);
			Assert.Contains("マスターIDの変更", root);
			Assert.Contains("最上位キーワードは削除できません。", root);
		}

		[Fact]
		public void AddKeywordWithShortNameAndRefuseATakenOne()
		{
			Browser master = Browser.Master();
			Page page = master.Get("AdminFn.aspx?fn=addkw&" + kw(addTo) + "&new=" + Uri.EscapeDataString("新しい") + "&sk=addkwshort");
			Assert.Contains("の新規作成が完了しました。", page.Body);
			Assert.Contains("\">新しい</a>", master.Get("Admin.aspx?" + kw(addTo)).Body);
			// Builds the new keyword's path as addTo's first keyword plus the new name, which
			// holds only while addTo is one level deep.
			FullKeyword added = new FullKeyword(new[] { addTo.Keywords[0], "新しい" });
			Assert.Contains("<shortKeyword>addkwshort</shortKeyword>", File.ReadAllText(FileLayout.GetSectionDefFileName(added)));

			// Reusing the same short name must be refused, and the second keyword must not be
			// created.
			page = master.Get("AdminFn.aspx?fn=addkw&" + kw(addTo) + "&new=" + Uri.EscapeDataString("二つ目") + "&sk=addkwshort");
			Assert.Contains("指定された短い名前は既に使われています。", page.Body);
			Assert.DoesNotContain("二つ目", master.Get("Admin.aspx?" + kw(addTo)).Body);
		}

		[Fact]
		public void DeleteEmptyTerminalKeywordAndRefuseOneWithContents()
		{
			Browser master = Browser.Master();
			Page done = click(master, master.Get("AdminFn.aspx?fn=delkwconf&" + kw(deleted)), "本当に削除する");
			Assert.Contains("キーワードは削除されました。", done.Body);
			Assert.False(File.Exists(FileLayout.GetSectionDefFileName(deleted)));
			// The page is decoded first because & appears as &amp;; the closing quote stops a
			// longer keyword that starts with the same text from matching.
			Assert.DoesNotContain("Admin.aspx?" + kw(deleted) + "\"", System.Net.WebUtility.HtmlDecode(master.Get("Admin.aspx?kw=-").Body));

			// delkw is called directly, without the confirmation page, and still has to refuse.
			Page refused = master.Get("AdminFn.aspx?fn=delkw&" + kw(withItem));
			Assert.Contains("コンテンツが含まれるキーワードを削除することはできません。", refused.Body);
			Assert.True(File.Exists(FileLayout.GetSectionDefFileName(withItem)));
		}

		[Fact]
		public void FillShortKeywordsGivesEachKeywordWithoutOneADifferentName()
		{
			string body = Browser.Master().Get("AdminFn.aspx?fn=fillShortKW").Body;
			// The short name is captured from the report line; an unmatched line yields "", which
			// the next asserts rule out.
			string a = Regex.Match(body, "キーワード" + Regex.Escape(WriteLib.KeywordToHumanReadableString(fillA)) + "に短い名前([a-z0-9]+)を割り当てました。").Groups[1].Value;
			string b = Regex.Match(body, "キーワード" + Regex.Escape(WriteLib.KeywordToHumanReadableString(fillB)) + "に短い名前([a-z0-9]+)を割り当てました。").Groups[1].Value;
			Assert.NotEqual("", a);
			Assert.NotEqual("", b);
			Assert.NotEqual(a, b);
			Assert.Contains("<shortKeyword>" + b + "</shortKeyword>", File.ReadAllText(FileLayout.GetSectionDefFileName(fillB)));
		}

		[Fact]
		public void DeletePublishedItemAndDraft()
		{
			Browser master = Browser.Master();
			string file = FileLayout.GetContentFileName(item, contents);
			Assert.True(File.Exists(file));
			Page done = click(master, master.Get("AdminFn.aspx?fn=delcontconf&id=" + item), "本当に削除する");
			Assert.Contains("コンテンツの削除は完了しました。", done.Body);
			Assert.False(File.Exists(file));
			Assert.DoesNotContain("Content.modf?id=" + item, master.Get("Admin.aspx?" + kw(contents)).Body);

			// The draft is deleted directly through delcont, with no confirmation step.
			Assert.Contains("コンテンツの削除は完了しました。", master.Get("AdminFn.aspx?fn=delcont&id=" + draft).Body);
			Assert.False(DraftManager.IsExist(draft));
			Assert.DoesNotContain("このキーワードの作成中コンテンツ一覧", master.Get("Admin.aspx?" + kw(contents)).Body);
		}

		[Fact]
		public void ReCreateCategoriesRebuildsTheIndexesFromTheItems()
		{
			Assert.Contains("完了しました。", Browser.Master().Get("AdminFn.aspx?fn=reCreateCat").Body);
			// The rebuild must write the item from SitePreparation into the category file and drop
			// the stale category's file.
			Assert.Contains(">" + SitePreparation.Categorized + "<", File.ReadAllText(FileLayout.GetCategoryFileName("猫")));
			Assert.False(File.Exists(FileLayout.GetCategoryFileName("古い分類")));
		}

		[Fact]
		public void ChangeMasterIDSignsOutAndTheOldMasterLosesTheRight()
		{
			string file = FileLayout.GetAuthMasterFileName();
			// finally writes "master" back to the file, so later tests can still sign in as master
			// even if an assert fails.
			try {
				Browser master = Browser.Master();
				Page confirm = master.Get("AdminFn.aspx?fn=changemasteridconf&new=chief");
				Assert.Contains("現在のマスターID: master", confirm.Body);
				Page done = click(master, confirm, "本当に変更する");
				Assert.Contains("マスターIDを変更しました。", done.Body);
				Assert.Equal("chief", File.ReadAllText(file).Trim());
				// The session that made the change is now sent to Login.aspx, through the Location
				// of the redirect.
				Assert.Contains("Login.aspx", master.Get("Admin.aspx").Location);
				// A fresh master sign-in, still as master, is now refused.
				Assert.Contains("このキーワードを操作する権限がありません。",
					Browser.Master().Get("AdminFn.aspx?fn=changemasteridconf&new=master").Body);
			}
			finally {
				File.WriteAllText(file, "master\n");
			}
		}

		[Fact]
		public void WriterIDIsAddedToOneKeywordAndDeleted()
		{
			Browser master = Browser.Master();
			Assert.Contains("一般ライターIDを追加しました。", master.Get("AdminFn.aspx?fn=addgeneralid&" + kw(writer) + "&new=writer1").Body);
			Page admin = master.Get("Admin.aspx?" + kw(writer));
			Assert.Contains("<td>writer1</td>", admin.Body);

			// 書き込み権限の規則: 追加したキーワードだけを操作できる (web.config でサインインできるのは master だけなので、ライブラリで確かめる)
			SectionDefManager.Reset();
			// Passing "WRITER1" shows that the writer ID check ignores case.
			Authorization.ConfirmAccessPermission("WRITER1", writer);
			// writer1 was added to writer only, so asking for other must throw.
			Assert.Throws<NotPermittedException>(() => Authorization.ConfirmAccessPermission("writer1", other));

			Assert.Contains("指定された一般ライターIDが見つかりません。",
				master.Get("AdminFn.aspx?fn=delgeneralidconf&" + kw(other) + "&generalid=writer1").Body);
			// Follows the row's delete link on the admin page and then the confirmation link.
			Page done = click(master, click(master, admin, "削除"), "本当に削除する");
			Assert.Contains("一般ライターIDが削除されました。", done.Body);
			Assert.DoesNotContain("<td>writer1</td>", master.Get("Admin.aspx?" + kw(writer)).Body);
		}

		[Fact]
		public void ReceivedPingsAreListedAndDeleted()
		{
			// A new Browser with no sign-in sends the ping, and its url names the page that
			// Prepare attached to the item.
			Page ping = new Browser().Post("tb.aspx/" + pingedItem, new FormUrlEncodedContent(new Dictionary<string, string> {
				{ "title", "受信した言及" }, { "excerpt", "概要" }, { "blog_name", "別のブログ" },
				{ "url", Browser.Base + "attach/" + pingedItem + "/source.html" } }));
			// In a TrackBack reply, error 0 means the ping was accepted.
			Assert.Contains("<error>0</error>", ping.Body);

			Browser master = Browser.Master();
			Assert.Contains("AdminFn.aspx?fn=tblist&id=" + pingedItem, System.Net.WebUtility.HtmlDecode(master.Get("Admin.aspx?" + kw(pinged)).Body));
			Page list = master.Get("AdminFn.aspx?fn=tblist&id=" + pingedItem);
			Assert.Contains("<td>受信した言及</td>", list.Body);
			Assert.Contains("<td>別のブログ</td>", list.Body);
			// Takes the name of the checkbox that marks this received ping for deletion.
			string box = Regex.Match(list.Body, "name=\"(rtb\\d{14})\"").Groups[1].Value;

			// With no box checked in the request, the confirmation page refuses.
			Assert.Contains("削除指定された有効な受信トラックバックが1つも見つかりません。",
				master.Get("AdminFn.aspx?fn=deltbrcvconf&id=" + pingedItem).Body);
			Page done = click(master, master.Get("AdminFn.aspx?fn=deltbrcvconf&id=" + pingedItem + "&" + box + "=on"), "本当に削除する");
			Assert.Contains("結果: 削除されました", done.Body);
			Assert.DoesNotContain("受信した言及", master.Get("AdminFn.aspx?fn=tblist&id=" + pingedItem).Body);
			// The record store has to be empty as well, not just the listed page.
			Assert.Empty(TrackBackRecordManager.GetRecords(pingedItem));
		}
	}
}
