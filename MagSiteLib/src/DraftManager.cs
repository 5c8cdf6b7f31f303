/*
 * Manages draft items kept as files matching the draft search mask, where the first 14 characters
 * of each file's base name are the draft ID. Each public operation lists the directory again while
 * holding a lock on the DraftManager type, so calls in this process run one at a time against a
 * fresh snapshot. Lookup, existence checks, ID reservation and removal all match drafts by that
 * 14-character prefix and skip shorter names. Attached files follow their drafts through
 * ItemFileManager when a draft is duplicated or removed.
 */
using System;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// DraftManager の概要の説明です。
	/// </summary>
	public class DraftManager
	{
		/// <summary>
		/// Passed to every draft Item as its NotifyUpdate delegate; the body is empty, so keyword
		/// changes on drafts trigger nothing here.
		/// </summary>
		private static void notifyUpdate(ItemID itemID, FullKeyword oldKeyword, FullKeyword newKeyword)
		{
		}

		/// <summary>
		/// Returns Item.DummyItem rather than null when no file matches; callers tell the two apart
		/// with IsDummyItem, as GetItemTimeStamp does.
		/// </summary>
		public static Item GetItem(ItemID draftItemID)
		{
			lock(typeof(DraftManager))
			{
				string searchMask = FileLayout.GetDraftContentSearchMask();
				string[] fileNames = Directory.GetFiles(
					Path.GetDirectoryName(searchMask),
					Path.GetFileName(searchMask));
				foreach ( string fileName in fileNames )
				{
					string fileBaseName = Path.GetFileNameWithoutExtension(fileName);
					if ( fileBaseName.Length < 14 ){ continue; } // 日時のないものは飛ばす。
					// The keyword is the text from position 15 on, past the 14 ID characters and
					// one separator: a base name made of the ID, one separator and then news
					// yields the keyword news.
					if ( fileBaseName.Substring(0,14) == draftItemID.ID )
					{
						// ファイル名の先頭部分にIDが含まれていたら
						// そのアイテムを返す。
						return new Item(
							new GetItemFileName(FileLayout.GetContentFileName),
							draftItemID,
							new FullKeyword(fileBaseName.Substring(15)),
							new NotifyUpdate(notifyUpdate));

					}

				}
				// draftItemIDにマッチするドラフトが見つからない場合にダミーを返す。
				return Item.DummyItem;
			}
		}

		
		/// <summary>
		/// Creates the new item from templateItem under newItemID and copies the template's
		/// attached files to the new ID before Update is called on the item.
		/// </summary>
		public static void AddDumplicatedDraftItem(Item templateItem,ItemID newItemID)
		{
			lock(typeof(DraftManager))
			{
				// 新しいアイテムIDでアイテムを作る
				Item item = new Item(newItemID,templateItem,
					new GetItemFileName(FileLayout.GetContentFileName), 
					new NotifyUpdate(notifyUpdate));
				// 添付ファイルをコピー
				ItemFileManager.CopyAttachedFiles(templateItem.ItemID,newItemID);
				item.Update();
			}
		}

		public static ItemID ReserveDraftID(FullKeyword keyword)
		{
			lock(typeof(DraftManager))
			{
				string searchMask = FileLayout.GetDraftContentSearchMask();
				// The listing is taken once, so every candidate is tested against this snapshot;
				// the type lock keeps other calls in this process from adding drafts in the
				// meantime.
				string[] fileNames = Directory.GetFiles(
					Path.GetDirectoryName(searchMask),
					Path.GetFileName(searchMask));
				// 偶発的な衝突を防ぐため0から順に検査を進める。
				int newIndex = 0;
				// Example: if files exist for the IDs built from indices 0 and 1, both find a
				// conflict and index 2 is used; with no draft files the inner loop never runs and
				// index 0 is taken.
				while ( true )
				{
					bool conflict = false;
					foreach ( string fileName in fileNames )
					{
						string fileBaseName = Path.GetFileNameWithoutExtension(fileName);
						if ( fileBaseName.Length < 14 ){ continue; } // 日時のないものは飛ばす。
                        string candidateID = ItemID.CreateDraftItemID(newIndex).ID;
						if ( fileBaseName.Length >= 14
                            && fileBaseName.StartsWith(candidateID)
                            )
						{
							// ファイル名の先頭部分が衝突する場合
							conflict = true;
							break;
						}
					}
					// 衝突が起こらない！
					if ( !conflict )
					{
						break;
					}
					newIndex ++;
				}
				ItemID itemID = ItemID.CreateDraftItemID(newIndex); // ここで作る
				// 新規アイテムを作る
				Item item = new Item(new GetItemFileName(FileLayout.GetContentFileName),
					itemID,keyword,
					new NotifyUpdate(notifyUpdate));
				// 事前に初期化する。
				lock(item)
				{
					item.Subject = "";
					item.BodyType = EBodyType.MagML;
					item.Body = "";
					item.Update();
				}
				return itemID;
			}
		}

		/// <summary>
		/// Deletes only the first file whose name starts with the ID. The ID's attached files are
		/// removed whether or not a draft file was found.
		/// </summary>
		public static void Remove(ItemID itemID)
		{
			lock(typeof(DraftManager))
			{
				// ファイルを削除する。
				string searchMask = FileLayout.GetDraftContentSearchMask();
				string[] fileNames = Directory.GetFiles(
					Path.GetDirectoryName(searchMask),
					Path.GetFileName(searchMask));

				foreach ( string fileName in fileNames )
				{
					string fileBaseName = Path.GetFileNameWithoutExtension(fileName);
					if ( fileBaseName.Length < 14 ){ continue; } // 日時のないものは飛ばす。
					if ( fileBaseName.Length >= 14
						&& fileBaseName.StartsWith(itemID.ID) )
					{
						// ファイル名の先頭部分が一致する場合
						File.Delete(fileName);
						break;
					}
				}
				ItemFileManager.RemoveAttachedFiles(itemID);
			}
		}

		/// <summary>
		/// Unlike the other scans, this one keeps the extension, so the 14-character length check
		/// counts it too. Only prefixes that pass ItemID.IsValidIDFormat are returned, and an empty
		/// directory gives an empty array.
		/// </summary>
		private static ItemID[] getList(string searchPath)
		{
			lock(typeof(DraftManager))
			{
				string[] fileNames = Directory.GetFiles(
					Path.GetDirectoryName(searchPath),
					Path.GetFileName(searchPath));
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				foreach ( string fileName in fileNames )
				{
					string fileBaseName = System.IO.Path.GetFileName(fileName);
					if ( fileBaseName.Length < 14 ){ continue; } // 日時のないものは飛ばす。
					string id = System.IO.Path.GetFileName(fileName).Substring(0,14);
					if ( ItemID.IsValidIDFormat(id) )
					{
						list.Add(new ItemID(id));
					}
				}
				return (ItemID[])list.ToArray(typeof(ItemID));
			}
		}

		public static ItemID[] GetList(FullKeyword keyword)
		{
			return getList(FileLayout.GetDraftContentSearchMask(keyword));
		}

		public static ItemID[] GetList()
		{
			return getList(FileLayout.GetDraftContentSearchMask());
		}

		/// <summary>
		/// Throws InvalidOperationException for a non-draft ID and for a draft ID with no file. The
		/// lock that GetItem takes is the same monitor this thread already holds, which Monitor
		/// allows.
		/// </summary>
		public static DateTime GetItemTimeStamp(ItemID itemID)
		{
			lock(typeof(DraftManager))
			{
				if ( !itemID.IsDraftItemID() )
				{
					throw new InvalidOperationException("DraftManager.GetItemTimeStampはドラフトにのみ使用できます。");
				}
				Item item = GetItem(itemID);
				if ( item.IsDummyItem() )
				{
					throw new InvalidOperationException("DraftManager.GetItemTimeStampに存在しないドラフトIDが指定されました。");
				}
				string fileName = FileLayout.GetContentFileName(itemID,item.Keyword);
				return File.GetLastWriteTime(fileName);
			}
		}
		/// <summary>
		/// Deletes each .bak file whose counterpart with the draft extension is gone: if drafts
		/// used .txt, a.bak would stay only while a.txt exists. This method takes no lock of its
		/// own; HouseKeep holds the type lock around it.
		/// </summary>
		private static void removeAloneBackupFiles()
		{
			// 実体のない.bakファイルを削除する。
			string dmask = FileLayout.GetDraftContentSearchMask();
			string draftExt = System.IO.Path.GetExtension(dmask);
			string dmaskbak = System.IO.Path.ChangeExtension(dmask,".bak");
			string[] names = System.IO.Directory.GetFiles(
				System.IO.Path.GetDirectoryName(dmaskbak),
				System.IO.Path.GetFileName(dmaskbak));
			foreach ( string name in names )
			{
				string draftName = System.IO.Path.ChangeExtension(name,draftExt);
				// データ本体の方が見つからない
				if ( !File.Exists(draftName) )
				{
					File.Delete(name); // バックアップファイルを削除する
				}
			}
		}

		public static void HouseKeep()
		{
			lock(typeof(DraftManager))
			{
				removeAloneBackupFiles();
			}
		}

		/// <summary>
		/// Uses the same prefix match as GetItem but only reports whether a file exists, without
		/// building an Item.
		/// </summary>
		public static bool IsExist(ItemID draftItemID)
		{
			lock(typeof(DraftManager))
			{
				string searchMask = FileLayout.GetDraftContentSearchMask();
				string[] fileNames = Directory.GetFiles(
					Path.GetDirectoryName(searchMask),
					Path.GetFileName(searchMask));
				foreach ( string fileName in fileNames )
				{
					string fileBaseName = Path.GetFileNameWithoutExtension(fileName);
					if ( fileBaseName.Length < 14 ){ continue; } // 日時のないものは飛ばす。
					if ( fileBaseName.Substring(0,14) == draftItemID.ID )
					{
						return true;
					}

				}
				return false;
			}
		}

	}
}
