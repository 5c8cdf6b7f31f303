/*
 * Exercises the library's item, draft, section-setting, link, access-ranking and attached-file
 * jobs directly on the test data folder, without the running site. Each test works under a keyword
 * it makes through TestData.NewKeyword, and several publish items through TestData.Publish. Most
 * tests write through a static manager or object, then call the manager's Reset or build a fresh
 * object before asserting. That way the state is read back from the files rather than only from
 * what the write step left behind, so the order write, Reset, read is what each test relies on.
 */
using System;
using System.IO;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The library's jobs, on files in the test data folder.
	/// </summary>
	public class LibraryTests
	{
		[Fact]
		public void PublishedItemIsFoundAgainAfterReset()
		{
			FullKeyword keyword = TestData.NewKeyword("pub");
			ItemID id = TestData.Publish(new DateTime(2009, 3, 1, 10, 0, 0), keyword, "題名", EBodyType.PlaneText, "本文");

			// The lookups after Reset must still find the published item with its subject and
			// keyword, and the keyword's ID list must hold exactly the one published ID.
			ItemListManager.Reset();
			Item item = ItemListManager.ContentList.GetItem(id);
			Assert.Equal("題名", item.Subject);
			Assert.Equal(keyword, item.Keyword);
			Assert.Equal(new[] { id }, ItemListManager.ContentList.GetItemIDs(keyword));
		}

		[Fact]
		public void ReservedDraftIsListedAndDuplicatedDraftRoundTrips()
		{
			FullKeyword keyword = TestData.NewKeyword("draft");
			ItemID draft = DraftManager.ReserveDraftID(keyword);
			// A reserved draft ID is of the under-construction kind and is listed for the keyword
			// at once. With only a draft under it, the keyword no longer counts as a no-item
			// keyword.
			Assert.True(draft.IsUnderConstructionDraftItemID());
			Assert.Equal(new[] { draft }, DraftManager.GetList(keyword));
			Assert.False(GeneralContentsHandler.IsNoItemKeyword(keyword));

			ItemID id = TestData.Publish(new DateTime(2009, 3, 2, 10, 0, 0), keyword, "元", EBodyType.PlaneText, "元の本文");
			// The duplicated draft ID is derived from the published ID, and ToNormalItemID later
			// maps it back to that same ID.
			ItemID dup = id.ToDuplicatedDraftItemID();
			DraftManager.AddDumplicatedDraftItem(ItemListManager.ContentList.GetItem(id), dup);
			// GeneralContentsHandler.GetItem resolves a duplicated draft ID too, and the copy
			// carries the original body.
			Item copy = GeneralContentsHandler.GetItem(dup);
			Assert.Equal("元の本文", copy.Body);
			Assert.Equal(id, dup.ToNormalItemID());

			// Remove accepts both draft kinds, and the keyword's draft list must end empty once
			// both are gone.
			DraftManager.Remove(draft);
			DraftManager.Remove(dup);
			Assert.Empty(DraftManager.GetList(keyword));
		}

		[Fact]
		public void SectionSettingSurvivesResetAndIsInherited()
		{
			FullKeyword keyword = TestData.NewKeyword("sec");
			FullKeyword child = TestData.Child(keyword, "child");
			// Changes go to the raw definition and are kept only once Update runs; the child
			// keyword sets nothing of its own.
			RawSectionDef raw = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			raw.Title = "親の題";
			raw.GeneralAuthrizationIDs.Add("writer");
			raw.Update();

			// After Reset the parent's title is read back and the child inherits it. The
			// authorization check matches "WRITER" against the stored "writer", so case is
			// ignored, and the child's style sheet falls back to the default name.
			SectionDefManager.Reset();
			Assert.Equal("親の題", SectionDefManager.GetSectionDef(keyword).Title);
			Assert.Equal("親の題", SectionDefManager.GetSectionDef(child).Title);
			Assert.True(SectionDefManager.GetSectionDef(child).IsGeneralAuthrizationID("WRITER"));
			Assert.Equal("default.css", SectionDefManager.GetSectionDef(child).StyleSheetURI);
		}

		[Fact]
		public void KeywordWithMarkKeepsDraftAndSettingsAcrossReload()
		{
			// A keyword with a hyphen in it: both its section title and its reserved draft must be
			// found again after both managers are reset.
			FullKeyword keyword = TestData.NewKeyword("Wi-Fi");
			RawSectionDef raw = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			raw.Title = "無線";
			raw.Update();
			ItemID draft = DraftManager.ReserveDraftID(keyword);
			Assert.Equal(keyword, GeneralContentsHandler.GetItem(draft).Keyword);

			SectionDefManager.Reset();
			ItemListManager.Reset();
			Assert.Equal("無線", SectionDefManager.GetSectionDef(keyword).Title);
			Assert.Equal(new[] { draft }, DraftManager.GetList(keyword));
		}

		[Fact]
		public void LinksSurviveAReload()
		{
			FullKeyword keyword = TestData.NewKeyword("links");
			Links links = LinkManager.GetLinks(keyword);
			// The link title holds an ampersand, which must come back unchanged after writing and
			// reading.
			links.Add("http://127.0.0.1/a", "A & B");
			links.Update();

			// A Links built directly for the keyword reads what Update wrote, rather than reusing
			// the object from GetLinks.
			Links reloaded = new Links(keyword);
			Assert.Equal(1, reloaded.Length);
			Assert.Equal("A & B", reloaded["http://127.0.0.1/a"]);
		}

		[Fact]
		public void KeywordSorterPutsNewestFirst()
		{
			FullKeyword older = TestData.NewKeyword("older");
			FullKeyword newer = TestData.NewKeyword("newer");
			FullKeyword empty = TestData.NewKeyword("empty");
			TestData.Publish(new DateTime(2009, 4, 1, 0, 0, 0), older, "a", EBodyType.PlaneText, "a");
			TestData.Publish(new DateTime(2009, 4, 2, 0, 0, 0), newer, "b", EBodyType.PlaneText, "b");

			// Expected order: newer (latest item on the later day), then older, then the keyword
			// with no items at all, whatever the input order.
			FullKeyword[] keywords = { empty, older, newer };
			KeywordSorter.SortByNewerFirst(keywords);
			Assert.Equal(new[] { newer, older, empty }, keywords);
		}

		[Fact]
		public void SystemMessageListReadsSystemMessages()
		{
			ItemID id = new ItemID(new DateTime(2009, 5, 1, 0, 0, 0));
			// The Item is given the system-message file-name function and a no-op delegate. Update
			// then writes it where SystemMessageList reads it after Reset.
			Item message = new Item(FileLayout.GetSystemMessageFileName, id, FullKeyword.RootKeyword, delegate { });
			message.Subject = "お知らせ";
			message.Update();

			ItemListManager.Reset();
			Assert.Equal("お知らせ", ItemListManager.SystemMessageList.GetItem(id).Subject);
		}
		[Fact]
		public void KeywordAccessRankingCountsParentsKeepsThemAndRemovesThem()
		{
			FullKeyword keyword = TestData.NewKeyword("rank");
			FullKeyword child = TestData.Child(keyword, "c");
			// Two accesses are recorded on the child only. After Reset, the root's total ranking
			// counts 2 for the child and also 2 for its parent, so an access is counted on every
			// ancestor. The parent's own total lists the child with 2.
			KeywordAccessRanking.AppendAccessedDate(child, new DateTime(2012, 1, 1, 15, 0, 0));
			KeywordAccessRanking.AppendAccessedDate(child, new DateTime(2012, 1, 1, 16, 0, 0));
			KeywordAccessRanking.Reset();

			string root = FileLayout.GetKeywordAccessTotalRankingFileName(FullKeyword.RootKeyword);
			Assert.Contains("count=\"2\">" + child + "<", File.ReadAllText(root));
			Assert.Contains("count=\"2\">" + keyword + "<", File.ReadAllText(root));
			Assert.Contains("count=\"2\">" + child + "<", File.ReadAllText(FileLayout.GetKeywordAccessTotalRankingFileName(keyword)));
			// The dated ranking file checked for the parent is for a day later than the accessed
			// date, not for the accessed day itself.
			Assert.True(File.Exists(FileLayout.GetKeywordAccessRankingFileName(keyword, new DateTime(2012, 1, 3))));

			// RemoveKeyword drops only the child from the root's total; the parent stays listed.
			KeywordAccessRanking.RemoveKeyword(child);
			KeywordAccessRanking.Reset();
			Assert.DoesNotContain(">" + child + "<", File.ReadAllText(root));
			Assert.Contains(">" + keyword + "<", File.ReadAllText(root));
		}
		[Fact]
		public void AttachedFilesGoWithTheItemWhenDuplicatedMovedAndRemoved()
		{
			ItemID id = new ItemID(new DateTime(2009, 6, 1, 0, 0, 0));
			File.WriteAllText(FileLayout.GetAttachedFileName(id, "a.txt"), "old");
			// An attached file and a resize-cache subdirectory are made by hand. CopyAttachedFiles
			// must carry both over to the duplicated draft ID.
			Directory.CreateDirectory(Path.Combine(FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(id), "160"));
			ItemID dup = id.ToDuplicatedDraftItemID();
			ItemFileManager.CopyAttachedFiles(id, dup);
			// The draft's copy is overwritten so that the later move can be told apart from the
			// original file.
			File.WriteAllText(FileLayout.GetAttachedFileName(dup, "a.txt"), "new");
			Assert.True(Directory.Exists(Path.Combine(FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(dup), "160")));

			// as on writing (ReplaceItemWithDuplicatedDraftItem): the draft's files move to the item, its old ones become the backup
			ItemFileManager.MoveAttachedFiles(dup, id);
			Assert.Equal("new", File.ReadAllText(FileLayout.GetAttachedFileName(id, "a.txt")));
			Assert.Equal("old", File.ReadAllText(Path.Combine(FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir(id), "a.txt")));
			// After the move, the draft's attached directory no longer exists.
			Assert.False(Directory.Exists(FileLayout.GetAttachedDirectoryNameWithoutMkDir(dup)));

			// RemoveAttachedFiles clears the item's attached, backup and resize-cache directories
			// together.
			ItemFileManager.RemoveAttachedFiles(id);
			Assert.False(Directory.Exists(FileLayout.GetAttachedDirectoryNameWithoutMkDir(id)));
			Assert.False(Directory.Exists(FileLayout.GetAttachedDirectoryNameForBackupWithoutMkDir(id)));
			Assert.False(Directory.Exists(FileLayout.GetResizeCacheDirectoryNameWithoutMkDir(id)));
		}
	}
}
