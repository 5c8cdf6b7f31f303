/*
 * Keeps an in-memory index of the items whose files match a search mask. It records which IDs
 * exist, the keyword of each ID, and for each keyword a table of its IDs. Item objects are created
 * lazily and held through WeakReference, so they can be collected and rebuilt on the next GetItem.
 * The constructor builds the index from file names. AddItem, Remove, notifyUpdate (given to every
 * Item as its keyword-change callback) and RemoveKeywordFromIndexes keep the tables consistent,
 * mostly under lock(this). Draft promotion combines DraftManager, ItemFileManager moves and
 * Category updates with these steps. Keywords are treated as paths of strings: a sub-keyword is
 * one that starts with the same components.
 */
using System;
using System.IO;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// アイテムのインスタンスを管理する。
	/// 本来はItemクラスのメンバとして実装すべきだが、
	/// 静的に管理するのは難しいのでここで行う。
	/// </summary>
	public class ItemList
	{
        // アイテムをIDでハッシュ管理。キーはstringでItemIDを表すクラス、値はアイテムへのポインタ
        private Hashtable fullList = new Hashtable();
        // アイテムをIDでハッシュ管理。キーはstringでItemIDを表すクラス、値はItemKeywordクラス
        private Hashtable keywordList = new Hashtable();
        // アイテムを表示項目別にハッシュ管理。キーはstringで表示項目を表すクラス、値はハッシュテーブル。
        // そのハッシュテーブルはキーのstringでItemIDを表すクラス、値がアイテムへのポインタ。

        private GetItemFileName getItemFileName;

		#region メンバ関数

		/// <summary>
		/// すべてのアイテムを走査し、アイテムのロード管理をする。
		/// </summary>
		public ItemList(GetItemFileName getItemFileName, GetItemSearchMask getItemSearchMask)
		{
            // Stored so that item file names, which depend on both ID and keyword, can be rebuilt
            // when items are created, loaded or deleted.
            this.getItemFileName = getItemFileName;

			// The search mask is split into a directory to scan and a file-name pattern. The
			// delegate is called once for each part.
			string [] fileList = Directory.GetFiles(Path.GetDirectoryName(getItemSearchMask()),
                Path.GetFileName(getItemSearchMask()));
			for(int i=0; i<fileList.Length; i++)
			{
                // A base name is either "ID" or "ID_keyword", split at the first underscore; for
                // example "A_B_C" gives ID "A" and keyword text "B_C".
                string baseName = Path.GetFileNameWithoutExtension(fileList[i]);
                int underscore = baseName.IndexOf("_");
                if (underscore < 0) {
                    // キーワードを持たないアイテムの場合
                    fullList.Add(new ItemID(baseName), null);
                    // Items without a keyword store null here. Remove checks for that before it
                    // looks up a keyword table.
                    keywordList.Add(new ItemID(baseName), null);
                }
                else {
                    // キーワードを持つアイテムの場合
                    ItemID id = new ItemID(baseName.Substring(0, underscore));
                    // The ID part is before the underscore and everything after it is passed to
                    // FullKeyword as text.
                    FullKeyword keyword = new FullKeyword(baseName.Substring(underscore+1));
                    fullList.Add(id, null);
                    keywordList.Add(id, keyword);

                    // The first item found for a keyword creates its table and also registers
                    // empty tables for all of its parent keywords.
                    Hashtable keywordBasedTable = (Hashtable)keywordBasedList[keyword];
                    if (keywordBasedTable == null) {
                        keywordBasedTable = new Hashtable();
                        keywordBasedList.Add(keyword, keywordBasedTable);

                        addEmptyParentKeyword(keyword);
                    }
                    // The value stays null, as in fullList, until the item is added or moved
                    // through AddItem or notifyUpdate.
                    keywordBasedTable.Add(id, null);
                }
            }

            // キーワードリストを空の状態で初期化。もし、ページが一つも無いキーワードがあった時にKeywords.aspxに
            // そのキーワードが表示されないのを防ぐ為。
            FullKeyword[] keywordCloud = SectionDefManager.GetKeywordsInSectionDefs();
            // AddNewKeyword only creates tables that are missing, so keywords that already
            // received items from the files keep them.
            foreach (FullKeyword keyword in keywordCloud) {
                AddNewKeyword(keyword);   
            }
		}

        /// <summary>
        /// アイテムが存在することを確かめる。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        public bool IsExist(ItemID itemID)
        {
            // Items are added, moved and removed under this same lock, so readers that lock never
            // see a half-updated set of tables.
            lock (this) {
                return fullList.ContainsKey(itemID);
            }
        }

        /// <summary>
        /// アイテムを削除する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        public void Remove(ItemID itemID)
        {
            lock (this) {
                // アイテムファイルを削除し、配下の添付ファイル全削除。
                FullKeyword keyword = (FullKeyword)keywordList[itemID];
                // The keyword was read before any table entry is removed because the file name is
                // built from both the ID and the keyword.
                File.Delete(getItemFileName(itemID, keyword));
                ItemFileManager.RemoveAttachedFiles(itemID);

                // 削除済
                fullList.Remove(itemID);

                // キーワードハッシュから削除
                keywordList.Remove(itemID);

                // 表示項目ハッシュから削除
                Hashtable keywordTable = keyword == null ? null : (Hashtable)keywordBasedList[keyword];
                // An item without a keyword, or whose keyword table was removed, has no
                // per-keyword entry to delete.
                if (keywordTable != null) {
                    keywordTable.Remove(itemID);
                }

                // アクセスランキングから削除
                ContentAccessRanking.RemoveItem(itemID);

                // トラックバックから削除
                TrackBackRecordManager.RemoveContent(itemID);
            }
        }

        /// <summary>
        /// アイテムの表示項目更新イベント
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <param name="oldKeyword">変更前の表示項目</param>
        /// <param name="newKeyword">変更後の表示項目</param>
        private void notifyUpdate(ItemID itemID, FullKeyword oldKeyword, FullKeyword newKeyword)
        {
            lock (this) {
                // Called by Item when its keyword changes; the ID is moved out of the old
                // keyword's table and into the new one's, and its keyword entry follows.
                keywordList[itemID] = newKeyword;
                // The ID is taken out of the old keyword's table when that table exists. A missing
                // table is skipped.
                Hashtable oldTable = (Hashtable)keywordBasedList[oldKeyword];
                if (oldTable != null) {
                    oldTable.Remove(itemID);
                }
                // The new keyword's table is created on first use. The value stored for the ID is
                // whatever fullList holds, a WeakReference or null.
                Hashtable newTable = (Hashtable)keywordBasedList[newKeyword];
                if (newTable == null) {
                    newTable = new Hashtable();
                    keywordBasedList.Add(newKeyword, newTable);
                }

                // Hashtable.Add throws if the ID is already in the new keyword's table.
                newTable.Add(itemID, fullList[itemID]);
            }
        }

        /// <summary>
        /// 指定したキーワード以下に項目が無かった時に、空のハッシュテーブルを追加する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        private void addEmptyParentKeyword(FullKeyword keyword)
        {
            // テーブルに無いキーワードで、親もいない場合、の考慮がめんどくさいので
            // このループは、i=1 としている。こうしておくと、指定されたキーワードはテーブルにある
            // (新規の場合はnewしたやつ)なので、親はそれが持つ情報から保存する方針。
            for (int i=1; i<keyword.Keywords.Length; ++i) {
                // Builds every proper prefix of the keyword. For components [a,b,c] the loop
                // creates [a] and then [a,b]; [a,b,c] itself is added by the caller.
                string[] keywordsForInit = new string[i];
                for (int j=0; j<i; ++j) {
                    keywordsForInit[j] = keyword.Keywords[j];
                }
                FullKeyword initKeyword = new FullKeyword(keywordsForInit);
                // Only missing prefixes get a new empty table, so a parent that already has items
                // keeps its table.
                if (keywordBasedList[initKeyword] == null) {
                    keywordBasedList.Add(initKeyword, new Hashtable());
                }
            }
        }

        /// <summary>
        /// アイテムを追加する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <param name="templateItem">コピー元アイテム(新規作成の場合はItem.EmptyItem)</param>
        public void AddItem(ItemID itemID, Item templateItem)
        {
            lock (this) {
                // IDs for drafts cannot be added to this index; only regular item IDs are
                // accepted.
                if (itemID.IsDraftItemID()) {
                    throw new ApplicationException("ID " + itemID.ID + "はドラフト用なので、正規コンテンツとしては追加できません。");
                }

                // アイテム作成
                Item newItem = new Item(itemID, templateItem, getItemFileName, notifyUpdate);
                // Update runs before any table is changed, so if it throws the index is left as it
                // was. Of the Add calls below, fullList.Add is the first, and it throws for an ID
                // that is already present.
                newItem.Update();

                // 全リストに追加
                fullList.Add(itemID, new WeakReference(newItem));

                // キーワードリストに追加
                keywordList.Add(itemID, newItem.Keyword);

                // 表示項目リストに追加
                Hashtable keywordTable = (Hashtable)keywordBasedList[newItem.Keyword];
                // The first item of a new keyword creates its table and empty tables for its
                // parent keywords, as in the constructor.
                if (keywordTable == null) {
                    keywordTable = new Hashtable();
                    keywordBasedList.Add(newItem.Keyword, keywordTable);

                    addEmptyParentKeyword(newItem.Keyword);
                }

                // This table gets its own WeakReference to the same Item that fullList refers to.
                keywordTable.Add(itemID, new WeakReference(newItem));
            }
        }

        /// <summary>
        /// 指定した情報でアイテムを追加する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <param name="subject">題名</param>
        /// <param name="bodyType">本文のタイプ</param>
        /// <param name="body">本文</param>
        /// <param name="keyword">表示項目</param>
        public void AddItem(ItemID itemID, string subject, EBodyType bodyType, string body,
                FullKeyword keyword, Item.AttachedFile[] attachedFiles)
        {
            // The fields are set on a temporary Item, which is then passed as the template to the
            // other overload; that overload builds and saves the stored Item.
            Item newItem = new Item(getItemFileName, itemID, keyword, notifyUpdate);
            newItem.Subject = subject;
            newItem.BodyType = bodyType;
            newItem.Body = body;

            // Any attachments the new Item starts with are cleared, then the given array is added
            // in order. An empty array leaves the item with none.
            newItem.ClearAttachedFiles();
            foreach (Item.AttachedFile af in attachedFiles) {
                newItem.AddAttahedFile(af.Number, af.FileName, af.Name, af.PixelSize, af.DisabledInMenu);
            }

            AddItem(itemID, newItem);
        }

        /// <summary>
        /// 指定した情報でアイテムを追加する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <param name="subject">題名</param>
        /// <param name="bodyType">本文のタイプ</param>
        /// <param name="body">本文</param>
        /// <param name="keyword">表示項目</param>
        public void AddItem(ItemID itemID, string subject, EBodyType bodyType, string body,
                FullKeyword keyword)
        {
            // The same as the overload above with no attachments.
            AddItem(itemID, subject, bodyType, body, keyword,
                new Item.AttachedFile[0]);
        }

        /// <summary>
        /// 日付制限のチェック
        /// </summary>
        void DateLimitCheck()
        {
            // Called at the start of both draft operations. If the checker throws, the operation
            // stops before the lock is taken or any file is touched.
            DateLimitChecker.Check(DateTime.Now, Customize.DateTimeToUse);
        }

        /// <summary>
        /// 未完成ドラフトから日付IDを指定して正規コンテンツにコピーする。
        /// </summary>
        /// <param name="underConstructionItemID">未完成ドラフトアイテムID</param>
        /// <param name="normalItemID">正規コンテンツアイテムID</param>
        public void AddItemFromUnderConstructionDraftItem(
            ItemID underConstructionItemID,
            ItemID normalItemID
            )
        {
            DateLimitCheck();

            lock (this) {
                // IsExist takes lock(this) again. The C# lock is re-entrant on the same thread, so
                // this nested call does not block.
                if (IsExist(normalItemID)) {
                    throw new IdAlreadyExistException("指定された日付時刻は既に使用されています。別の日付時刻をお使い下さい。");
                }

                // The draft is read before its attachments are moved. It then serves as the
                // template for the new regular item.
                Item underConstructionDraftItem = DraftManager.GetItem(underConstructionItemID);
                // The draft's content and cache directories are renamed to the new ID. Any
                // existing directories under that ID become its backups.
                ItemFileManager.MoveAttachedFiles(underConstructionItemID, normalItemID);
                foreach (string name in underConstructionDraftItem.GetCategoryNames()) {
                    Category category = CategoryManager.OnlyOneCache.GetCategory(name);
                    // Every category the draft belongs to gets the new ID added and is updated one
                    // by one.
                    category.Add(normalItemID.ID);
                    category.Update();
                }

                // AddItem saves the new item and indexes it. The draft is removed only after that
                // succeeds.
                AddItem(normalItemID, underConstructionDraftItem);
                DraftManager.Remove(underConstructionItemID);
            }
        }

        /// <summary>
        /// 指定された正規コンテンツアイテムを、複製ドラフトで置き換え、置き換えた複製ドラフトを削除する
        /// </summary>
        /// <param name="duplicatedDraftItemID"></param>
        /// <param name="normalItemID"></param>
        public void ReplaceItemWithDuplicatedDraftItem(
            ItemID duplicatedDraftItemID,
            ItemID normalItemID
            )
        {
            DateLimitCheck();

            lock (this) {
                // GetItem returns Item.DummyItem for an unknown ID, so an unknown ID is refused
                // before the attachments are moved.
                if (!IsExist(normalItemID)) {
                    throw new InvalidOperationException(normalItemID.ID + "は存在しないアイテムIDです。");
                }

                // The draft's attachments replace those of the regular item. The regular item's
                // previous directories are kept as backups by MoveAttachedFiles.
                Item duplicatedDraftItem = DraftManager.GetItem(duplicatedDraftItemID);
                ItemFileManager.MoveAttachedFiles(duplicatedDraftItemID, normalItemID);

                // GetItem returns the loaded instance if it is still alive, or builds a new one,
                // so the changes below go to the object other callers see.
                Item normalItem = GetItem(normalItemID);

                // The item object stays locked while its category membership and fields are
                // changed and then saved.
                lock (normalItem) {
                    // カテゴリの差分を、カテゴリのインデックスに反映
                    foreach (string name in duplicatedDraftItem.GetCategoryNames()) {
                        // Categories are changed only by the difference. For example, if the
                        // regular item is in {A,B} and the draft in {B,C}, C gets the ID, A loses
                        // it and B is left alone.
                        if (!normalItem.GetCategoryNames().Contains(name)) {
                            Category category = CategoryManager.OnlyOneCache.GetCategory(name);
                            category.Add(normalItemID.ID);
                            category.Update();
                        }
                    }
                    // Categories that only the regular item had lose its ID, because the draft
                    // replaces its category list.
                    foreach (string name in normalItem.GetCategoryNames()) {
                        if (!duplicatedDraftItem.GetCategoryNames().Contains(name)) {
                            Category category = CategoryManager.OnlyOneCache.GetCategory(name);
                            category.Remove(normalItemID.ID);
                            category.Update();
                        }
                    }

                    // アイテム本体を複製ドラフト用アイテムで更新する
                    normalItem.CopyFrom(duplicatedDraftItem);
                    // Saves the item after CopyFrom has replaced its fields with the draft's. The
                    // draft is removed afterwards.
                    normalItem.Update();
                }

                // 複製ドラフトは削除する
                DraftManager.Remove(duplicatedDraftItemID);
            }
        }

        /// <summary>
        /// 指定されたアイテムがメモリ上にロードしてあるか確認する
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <returns>ロード済かどうか</returns>
        public bool IsLoaded(ItemID itemID)
        {
            lock (this) {
                // Unlike GetItem, which returns DummyItem for an unknown ID, this throws.
                if (!fullList.ContainsKey(itemID)) {
                    throw new InvalidOperationException(itemID.ID + "は存在しないアイテムIDです。");
                }

                // A null entry means the item was never loaded. A WeakReference whose Target is
                // null means it was collected; both count as not loaded.
                WeakReference reference = (WeakReference)fullList[itemID];
                if (reference != null) {
                    Item item = (Item)reference.Target;
                    if (item != null) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// アイテムを取得する。存在しなければ DummyItemを返す。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <returns>アイテム参照</returns>
        public Item GetItem(ItemID itemID)
        {
            lock (this) {
                if (!fullList.ContainsKey(itemID)) {
                    // Unknown IDs get the shared Item.DummyItem rather than null, so callers must
                    // use IsExist to tell the difference.
                    return Item.DummyItem;
                }

                WeakReference reference = (WeakReference)fullList[itemID];
                if (reference != null) {
                    Item item = (Item)reference.Target;
                    if (item != null) {
                        return item;
                    }
                }

                // The item is rebuilt from its ID and stored keyword. Only fullList gets the new
                // WeakReference; the keyword tables keep their earlier values.
                Item newItem = new Item(getItemFileName, itemID, (FullKeyword)keywordList[itemID], notifyUpdate);
                fullList[itemID] = new WeakReference(newItem);
                return newItem;
            }
        }

        /// <summary>
        /// すべてのアイテムIDを取得する。
        /// </summary>
        /// <returns>アイテムIDの一覧</returns>
        public ItemID[] GetItemIDs()
        {
            ItemID[] itemID;

            lock (this) {
                itemID = new ItemID[fullList.Count];
                // The keys are copied into a new array under the lock, so the caller can use the
                // result after the lock is released. The order follows the Hashtable and is not
                // defined.
                fullList.Keys.CopyTo(itemID, 0);
                return itemID;
            }
        }

        /// <summary>
        /// 指定したキーワードに属するアイテムIDを取得する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>アイテムIDの一覧</returns>
        public ItemID[] GetItemIDs(FullKeyword keyword)
        {
            lock (this) {
                Hashtable keywordTable = (Hashtable)keywordBasedList[keyword];
                // A keyword that is not in the index gives an empty array rather than null.
                if (keywordTable == null) {
                    return new ItemID[0];
                }

                ItemID[] itemID = new ItemID[keywordTable.Count];
                keywordTable.Keys.CopyTo(itemID, 0);
                return itemID;
            }
        }

        /// <summary>
        /// 指定したキーワード、およびの下位キーワードに属するアイテムIDを取得する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <param name="sortEachKeyword">このメソッド内でのソートがITemIDの値順かどうか</param>
        /// <returns>アイテムIDの一覧</returns>
        public ItemID[] GetItemIDsIncludingSubKeywords(FullKeyword keyword, bool sortEachKeyword)
        {
            lock (this) {
                // Works in two passes under one lock: first it adds up the sizes of the matching
                // tables, then it copies the IDs into an array of exactly that size.
                int numItems = 0;
                Hashtable keywordTable = (Hashtable)keywordBasedList[keyword];
                // Includes descendants at every depth, not only direct children.
                FullKeyword[] subKeywordList = GetSubKeywordList(keyword);
                if (keywordTable != null) {
                    numItems += keywordTable.Keys.Count;
                }
                foreach (FullKeyword keywordForSum in subKeywordList) {
                    Hashtable subKeywordTable = (Hashtable)keywordBasedList[keywordForSum];
                    if (subKeywordTable != null) {
                        numItems += subKeywordTable.Keys.Count;
                    }
                }

                ItemID[] itemID = new ItemID[numItems];
                int idx = 0;
                if (keywordTable != null) {
                    // Only each keyword's own block is sorted. The keyword's IDs come first, then
                    // each sub-keyword's block in Hashtable order. For example, k holding {3,1}
                    // and k/x holding {2} gives [1,3,2], not [1,2,3].
                    if (sortEachKeyword) {
                        ItemID[] sortedTemp = new ItemID[keywordTable.Count];
                        keywordTable.Keys.CopyTo(sortedTemp, 0);
                        Array.Sort(sortedTemp);
                        sortedTemp.CopyTo(itemID, idx);
                    }
                    else {
                        keywordTable.Keys.CopyTo(itemID, idx);
                    }
                    // idx moves past the block just copied, so the next sub-keyword's IDs start
                    // right after it.
                    idx += keywordTable.Keys.Count;
                }
                foreach (FullKeyword keywordForCopy in subKeywordList) {
                    Hashtable subKeywordTable = (Hashtable)keywordBasedList[keywordForCopy];
                    if (subKeywordTable != null) {
                        if (sortEachKeyword) {
                            ItemID[] sortedTemp = new ItemID[subKeywordTable.Count];
                            subKeywordTable.Keys.CopyTo(sortedTemp, 0);
                            Array.Sort(sortedTemp);
                            sortedTemp.CopyTo(itemID, idx);
                        }
                        else {
                            subKeywordTable.Keys.CopyTo(itemID, idx);
                        }
                        idx += subKeywordTable.Keys.Count;
                    }
                }

                return itemID;
            }
        }

        /// <summary>
        /// 指定したキーワード、およびの下位キーワードに属するアイテムIDを取得する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>アイテムIDの一覧</returns>
        public ItemID[] GetItemIDsIncludingSubKeywords(FullKeyword keyword)
        {
            // The blocks are not sorted. Callers that need order sort the result themselves, as
            // the next and previous lookups do.
            return GetItemIDsIncludingSubKeywords(keyword, false);
        }

        /// <summary>
        /// 指定したキーワード、およびの下位キーワードに属するアイテムIDのうち、最新版のアイテムIDを取得する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>アイテムID</returns>
        public ItemID GetLatestItemIDIncludingSubKeywords(FullKeyword keyword)
        {
            ItemID[] itemIDList = GetItemIDsIncludingSubKeywords(keyword);
            if (itemIDList.Length == 0) {
                // No items under the keyword or any sub-keyword gives ItemID.NoItem.
                return ItemID.NoItem;
            }

            // A linear scan for the largest ID by CompareTo, so the unsorted input order does not
            // matter.
            ItemID latestItemID = itemIDList[0];
            for (int i=1; i<itemIDList.Length; ++i) {
                if (itemIDList[i].CompareTo(latestItemID) > 0) {
                    latestItemID = itemIDList[i];
                }
            }

            return latestItemID;
        }

        /// <summary>
        /// 指定したキーワードに属するアイテムIDのうち、最新版のアイテムIDを取得する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>アイテムID</returns>
        public ItemID GetLatestItemID(FullKeyword keyword)
        {
            ItemID[] itemIDList = GetItemIDs(keyword);
            if (itemIDList.Length == 0) {
                return ItemID.NoItem;
            }

            // The same maximum scan as above, but only over the keyword's own table.
            ItemID latestItemID = itemIDList[0];
            for (int i=1; i<itemIDList.Length; ++i) {
                if (itemIDList[i].CompareTo(latestItemID) > 0) {
                    latestItemID = itemIDList[i];
                }
            }

            return latestItemID;
        }

        /// <summary>
        /// 指定したキーワードに属するアイテムIDのうち、ページの説明用アイテムIDがあれば返す。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>アイテムID</returns>
        public ItemID GetAboutKeywordID(FullKeyword keyword)
        {
            ItemID[] itemIDList = GetItemIDs(keyword);
            // Returns the first match in Hashtable order. If several IDs qualify, which one is
            // returned is not defined.
            foreach (ItemID itemID in itemIDList) {
                if (itemID.IsAboutKeywordItemID()) {
                    return itemID;
                }
            }

            return ItemID.NoItem;
        }

        /// <summary>
        /// 指定したキーワードに属するアイテムIDのうち、共通のお知らせ用アイテムIDがあれば返す。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>アイテムID</returns>
        public ItemID GetCommonNotifyID(FullKeyword keyword)
        {
            ItemID[] itemIDList = GetItemIDs(keyword);
            // Returns the first ID that counts as a common notice, in the same undefined Hashtable
            // order. ItemID.NoItem means none was found.
            foreach (ItemID itemID in itemIDList) {
                if (itemID.IsCommonNoticeItemID()) {
                    return itemID;
                }
            }

            return ItemID.NoItem;
        }

        /// <summary>
        /// 指定したキーワードが存在するか確認する
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>true:存在する,false:存在しない</returns>
        public bool IsKeyword(FullKeyword keyword)
        {
            // The no-keyword value counts as existing even though it has no table in
            // keywordBasedList.
            if (keyword.IsNoKeyword()) {
                return true;
            }
            return keywordBasedList.ContainsKey(keyword);
        }

        /// <summary>
        /// 指定したキーワードが、一番下のキーワードか確認する
        /// </summary>
        /// <param name="keyword">キーワード</param>
        /// <returns>true:一番下のキーワード,false:下位のキーワード有り</returns>
        public bool IsTerminalKeyword(FullKeyword keyword)
        {
            // True whenever no indexed keyword extends this one, including a keyword that is not
            // in the index at all.
            return this.GetSubKeywordList(keyword).Length == 0;
        }

        /// <summary>
        /// キーワードの一覧を取得する。
        /// </summary>
        /// <returns>キーワードの一覧</returns>
        public FullKeyword[] GetKeywordList()
        {
            // Includes the empty parent tables and the keywords registered from the section
            // definitions, not only keywords that have items.
            FullKeyword[] keyword = new FullKeyword[keywordBasedList.Count];
            keywordBasedList.Keys.CopyTo(keyword, 0);
            return keyword;
        }

        /// <summary>
        /// キーワードの一覧(下位キーワード)を取得する。
        /// </summary>
        /// <returns>キーワードの一覧</returns>
        public FullKeyword[] GetSubKeywordList(FullKeyword keyword)
        {
            ArrayList arrayList = new ArrayList();
            foreach (FullKeyword key in keywordBasedList.Keys) {
                // Only strictly longer keywords are checked, so the keyword itself is never in the
                // result.
                if (key.Keywords.Length > keyword.Keywords.Length) {
                    bool matched = true;
                    for (int i=0; i<keyword.Keywords.Length; ++i) {
                        // Components are compared as whole strings. For example, [a] matches [a,b]
                        // and [a,b,c] but not [ab].
                        if (key.Keywords[i] != keyword.Keywords[i]) {
                            matched = false;
                            break;
                        }
                    }
                    if (matched) {
                        arrayList.Add(key);
                    }
                }
            }
            FullKeyword[] retKeyword = new FullKeyword[arrayList.Count];
            arrayList.CopyTo(retKeyword);
            return retKeyword;
        }

        /// <summary>
        /// キーワードの一覧(下位キーワード)を取得する。
        /// ただし、指定されたキーワードの1段下のキーワードに限る。孫やひ孫は含まない。
        /// </summary>
        /// <returns>キーワードの一覧</returns>
        public FullKeyword[] GetOneLevelSubKeywordList(FullKeyword keyword)
        {
            ArrayList arrayList = new ArrayList();
            foreach (FullKeyword key in keywordBasedList.Keys) {
                // Exactly one component more: for [a] this returns [a,b] but not [a,b,c].
                if (key.Keywords.Length == keyword.Keywords.Length + 1) {
                    bool matched = true;
                    for (int i=0; i<keyword.Keywords.Length; ++i) {
                        if (key.Keywords[i] != keyword.Keywords[i]) {
                            matched = false;
                            break;
                        }
                    }
                    if (matched) {
                        arrayList.Add(key);
                    }
                }
            }

            FullKeyword[] retKeyword = new FullKeyword[arrayList.Count];
            arrayList.CopyTo(retKeyword);
            return retKeyword;
        }

        /// <summary>
        /// アイテムID だけから次のアイテムIDを取得する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <returns>次項目のアイテムID</returns>
        public ItemID GetNextItemIDByKeyword(ItemID itemID, FullKeyword targetKeyword)
        {
            // The whole subtree is sorted and searched by ID string. The following ID is returned;
            // the last item or an ID not found gives ItemID.NoItem.
            ItemID[] sortedID = GetItemIDsIncludingSubKeywords(targetKeyword);
            Array.Sort(sortedID);
            for (int i=0; i<sortedID.Length; ++i) {
                // Compared by the ID string, not by ItemID object identity, so an equal ID from
                // another instance still matches.
                if (sortedID[i].ID == itemID.ID) {
                    if (i >= sortedID.Length-1) {
                        break;
                    }
                    return sortedID[i+1];
                }
            }

            return ItemID.NoItem;
        }

        /// <summary>
        /// アイテムID だけから前のアイテムIDを取得する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        /// <returns>一つ前項目のアイテムID</returns>
        public ItemID GetPrevItemIDByKeyword(ItemID itemID, FullKeyword targetKeyword)
        {
            ItemID[] sortedID = GetItemIDsIncludingSubKeywords(targetKeyword);
            Array.Sort(sortedID);
            for (int i=0; i<sortedID.Length; ++i) {
                if (sortedID[i].ID == itemID.ID) {
                    // The first item in the sorted list, or an ID not found, gives ItemID.NoItem.
                    if (i <= 0) {
                        break;
                    }
                    return sortedID[i-1];

                }
            }
            return ItemID.NoItem;
        }

        /// <summary>
        /// アイテムのフルキーワードを取得する。
        /// </summary>
        /// <param name="itemID">アイテムID</param>
        public FullKeyword GetFullKeyword(ItemID itemID)
        {
            // Returns null both for items without a keyword and for unknown IDs, since the
            // Hashtable indexer gives null for a missing key.
            return (FullKeyword)keywordList[itemID];
        }

        /// <summary>
        /// 新しいキーワードを登録する。セクション定義情報保管用で使われる。
        /// </summary>
        /// <param name="keyword"></param>
        public void AddNewKeyword(FullKeyword keyword)
        {
            // Does not take the lock; it only adds keyword tables, from the constructor and from
            // SectionDefManager when a keyword is added.
            Hashtable keywordHashTable = (Hashtable)keywordBasedList[keyword];
            // An existing table is left as it is, so registering a keyword that already has items
            // keeps them.
            if (keywordHashTable == null) {
                keywordHashTable = new Hashtable();
                keywordBasedList.Add(keyword, keywordHashTable);

                // Parents get empty tables too, so the whole path shows up in the keyword lists.
                addEmptyParentKeyword(keyword);
            }
        }

        /// <summary>
        /// 指定されたキーワードを、キーワード別アイテムリストのインデックスから削除する。
        /// </summary>
        /// <param name="keyword">キーワード</param>
        public void RemoveKeywordFromIndexes(FullKeyword keyword)
        {
            lock (this) {
                // Only this exact keyword's table is dropped. Sub-keyword tables, fullList and the
                // item files stay.
                keywordBasedList.Remove(keyword);

                // Matching IDs are collected first and removed afterwards, because a Hashtable
                // cannot be changed while its keys are being enumerated.
                ArrayList keysRemoved = new ArrayList();
                foreach (ItemID key in keywordList.Keys) {
                    // Compared by value: the caller's keyword is not the instance stored here.
                    if (keyword.Equals(keywordList[key])) {
                        keysRemoved.Add(key);
                    }
                }
                foreach (ItemID key in keysRemoved) {
                    // After this, GetFullKeyword returns null for these IDs, though IsExist still
                    // reports them.
                    keywordList.Remove(key);
                }
            }
        }
        /// <summary>
        /// Maps each keyword to a Hashtable of its IDs. The values are null, or a WeakReference set
        /// by AddItem or copied from fullList by notifyUpdate.
        /// </summary>
        private Hashtable keywordBasedList = new Hashtable();
        #endregion
	}
}
