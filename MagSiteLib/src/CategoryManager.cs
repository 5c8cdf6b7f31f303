/*
 * Caches one Category per name behind a lock, so all callers share the same in-memory list. Clear
 * drops the cache and deletes every category file.
 */
using System.Collections.Generic;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// カテゴリのキャッシュ。名前ごとにひとつの Category を返す。
	/// </summary>
	public class CategoryManager
	{
		public static readonly CategoryManager OnlyOneCache = new CategoryManager();

		private Dictionary<string, Category> categories = new Dictionary<string, Category>();

		public Category GetCategory(string name)
		{
			lock (this) {
				Category category;
				if (!categories.TryGetValue(name, out category)) {
					category = new Category(name);
					categories.Add(name, category);
				}
				return category;
			}
		}

		/// <summary>
		/// すべてのカテゴリを捨てる。ファイルも消すので、この後のカテゴリは空から作り直される。
		/// </summary>
		public void Clear()
		{
			lock (this) {
				categories.Clear();
				// カテゴリファイルのフォルダ(名前は何でもよい)
				string directory = Path.GetDirectoryName(FileLayout.GetCategoryFileName("-"));
				foreach (string fileName in Directory.GetFiles(directory, "*.xml"))
					File.Delete(fileName);
			}
		}
	}
}
