/*
 * Drives the running site through a Browser logged in as master, checking both the returned HTML
 * and the XML files the site writes into the test data folder. Prepare creates the keywords and
 * one published item before the site starts. fields builds form values for Browser.Submit, and
 * newDraft, idOf and draftFile find a draft's ID and its file under drafts. Tests share keywords
 * such as write, and each test that writes opens a new draft of its own. The class belongs to the
 * site collection, and the assembly disables test parallelization.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// Writing on the running site: keyword settings (AdminEditDef) and drafts (AdminWrite).
	/// </summary>
	[Collection("site")]
	public class WriteTests
	{
		/// <summary>
		/// Each field has one purpose: defParent and defChild for inherited settings, write for
		/// ordinary draft work, publish for the date limit, edit for the published item and search
		/// for product lookups.
		/// </summary>
		private static FullKeyword defParent, defChild, write, publish, edit, search;
		private static ItemID published;

		/// <summary>
		/// Makes this class's data before the site starts.
		/// </summary>
		internal static void Prepare()
		{
			defParent = TestData.NewKeyword("def");
			// Gives the parent a title, so the child's settings page can show it as the value used
			// when the child's field is blank.
			RawSectionDef raw = SectionDefManager.GetSectionDef(defParent).GetRawSectionDef();
			raw.Title = "親の設定題";
			raw.Update();
			defChild = TestData.Child(defParent, "c");
			write = TestData.NewKeyword("write");
			publish = TestData.NewKeyword("publish");
			edit = TestData.NewKeyword("edit");
			published = TestData.Publish(new DateTime(2010, 6, 1, 12, 0, 0), edit, "直す記事", EBodyType.MagML, "$$b 直す本文");
			search = TestData.NewKeyword("search");
			raw = SectionDefManager.GetSectionDef(search).GetRawSectionDef();
			// Only search gets this value, and the two product tests open their drafts under
			// search.
			raw.PeruAssociateID = "magsite-22";
			raw.Update();
		}

		private static Dictionary<string, string> fields(params string[] pairs)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			// Reads the arguments as name, value pairs. A later duplicate name overwrites an
			// earlier one, and an odd count throws IndexOutOfRangeException on the last name.
			// fields() with no arguments gives an empty dictionary.
			for (int i = 0; i < pairs.Length; i += 2)
				d[pairs[i]] = pairs[i + 1];
			return d;
		}

		/// <summary>
		/// Opens AdminWrite for a keyword: a new draft is reserved and the page redirects to it.
		/// </summary>
		private static Page newDraft(Browser browser, FullKeyword keyword)
		{
			Page page = browser.Get("AdminWrite.aspx?kw=" + HttpUtility.UrlEncode(keyword.EncodedKeyword));
			// The redirect must end in a 14-digit id, which idOf later reads back from the
			// followed page's Url.
			Assert.Matches(@"AdminWrite\.aspx\?id=\d{14}$", page.Location);
			return browser.Follow(page);
		}

		/// <summary>
		/// A file in the data folder.
		/// </summary>
		private static string data(params string[] parts)
		{
			return Path.Combine(TestData.Root, Path.Combine(parts));
		}

		private static string draftFile(Page page, FullKeyword keyword)
		{
			// Draft file names are the ID digits, an underscore, then the keyword's string form,
			// followed by .xml.
			return data("drafts", idOf(page).ID + "_" + keyword + ".xml");
		}

		private static ItemID idOf(Page page)
		{
			// Takes the first id= followed by 14 digits in the page URL.
			return new ItemID(Regex.Match(page.Url, @"id=(\d{14})").Groups[1].Value);
		}

		private static string bodyText(Page page)
		{
			Match m = Regex.Match(page.Body, "<textarea[^>]*name=\"TextBoxBody\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline);
			// A lazy match across lines takes the first TextBoxBody textarea. Leading CR and LF
			// are trimmed so comparisons ignore a newline placed right after the opening tag.
			return HttpUtility.HtmlDecode(m.Groups[1].Value).TrimStart('\r', '\n');
		}

		private static byte[] picture(int width, int height, ImageFormat format)
		{
			using (Bitmap bitmap = new Bitmap(width, height))
			using (MemoryStream stream = new MemoryStream()) {
				// The bitmap is blank; only its size and encoding matter to the upload tests.
				bitmap.Save(stream, format);
				return stream.ToArray();
			}
		}

		[Fact]
		public void KeywordSettingsAreSavedAndShowTheParentValueForBlank()
		{
			Browser browser = Browser.Master();
			string url = "AdminEditDef.aspx?kw=" + HttpUtility.UrlEncode(defChild.EncodedKeyword);
			Page page = browser.Get(url);
			// The child has no title of its own yet, so the page shows the parent's title as the
			// fallback for a blank field.
			Assert.Contains("空欄にした場合: <strong>親の設定題</strong>", page.Body);

			page = browser.Submit(page, "ButtonSubmit", fields("TextBoxTitle", "子の設定題"));
			Assert.Contains("AdminFn.aspx?msg=", page.Location);
			// Checks the redirect and the saved secdef XML, then reloads the page to see the
			// stored value in the field.
			Assert.Contains("<title>子の設定題</title>", File.ReadAllText(data("secdef", defChild + ".xml")));
			Assert.Equal("子の設定題", browser.Get(url).Field("TextBoxTitle"));
		}

		[Fact]
		public void NewDraftIsSavedOnPostBackAndMagMLPreviewRenders()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, write);
			string file = draftFile(page, write);
			// Reserving a draft writes its file at once, before any post back.
			Assert.True(File.Exists(file));

			page = browser.Submit(page, "ButtonPreview", fields("TextBoxTitle", "下書きの題", "TextBoxBody", "$$b bold"));
			Assert.Contains("<b>bold</b>", page.Body);
			Assert.Contains("<subject>下書きの題</subject>", File.ReadAllText(file));

			// Only month and day change here. June has 30 days, so day 31 is rejected with the
			// range message.
			page = browser.Submit(page, "ButtonPreview", fields("TextBoxMonth", "6", "TextBoxDay", "31"));
			Assert.Contains("日は1以上、30以下の整数でなければなりません。", page.Body);
		}

		[Fact]
		public void PublishingStopsAtAMagMLErrorAndThenAtTheDateLimit()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, publish);
			// An unknown $$ command fails MagML checking first, so the date-limit message must not
			// appear yet.
			page = browser.Submit(page, "ButtonWrite", fields("TextBoxTitle", "公開する題", "TextBoxBody", "$$nosuch text"));
			Assert.Contains("MagMLの記述エラーが検出されました", page.Body);
			Assert.DoesNotContain("利用期間が終了しています", page.Body);

			// With valid MagML the publish reaches the date check, which blocks it. There is no
			// redirect, the draft stays, and no contents file exists for this keyword.
			page = browser.Submit(page, "ButtonWrite", fields("TextBoxBody", "$$b 公開する本文"));
			Assert.Contains("利用期間が終了しています", page.Body);
			Assert.Null(page.Location);
			Assert.True(File.Exists(draftFile(page, publish)));
			Assert.Empty(Directory.GetFiles(data("contents"), "*_" + publish + ".xml"));
		}

		[Fact]
		public void DisposeRemovesTheDraft()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, write);
			string file = draftFile(page, write);
			page = browser.Submit(page, "ButtonDispose", fields());
			Assert.Contains("Admin.aspx?kw=", page.Location);
			Assert.False(File.Exists(file));
		}

		[Fact]
		public void PublishedItemIsEditedThroughItsDuplicatedDraft()
		{
			Browser browser = Browser.Master();
			Page page = browser.Get("AdminWrite.aspx?id=" + published);
			// The expected ID is fixed and depends on the date given to published in Prepare.
			// Opening a published item redirects to a duplicate draft with that ID instead of
			// editing the item directly.
			Assert.EndsWith("AdminWrite.aspx?id=70100601120000", page.Location);

			page = browser.Follow(page);
			Assert.Equal("直す記事", page.Field("TextBoxTitle"));
			Assert.Equal("$$b 直す本文", bodyText(page));
			string file = data("drafts", "70100601120000_" + edit + ".xml");
			Assert.True(File.Exists(file));

			// 権限のないユーザーが開いても、書きかけの複製ドラフトは残る
			browser.Submit(page, "ButtonPreview", fields("TextBoxTitle", "直しかけ"));
			// Rewrites the auth master file to name another user, so this browser is refused.
			// finally writes master back even if the assertion fails.
			string masterFile = FileLayout.GetAuthMasterFileName();
			try {
				File.WriteAllText(masterFile, "chief\n");
				Assert.Contains("このキーワードを操作する権限がありません。", Browser.Master().Get("AdminWrite.aspx?id=" + published).Body);
			}
			finally {
				File.WriteAllText(masterFile, "master\n");
			}
			// The refused request must leave the duplicate draft holding the earlier preview's
			// title.
			Assert.Contains("<subject>直しかけ</subject>", File.ReadAllText(file));
		}

		[Fact]
		public void AttachedFileIsUploadedRenamedAndDeleted()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, write);
			ItemID id = idOf(page);
			// A 400x100 PNG gets 160 and 320 resized copies but no 640 folder, as the assertions
			// below check.
			page = browser.Submit(page, "ButtonSendFile", fields("TextBoxFileTitle", "写真"), "FileUpload", "wide.png", picture(400, 100, ImageFormat.Png));
			Assert.Contains(">[1] 写真 (wide.png)</option>", page.Body);
			Assert.True(File.Exists(data("attach", id.ID, "wide.png")));
			Assert.True(File.Exists(data("resize", id.ID, "160", "wide.png")));
			Assert.True(File.Exists(data("resize", id.ID, "320", "wide.png")));
			Assert.False(Directory.Exists(data("resize", id.ID, "640")));

			// BMP は PNG として保存される
			page = browser.Submit(page, "ButtonSendFile", fields("TextBoxFileTitle", "図"), "FileUpload", "small.bmp", picture(100, 50, ImageFormat.Bmp));
			Assert.Contains(">[2] 図 (small.png)</option>", page.Body);
			// 0x89 is the first byte of the PNG signature, showing that the BMP upload was
			// re-encoded.
			Assert.Equal(0x89, File.ReadAllBytes(data("attach", id.ID, "small.png"))[0]);

			// List entries are chosen by their displayed text. Renaming changes the title, not the
			// stored file name.
			page = browser.Submit(page, "ButtonChangeNameOfFile", fields("ListBoxFiles", "[1] 写真 (wide.png)", "TextBoxFileNewName", "風景"));
			Assert.Contains(">[1] 風景 (wide.png)</option>", page.Body);

			page = browser.Submit(page, "ButtonFileDelete", fields("ListBoxFiles", "[1] 風景 (wide.png)"));
			Assert.DoesNotContain("(wide.png)</option>", page.Body);
			Assert.False(File.Exists(data("attach", id.ID, "wide.png")));
		}

		[Fact]
		public void ToXhtmlConvertsMagMLAndPlainText()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, write);
			page = browser.Submit(page, "ButtonToXhtml", fields("TextBoxBody", "$$b 太字"));
			Assert.Contains("<b>太字</b>", bodyText(page));
			// After conversion, the body type drop-down switches to XHTML.
			Assert.Contains("<option selected=\"selected\" value=\"XHTML\">", page.Body);

			// Plain-text lines become separate p elements inside a wrapping div, and the draft
			// records XhtmlFragment as its body type.
			page = browser.Submit(page, "ButtonToXhtml", fields("DropDownListBodyType", "PlaneText", "TextBoxBody", "一行目\r\n二行目"));
			string body = bodyText(page);
			Assert.StartsWith("<div", body);
			Assert.Contains("<p>一行目</p>", body);
			Assert.Contains("<p>二行目</p>", body);
			Assert.Contains("<bodyType>XhtmlFragment</bodyType>", File.ReadAllText(draftFile(page, write)));
		}

		[Fact]
		public void FixParamsKeepsOnlyTheCodesAndIDs()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, write);
			page = browser.Submit(page, "ButtonFixParams", fields("TextBoxBody",
				"$$asin see 9784774134902 (new)\r\n$$ref see 20090101123000 here\r\n$$asin 9784774134902"));
			// Extra words around the ASIN, such as see and (new), are dropped. The $$ref line
			// loses see but keeps here after its ID, and the already clean line is unchanged. CRLF
			// is normalized so line-ending style does not matter.
			Assert.Equal("$$asin 9784774134902\n$$ref 20090101123000 here\n$$asin 9784774134902\n", bodyText(page).Replace("\r\n", "\n"));
		}

		[Fact]
		public void ProductSearchShowsPagesOfMatches()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, search);
			page = browser.Submit(page, "ButtonPeruSearchKW", fields("DropDownListPeruSearchIndex", "All", "TextBoxPeruSearchKeyword", "garden"));
			// The search gives 13 results over 2 pages. The first page lists Growing Herbs but not
			// Garden Builder Deluxe, which appears only on page 2.
			Assert.Contains("TotalResults: 13 TotalPages: 2", page.Body);
			Assert.Contains("javascript:searchNav(2)", page.Body);
			Assert.Contains("Garden Notes: Growing Herbs at Home", page.Body);
			Assert.DoesNotContain("Garden Builder Deluxe", page.Body);

			// Continues the same search, taking the page number from TextBoxCurrentSearchPage.
			page = browser.Submit(page, "ButtonPeruSearchContinue", fields("TextBoxCurrentSearchPage", "2"));
			Assert.Contains("Garden Builder Deluxe", page.Body);
			Assert.DoesNotContain("Growing Herbs", page.Body);

			// A query with no matches must report zero results.
			page = browser.Submit(page, "ButtonPeruSearchKW", fields("TextBoxPeruSearchKeyword", "nosuchproduct"));
			Assert.Contains("TotalResults: 0", page.Body);
		}

		[Fact]
		public void AsinrProductTitleBecomesTheAdditionalTitle()
		{
			Browser browser = Browser.Master();
			Page page = newDraft(browser, search);
			// On preview, the product title for this $$asinr code is stored as additionalTitle in
			// the draft XML.
			page = browser.Submit(page, "ButtonPreview", fields("TextBoxTitle", "パン", "TextBoxBody", "$$asinr 4990000129"));
			Assert.Contains("<additionalTitle>A Beginner's Guide to Bread Baking</additionalTitle>",
				File.ReadAllText(draftFile(page, search)));
		}
	}
}
