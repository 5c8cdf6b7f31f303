/*
 * Keeps the process-wide table of SectionDef objects keyed by FullKeyword, guarded by a lock on
 * the type. The static constructor calls Reset, which refills the table with three kinds of entry:
 * a NoKeyword entry built from the built-in XML defaults, one entry per section definition file,
 * and a root entry when no file supplied one. Each keyword loaded from a file is also registered
 * with ShortKeywordFinder, and every added keyword is passed to ItemListManager.ContentList.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using Dom=System.Xml.XmlDocument;

namespace MagSiteLib
{
	/// <summary>
	/// SectionDefManager の概要の説明です。
	/// </summary>
	public class SectionDefManager
	{
		/// <summary>
		/// Also holds the NoKeyword entry, which GetKeywordsInSectionDefs leaves out.
		/// </summary>
		static readonly Hashtable table = new Hashtable();

		
		/// <summary>
		/// Defaults for the NoKeyword entry; SectionDef properties fall back to these values when a
		/// keyword chain reaches that entry with a setting still empty.
		/// </summary>
		const string hardCodedDefault = @"<?xml version='1.0'?><def xmlns='http://magsite.example/ns/magsite1/secdef'><title>題未定</title><headTextType>PlaneText</headTextType><headText>以下のコンテンツをお楽しみ下さい。</headText><footTextType>PlaneText</footTextType><footText>コンテンツはお楽しみ頂けましたか?</footText><systemMessageTitle>システムからのお知らせ</systemMessageTitle><newContentsTitle>最近のコンテンツ一覧</newContentsTitle><topContentsTitle>過去3日間に最も読まれたコンテンツ</topContentsTitle><topKeywordsTitle>過去3日間に最も読まれたキーワード</topKeywordsTitle><childKeywordsTitle>下位のキーワード一覧</childKeywordsTitle><contentsListTitle>キーワードのコンテンツ一覧</contentsListTitle><linkTitle>リンク</linkTitle><adminstratorName>サイト管理者</adminstratorName><adminstratorMailAddress>nobody@nowhere</adminstratorMailAddress><autoReportMailAddress>nobody@nowhere</autoReportMailAddress><titlePictureURI>title001.gif</titlePictureURI><styleSheetURI>default.css</styleSheetURI><smtpServerHostName>*</smtpServerHostName><amazonAssociateID>*</amazonAssociateID></def>";
		/// <summary>
		/// Throws ApplicationException instead of returning null for an unregistered keyword, so a
		/// SectionDef inheritance walk stops with an exception if a parent is missing.
		/// </summary>
		public static SectionDef GetSectionDef(FullKeyword keyword)
		{
			lock(typeof(SectionDefManager))
			{
				SectionDef sectionDef = (SectionDef)table[keyword];
				if (sectionDef == null)
				{
					throw new ApplicationException("存在しないキーワードが指定されました。");
				}
				return sectionDef;
			}
		}

		/// <summary>
		/// Throws ApplicationException when the keyword is already present, so each keyword is
		/// registered at most once per Reset.
		/// </summary>
		public static SectionDef AddKeyword(FullKeyword keyword)
		{
			lock(typeof(SectionDefManager))
			{
				// キーワードの重複チェック
			
				SectionDef sectionDef = (SectionDef)table[keyword];
				if (sectionDef != null)
				{
					throw new ApplicationException("既に登録されているキーワードを追加しようとしました。");
				}
				sectionDef = new SectionDef(keyword);
				table.Add(keyword,sectionDef);
				ItemListManager.ContentList.AddNewKeyword(keyword);
				return sectionDef;
			}
		}

		/// <summary>
		/// Excludes the NoKeyword defaults entry.
		/// </summary>
		public static FullKeyword[] GetKeywordsInSectionDefs()
		{
			lock(typeof(SectionDefManager))
			{
				ArrayList list = new ArrayList();
				foreach ( FullKeyword keyword in table.Keys )
				{
					if ( !keyword.IsNoKeyword() )
					{
						// NoKeyword以外のものを取り出す。
						list.Add(keyword);
					}
				}
				return (FullKeyword[])list.ToArray(typeof(FullKeyword));
			}
		}
		

		public static FullKeyword ShortKeywordToKeyword(string shortKeyword)
		{
			return ShortKeywordFinder.GetFullKeyword(shortKeyword);
		}

		public static void RemoveByKeyword(FullKeyword keyword)
		{
			lock(typeof(SectionDefManager))
			{
				File.Delete(FileLayout.GetSectionDefFileName(keyword));
				table.Remove(keyword);
			}
		}

		
		private static void addSectionDefsFromFiles()
		{
			// ディレクトリからキーワードを引っ張ってくる。
			string[] fileNames = Directory.GetFiles(
				Path.GetDirectoryName(FileLayout.GetSectionDefSearchMask()),
				Path.GetFileName(FileLayout.GetSectionDefSearchMask()));
			foreach ( string fileName in fileNames )
			{
				// The file's base name, without extension, becomes the keyword.
				string fileBaseName = Path.GetFileNameWithoutExtension(fileName);
				FullKeyword keyword = new FullKeyword(fileBaseName);
				SectionDef sdef = AddKeyword(keyword);
				ShortKeywordFinder.Append(sdef.ShortKeyword,keyword);
			}
		}


		
		static SectionDefManager()
		{
			Reset();
		}

		public static void Reset()
		{
			// Monitor locks are re-entrant for the same thread, so the AddKeyword calls made while
			// this lock is held do not block.
			lock(typeof(SectionDefManager))
			{
				table.Clear();
				table.Add(FullKeyword.NoKeyword, new SectionDef(hardCodedDefault, FullKeyword.NoKeyword));
				addSectionDefsFromFiles();
				// The root is checked after the files load, so a root definition file takes
				// precedence over a freshly created root entry, on which Update is then called.
				if ( table[FullKeyword.RootKeyword] == null )
				{
					// サイトRootがファイルになかったら追加する。
					SectionDef sdef = AddKeyword(FullKeyword.RootKeyword);
					sdef.Update();
				}
			}
		}
	}

}
