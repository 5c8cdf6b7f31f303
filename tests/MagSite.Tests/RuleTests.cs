/*
 * Checks the value rules the library rests on, without the running site. It covers ItemID kinds,
 * conversions and ordering, FullKeyword's string form and parents, and the short-keyword registry.
 * It also covers section-setting inheritance, draft ID reservation, item-list queries, and Item's
 * attached-file and TrackBack lists. The tests that touch files write under the test data folder
 * through the static managers, using keywords from TestData.NewKeyword. Several of them remove the
 * drafts they reserve so later reservations start from the same state.
 */
using System;
using System.Drawing;
using System.IO;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The rules the jobs rest on.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void ItemIDKindsAndConversions()
		{
			ItemID normal = new ItemID(new DateTime(2009, 1, 2, 3, 4, 5));
			// A normal ID is the date and time as fourteen digits, year first, down to the second.
			Assert.Equal("20090102030405", normal.ID);
			Assert.True(normal.IsNormalItemID());
			Assert.False(normal.IsDraftItemID());

			ItemID dup = normal.ToDuplicatedDraftItemID();
			Assert.True(dup.IsDuplicatedDraftItemID() && dup.IsDraftItemID() && !dup.IsNormalItemID());
			// The duplicated draft's date keeps the original year modulo 5000, here 2009; only
			// that remainder is checked.
			Assert.Equal(2009, dup.GetDateTime().Year % 5000);
			Assert.Equal(normal, dup.ToNormalItemID());

			// Dates in the first year are special: month 01 gives the about-keyword item and month
			// 02 the common-notice item, and neither counts as normal. Even the about item can
			// still be turned into a duplicated draft ID.
			ItemID about = new ItemID("00010101000000");
			Assert.True(about.IsAboutKeywordItemID() && !about.IsNormalItemID());
			Assert.True(about.ToDuplicatedDraftItemID().IsDuplicatedDraftItemID());
			Assert.True(new ItemID("00010201000000").IsCommonNoticeItemID());

			// Draft IDs made from numbers 0 and 1 differ from each other and still pass the format
			// check. Their date-only value is DateTime.MinValue.
			ItemID draft0 = ItemID.CreateDraftItemID(0);
			Assert.True(draft0.IsUnderConstructionDraftItemID() && draft0.IsDraftItemID());
			Assert.NotEqual(draft0, ItemID.CreateDraftItemID(1));
			Assert.True(ItemID.IsValidIDFormat(draft0.ID));
			Assert.Equal(DateTime.MinValue, draft0.GetDateOnly());

			Assert.True(ItemID.NoItem.IsNoItem());
			Assert.False(new ItemID("abc").IsNormalItemID());
			// Thirteen digits fail the format check, and a non-numeric ID is not normal.
			Assert.False(ItemID.IsValidIDFormat("2009010203040"));
		}

		[Fact]
		public void ItemIDsSortOldestFirst()
		{
			ItemID[] ids = { new ItemID("20090301000000"), new ItemID("20081231235959"), new ItemID("20090101000000") };
			// Array.Sort uses ItemID's own comparison. The expected order is oldest first, the
			// same as the digit strings' order.
			Array.Sort(ids);
			Assert.Equal(new[] { "20081231235959", "20090101000000", "20090301000000" }, Array.ConvertAll(ids, i => i.ID));
		}

		[Fact]
		public void FullKeywordStringFormAndParents()
		{
			// The parts hold non-ASCII text and a dot, underscore, hyphen and percent sign. The
			// string form must parse back to an equal keyword, equal EncodedKeyword, and contain
			// no underscore, so the underscore in the part is encoded.
			FullKeyword k = new FullKeyword(new string[] { "日本", "a.b_c-%" });
			Assert.Equal(k, new FullKeyword(k.ToString()));
			Assert.Equal(k.ToString(), k.EncodedKeyword);
			Assert.DoesNotContain("_", k.ToString());
			Assert.Equal(new FullKeyword(new string[] { "日本" }), k.GetParentKeyword());
			// Two levels up from a two-part keyword is the root. The root's parent is NoKeyword,
			// and the two special keywords differ yet each round-trips through its string.
			Assert.True(k.GetParentKeyword().GetParentKeyword().IsRootKeyword());
			Assert.True(FullKeyword.RootKeyword.GetParentKeyword().IsNoKeyword());
			Assert.True(new FullKeyword(FullKeyword.RootKeyword.ToString()).IsRootKeyword());
			Assert.True(new FullKeyword(FullKeyword.NoKeyword.ToString()).IsNoKeyword());
			Assert.NotEqual(FullKeyword.RootKeyword, FullKeyword.NoKeyword);
			Assert.Equal(0, k.CompareTo(new FullKeyword(k.ToString())));
		}

		[Fact]
		public void ShortKeywordFinderKeepsOneKeywordPerName()
		{
			FullKeyword a = new FullKeyword(new string[] { "sk-a" });
			FullKeyword b = new FullKeyword(new string[] { "sk-b" });
			// Once a name is taken, Append refuses a second keyword for it, and GetNewShortKeyword
			// hands out a different name. An unknown name resolves to the root keyword.
			string name = ShortKeywordFinder.GetNewShortKeyword();
			Assert.True(ShortKeywordFinder.Append(name, a));
			Assert.False(ShortKeywordFinder.Append(name, b));
			Assert.NotEqual(name, ShortKeywordFinder.GetNewShortKeyword());
			Assert.Equal(a, ShortKeywordFinder.GetFullKeyword(name));
			Assert.True(ShortKeywordFinder.GetFullKeyword("no-such-name").IsRootKeyword());

			// Replace onto a taken name fails. Replace onto a new name rebinds the keyword and
			// frees its old name. RemoveByKeyword matches a separately built but equal keyword by
			// value.
			Assert.False(ShortKeywordFinder.Replace(name, b));
			Assert.True(ShortKeywordFinder.Replace(name + "x", a));
			Assert.False(ShortKeywordFinder.IsShortKeyword(name));
			ShortKeywordFinder.RemoveByKeyword(new FullKeyword(a.ToString()));
			Assert.False(ShortKeywordFinder.IsShortKeyword(name + "x"));
		}

		[Fact]
		public void SettingAShortKeywordRegistersIt()
		{
			FullKeyword keyword = TestData.NewKeyword("short");
			RawSectionDef raw = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			// Assigning ShortKeyword registers the name at once, without Update, so the next new
			// name differs.
			raw.ShortKeyword = ShortKeywordFinder.GetNewShortKeyword();
			Assert.True(ShortKeywordFinder.IsShortKeyword(raw.ShortKeyword));
			Assert.NotEqual(raw.ShortKeyword, ShortKeywordFinder.GetNewShortKeyword());
		}

		[Fact]
		public void SectionDefInheritsBlankValuesUpToTheDefaults()
		{
			FullKeyword keyword = TestData.NewKeyword("inh");
			FullKeyword child = TestData.Child(keyword, "c");
			RawSectionDef raw = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			raw.HeadText = "親";
			raw.HeadTextType = EBodyType.MagML;
			// The child sets only a head text type, without any text. The resolved type is still
			// the parent's MagML, so the type comes with the inherited text, not from the child's
			// own setting.
			SectionDefManager.GetSectionDef(child).GetRawSectionDef().HeadTextType = EBodyType.XhtmlFragment;

			SectionDef def = SectionDefManager.GetSectionDef(child);
			Assert.Equal("親", def.HeadText);
			Assert.Equal(EBodyType.MagML, def.HeadTextType);
			// Values unset at every level come from the defaults: the SMTP host is "*" and the
			// short keyword is empty. An ID in no list is not authorized, and an unknown keyword
			// throws ApplicationException.
			Assert.Equal("*", def.SmtpServerHostName);
			Assert.Equal("", def.ShortKeyword);
			Assert.False(def.IsGeneralAuthrizationID("nobody"));
			Assert.Throws<ApplicationException>(() => SectionDefManager.GetSectionDef(new FullKeyword(new string[] { "unknown-kw" })));
		}

		[Fact]
		public void DraftReservationSkipsTakenIDs()
		{
			FullKeyword keyword = TestData.NewKeyword("res");
			// Two reservations differ and the second exists. After the first is removed, the next
			// reservation hands that same ID out again. A new draft's body type is MagML, and an
			// ID never reserved gives a dummy item instead of throwing.
			ItemID first = DraftManager.ReserveDraftID(keyword);
			ItemID second = DraftManager.ReserveDraftID(keyword);
			Assert.NotEqual(first, second);
			Assert.True(DraftManager.IsExist(second));
			DraftManager.Remove(first);
			Assert.Equal(first, DraftManager.ReserveDraftID(keyword));
			Assert.Equal(EBodyType.MagML, DraftManager.GetItem(first).BodyType);
			Assert.True(DraftManager.GetItem(ItemID.CreateDraftItemID(9999)).IsDummyItem());
			DraftManager.Remove(first);
			DraftManager.Remove(second);
		}

		[Fact]
		public void ItemListSubKeywordsAndNeighbours()
		{
			FullKeyword top = TestData.NewKeyword("list");
			FullKeyword child = TestData.Child(top, "c");
			FullKeyword grandChild = TestData.Child(child, "g");
			// Traced: a is under top on the first day, b under the grandchild on the second, c
			// under the child on the third. One level down there is only the child, and all levels
			// hold 2 keywords and 3 items with c latest. Top alone has a latest. Next and previous
			// walk by date across sub keywords: a to b, b back to a, and nothing after c or before
			// a.
			ItemID a = TestData.Publish(new DateTime(2010, 1, 1, 0, 0, 0), top, "a", EBodyType.PlaneText, "a");
			ItemID b = TestData.Publish(new DateTime(2010, 1, 2, 0, 0, 0), grandChild, "b", EBodyType.PlaneText, "b");
			ItemID c = TestData.Publish(new DateTime(2010, 1, 3, 0, 0, 0), child, "c", EBodyType.PlaneText, "c");

			Assert.Equal(new[] { child }, ItemListManager.ContentList.GetOneLevelSubKeywordList(top));
			Assert.Equal(2, ItemListManager.ContentList.GetSubKeywordList(top).Length);
			Assert.False(ItemListManager.ContentList.IsTerminalKeyword(child));
			Assert.Equal(3, ItemListManager.ContentList.GetItemIDsIncludingSubKeywords(top).Length);
			Assert.Equal(c, ItemListManager.ContentList.GetLatestItemIDIncludingSubKeywords(top));
			Assert.Equal(a, ItemListManager.ContentList.GetLatestItemID(top));
			Assert.Equal(b, ItemListManager.ContentList.GetNextItemIDByKeyword(a, top));
			Assert.Equal(a, ItemListManager.ContentList.GetPrevItemIDByKeyword(b, top));
			Assert.True(ItemListManager.ContentList.GetNextItemIDByKeyword(c, top).IsNoItem());
			Assert.True(ItemListManager.ContentList.GetPrevItemIDByKeyword(a, top).IsNoItem());
		}

		[Fact]
		public void ItemListRemovesAnItemWhoseKeywordChangedAndOneWithoutKeyword()
		{
			FullKeyword from = TestData.NewKeyword("from");
			FullKeyword to = TestData.NewKeyword("to");
			ItemID moved = TestData.Publish(new DateTime(2013, 1, 1, 0, 0, 0), from, "移る", EBodyType.PlaneText, "本文");
			ItemID template = TestData.Publish(new DateTime(2013, 1, 2, 0, 0, 0), to, "型", EBodyType.PlaneText, "本文");
			// as ReplaceItemWithDuplicatedDraftItem writes a draft of another keyword over the item
			Item item = ItemListManager.ContentList.GetItem(moved);
			// Copying from the other item and updating moves the item to the other keyword.
			// GetFullKeyword follows the move, and Remove deletes the file under the new keyword.
			item.CopyFrom(ItemListManager.ContentList.GetItem(template));
			item.Update();
			Assert.Equal(to, ItemListManager.ContentList.GetFullKeyword(moved));
			ItemListManager.ContentList.Remove(moved);
			Assert.False(File.Exists(FileLayout.GetContentFileName(moved, to)));

			// an item file whose name has no keyword
			ItemID bare = new ItemID(new DateTime(2013, 1, 3, 0, 0, 0));
			// A content file named with a null keyword is picked up by Reset, and Remove still
			// drops it from the list.
			File.WriteAllText(FileLayout.GetContentFileName(bare, null), "<item/>");
			ItemListManager.Reset();
			ItemListManager.ContentList.Remove(bare);
			Assert.False(ItemListManager.ContentList.IsExist(bare));
		}

		[Fact]
		public void ItemKeepsAttachedFilesAndTrackBackLists()
		{
			FullKeyword keyword = TestData.NewKeyword("att");
			ItemID draft = DraftManager.ReserveDraftID(keyword);
			Item item = DraftManager.GetItem(draft);
			// Traced: files 1 and 2 are added, 2 is renamed and 1 removed, leaving only 2. URL a
			// is moved with true into the already-sent list. URL b is moved with false into
			// pending and then back to waiting, so pending ends empty.
			item.AddAttahedFile(1, "a.png", "写真", new Size(800, 600), false);
			item.AddAttahedFile(2, "b.txt", "文書", Size.Empty, false);
			item.RenameNameOfAttahedFile(2, "文書2");
			item.RemoveAttahedFile(1);
			item.AddWaitingTrackBackUrl("http://127.0.0.1/a");
			item.AddWaitingTrackBackUrl("http://127.0.0.1/b");
			item.MoveWaitingTrackBackUrl("http://127.0.0.1/a", true);
			item.MoveWaitingTrackBackUrl("http://127.0.0.1/b", false);
			item.MovePendingTrackBackUrlToWaiting("http://127.0.0.1/b");
			item.Update();

			Item reloaded = DraftManager.GetItem(draft);
			Item.AttachedFile file = Assert.Single(reloaded.AttachedFiles);
			Assert.Equal("文書2", file.Name);
			// An attached file's string form parses back to its number, while a plain file name
			// throws InvalidOperationException.
			Assert.Equal(2, Item.AttachedFile.ParseNumber(file.ToString()));
			Assert.Throws<InvalidOperationException>(() => Item.AttachedFile.ParseNumber("b.txt"));
			Assert.Equal(new[] { "http://127.0.0.1/a" }, reloaded.GetAlreadySentTrackBackUrls());
			Assert.Equal(new[] { "http://127.0.0.1/b" }, reloaded.GetWaitingTrackBackUrls());
			Assert.Empty(reloaded.GetPendingTrackBackUrls());
			DraftManager.Remove(draft);
		}
	}
}
