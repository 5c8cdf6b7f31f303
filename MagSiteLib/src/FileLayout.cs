/*
 * Builds every data path under one root, which is read from appSettings on each call and falls
 * back to the application folder. Each kind of data has its own subfolder. The file helper creates
 * that folder before it returns a path, while the WithoutMkDir methods only build one. Search
 * masks join a folder and a wildcard name, and callers split them again for Directory.GetFiles.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace MagSiteLib
{
	/// <summary>
	/// データファイルの配置。すべて ExternalDocumentRootDirectory の下に置く。
	/// 名前に WithoutMkDir と付くもの以外は、返すパスのフォルダを作成する。
	/// </summary>
	public class FileLayout
	{
		/// <summary>
		/// データフォルダ。web.config の appSettings "ExternalDocumentRootDirectory" で別の場所を指定できる。
		/// 指定がなければサイトのフォルダ。
		/// </summary>
		public static string ExternalDocumentRootDirectory
		{
			get
			{
				string dir = ConfigurationManager.AppSettings["ExternalDocumentRootDirectory"];
				return String.IsNullOrEmpty(dir) ? HttpRuntime.AppDomainAppPath : dir;
			}
		}

		private static string directory(string name)
		{
			return Path.Combine(ExternalDocumentRootDirectory, name);
		}

		/// <summary>
		/// Creating the folder first lets callers open the returned path for writing at once. An
		/// existing folder is left as it is.
		/// </summary>
		private static string file(string dirName, string fileName)
		{
			string dir = directory(dirName);
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, fileName);
		}

		private static string baseName(ItemID id, FullKeyword keyword)
		{
			// No keyword gives the bare ID. Otherwise the name is the ID, an underscore and the
			// encoded keyword, so levels "a b" and "c" give ID_a%20b.c.
			return keyword == null ? id.ID : id.ID + "_" + keyword.ToString();
		}

		/// <summary>
		/// コンテンツのファイル。ドラフトのIDなら drafts フォルダに置く。
		/// </summary>
		public static string GetContentFileName(ItemID id, FullKeyword keyword)
		{
			return file(id.IsDraftItemID() ? "drafts" : "contents", baseName(id, keyword) + ".xml");
		}

		public static string GetContentSearchMask()
		{
			return file("contents", "*.xml");
		}

		public static string GetDraftContentSearchMask()
		{
			return file("drafts", "*.xml");
		}

		public static string GetDraftContentSearchMask(FullKeyword keyword)
		{
			// Encoding turns _ into %5F and IDs are digits, so the only underscore in a draft name
			// separates ID from keyword. The pattern therefore matches only this keyword's drafts.
			return file("drafts", "*_" + keyword.ToString() + ".xml");
		}

		public static string GetSystemMessageFileName(ItemID id, FullKeyword keyword)
		{
			return file("sysmsg", baseName(id, keyword) + ".xml");
		}

		public static string GetSystemMessageSearchMask()
		{
			return file("sysmsg", "*.xml");
		}

		public static string GetAttachedDirectoryNameWithoutMkDir(ItemID id)
		{
			// The attach folder and the per-item folder are created only when GetAttachedFileName
			// is called.
			return Path.Combine(directory("attach"), id.ID);
		}

		public static string GetAttachedDirectoryNameForBackupWithoutMkDir(ItemID id)
		{
			return GetAttachedDirectoryNameWithoutMkDir(id) + ".bak";
		}

		public static string GetAttachedFileName(ItemID id, string fileName)
		{
			return file(Path.Combine("attach", id.ID), fileName);
		}

		public static string GetResizeCacheDirectoryNameWithoutMkDir(ItemID id)
		{
			return Path.Combine(directory("resize"), id.ID);
		}

		public static string GetResizeCacheDirectoryNameForBackupWithoutMkDir(ItemID id)
		{
			return GetResizeCacheDirectoryNameWithoutMkDir(id) + ".bak";
		}

		public static string GetKeywordAccessRankingWildCard()
		{
			return file("ranking", "*.xml");
		}

		public static string GetKeywordAccessRankingFileName(FullKeyword keyword, DateTime day)
		{
			// The name starts with the time to the second. The ranking wildcard also matches the
			// total_ file.
			return file("ranking", day.ToString("yyyyMMddHHmmss") + "_" + keyword.ToString() + ".xml");
		}

		public static string GetKeywordAccessTotalRankingFileName(FullKeyword keyword)
		{
			return file("ranking", "total_" + keyword.ToString() + ".xml");
		}

		public static string GetKeywordLinkFileName(FullKeyword keyword)
		{
			return file("links", keyword.ToString() + ".xml");
		}

		public static string GetSectionDefFileName(FullKeyword keyword)
		{
			return file("secdef", keyword.ToString() + ".xml");
		}

		public static string GetSectionDefSearchMask()
		{
			return file("secdef", "*.xml");
		}

		public static string GetCategoryFileName(string categoryName)
		{
			// カテゴリ名はキーワード1段と同じ形でファイル名にする
			return file("category", new FullKeyword(new string[] { categoryName }).ToString() + ".xml");
		}

		public static string GetTrackBackFileName(ItemID id)
		{
			return file("trackback", id.ID + ".xml");
		}

		public static string GetContentAccessRankingWildCard()
		{
			return file("contentranking", "*.xml");
		}

		public static string GetAuthMasterFileName()
		{
			return file("auth", "master.txt");
		}

		public static string GetMailPickupDirectoryName()
		{
			string dir = directory("mail");
			Directory.CreateDirectory(dir);
			return dir;
		}

		public static string GetRobotsTxtFileName()
		{
			// An empty folder name resolves to the root, which is created if it is missing.
			return file("", "robots.txt");
		}
	}
}
